/*
 * Gives static register access to I2C devices through a CH341 USB adapter, calling CH341Adapter in
 * 64-bit processes and CH341Adapter32 otherwise. Read, Read400K and Write each open adapter 0, set
 * its stream mode, and run one CH341StreamI2C transfer that writes the address and register (plus
 * any data) and then reads. They close the adapter again afterwards. The page methods first write
 * the page number to register 0x00 and then reach the register inside that page. Every method
 * serializes on one static lock, and the page methods hold it across both steps.
 */
using LorroRo;
using System.Collections;

namespace MotorTuning
{
    // usb interface i2c, to ch341 device
    public class I2cbus
    {
        // ch341 constants
        private const UInt32 smbus_bitrate = 100000; //100Kbit/s
        /// <summary>
        /// One lock serves every method. C# lock is re-entrant on the same thread, so page methods
        /// that hold it can still call Read and Write.
        /// </summary>
        private static readonly object i2c_lock = new object();
        private const byte smbus_address = 2; // slave address = device address >> 1
        private const int smbus_auto_response = 1;
        private const UInt16 smbus_read_timeout = 0; //ms
        private const UInt16 smbus_write_timeout = 0; //ms
        private const int smbus_scllow_timeout = 0; //ms
        private const UInt16 smbus_transfer_retries = 0; //NA
        private const int max_open_retries = 100;

        static public (bool, byte[]) Read(byte slave_addr, byte reg_addr, uint bytes_to_read) 
        {
            lock (i2c_lock)
            {
                byte[] buffer = new byte[bytes_to_read];
                bool result = true;

                // A negative value from CH341OpenDevice means failure; the method then returns at
                // once with the zeroed buffer and does not call close.
                if (((Environment.Is64BitProcess) ? CH341Adapter.CH341OpenDevice(0) : CH341Adapter32.CH341OpenDevice(0)) < 0)
                {
                    return (false, buffer);
                }

                result = (Environment.Is64BitProcess) ? CH341Adapter.CH341SetStream(0, 0x82) : CH341Adapter32.CH341SetStream(0, 0x82);
                if (result)
                {
                    // The slave address goes first in the stream exactly as given, then the
                    // register; the read part fills buffer with bytes_to_read bytes.
                    byte[] writeBuffer = [slave_addr, reg_addr]; // slave addr (7bit/8bit?), reg_addr

                    result = (Environment.Is64BitProcess) ?
                        CH341Adapter.CH341StreamI2C(0, (uint)writeBuffer.Length, writeBuffer, (uint)buffer.Length, buffer) :
                        CH341Adapter32.CH341StreamI2C(0, (uint)writeBuffer.Length, writeBuffer, (uint)buffer.Length, buffer);

                }

                // Close runs on every path after a successful open, including a failed stream
                // setup or transfer.
                if (Environment.Is64BitProcess) {
                    CH341Adapter.CH341CloseDevice(0);
                }
                else {
                    CH341Adapter32.CH341CloseDevice(0);
                }
                    
                return (result, buffer);
            }

        }
        /// <summary>
        /// Runs the same open, stream setup, transfer and close sequence as Read, with the same
        /// stream setting.
        /// </summary>
        static public (bool, byte[]) Read400K(byte slave_addr, byte reg_addr, uint bytes_to_read) // special For 400K
        {
            lock (i2c_lock)
            {
                byte[] buffer = new byte[bytes_to_read];
                bool result = true;

                if (((Environment.Is64BitProcess) ? CH341Adapter.CH341OpenDevice(0) : CH341Adapter32.CH341OpenDevice(0)) < 0)
                {
                    return (false, buffer);
                }

                result = (Environment.Is64BitProcess) ? CH341Adapter.CH341SetStream(0, 0x82) : CH341Adapter32.CH341SetStream(0, 0x82);
                if (result)
                {
                    byte[] writeBuffer = [slave_addr, reg_addr]; // slave addr (7bit/8bit?), reg_addr

                    result = (Environment.Is64BitProcess) ?
                        CH341Adapter.CH341StreamI2C(0, (uint)writeBuffer.Length, writeBuffer, (uint)buffer.Length, buffer) :
                        CH341Adapter32.CH341StreamI2C(0, (uint)writeBuffer.Length, writeBuffer, (uint)buffer.Length, buffer);

                }

                if (Environment.Is64BitProcess)
                {
                    CH341Adapter.CH341CloseDevice(0);
                }
                else
                {
                    CH341Adapter32.CH341CloseDevice(0);
                }

                return (result, buffer);
            }

        }
        /// <summary>
        /// Sends slave address, register and data in one transfer. It returns true only if open,
        /// stream setup and transfer all succeed and the page check below passes.
        /// </summary>
        static public bool Write(byte slave_addr, byte reg_addr, byte[] buffer)
        {
            lock (i2c_lock)
            {
                bool result = false;

                if (((Environment.Is64BitProcess) ? CH341Adapter.CH341OpenDevice(0) : CH341Adapter32.CH341OpenDevice(0)) < 0)
                {
                    return false;
                }

                result = (Environment.Is64BitProcess) ? CH341Adapter.CH341SetStream(0, 0x82) : CH341Adapter32.CH341SetStream(0, 0x82);
                if (result)
                {
                    
                    // Two extra slots hold the slave address and register ahead of the data.
                    byte[] writeBuffer = new byte[buffer.Length+2];

                    writeBuffer[0] = slave_addr;
                    writeBuffer[1] = reg_addr;

                    for(int i = 0; i < buffer.Length; i++)
                    {
                        writeBuffer[2+i] = buffer[i];
                    }

                    byte[] buffer2= { 0x00 }; // https://github.com/WCHSoftGroup/ch341par_linux/issues/3 read one byte sometimes there is an error? (bank1 register), always work with 1 byte

                    // A read length of one is requested only for register 0x00, the page select
                    // register. For any other register nothing is read and buffer2 stays 0x00.
                    result = (Environment.Is64BitProcess) ?
                        CH341Adapter.CH341StreamI2C(0, (uint)writeBuffer.Length, writeBuffer, (uint)((reg_addr == 0x00) ? buffer2.Length : 0x00), buffer2) :
                        CH341Adapter32.CH341StreamI2C(0, (uint)writeBuffer.Length, writeBuffer, (uint)((reg_addr == 0x00) ?  buffer2.Length : 0x00), buffer2);

                    // For register 0x00, a read-back of 0xFF counts as failure unless the written
                    // byte was 0xFF itself. For example, writing page 0x05 and reading 0xFF
                    // returns false.
                    if (result && (buffer2[0] == 0xFF) && (buffer2[0] != buffer[0]))
                    {
                        result = false;
                    }
                }

                if (Environment.Is64BitProcess)
                {
                    CH341Adapter.CH341CloseDevice(0);
                }
                else
                {
                    CH341Adapter32.CH341CloseDevice(0);
                }
                    

                return result;
            }

        }

        /// <summary>
        /// A failed page select returns false with a zeroed buffer of bytes_to_read bytes;
        /// otherwise the result and buffer from Read are returned unchanged.
        /// </summary>
        static public (bool, byte[]) PageRead(byte slave_addr, byte page, byte reg_addr, byte bytes_to_read)
        {
            // Held from the page select to the read, so no other call selects a page in between.
            lock (i2c_lock)
            {
                bool result = false;
                byte[] buffer = new byte[bytes_to_read];

                result = Write(slave_addr, 0x00, [page]);
                if (!result)
                {
                    return (false, buffer);
                }
                else
                {
                    (result, buffer) = Read(slave_addr, reg_addr, bytes_to_read);
                    return (result, buffer);
                }
            }
        }
        static public bool PageWrite(byte slave_addr, byte page, byte reg_addr, byte[] buffer)
        {
            // Held from the page select to the write, so no other call selects a page in between.
            lock (i2c_lock)
            {

                bool result = Write(slave_addr, 0x00, [page]);
                if (!result)
                {
                    return false;
                }
                else
                {
                    result = Write(slave_addr, reg_addr, buffer);
                    return result;
                }
            }
        }
        /// <summary>
        /// Maps a linear register index onto pages of 63 four-byte registers, with page numbers
        /// starting at 4 and offsets starting at 4. Index 0 gives page 4, offset 4; index 62 gives
        /// page 4, offset 252; index 63 gives page 5, offset 4; index 130 gives page 6, offset 20.
        /// The byte casts keep only the low 8 bits of each result.
        /// </summary>
        static public (byte, byte) GetRegisterPageAddr(int reg_linear_addr)
        {

            byte page_addr;
            byte reg_addr;
            
            page_addr = (byte)(reg_linear_addr/63+4);
            reg_addr = (byte)((reg_linear_addr%63)*4+4);
            
         

            return (page_addr, reg_addr);
        }
        static public bool LinearAddrWriteDoubleValue(byte slave_addr, int reg_linear_addr, double value)
        {
            (byte page_addr, byte reg_addr) = GetRegisterPageAddr(reg_linear_addr);
            return PageWriteDoubleValue(slave_addr, page_addr, reg_addr, value);

        }
        static public bool PageWriteDoubleValue(byte slave_addr, byte page, byte reg_addr, double value)
        {
           
            // Encodes value as signed Q31: round(value × 2^31), capped at 2^31 − 1, then wrapped
            // to 32 bits. So 0.5 gives 0x40000000, −0.5 gives 0xC0000000, and 1.0 is capped to
            // 0x7FFFFFFF.
            UInt32 q31_val = unchecked((UInt32)(long)(Math.Min(Math.Round((Math.Pow(2.0, 31)) * value), Math.Pow(2, 31) - 1) % Math.Pow(2, 32)));

            byte[] buffer = BitConverter.GetBytes(q31_val);

            if (BitConverter.IsLittleEndian)
            {
                // Reversing on little-endian hosts puts the most significant byte first, so
                // 0x40000000 is sent as 40 00 00 00.
                Array.Reverse(buffer);
            }

            return PageWrite(slave_addr, page, reg_addr, buffer);
        }

        /// <summary>
        /// Changes bit_len bits of one register, starting at start_bit, and keeps the other bits
        /// through a read-modify-write inside the selected page. Register 0x00 is refused because
        /// it is the page select register and reg_addr − 1 would wrap to 0xFF.
        /// </summary>
        static public bool PageWriteBitValue(byte slave_addr, byte page, byte reg_addr, int start_bit, int bit_len, byte value)
        {
            // Held from the page select to the write, so no other call selects a page in between.
            lock (i2c_lock)
            {
                if (reg_addr == 0x00)
                {
                    return false;
                }

                bool result = false;
                result = Write(slave_addr, 0x00, [page]);
                if (!result)
                {
                    return false;
                }
                //read reg_addr-1 and reg_addr (two bytes)
                (result, byte[] buffer) = Read(slave_addr, (byte)(reg_addr - 1), 2);
            
                if (!result)
                {
                    return false;
                }

                // write reg_addr only change the bits
                byte[] byteForBitArray = { buffer[1] };
                // BitArray index 0 is the least significant bit. With a current value of 0xA0,
                // start_bit 2, bit_len 3 and value 0b101, bits 2 to 4 become 1, 0, 1, and 0xB4 is
                // written. If start_bit + bit_len is above 8, an ArgumentOutOfRangeException is
                // thrown.
                BitArray reg_bits = new BitArray(byteForBitArray);
                BitArray bits_value = new BitArray(new byte[] { value });
                for (int i = 0; i < bit_len; i++)
                {
                    reg_bits[start_bit + i] = bits_value[i];
                }

                reg_bits.CopyTo(byteForBitArray, 0);

                // No new page select comes before this write; it relies on the page chosen above,
                // which stays set while the lock is held.
                result = Write(slave_addr, reg_addr, byteForBitArray);

                return result;

            }
        }

    }

}
