/*
 * Runs the chip-level actions of the system integration page: reading and flushing the register
 * image, exporting it to a file, opening one manual I2C window, checking the chip's CRC fault
 * flags, and burning either the trim space or the user space into non-volatile memory. All
 * hardware access goes through the shared App.TuningContext, whose Register array is the local
 * register image. Both burn paths run the same sequence: enter engineering mode, write the data
 * and its CRC8 byte, trigger the write through register 0x18, poll register 0x19 until the busy
 * bit clears, request a refresh and poll again, then read the fault bits of register 0x11.
 * ChipCRCState and UserCRC raise PropertyChanged so the page can show CRC results.
 */
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO.Ports;
using System.IO;
using NLog;

namespace MotorTuning
{
    /// <summary>
    /// SystemIntegrationView.xaml 的交互逻辑
    /// </summary>
    public partial class SystemIntegrationView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Caps the status polls that wait for a write to finish; each poll follows a 200 ms pause,
        /// so a timeout is reported after about 2 seconds.
        /// </summary>
        private const int MTP_WRITE_READ_TIMES = 10;
                      // 値 1 ：MTP write active
                      // 値 0 ：MTP write end
        private const int MTP_REFRESH_READ_TIMES = 10;
                       // 値 1 ：Fresh active
                       // 値 0 ：Fresh end
        private ManualI2CWindow manualI2cWindow;
        /// <summary>
        /// Starts as "Unknown" and is replaced by CheckCRC_Click with either both flag states or a
        /// read error, each stamped with the local time.
        /// </summary>
        private string chipCRCState;
        /// <summary>
        /// Holds display text for the chip's user CRC byte, which CheckChipCRC fills from register
        /// 0x45.
        /// </summary>
        private string userCRC;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the text is unchanged.
        /// </summary>
        public string ChipCRCState { get { return chipCRCState; } set { chipCRCState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ChipCRCState"));
            } }
        public string UserCRC
        {
            get { return userCRC; }
            set
            {
                userCRC = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserCRC"));
            }
        }
        private WeltevelBurner weltevelBurner = new WeltevelBurner();
        readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These are static, so every instance of the view shares one object per command. The
        /// CanExecute handlers in this class set CanExecute to true unconditionally, so this code
        /// never disables a command.
        /// </summary>
        public static RoutedCommand ReadRegsFromChipCmd = new RoutedCommand();
        public static RoutedCommand FlushRegsToChipCmd = new RoutedCommand();
        public static RoutedCommand ManualI2CCmd = new RoutedCommand();
        public static RoutedCommand ProgramToEfuseCmd = new RoutedCommand();
        public static RoutedCommand ExportRegisterCmd = new RoutedCommand();

        public SystemIntegrationView()
        {
            InitializeComponent();
            // The anonymous object exposes the tuning context, the shared view model and this view
            // under the names Tuning, SystemIntegration and View. Because the view is one of its
            // members, ChipCRCState and UserCRC can be bound through View.
            base.DataContext = new { Tuning = App.TuningContext, SystemIntegration = App.SystemIntegrationViewModel, View = this };
            // These assignments set the backing fields directly, so no change notification is
            // raised for the initial values.
            userCRC = "";
            chipCRCState = "Unknown";
        }
        /// <summary>
        /// When Enter is pressed, the box's text is pushed to its binding source at once instead of
        /// waiting for the binding's own update trigger. A TextBox with no Text binding is left
        /// untouched.
        /// </summary>
        void TextBox_KeyEnterUpdate(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var txtBox = (TextBox)sender;
                var prop = TextBox.TextProperty;
                var binding = BindingOperations.GetBindingExpression(txtBox, prop);
                if (binding != null) { binding.UpdateSource(); }
            }
        }
        private void CheckCRC_Click(object sender, RoutedEventArgs e)
        {
            // CheckChipCRC also refreshes UserCRC while it runs.
            var result = CheckChipCRC();  //true = ERR
            if (result.success)
            {
                String crc1State = result.crc1err ? "ERR" : "OK";
                String crc2State = result.crc2err ? "ERR" : "OK";
                // For example, when only the bit 3 fault is set, the text reads "CRC1: OK    CRC2:
                // ERR (" followed by the current time and ")".
                ChipCRCState = $"CRC1: {crc1State}    CRC2: {crc2State} ({DateTime.Now})";
            }
            else
            {
                ChipCRCState = $"Read Error ({DateTime.Now})";
            }
        }

        private void ExportRegister_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// A name ending in .c, compared case-insensitively, produces C source built from a
        /// template. Any other name produces the config format. Every exception, including a
        /// missing template file, is shown in a message box and nothing is written.
        /// </summary>
        private void ExportRegister_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var tuningContext = App.TuningContext;

            try
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "Cfg Files(*.cfg)|*.cfg|C Source Files(*.c)|*.c";
                sfd.FileName = "export"; // 默认文件名
                sfd.DefaultExt = "c"; // 默认后缀
                sfd.AddExtension = true; // 是否自动在文件名中添加后缀
                // Cancelling the dialog leaves without exporting or showing any message.
                if (sfd.ShowDialog() != true)
                {
                    return;
                }
                String content;
                if (sfd.FileName.EndsWith(".c", StringComparison.CurrentCultureIgnoreCase))
                {
                    content = tuningContext.ExportRegister(ExportFormat.CFormat);
                    // The template is read from export.c.template in the application's base
                    // directory. Its placeholder is replaced by the register text from the
                    // C-format export.
                    var cFileTemplate = File.ReadAllText(Path.Combine(Path.GetDirectoryName(AppContext.BaseDirectory) ?? "", "export.c.template"));
                    content = cFileTemplate.Replace("$$$REGISTERS_ARRAY$$$", content);
                }
                else
                {
                    content = tuningContext.ExportRegister(ExportFormat.Config);
                }
                File.WriteAllText(sfd.FileName, content);
                MessageBox.Show("Export Successfully.");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        private void ProgramToEfuse_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Burns the 17 trim bytes at 0x60 together with their CRC. Every failed read or timeout
        /// shows a message and returns. Unlike ProgramToEfuse_Executed, this method does not save
        /// or restore register 2.
        /// </summary>
        private void ProgramToTrimSpace(object sender, ExecutedRoutedEventArgs e)
        {
            var tuningContext = App.TuningContext;
            bool success = false;

            tuningContext.EnterEngineerMode(true);  //开启MTP编程必须先进入Engineering Mode

            //USER_SPACE 40 -> 104           // 64 Bytes
            //DEVICE_STATUS 105 -> 112       // 8 Bytes
            //CRC_USER_TRIM_SPACE 113        // 1Byte 只能用UI的进行调整， 这个寄存器仅仅用于MTP program / EFUSE / EEPROM
            //DEVICE_CONFIG 114-126          // 12Byte

            // Trim Space Program
            tuningContext.WriteI2C(0x19, new byte[] { 0x04 });

            // Reads 0x11 (17) bytes, addresses 0x60 to 0x70. The CRC8 of these bytes is written to
            // 0x71, the register right after the block (0x60 + 0x11).
            var (success1, data1) = tuningContext.ReadI2C(0x60, 0x11);
            if (!success1)
            {
                MessageBox.Show("Read Trim Space Data error.");
                return;
            }

            // Copies the bytes just read into the cached register image, so the cache matches the
            // chip for this range.
            Array.Copy(data1, 0, tuningContext.Register, 0x60 , data1.Length);
            for (int i = 0; i < (data1.Length); i++)
            {
                data1[i] = tuningContext.Register[0x60 + i];
            }

            // Calu EFUSE CRC
            var CRC = CRC8CCITT.Calculate(data1);

            // Set CRC value
            tuningContext.WriteI2C(0x71, new byte[] { CRC });

            // 关键步骤：擦除 MTP 之前重制 MTP Engine
            tuningContext.WriteI2C(0x81, new byte[] { 0x01 });
            // Both 0x81 and 0x97 receive 0x01 before the write is triggered through 0x18.
            tuningContext.WriteI2C(0x97, new byte[] { 0x01 });

            //[0x0018 MTP_CONTROL] BlockWrite = [CA]  
            tuningContext.WriteI2C(0x18, new byte[] { 0xCA, 0x01});
            // Gives the chip 50 ms after the trigger; the poll loop then adds 200 ms before each
            // read.
            Thread.Sleep(50);
            //2. 获取用户设定的参数
            //3. 将这些参数依次写入Register里面（按照从低字节到高字节
            //4. 此时还需要加入一个额外的字节， 用来储存CRC值, 
            //5. 输入触发烧录的指令

            //6. Check MTP_WRITE bit 查看写入进度是否完成
            {
                // repeat is declared outside the loop so its final value separates the two
                // outcomes: a break leaves it below the limit, and running out of tries leaves it
                // equal to the limit.
                int repeat = 0;
                for (repeat = 0; repeat < MTP_WRITE_READ_TIMES; repeat++)
                {
                    Thread.Sleep(200);
                    var (success2, data2) = tuningContext.ReadI2C(0x19, 1);
                    success = success2;
                    if (success)
                    {
                        // Bit 0 still set means the write is in progress and the loop polls again.
                        // For example, a bit that clears on the third read breaks with repeat = 2.
                        var result1 = (data2[0] & 0x0001) == 0;
                        if(result1 == false)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        // A failed status read ends the burn at once; it is not counted as another
                        // try.
                        MessageBox.Show("Read MTP_WRITE Error (Trim Burn).");
                        return;
                    }
                }

                // Reached with repeat equal to 10 only when bit 0 stayed set on all ten reads.
                if (repeat >= MTP_WRITE_READ_TIMES)
                {
                    MessageBox.Show("Program to EEPROM Timeout.(Trim Burn)");
                    return;
                }
            }

            //7. Fresh MTP 开始校验并自动刷新Chip的Register [0x0019 MTP_REFRESH] BlockRead = [02]
            tuningContext.WriteI2C(0x19, new byte[] { 0x02 });

            {
                int repeat =0;
                for (repeat = 0; repeat < MTP_REFRESH_READ_TIMES; repeat++)
                {
                    // Refresh completion is signalled by bit 1 (0x02) of register 0x19 clearing,
                    // polled every 100 ms.
                    Thread.Sleep(100);
                    var (success2, data2) = tuningContext.ReadI2C(0x19, 1);
                    success = success2;
                    if (success)
                    {
                        var result1 = (data2[0] & 0x02) == 0;
                        if (result1 == false)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Read MTP_REFRESH Error.(Trim)"); return;
                    }
                }

                if (repeat >= MTP_REFRESH_READ_TIMES)
                {
                    MessageBox.Show("Verifing to EEPROM Timeout.(Trim)");
                    return;
                }
            }
            //8. 查看Bit3 CRC Fault标志位
            {
                // Register 0x11 holds the fault flags. The trim burn checks bit 3 (0x08), which
                // CheckChipCRC reports as crc2err; the user-space burn checks bit 2 instead.
                var (success2, data2) = tuningContext.ReadI2C(0x11, 1);
                success = success2;
                if (success)
                {
                    var result1 = (data2[0] & 0x08) != 0x00;
                    if (result1)
                    {
                        MessageBox.Show($"Verifing EEPROM CRC Failed. (Calculated: 0x{CRC:X2})(Trim)");
                        return;
                    }
                    else
                    {
                        // The message box is modal, so the method returns only after the user
                        // dismisses it.
                        MessageBox.Show($"Program to EEPROM Successfully (Trim). CRC OK (0x{CRC:X2}){Environment.NewLine}{Environment.NewLine}Note: Before doing the next MTP write, please Power Off first.");
                    }
                }
                else
                {
                   MessageBox.Show("Read CRC Fault Error.(Trim)");
                    return;
                }
            }
        }

        /// <summary>
        /// Starts the chip's CRC calculation with the same 0x06 write to 0x19 that the user-space
        /// burn uses for verification. It then waits for bit 1 to clear and reads both fault flags.
        /// Success in the tuple means only that the refresh and the flag read worked.
        /// </summary>
        private (bool success, bool crc1err, bool crc2err) CheckChipCRC()
        {
            bool success = false;
            bool crc1err = false;
            bool crc2err = false;
            var tuningContext = App.TuningContext;
            //0x19(MTP_REFRESH) = (bit1 = 0’b1) CRC2 Start Calculation
            tuningContext.WriteI2C(0x19, new byte[] { 0x06 });
            {
                // The same break-versus-exhaustion test on repeat as in the burn methods decides
                // between a result and a timeout.
                int repeat;
                for (repeat = 0; repeat < MTP_REFRESH_READ_TIMES; repeat++)
                {
                    Thread.Sleep(100);
                    var (success2, data2) = tuningContext.ReadI2C(0x19, 1);
                    success = success2;
                    if (success)
                    {
                        var result1 = (data2[0] & 0x02) == 0;
                        if (result1 == false)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        // Failures here are logged instead of shown. The all-false tuple makes
                        // CheckCRC_Click display a read error.
                        App.Logger.Error("Read MTP_REFRESH Error.");
                        return (false, false, false);
                    }
                }

                if (repeat >= MTP_REFRESH_READ_TIMES)
                {
                    App.Logger.Error("Verifing to EEPROM Timeout.");
                    return (false, false, false);
                }
            }
            //8. 查看Bit2 CRC Fault 和 Bit 3 User CRC Fault 标志位
            {
                var (success2, data2) = tuningContext.ReadI2C(0x11, 1);
                success = success2;
                if (success)
                {
                    // Bit 2 maps to crc1err and bit 3 to crc2err; a set bit means the chip reports
                    // a fault.
                    crc1err = (data2[0] & 0x04) != 0;
                    crc2err = (data2[0] & 0x08) != 0;
                }
                else
                {
                    App.Logger.Error("Read CRC Fault Error.");
                    return (false, false, false);
                }
            }

            {
                // A failed read of 0x45 only changes the UserCRC text; the method still returns
                // success with the flags already read.
                var (success2, data2) = tuningContext.ReadI2C(0x45, 1);
                success = success2;
                if (success)
                {
                    // For example, a byte of 0x3C shows as "Chip User CRC: 0x3C".
                    UserCRC = string.Format("Chip User CRC: 0x{0:X2}", data2[0]);
                }
                else
                {
                    UserCRC = "Chip User CRC: (null)";
                }
            }
            return (true, crc1err, crc2err);
        }

        /// <summary>
        /// User-space burn. Register 2 is captured before engineering mode is entered, and the
        /// finally block writes it back on every exit, including the early returns after a failed
        /// read, write or timeout and any exception.
        /// </summary>
        private void ProgramToEfuse_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var tuningContext = App.TuningContext;

            // This value comes from the cached register image, not from a chip read, so the
            // finally block restores whatever the cache held at this moment.
            byte oldEngineerMode = tuningContext.Register[2];

            try
            {
                tuningContext.EnterEngineerMode(true);  //开启MTP编程必须先进入Engineering Mode
                // Register 2 is set to 0x81 right after engineering mode is entered, followed by a
                // 250 ms pause before any user-space data is written.
                tuningContext.WriteI2C(2, new byte[] { 0x81 });
                Thread.Sleep(250);  //等待进入Fresh Load是完成

                //USER_SPACE 40 -> 104           // 64 Bytes
                //DEVICE_STATUS 105 -> 112       // 8 Bytes
                //CRC_USER_TRIM_SPACE 113        // 1Byte 只能用UI的进行调整， 这个寄存器仅仅用于MTP program / EFUSE / EEPROM 
                //DEVICE_CONFIG 114-126          // 12Byte 

                //由于User Config Defines 太数量太多， User Config可以在最后添加一个CRC码

                tuningContext.WriteI2C(0x19, new byte[] { 0x04 });

                bool written = false;
                bool success = false;
                int repeat = 0;

                // A range over an array yields a new array, so Items is a snapshot of the user
                // space. If the start or length falls outside Register, this throws, and the
                // finally block still runs.
                var Items = tuningContext.Register[tuningContext.UserSpaceStartAddr..(tuningContext.UserSpaceStartAddr + tuningContext.UserSpaceLength)];

                // The same Items snapshot feeds the CRC, the log line and the chunked writes, so
                // all three agree.
                var CRC = CRC8CCITT.Calculate(Items);
                // The log entry lists the bytes as space-separated hex pairs followed by the CRC,
                // such as "0A 1B ... (CRC = 0x5E)".
                App.Logger.Info("ProgramToEfuse: " + BitConverter.ToString(Items).Replace("-", " ") + $" (CRC = 0x{CRC:X2})");

                {
                    int step = 8; // 每次写8字节
                    // Writes 8-byte chunks at rising addresses; a length of 20 would give chunks
                    // of 8, 8 and 4. Start address plus offset is cast to byte, so the user space
                    // must end below 0x100. A chunk that fails stops the burn before it is
                    // triggered.
                    for (int i = 0; i < Items.Length; i += step)
                    {
                        int start = i;
                        int end = i + step;
                        if (end > Items.Length) end = Items.Length;
                        // 写入地址递增
                        written = tuningContext.WriteI2C((byte)(tuningContext.UserSpaceStartAddr + start), Items[start..end]);
                        if (!written)
                        {
                            MessageBox.Show("Write User Space Error.");
                            return;
                        }
                    }
                }

                // The CRC byte goes to the first register after the user space.
                int userCRCRegisterAddr = tuningContext.UserSpaceStartAddr + tuningContext.UserSpaceLength;
                // For example, a start of 0x28 with a length of 0x40 puts the CRC at 0x68. The
                // byte cast keeps only the low eight bits of the sum.
                tuningContext.WriteI2C((byte)userCRCRegisterAddr, new byte[] { CRC }); //After the User_Space

                //2. 获取用户设定的参数
                tuningContext.WriteI2C(0x81, new byte[] { 0 });    // VTG_TRIM_SPACE Setting [VT_G_TRIM_USER] = 0
                //3. 将这些参数依次写入Register里面（按照从低字节到高字节
                //4. 此时还需要加入一个额外的字节， 用来储存CRC值, 
                //5. 输入触发烧录的指令
                //0x18(MTP_CONTROL) = 0x CA 01  (Activate write access 0xCA , Activate center(scopped)load 0x01 )
                tuningContext.WriteI2C(0x18, new byte[] { 0xCA, 0x01 });
                // Waits 20 ms after the trigger; each poll below then adds 200 ms.
                Thread.Sleep(20);

                {
                    // repeat is reset here and reused for both poll loops. The completion test on
                    // bit 0 matches the trim burn.
                    for (repeat = 0; repeat < MTP_WRITE_READ_TIMES; repeat++)
                    {
                        Thread.Sleep(200);
                        var (success2, data2) = tuningContext.ReadI2C(0x19, 1);
                        success = success2;
                        if (success)
                        {
                            var result1 = (data2[0] & 0x01) == 0;
                            if (result1 == false)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Read MTP_WRITE Error.");
                            return;
                        }
                    }

                    // Timing out here skips verification entirely; the finally block still
                    // restores register 2.
                    if (repeat >= MTP_WRITE_READ_TIMES)
                    {
                        MessageBox.Show("Program to EEPROM Timeout.");
                        return;
                    }
                }

                // Leaves a 20 ms gap between the end of the write and the verification request.
                Thread.Sleep(20);  //等待进入Verification

                //0x19(MTP_REFRESH) = (bit2 = 0b1) Memory Verification  [Fresh bit] Define whether to refresh registers from MTP NVR registers.
                tuningContext.WriteI2C(0x19, new byte[] { 0x06 });
                {
                    // Verification is finished when bit 1 (0x02) of register 0x19 reads zero.
                    for (repeat = 0; repeat < MTP_REFRESH_READ_TIMES; repeat++)
                    {
                        Thread.Sleep(100);
                        var (success2, data2) = tuningContext.ReadI2C(0x19, 1);
                        success = success2;
                        if (success)
                        {
                            var result1 = (data2[0] & 0x02) == 0;
                            if (result1 == false)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Read MTP_REFRESH Error."); return;
                        }
                    }

                    if (repeat >= MTP_REFRESH_READ_TIMES)
                    {
                        MessageBox.Show("Verifing to EEPROM Timeout.");
                        return;
                    }
                }
                //8. 查看Bit2 CRC Fault 标志位
                {
                    var (success2, data2) = tuningContext.ReadI2C(0x11, 1);
                    success = success2;
                    if (success)
                    {
                        // Only bit 2 is checked here, the flag CheckChipCRC reports as crc1err.
                        var result1 = (data2[0] & 0x04) != 0x00;
                        if (result1)
                        {
                            MessageBox.Show($"Verifing EEPROM CRC Failed. (Calculated: 0x{CRC:X2})");
                            return;
                        }
                        else
                        {
                            MessageBox.Show($"Program to EEPROM Successfully. CRC OK (0x{CRC:X2}){Environment.NewLine}{Environment.NewLine}Note: Before doing the next MTP write, please Power Off first.");
                        }
                    }
                    else
                    {
                        MessageBox.Show("Read CRC Fault Error.");
                        return;
                    }
                }
            }
            finally
            {
                // Because the message boxes above are modal, this restore runs only after the last
                // message has been dismissed, including the success message.
                tuningContext.WriteI2C(2, new byte[] { oldEngineerMode } );
            }
        }

        private void ManualI2CCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Keeps at most one manual I2C window. A second command restores the window if it is
        /// minimized and brings it to the front instead of opening another.
        /// </summary>
        private void ManualI2CCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (manualI2cWindow == null)
            {
                // Create and show the new window
                manualI2cWindow = new ManualI2CWindow();
                // Subscribing to Closing lets the reference be cleared, so the next command after
                // the window closes creates a fresh one.
                manualI2cWindow.Closing += ManualI2cWindow_Closing;
                manualI2cWindow.Show();
            }
            else
            {
                // If the window is already open, bring it to the front
                if (manualI2cWindow.WindowState == WindowState.Minimized)
                {
                    manualI2cWindow.WindowState = WindowState.Normal; // Restore if minimized
                }
                manualI2cWindow.Activate();
            }
        }

        private void ManualI2cWindow_Closing(object sender, CancelEventArgs e)
        {
            // Set the reference to null when the window is closed
            manualI2cWindow = null;
        }

        private void ReadRegsFromChip_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ReadRegsFromChip_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // ReadAllChipRegs reports success as a bool, which is shown as either "Read Done." or
            // "Read Error.".
            var result = App.TuningContext.ReadAllChipRegs();
            MessageBox.Show(result ? "Read Done." : "Read Error.");
        }

        private void FlushRegsToChip_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void FlushRegsToChip_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // FlushRegisterToChip reports success as a bool, which is shown as either "Flush
            // Done." or "Flush Error.".
            var result = App.TuningContext.FlushRegisterToChip();
            MessageBox.Show(result ? "Flush Done." : "Flush Error.");
        }
    }
}
