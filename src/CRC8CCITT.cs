/*
 * Computes an 8-bit CRC with polynomial 0x07, a zero initial value and no final XOR. The static
 * constructor fills a 256-entry table once, and both Calculate overloads pass each byte through
 * that table.
 */
namespace MotorTuning
{
    internal class CRC8CCITT
    {
        private const byte Polynomial = 0x07; // x^8 + x^2 + x^1 + x^0

        private static byte[] crcTable = new byte[256];

        // 静态构造函数，初始化CRC表
        static CRC8CCITT()
        {
            for (int i = 0; i < 256; i++)
            {
                byte crc = (byte)i;
                for (int j = 0; j < 8; j++)
                {
                    // Shifts left one bit and XORs in the polynomial when the bit shifted out was
                    // set.
                    crc = (byte)((crc << 1) ^ (((crc & 0x80) != 0) ? Polynomial : 0));
                }
                crcTable[i] = crc;
            }
        }

        // CRC校验方法，接收一个字节数组并返回CRC值
        public static byte Calculate(byte[] data)
        {
            byte crc = 0x00; // 初始值

            foreach (byte b in data)
            {
                crc = crcTable[crc ^ b];
            }

            return crc;
        }

        public static byte Calculate(byte[] data, int length)
        {
            byte crc = 0x00; // 初始值

            // Only the first length bytes count; a length larger than data.Length throws
            // IndexOutOfRangeException.
            for (int i = 0; i < length; i++)
            {
                crc = crcTable[crc ^ data[i]];
            }

            return crc;
        }
    }
}
