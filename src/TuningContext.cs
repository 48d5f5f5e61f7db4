/*
 * Holds the application's shared tuning state and carries register reads and writes to the motor
 * chip, either over a serial debugger board that takes text commands or through I2cbus. A 255-byte
 * Register array mirrors the chip; WriteI2C and WriteI2CBit update that mirror first, then send
 * through WriteI2CWithDeviceAddress, which picks the link from ConnectionMode, logs a text form of
 * the command through RecentI2cLog and sets RecentI2CSuccess. Between BeginBatchWrite and
 * CommitBatchWrite, writes only change the mirror and collect addresses, and the commit sends them
 * one byte at a time, holding registers 1 and 2 until the end. Serial read and write exchanges
 * lock the port object, so a command and its reply line stay paired. ExportRegister turns the
 * mirror into write-script or C-table text in the same 1-and-2-last order.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace MotorTuning
{
    internal class TuningContext : ObservableRecipient
    {
        /// <summary>
        /// Settings models; the UI language setter makes their BasicSettings and SpeedProfile
        /// re-raise every property.
        /// </summary>
        public DBAll DBAll = new ();

        /// <summary>
        /// Address used by ReadI2C, WriteI2C, WriteI2CBit, batch commits, ResetRegister and
        /// FlushRegisterToChip, and printed in every log line and config export.
        /// </summary>
        public byte device_address = 0xD0;
        /// <summary>
        /// Highest address moved by the bulk read and flush: both cover 0x00 through 0x37, which is
        /// 56 bytes.
        /// </summary>
        public int max_reg_addr = 0x37;
        public string version = "v1.0.0";

        /// <summary>
        /// Addresses touched while batch_write is set. The SortedSet drops duplicates and keeps
        /// ascending order, so a register written three times in a batch is sent once, in address
        /// order.
        /// </summary>
        SortedSet<byte> batch_regs = new SortedSet<byte>();
        bool batch_write = false;
        /// <summary>
        /// User space runs from 0x20 for 0x25 (37) registers, ending at 0x44; 0x45 is the exclusive
        /// end.
        /// </summary>
        private int userSpaceStartAddr = 0x20;
        private int userSpaceLength = 0x25;

        public TuningContext()
        { 
            _recent_i2c_log = "";
        }

        public int UserSpaceStartAddr => userSpaceStartAddr;
        public int UserSpaceLength => userSpaceLength;

        private ConnectionMode connectionMode = ConnectionMode.DebuggerBoard;
        public ConnectionMode ConnectionMode { 
            get { return connectionMode;}
            set {
                SetProperty(ref connectionMode, value);
            }
        }
        /// <summary>
        /// Serial settings for every debugger port opened here: 115200 baud, 8 data bits, no
        /// parity, one stop bit.
        /// </summary>
        int baud_rate = 115200;
        StopBits stopbits = StopBits.One;
        Parity parity = Parity.None;
        int databits = 8;

        string debugger_port_name = "";
        public string DebuggerPortName {
            get { return debugger_port_name; }
            set {
                SetProperty(ref debugger_port_name, value);
            }
        }

        string debuggerVersion = "";
        public string DebuggerVersion { 
            get { return debuggerVersion;}
            set { SetProperty(ref debuggerVersion, value); }
        }

        /// <summary>
        /// Zeroes all 255 cached registers. Each one is then written to the chip, through the
        /// connection in use, as a separate one-byte transfer.
        /// </summary>
        public void ResetRegister()
        {
            for (int i = 0; i < Register.Length; i++)
            {
                Register[i] = 0;
                // Write results are discarded, so failures show only through RecentI2CSuccess and
                // the log; the byte cast is safe because i stops at 254.
                WriteI2CWithDeviceAddress(device_address, (byte)i, new byte[] { 0 });
            }
            OnPropertyChanged(nameof(Register));
        }

        bool motorTestViewShow = false;
        public bool MotorTestViewShow { 
            get { return motorTestViewShow;}
            set {
                SetProperty(ref motorTestViewShow, value);
            }
        }


        bool premiumMode = false;
        public bool PremiumMode { 
            get { return premiumMode;}
            set
            {
                SetProperty(ref premiumMode, value);
            }
        }

        bool tier2PremiumMode = false;
        public bool Tier2PremiumMode
        {
            get { return tier2PremiumMode; }
            set
            {
                SetProperty(ref tier2PremiumMode, value);
            }
        }

        bool currentPlotMode = false;
        public bool CurrentPlotMode { 
            get { return currentPlotMode;}
            set {
                SetProperty(ref currentPlotMode, value);
                // The start or stop command is sent on every assignment, even when the value is
                // unchanged. Starting first switches auto refresh off; stopping blocks for about a
                // second inside StopCurrentPlot.
                if (currentPlotMode)
                {
                    App.BasicSettingsViewModel.AutoRefresh = false;
                    StartCurrentPlot();
                }
                else
                {
                    StopCurrentPlot();
                }
            }
        }

        
        private int i2cSpeed = 400000;
        public int I2cSpeed { 
            get { return i2cSpeed; }
            set
            {
                // Checked before storing, so a value such as 1000000 throws and the old speed
                // stays. The speed reaches the debugger only in the "C" command sent when it is
                // started.
                if (value < 40000 || value > 400000)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "I2C speed must be between 40kHz and 400kHz.");
                }
                SetProperty(ref i2cSpeed, value);
            }
        }

        UILanguage uiLanguage = UILanguage.English;
        public UILanguage UILanguage
        {
            get { return uiLanguage; }
            set
            {
                // The chosen string table replaces every merged dictionary, not just a previous
                // language table. The view models and settings models then re-raise all properties
                // so bound text is re-read, and SetProperty runs last, so listeners to UILanguage
                // see the new resources already in place.
                ResourceDictionary res = new ResourceDictionary();
                switch(value){
                    case UILanguage.English:
                        res.Source = new Uri("Resources\\Language-en-US.xaml", UriKind.Relative);
                        break;
                    case UILanguage.Chinese:
                        res.Source = new Uri("Resources\\Language-zh-CN.xaml", UriKind.Relative);
                        break;
                }

                Application.Current.Resources.MergedDictionaries.Clear();
                Application.Current.Resources.MergedDictionaries.Add(res);
                
                App.BasicSettingsViewModel.TriggerAllPropertiesChanged();
                App.SpeedProfileViewModel.TriggerAllPropertiesChanged();
                App.TuningContext.DBAll.BasicSettings.TriggerAllPropertiesChanged();
                App.TuningContext.DBAll.SpeedProfile.TriggerAllPropertiesChanged();

                SetProperty(ref uiLanguage, value);
            }
        }

        public string FullVersion { get => Version._full_version; }

        /// <summary>
        /// Mirror of chip registers indexed by address; 255 entries cover 0x00 to 0xFE. The setter
        /// ignores assignments, so bindings keep the same array instance and learn of changes only
        /// through OnPropertyChanged(nameof(Register)).
        /// </summary>
        byte[] register = new byte[255];
        public byte[] Register {
            get { return register; }
            set { }
        }
        byte[] chip_regs = new byte[255];
        public byte[] ChipRegs
        {
            get { return chip_regs; }
            set { }
        }

        /// <summary>
        /// Zeroes user space in the mirror only: nothing is sent to the chip and no change
        /// notification is raised.
        /// </summary>
        public void ClearUserSpaceRegisters()
        {
            int end_addr = userSpaceStartAddr + userSpaceLength;
            for (int i = userSpaceStartAddr; i < end_addr; i++)
            {
                Register[i] = 0;
            }
        }


        public bool ReadAllChipRegs()
        {
            // One read of max_reg_addr + 1 = 56 bytes from 0x00. Registers above 0x37 keep their
            // values, and a failed read leaves the whole mirror untouched.
            var (success, regs) = ReadI2C(0x00, (byte)(this.max_reg_addr + 1));
            if (success)
            {
                for (int i = 0; i <= this.max_reg_addr; i++)
                {
                    Register[i] = regs[i];
                }
            }
            return success;
        }

        /// <summary>
        /// 获取可用的串口名称列表
        /// </summary>
        /// <returns></returns>
        public string[] GetAvailableSerialPortNames()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// 尝试连接调试器，如果当前端口不可用则搜索所有可用串口
        /// </summary>
        public void ConnectDebugger()
        {
            // Does nothing while plot mode is on.
            try
            {
                if(CurrentPlotMode)
                {
                    App.Logger.Info("In CurrentPlotMode, skip refresh serial port list.");
                    return;
                }
                // An open port that answers "v" with the expected prefix is kept and only the
                // version refreshed. With no port, or a wrong reply, every system port is scanned;
                // a timeout or I/O error first closes the current port.
                if (debuggerPort != null)
                {
                    debuggerPort.WriteLine("v");
                    string resp = debuggerPort.ReadLine().Trim();

                    if (resp.StartsWith("acme-motor-debugger"))
                    {
                        DebuggerVersion = resp;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                App.Logger.Warn(ex.Message);
                CloseDebuggerSerialPort();
            }

            ConnectDebuggerSerialPort(SerialPort.GetPortNames());
        }

        public bool LookAheadEnable()
        {
            // 写入 reg_addr 0x19, bit2 = 1, other bit = 0
            return WriteI2C(0x19, new byte[] { 0b00000100 });
        }

        /// <summary>
        /// 进入工程模式，访问 Hidden Register, 如果不进入工程模式，你不能访问 Hidden Register.
        /// </summary>
        /// <param name="enter"></param>
        /// <returns></returns>
        public bool EnterEngineerMode(bool enter = true)
        {
            bool ret;
            if (enter)
            {
                // Three bytes from 0xFC fill 0xFC, 0xFD and 0xFE, which ExportRegister emits right
                // after 0x19, ahead of the other registers.
                ret = WriteI2C(0xFC, new byte[] { 0x62, 0x62, 0x62 });
            }else
            {
                ret = WriteI2C(0xFC, new byte[] { 0x00, 0x00, 0x00 });
            }
            return ret;
        }


        /// <summary>    ///
        /// 清除故障.清除故障经常可以脱离死锁状态，从而使电机能继续转动.
        /// </summary>
        /// <returns></returns>
        public bool ClearFault()
        {
            // Works from the mirror's copy without reading the chip first, so the other bits of
            // 0x03 are sent as the mirror holds them.
            return WriteI2CBit(0x03, 7, 1, 0x1);
        }
        public bool DisableAnalogAVS()
        {
            return WriteI2CBit(0x43, 3, 1, 1);
        }
        /// <summary>
        /// 设置电流限幅
        /// </summary>
        /// <returns></returns>
        public bool SetCurrentLimit()
        {
            // Whole-byte write: 0x43 becomes 0x04, replacing any bits set by the bit-level setters
            // on the same register.
            return WriteI2C(0x43, new byte[] { 0x04 });
        }

        /// <summary>
        ///  0 = Automatic commutator misalignment deceleration and reversal ( clockwise ) - Bug inside TOP243RV2KPG
        ///  1 = (default), automatic commutator misalignment deceleration and stop. 
        /// </summary>
        /// <param name="set_one"></param>
        /// <returns></returns>
        public bool SetADJ_MODE(bool set_one)
        {
            // read_chip is true, so 0x38 is read back first and the other bits come from the chip,
            // not the mirror; a failed read shows a message box and sends nothing.
            return WriteI2CBit(0x38, 5, 1, (byte)(set_one ? 1 : 0), true);
        }

        /// <summary>
        /// 0 = RCP input enabled (default). 1 = RCP input disabled.
        /// </summary>
        /// <param name="set_one"></param>
        /// <returns></returns>
        public bool SetOPT_RCP_DIS(bool set_one)
        {
            return WriteI2CBit(0x43, 3, 1, (byte)(set_one ? 1 : 0), true);
        }
        /// <summary>
        /// 
        /// 0 : PI Accelerator disabled (default value). 
        /// 1 : Automatically adjust the value of DC_SV_HEK_RATIO based on the motor’s idle PWM ( IDLE_PWM_DUTYCYCLE ) and (open or closed) loop conditions. This feature is also known as “zero-speed stability”. This feature is configured through the bit PI_ACC3_MODE2 . 
        /// </summary>
        /// <param name="set_one"></param>
        public bool SetPI_ACC3_MODE2(bool set_one)
        {
            return WriteI2CBit(0x46, 6, 1, (byte)(set_one ? 1 : 0), true);
        }
        public bool SetPI_SAT_THR(int val)
        {
            // Two-bit field at bits 4 and 5; WriteI2CBit masks val to 0 through 3, so 5 writes 1.
            return WriteI2CBit(0x46, 4, 2, (byte)val, true);
        }
        public bool SetDCSVDIS(bool set_one)
        {
            return WriteI2CBit(0x44, 6, 1, (byte)(set_one ? 1 : 0));
        }

        /// <summary>
        /// 禁止 Open Load Detection
        /// </summary>
        /// <returns></returns>
        public bool DisableOpenLoadDetection()
        {
            // Whole-byte write: 0x83 leaves bit 6 and bits 4 and 5 of 0x46 at zero, undoing
            // SetPI_ACC3_MODE2 and SetPI_SAT_THR.
            return WriteI2C(0x46, new byte[] { 0x83 });
        }


        /// <summary>
        /// OC_OPT = 0x2, Latch until fault clear
        /// </summary>
        /// <returns></returns>
        public bool SetOCDeglitchMode()
        {
            // Bits 6 and 7 of 0x3D get binary 10: 0x2 shifted by 6 gives 0x80.
            return WriteI2CBit(0x3d, 6, 2, 0x2, true);
        }

        /// <summary>
        /// 
        /// LPMD_EN  
        /// 0 : Conventional Low Power Mode is enabled (default value).
        /// 1 : Conventional Low Power Mode is disabled.  //  Low Power Mode Disable
        /// </summary>
        /// <param name="t"></param>
        public bool SetLowPowerModeDisable(bool t)
        {
            return WriteI2CBit(0x38, 7, 1, (byte)(t ? 1 : 0), true);
        }

        /// <summary>
        /// 使能闭环参数设置
        /// </summary>
        /// <returns></returns>
        public bool SetCloseCtrlCoef()
        {
            return WriteI2C(0x82, new byte[] { 0x3C });
        }

        /// <summary>
        /// STSTBL=1,直线电阻和稳态性能衰减时.
        /// </summary>
        /// <param name="set_one"></param>
        public bool SetSTFSTSTBL(bool set_one)
        {
            return WriteI2CBit(0x44, 3, 1, (byte)(set_one ? 1 : 0));
        }

        public bool FlushRegisterToChip()
        {
            // The range copies 0x00 through 0x37 into a new 56-byte array, sent as one multi-byte
            // write from 0x00. Unlike a batch commit, registers 1 and 2 are not held back.
            var buffer = Register[..(max_reg_addr+1)];
            return WriteI2CWithDeviceAddress(device_address, 0X00, buffer);
        }

        /// <summary>
        /// 使能线性调节(线性模式), 直线电阻衰减时
        /// </summary>
        public bool SetLT_MODE()
        {
            return WriteI2CBit(0x43, 5, 1, 1);
        }

        public void BeginBatchWrite()
        {
            // Until CommitBatchWrite, WriteI2C and WriteI2CBit change only the mirror and record
            // addresses; read_chip reads still go to the chip. Clearing drops addresses left from
            // an uncommitted batch.
            batch_write = true;
            this.batch_regs.Clear();
        }

        public byte[] GetUserSpaceRegisters()
        {
            // Returns the 37 user-space bytes and then one CRC byte, 38 in all: ret[0] is
            // Register[0x20], ret[36] is Register[0x44], and ret[37] is the CRC over the first 37
            // bytes only, so the checksum slot is not part of its own input.
            byte[] ret = new byte[userSpaceLength + 1];
            for (int i = userSpaceStartAddr; i < userSpaceStartAddr + userSpaceLength; i++)
            {
                ret[i - userSpaceStartAddr] = Register[i];
            }
            ret[userSpaceLength] = CRC8CCITT.Calculate(ret, userSpaceLength);
            return ret;
        }

        public bool CommitBatchWrite()
        {
            // Batch mode ends here, so WriteI2C calls made after the commit are sent at once
            // again.
            batch_write = false;
            bool success = true;

            AddI2cCmd(Environment.NewLine + "# Batch Write Start");

            foreach (var i in batch_regs)
            {
                // First pass: every collected address except 1 and 2, in ascending order.
                if (i != 0x01 && i != 2)
                {
                    // Every register is sent even after a failed transfer; the commit then
                    // reports false.
                    success &= WriteI2CWithDeviceAddress(device_address, i, new byte[] { Register[i] });
                }
            }

            // Second pass sends 1 and 2 only after the others, the same order the exports use.
            foreach (var i in batch_regs)
            {
                if (i == 0x01 || i == 2)
                {
                    success &= WriteI2CWithDeviceAddress(device_address, i, new byte[] { Register[i] });
                }
            }

            AddI2cCmd(Environment.NewLine + "# Batch Write End");
            // Cleared even after a failed write, so a retry needs the registers written again
            // inside a new batch.
            batch_regs.Clear();
            return success;
        }

        public string ExportRegister(ExportFormat format)
        {
            StringBuilder str = new StringBuilder();
            if (format == ExportFormat.Config)
            {
                // Order: 0x19, then 0xFC to 0xFE, then 0x03 to 0xFB, then 0x01 and 0x02. Zero
                // registers are skipped except 1 and 2, which are always written; 0x00 is never
                // exported. Each entry starts with a newline, so the text begins with an empty
                // line. Example: device 0xD0, register 0x19 holding 4 gives "w d0 19 04".
                if (Register[0x19] != 0)
                {
                    str.AppendLine();
                    str.AppendFormat("w {0:x2} {1:x2} {2:x2}", device_address, 0x19, Register[0x19]);
                }
                for (int reg_addr = 0xFC; reg_addr < 0xff ; reg_addr++)
                {
                    if (Register[reg_addr] != 0)
                    {
                        str.AppendLine();
                        str.AppendFormat("w {0:x2} {1:x2} {2:x2}", device_address, reg_addr, Register[reg_addr]);
                    }
                }
                for (int reg_addr = 0x03; reg_addr < 0xfc; reg_addr++)
                {
                    if (Register[reg_addr] != 0 && reg_addr != 0x19)
                    {
                        str.AppendLine();
                        str.AppendFormat("w {0:x2} {1:x2} {2:x2}", device_address, reg_addr, Register[reg_addr]);
                    }
                }
                for (int reg_addr = 0x01; reg_addr < 0x03; reg_addr++)
                {
                    str.AppendLine();
                    str.AppendFormat("w {0:x2} {1:x2} {2:x2}", device_address, reg_addr, Register[reg_addr]);
                }
            }
            else if (format == ExportFormat.CFormat)
            {
                // Same order and skip rules as the config form, written as C initializer entries
                // such as {0x19, 0x04}.
                str.AppendLine();
                str.AppendLine("#define ACM6753_IIC_ADDR 0xd0");
                str.AppendLine();
                str.AppendLine("struct RegisterTable {");
                str.AppendLine("    unsigned char Address;");
                str.AppendLine("    unsigned char Data;");
                str.AppendLine("};");
                str.AppendLine();
                str.AppendLine("const struct RegisterTable m_reg_tab_initialization[] = {");
                if (Register[0x19] != 0)
                {
                    str.AppendLine();
                    str.AppendFormat("    {{0x{0:x2}, 0x{1:x2}}},{2}", 0x19, Register[0x19], Environment.NewLine);
                }
                for (int reg_addr = 0xFC; reg_addr < 0xff; reg_addr++)
                {
                    if (Register[reg_addr] != 0)
                    {
                        str.AppendLine();
                        str.AppendFormat("    {{0x{0:x2}, 0x{1:x2}}},{2}", reg_addr, Register[reg_addr], Environment.NewLine);
                    }
                }
                for (int reg_addr = 0x03; reg_addr < 0xfc; reg_addr++)
                {
                    if (Register[reg_addr] != 0 && reg_addr != 0x19)
                    {
                        str.AppendFormat("    {{0x{0:x2}, 0x{1:x2}}},{2}", reg_addr, Register[reg_addr], Environment.NewLine);
                    }
                }
                for (int reg_addr = 0x01; reg_addr < 0x03; reg_addr++)
                {
                    str.AppendFormat("    {{0x{0:x2}, 0x{1:x2}}},{2}", reg_addr, Register[reg_addr], Environment.NewLine);
                }
                str.AppendLine("};");
            }

            return str.ToString();
        }


        /// <summary>
        /// Holds only the latest command text, not a history: each AddI2cCmd replaces it and raises
        /// a change, so a listener sees one entry per notification.
        /// </summary>
        string _recent_i2c_log;
        public string RecentI2cLog
        {
            get { return _recent_i2c_log; }
            set
            {
                _recent_i2c_log = value;
                OnPropertyChanged(nameof(RecentI2cLog));
            }
        }

        bool _recent_i2c_success = true;
        public bool RecentI2CSuccess
        {
            get { return _recent_i2c_success; }
            set
            {
                SetProperty(ref _recent_i2c_success, value);
            }
        }

        public void AddI2cCmd(string i2c_cmd)
        {
            RecentI2cLog = i2c_cmd;
        }

        /// <summary>
        /// 写 I2C 数据，写成功后，更新 register 表的值
        /// </summary>
        /// <param name="reg_addr"></param>
        /// <param name="buffer"></param>
        public bool WriteI2C(byte reg_addr, byte[] buffer)
        {
            // Rejects ranges past the mirror: with 255 entries, 0xFC plus 3 bytes ends at 255 and
            // passes, while 4 bytes fails. The mirror is updated before sending, so it keeps the
            // new bytes even when the transfer fails.
            if (reg_addr > this.Register.Length || reg_addr + buffer.Length > this.Register.Length || reg_addr < 0)
            {
                return false;
            }
            for (int i = 0; i < buffer.Length; i++)
            {
                Register[reg_addr + i] = buffer[i];
                if (batch_write)
                {
                    batch_regs.Add((byte)(reg_addr + i));
                }
            }
            OnPropertyChanged(nameof(Register));
            bool ret = true;
            // Outside a batch the whole buffer goes as one multi-byte write from reg_addr; inside
            // a batch, true is returned without touching the link.
            if (!batch_write)
            {
                ret = WriteI2CWithDeviceAddress(device_address, reg_addr, buffer);
            }
            return ret;
        }

        public bool WriteI2CWithDeviceAddress(byte dev_addr, byte reg_addr, byte[] buffer)
        {
            StringBuilder str = new StringBuilder();
            // Log form in lowercase hex: device 0xD0, register 0x19, data {04} gives "w d0 19 04".
            str.AppendFormat(Environment.NewLine + "w {0:x2} {1:x2}", device_address, reg_addr);
            for (int i = 0; i < buffer.Length; i++)
            {
                str.AppendFormat(" {0:x2}", buffer[i]);
            }
            AddI2cCmd(str.ToString());

            bool ret = false;
            // A mode matching neither branch leaves ret false, so the write reports failure.
            if (ConnectionMode == ConnectionMode.DebuggerBoard)
            {
                ret = DebuggerSerialI2cWrite(dev_addr, reg_addr, buffer);
            }else if (connectionMode == ConnectionMode.CH341)
            {
                ret = I2cbus.Write(dev_addr, reg_addr, buffer);
            }
            RecentI2CSuccess = ret;
            OnPropertyChanged(nameof(Register));
            return ret;
        }


        public bool WriteI2CBit(byte reg_addr, int start_bit, int bit_len, byte val, bool read_chip = false)
        {
            bool success = true;
            // The chip's current byte replaces the mirror's copy before the bits are merged; a
            // failed read shows a message box and writes nothing, even inside a batch.
            if (read_chip)
            {
                byte[] v;
                (success, v ) = ReadI2C(reg_addr, 1);
                if (success)
                {
                    Register[reg_addr] = v[0];
                }else{
                    MessageBox.Show("I²C Error");
                    return false;
                }
            }

            byte val2 = val;
            // Example: start_bit 4, bit_len 2, val 5 gives val2 = 5 & 3 = 1, shifted to 0x10; mask
            // = ~(3 << 4) = ~0x30, so bits 4 and 5 become 01 and the other bits keep their value.
            val2 &= (byte)((1 << bit_len) - 1);
            val2 <<= start_bit;

            var mask = ~((1 << bit_len) - 1 << start_bit);
            Register[reg_addr] &= (byte)mask;
            Register[reg_addr] |= val2;
            if (batch_write)
            {
                batch_regs.Add(reg_addr);
            }
            OnPropertyChanged(nameof(Register));
            if (!batch_write)
            {
                // The annotation prints val as passed in, before masking.
                AddI2cCmd(Environment.NewLine + $"# write {val:x2} to reg {reg_addr:x2} bit[{start_bit}:{start_bit + bit_len - 1}]");

                success = WriteI2CWithDeviceAddress(device_address, reg_addr, new byte[] { Register[reg_addr] });
            }
            return success;
        }

        public int ReadRegisterBit(byte reg_addr, int start_bit, int bit_len)
        {
            // Reads the mirror only, with no chip access: 0xB4 with start 4 and length 2 gives
            // (0xB4 >> 4) & 3 = 3.
            return (Register[reg_addr] >> start_bit) & ((1 << bit_len) - 1);
        }

        public (bool success, byte[] values) ReadI2C(byte reg_addr, uint read_len)
        {
            return ReadI2CWithDeviceAddress(device_address, reg_addr, read_len);
        }

        public (bool success, byte[] values) ReadI2CWithDeviceAddress(byte dev_addr, byte reg_addr, uint read_len)
        {
            // The length is logged in hex, so 56 bytes appears as 38.
            AddI2cCmd(string.Format(Environment.NewLine + "r {0:x2} {1:x2} {2:x2}", device_address, reg_addr, read_len));

            bool success = false;
            byte[] reg_bytes = Array.Empty<byte>();

            // If no link branch matches, success stays false and an empty array is returned.
            if (this.ConnectionMode == ConnectionMode.DebuggerBoard)
            {
                (success, reg_bytes) = DebuggerSerialI2cRead(dev_addr, reg_addr, (ushort)read_len);
            }
            else if (connectionMode == ConnectionMode.CH341)
            {
                (success, reg_bytes) = I2cbus.Read(dev_addr, reg_addr, (ushort)read_len);
            }

            if (success)
            {
                string str = "";
                for (int i = 0; i < reg_bytes.Length; i++)
                {
                    str += $" {reg_bytes[i]:x2} ";
                }
                AddI2cCmd(Environment.NewLine + "# result =" + str);
            }
            else
            {
                AddI2cCmd(Environment.NewLine + "# error = I2C Read Failure");
            }

            RecentI2CSuccess = success;
            return (success, reg_bytes);
        }

        public bool OpenDebuggerSerialPort()
        {
            try
            {
                // An existing port object is reused without re-reading DebuggerPortName; a new one
                // gets 1 s timeouts, longer than the 100 ms used while scanning. Opening a port
                // that is already open throws, which the catch turns into false.
                if (debuggerPort == null)
                {
                    debuggerPort = new SerialPort(DebuggerPortName, baud_rate, parity, databits, stopbits);
                    debuggerPort.WriteTimeout = 1000;
                    debuggerPort.ReadTimeout = 1000;
                    debuggerPort.ReadBufferSize = 1024 * 1024;
                }

                debuggerPort.Open();
                // Stale bytes are discarded before the "v" probe so ReadLine gets this command's
                // reply; any reply line is stored as the version.
                debuggerPort.DiscardInBuffer();
                debuggerPort.WriteLine("v");
                DebuggerVersion = debuggerPort.ReadLine().Trim();
                return true;
            }
            catch (Exception ex)
            {
                App.Logger.Warn(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The single serial link to the debugger, null when closed. Read and write exchanges lock
        /// on this object, and the close paths set it back to null.
        /// </summary>
        SerialPort? debuggerPort = null;

        private bool TryConnectSerialPort(string port_name)
        {
            try
            {
                // Any previous port is closed and forgotten first, so during a scan only the
                // candidate port is open.
                if (debuggerPort != null)
                {
                    debuggerPort.Close();
                    debuggerPort.Dispose();
                    this.DebuggerPortName = "";
                    debuggerPort =  null;
                }
                debuggerPort = new SerialPort(port_name, baud_rate, parity, databits, stopbits);
                // The 100 ms timeouts keep a scan over silent ports short: each port that never
                // answers costs about 100 ms in ReadLine.
                debuggerPort.WriteTimeout = 100;
                debuggerPort.ReadTimeout = 100;
                debuggerPort.ReadBufferSize = 1024 * 1024;
                debuggerPort.Open();
                debuggerPort.DiscardInBuffer();
                debuggerPort.WriteLine("v");
                string ret = debuggerPort.ReadLine().Trim();
                // Only a reply with the expected prefix counts; the port then stays open and its
                // name becomes DebuggerPortName.
                if (ret.StartsWith("acme-motor-debugger"))
                {
                    DebuggerVersion = ret;
                    DebuggerPortName = port_name;
                    return true;
                }
            }
            catch (Exception ex)
            {
                App.Logger.Warn(ex.Message);
            }
            // A candidate that does not answer is closed, so a failed scan leaves no port open.
            CloseDebuggerSerialPort();
            return false;
        }

        public bool ConnectDebuggerSerialPort(string[] ports)
        {
            // Tries the ports in the given order and stops at the first one that answers as the
            // debugger; false when none does.
            bool success = false;
            for (int i = 0; i < ports.Length; i++)
            {
                App.Logger.Info("Try to connect to port: " + ports[i]);
                string portname = ports[i];
                success = TryConnectSerialPort(portname);
                App.Logger.Info(portname + " " + success.ToString());
                if (success)
                {
                    break;
                }
            }

            return success;
        }

        public bool CloseDebuggerSerialPort()
        {
            
            try
            {
                if(debuggerPort != null)
                {
                    debuggerPort.Close();
                    debuggerPort.Dispose();
                    debuggerPort = null;
                }
                // Clearing the version and port name marks the link as down; on an exception only
                // the reference is dropped, and both keep their values.
                this.DebuggerVersion = "";
                this.DebuggerPortName = "";
                return true;
            }
            catch(Exception ex)
            {
                App.Logger.Warn(ex.Message);
                debuggerPort = null;
                return false;
            }
        }

        /// <summary>
        /// 发送 P 命令硬关机复位 ACM6732 芯片. 
        /// </summary>
        public void PowerOffACM6732Debugger()
        {
            // Turning plot mode off first sends the stop sequence and waits about one second
            // before "p" goes out.
            this.CurrentPlotMode = false;
            try
            {
                if (debuggerPort != null)
                {
                    lock (debuggerPort)
                    {
                        debuggerPort.DiscardInBuffer();
                        debuggerPort.WriteLine("p");
                    }
                }
            }
            catch (Exception ex)
            {
                CloseDebuggerSerialPort();
                App.Logger.Warn(ex.Message);
            }
        }

        public void StartACM6732Debugger()
        {
            this.CurrentPlotMode = false;
            try
            {
                if (debuggerPort != null)
                {
                    lock (debuggerPort)
                    {
                        debuggerPort?.DiscardInBuffer();
                        // The start command carries I2cSpeed in decimal, for example "C 400000 62
                        // 62 62".
                        debuggerPort?.WriteLine($"C {I2cSpeed} 62 62 62");
                    }
                }
            }
            catch (Exception ex)
            {
                CloseDebuggerSerialPort();
                App.Logger.Warn(ex.Message);
            }

        }

        /// <summary>
        /// 使用 DebuggerSerial 写 I2C 数据到 ACM6732, 这个方法会立即写到 ACM6732 中. 
        /// </summary>
        /// <param name="dev_addr"></param>
        /// <param name="reg_addr"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        bool DebuggerSerialI2cWrite(byte dev_addr, byte reg_addr, byte[] buffer)
        {
            try
            {
                // Command form: device 0xD0, register 0x19, bytes {04} gives "W D0 19 04". Only a
                // trimmed reply of exactly "OK" counts as success.
                var str = new StringBuilder();
                // w DE FE 62 62 62
                str.AppendFormat("W {0:X2} {1:X2}", dev_addr, reg_addr);
                foreach (var b in buffer)
                {
                    str.AppendFormat(" {0:X2}", b);
                }

                string resp = "";
                // With no port open, resp stays empty and the write fails without an exception.
                if (debuggerPort != null)
                {
                    lock (debuggerPort)
                    {
                        debuggerPort.DiscardInBuffer();
                        debuggerPort.WriteLine(str.ToString());
                        resp = debuggerPort.ReadLine().Trim();
                    }
                }
                if (resp == "OK")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                App.Logger.Warn(ex.Message);
                // A timeout or I/O error closes the port, so later calls fail at once until the
                // debugger is reconnected.
                CloseDebuggerSerialPort();
                return false;
            }
        }

        /// <summary>
        /// 使用 DebuggerSerial 读 I2C 数据到 debugger， 这个方法会立即从导 ACM6732 中读数据.
        /// </summary>
        /// <param name="dev_addr"></param>
        /// <param name="reg_addr"></param>
        /// <param name="bytes_to_read"></param>
        /// <returns></returns>

        (bool success, byte[] data) DebuggerSerialI2cRead(byte dev_addr, byte reg_addr, ushort bytes_to_read)
        {
            try
            {
                // The length goes out in hex: 56 bytes from 0x00 on device 0xD0 gives "R D0 00
                // 38".
                var str = new StringBuilder();
                // 读取命令. R DE FC E0 E1
                str.AppendFormat("R {0:X2} {1:X2} {2:X2}", dev_addr, reg_addr, bytes_to_read);

                string resp = "";
                if (debuggerPort != null)
                {
                    lock (debuggerPort)
                    {
                        debuggerPort.DiscardInBuffer();
                        debuggerPort.WriteLine(str.ToString());
                        resp = debuggerPort.ReadLine();
                    }
                }
                // The payload must be contiguous hex digits: "OK 0AFF" gives { 0x0A, 0xFF }.
                // Convert.FromHexString throws on spaces or an odd digit count, which ends in the
                // catch and closes the port.
                if (resp.StartsWith("OK "))
                {
                    resp = resp.Substring(3).Trim();
                    byte[] data = Convert.FromHexString(resp);
                    return (true, data);
                }
                return (false, new byte[0]);
            }
            catch (Exception ex)
            {
                App.Logger.Warn(ex.Message);
                CloseDebuggerSerialPort();
                return (false, new byte[0]);
            }
        }

        public void StartCurrentPlot()
        {
            try
            {
                if (debuggerPort != null)
                {
                    lock (debuggerPort)
                    {
                        // Unlike the other commands, the input buffer is not discarded and no
                        // reply is awaited.
                        debuggerPort?.WriteLine("t");
                    }
                }
            }
            catch (Exception ex)
            {
                App.Logger.Warn(ex.Message);
                CloseDebuggerSerialPort();
            }
        }

        public void StopCurrentPlot()
        {
            try
            {
                if (debuggerPort != null)
                {
                    lock (debuggerPort)
                    {
                        // Sends "v" and sleeps one second while holding the lock, so no other
                        // exchange can start; the second discard then drops everything that
                        // arrived, reply included, so the next command's ReadLine starts from an
                        // empty buffer.
                        debuggerPort?.DiscardInBuffer();
                        debuggerPort?.WriteLine("v");
                        Thread.Sleep(1000);
                        debuggerPort?.DiscardInBuffer();
                    }
                }
            }
            catch (Exception ex)
            {
                App.Logger.Warn(ex.Message);
                CloseDebuggerSerialPort();
            }
        }
        public (bool success, byte[] data) DebuggerSerialRawRead(int bytes_to_read)
        {
            // Reads exactly bytes_to_read single bytes. With no port, the slots stay 0 and success
            // is true; a timeout returns false together with the partly filled array.
            byte[] data = new byte[bytes_to_read];
            try
            {
                for (int i = 0; i < bytes_to_read; i++)
                {
                    if (debuggerPort != null) {
                        data[i] = (byte)debuggerPort.ReadByte();
                    }
                    else
                    {
                        data[i] = 0;
                    }
                }
            }
            catch (Exception)
            {
                return (false, data);
            }
            return (true, data);
        }

        private string current_file = "new";
        public string CurrentFile
        {
            get { return current_file; }
            set { SetProperty(ref current_file, value); }
        }

        public bool modified = false;
    }
}
