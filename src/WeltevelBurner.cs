/*
 * Drives a serial-port programmer. Each public call opens the named port with the shared settings,
 * sends one binary frame or AT text line, waits a fixed time, reads at most one reply and closes
 * the port. Everything sent and read is added to a text log that callers fetch with GetLog and
 * reset with ClearLog. A binary reply counts as success only when at least ten bytes arrive with a
 * fixed header that echoes the command code and has the low bit of the fifth byte set. Exceptions
 * such as a missing port or a read timeout are caught and returned as the result text.
 */
using System.IO.Ports;
using System.Text;

namespace MotorTuning
{
    internal class WeltevelBurner
    {
        /// <summary>
        /// Grows across all calls until ClearLog; each entry is one line, prefixed W: for sent data
        /// or R: for received data.
        /// </summary>
        StringBuilder sbLog = new StringBuilder();
        public void ClearLog()
        {
            sbLog.Clear();
        }
        public string GetLog()
        {
            return sbLog.ToString();
        }
        /// <summary>
        /// Writes bytes as uppercase two-digit hex separated by spaces, for example W: AA 32 A1.
        /// </summary>
        void LogWrite(byte[] data)
        {
            sbLog.Append("W: ");
            for (int i = 0; i < data.Length; i++)
            {
                sbLog.Append($"{data[i]:X2} ");
            }
            sbLog.AppendLine();
        }
        void LogWrite(string data)
        {
            sbLog.AppendLine($"W: {data}");
        }
        /// <summary>
        /// Logs only the bytes actually read, stopping at length or at the end of the array,
        /// whichever comes first.
        /// </summary>
        void LogRead(byte[] data, int length)
        {
            sbLog.Append("R: ");
            for (int i = 0; i < length && i < data.Length; i++)
            {
                sbLog.Append($"{data[i]:X2} ");
            }
            sbLog.AppendLine();
        }
        void LogRead(string data)
        {
            sbLog.AppendLine($"R: {data}");
        }

        /// <summary>
        /// Left at its default value, Parity.None.
        /// </summary>
        private Parity parity;
        private int baud_rate = 115200;
        private StopBits stopbits = StopBits.One;
        private int databits = 8;
        /// <summary>
        /// How long a read waits for the programmer's reply before it gives up, in milliseconds.
        /// </summary>
        private int read_timeout = 1000;
        public WeltevelBurner()
        {
        }
        public string[] GetAvailableSerialPortNames()
        {
            return System.IO.Ports.SerialPort.GetPortNames();
        }

        public (string, string) GetHWVersion(string port_name)
        {
            string result = "Failure";
            string version = "(null)";
            try
            {

                using SerialPort serialPort = new SerialPort(port_name, baud_rate, parity, databits, stopbits) { ReadTimeout = read_timeout };
                // The using declaration disposes the port when the try block ends, including when
                // an exception jumps to catch.
                serialPort.Open();

                byte[] command = { 0xAA, 0x32, 161, 0, 0, 0, 0, 118, 227 };
                LogWrite(command);
                serialPort.Write(command, 0, command.Length);
                // SerialPort.Read returns as soon as any bytes are available, up to the buffer
                // size, or throws TimeoutException after read_timeout. The pause lets the reply
                // arrive before that single read, and only what the read returns is checked.
                System.Threading.Thread.Sleep(100);


                byte[] buffer = new byte[255];
                // Read the response from the serial port
                int bytesRead = serialPort.Read(buffer, 0, buffer.Length);
                LogRead(buffer, bytesRead);
                serialPort.Close();
                // Checks the header bytes, the echoed command code 161 in the third byte and the
                // low bit of the fifth byte. The version is the decimal value of the eighth byte,
                // so 3 gives V3.
                if ((bytesRead >= 10) && (buffer[0] == 0xAA) && (buffer[1] == 0x23) && (buffer[2] == 161) && (buffer[3] == 0x80) && ((buffer[4] & 0x01) == 0x01))
                {
                    result = "OK";
                    version = $"V{buffer[7]}";
                }


            }
            catch (Exception ex)
            {
                // On any exception the message replaces the result and version stays (null).
                result = ex.Message;

            }
            return (result, version);
        }

        public (string, string) GetSWVersion(string port_name)
        {
            string result = "Failure";
            string version = "(null)";
            try
            {

                using SerialPort serialPort = new SerialPort(port_name, baud_rate, parity, databits, stopbits) { ReadTimeout = read_timeout };
                serialPort.Open();

                byte[] command = { 0xAA, 0x32, 162, 0, 0, 0, 0, 118, 227 };
                LogWrite(command);
                serialPort.Write(command, 0, command.Length);
                System.Threading.Thread.Sleep(100);


                byte[] buffer = new byte[255];
                // Read the response from the serial port
                int bytesRead = serialPort.Read(buffer, 0, buffer.Length);
                LogRead(buffer, bytesRead);
                serialPort.Close();
                // Uses the same checks as GetHWVersion, with command code 162 expected in the
                // third byte.
                if ((bytesRead >= 10) && (buffer[0] == 0xAA) && (buffer[1] == 0x23) && (buffer[2] == 162) && (buffer[3] == 0x80) && ((buffer[4] & 0x01) == 0x01))
                {
                    result = "OK";
                    version = $"V{buffer[7]}";
                }


            }
            catch (Exception ex)
            {
                result = ex.Message;

            }
            return (result, version);
        }
        

        //back info example: AT RD_CODE_INFO FORBES_FLASH 32768 B2 2C 1000 01 02 03 BootBlock 03 08 01 05 02 09 04 06 01 64 09 f0 48 00 00 00 00 00 00 ff ff
        public (string, byte[]) ReadI2cFlash(string port_name, byte dev_addr, byte i2c_reg, byte length)
        {

            byte[] bytes = new byte[1024];

            string result = "Failure";

            try
            {

                using SerialPort serialPort = new SerialPort(port_name, baud_rate, parity, databits, stopbits) { ReadTimeout = read_timeout };
                serialPort.Open();

                string command = "AT RD_CODE_INFO";
                LogWrite(command);
                // WriteLine appends SerialPort.NewLine, a line feed by default, which ends the AT
                // command.
                serialPort.WriteLine(command);


                System.Threading.Thread.Sleep(500);

                int bytesRead = serialPort.Read(bytes, 0, bytes.Length);

                // The reply is logged as UTF-8 text decoded from the bytes read and is not parsed
                // further.
                LogRead(System.Text.Encoding.UTF8.GetString(bytes, 0, bytesRead));



                serialPort.Close();

                result = "OK";
                




            }
            catch (Exception ex)
            {
                result = ex.Message;

            }

            return (result, Array.Empty<byte>());
        }


        /// <summary>
        /// Keeps printable ASCII (32 to 126), replaces every other character with ?, and stops at
        /// 20 characters, so "Motor\tA" becomes "Motor?A" and empty input gives an empty string.
        /// </summary>
        private string ConvertToPrintableAscii(string input)
        {
            const int maxLength = 20;

            var sb = new StringBuilder();

            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                if (c >= 32 && c < 127) // ASCII printable range
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('?');
                }

                // Cut off the string if it exceeds the maximum length
                if (sb.Length >= maxLength)
                {
                    break;
                }
            }

            return sb.ToString();
        }

        public string WriteI2cFlash(string port_name, byte dev_addr, byte i2c_reg, byte[] data, string at_name)
        {
            string send_name = ConvertToPrintableAscii(at_name);

            string result = "Failure";

            try
            {

                using SerialPort serialPort = new SerialPort(port_name, baud_rate, parity, databits, stopbits);
                serialPort.Open();


                //i2c flash string
                string name_cmd = "ACM6262";
                // The first byte counts the device address, register and data bytes that follow
                // the three zeros; it is cast to byte, so more than 253 data bytes make it wrap.
                // For device 0x50, register 0x10 and data {0x01, 0x02}, the bytes are 04 00 00 00
                // 50 10 01 02.
                List<byte> cmds = new List<byte> { (byte)(2 + data.Length), 0x00, 0x00, 0x00, dev_addr, i2c_reg };
                
                for (int i = 0; i < data.Length; i++)
                {
                    cmds.Add(data[i]);
                }
                byte[] array = cmds.ToArray();

                // Format the byte array into a space-separated hex string with leading zeros
                var hexString = new StringBuilder();
                foreach (var b in array)
                {
                    if (hexString.Length > 0) hexString.Append(' ');
                    hexString.AppendFormat("{0:X2}", b); // Format as 2-digit hex
                }
                string hexStringResult = hexString.ToString();


                // The line holds AT BURN_DAT, the fixed name token, the space-separated hex bytes
                // and the cleaned name, in that order.
                string command = $"AT BURN_DAT {name_cmd} {hexStringResult} {send_name}";

                LogWrite(command);

                serialPort.WriteLine(command);

                System.Threading.Thread.Sleep(500);

                

                // Any reply received during the 500 ms wait is thrown away unread, so OK here
                // means only that the line was sent without an exception.
                serialPort.DiscardInBuffer();

                serialPort.Close();
                result = "OK";
            }
            catch (Exception ex)
            {
                result = ex.Message;

            }


            return result;
        }

        public string BurnChip(string port_name)
        {

            byte[] buffer = new byte[255];

            string result = "Failure";
            try
            {

                using SerialPort serialPort = new SerialPort(port_name, baud_rate, parity, databits, stopbits) { ReadTimeout = read_timeout };
                serialPort.Open();

                byte[] command = { 0xAA, 0x32, 165, 0, 0x00, 0x01, 0x00, 0, 118, 227 };
                LogWrite(command);
                serialPort.Write(command, 0, command.Length);
                System.Threading.Thread.Sleep(500);



                // Read the response from the serial port
                int bytesRead = serialPort.Read(buffer, 0, buffer.Length);

                LogRead(buffer, bytesRead);
                

                serialPort.Close();
                // Success needs the same header checks as the version queries, with 0xA5 (the 165
                // sent) echoed in the third byte; otherwise the result stays Failure or holds an
                // exception message.
                if ((bytesRead >= 10) && (buffer[0] == 0xAA) && (buffer[1] == 0x23) && (buffer[2] == 0xA5) && (buffer[3] == 0x80) && ((buffer[4] & 0x01) == 0x01))
                {

                    return "OK";
                }


            }
            catch (Exception ex)
            {
                result = ex.Message;

            }

            return result;
        }
    }
}
