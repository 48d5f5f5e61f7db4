/*
 * Exposes production-screen state: version strings, serial port list and selection, a serial log,
 * a read buffer, and values derived from the shared App.TuningContext. The constructor subscribes
 * to the context's PropertyChanged, and the handler re-raises notifications for derived properties
 * when Register or CurrentFile changes. Derived properties read the context on every get instead
 * of caching.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace MotorTuning
{
    internal class ProductionViewModel : BaseViewModel
    {
        string weltevel_hw_ver = "";
        string weltevel_sw_ver = "";
        byte[] weltevelI2cBufferRead = [];
        string[] serial_port_list = [];
        string current_selected_port = "";
        string serial_log = "";

        public ProductionViewModel()
        {
            // Needed because the computed properties below have no backing fields, so bindings
            // refresh only when this handler re-raises their names.
            App.TuningContext.PropertyChanged += Context_PropertyChanged;
        }

        private void Context_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Register and CurrentFile map to derived values here; other context changes are
            // ignored.
            if (e.PropertyName == nameof(TuningContext.Register)) {
                OnPropertyChanged(nameof(WeltevelI2cBufferWrite));
                OnPropertyChanged(nameof(WeltevelI2cBufferCRC));
            }
            else if (e.PropertyName == nameof(TuningContext.CurrentFile)) {
                OnPropertyChanged(nameof(BurnerName));
            }
        }

        public string WeltevelHWVer
        {
            get => weltevel_hw_ver;
            set => SetProperty(ref weltevel_hw_ver, value);
        }

        public string WeltevelSWVer
        {
            get => weltevel_sw_ver;
            set => SetProperty(ref weltevel_sw_ver, value);
        }

        public byte[] WeltevelI2cBufferRead
        {
            get => weltevelI2cBufferRead;
            set => SetProperty(ref weltevelI2cBufferRead, value);
        }

        public byte[] WeltevelI2cBufferWrite
        {
            get
            {
                TuningContext context = App.TuningContext;

                // The range end is exclusive, so with UserSpaceStartAddr 16 and UserSpaceLength 4,
                // bytes 16 to 19 are copied into a new array and Register is left untouched.
                byte[] buffer = context.Register[context.UserSpaceStartAddr..(context.UserSpaceStartAddr + context.UserSpaceLength)];
                byte checksum = CRC8CCITT.Calculate(buffer);

                // One byte longer than the slice so the CRC can be appended: 4 data bytes become a
                // 5-byte buffer with the checksum last.
                byte[] writeBuffer = new byte[buffer.Length + 1];
                buffer.CopyTo(writeBuffer, 0);
                writeBuffer[^1] = checksum;

                return writeBuffer;
            }

        }

        /// <summary>
        /// Must slice the same range as WeltevelI2cBufferWrite so the shown CRC matches the byte
        /// appended there.
        /// </summary>
        public byte WeltevelI2cBufferCRC
        {
            get
            {
                TuningContext context = App.TuningContext;
                byte[] buffer = context.Register[context.UserSpaceStartAddr..(context.UserSpaceStartAddr + context.UserSpaceLength)];
                return CRC8CCITT.Calculate(buffer);
            }
        }
        
        public string[] SerialPortList{ 
            get => serial_port_list;
            set => SetProperty(ref serial_port_list, value);
        }

        public string CurrentSelectedPort {
            get => current_selected_port;
            set => SetProperty(ref current_selected_port, value);
        }

        public string SerialLog
        {
            get => serial_log;
            set => SetProperty(ref serial_log, value);
        }

        /// <summary>
        /// Read straight from the context, so no change notification is raised for it.
        /// </summary>
        public byte DeviceAddress => App.TuningContext.device_address;

        public string BurnerName
        {
            get 
            {
                // GetFileNameWithoutExtension returns null only for a null path, and "new" marks
                // an unsaved file; both show "unnamed", while "motor.cfg" shows "motor".
                string? file = Path.GetFileNameWithoutExtension(App.TuningContext.CurrentFile);
                if(file == null || App.TuningContext.CurrentFile == "new")
                    return "unnamed";
                return file;
            }
        }
    }
}
