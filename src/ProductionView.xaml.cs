/*
 * Connects a WPF user control to the application-wide tuning context and production view model,
 * and drives one shared burner object over the selected serial port from button handlers. Each
 * handler clears the burner's log, runs one operation (reading hardware and software versions,
 * reading or writing an I2C flash range, or burning the chip), copies the results and the log into
 * the view model, and shows a message box when the returned status string is not "OK". Before
 * writing, the user-space registers saved with the opened file are compared with the current ones,
 * and the write is abandoned on a mismatch. A value converter turns FG divider items into fraction
 * text for display.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO.Ports;
using System.Windows.Threading;

using ScottPlot;
using System.Text.Json.Nodes;
using System.Diagnostics.Metrics;
using System.Net.Http.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Net.WebSockets;
using NLog;

namespace MotorTuning
{
    /// <summary>
    /// ProductionView.xaml 的交互逻辑
    /// </summary>
    public partial class ProductionView : UserControl
    {
        /// <summary>
        /// A single instance serves every handler for the control's lifetime, so its log would
        /// carry over between operations; each handler clears it first.
        /// </summary>
        WeltevelBurner weltevelBurner = new WeltevelBurner();

        /// <summary>
        /// Constructor
        /// </summary>
        public ProductionView()
        {
            InitializeComponent();

            // Both objects are exposed through one anonymous object, so XAML binding paths must
            // start with TuningContext or ProductionViewModel.
            var context = App.TuningContext;
            var viewModel = App.ProductionViewModel;

            // Set the data context for binding.
            this.DataContext = new { TuningContext = context, ProductionViewModel = viewModel };
        }



        // Weltevel Functions

        /// <summary>
        /// Handles the click event of the 'Read Version' button for Weltevel.
        /// </summary>
        private void Read_Weltevel_Version_Click(object sender, RoutedEventArgs e)
        {
            var productionViewModel = App.ProductionViewModel;

            weltevelBurner.ClearLog();

            // The call returns a tuple of status string and version; the version is stored even
            // when the status is not "OK".
            var hwResult = weltevelBurner.GetHWVersion(productionViewModel.CurrentSelectedPort);
            var resultString = hwResult.Item1;
            productionViewModel.WeltevelHWVer = hwResult.Item2;
            if (resultString != "OK")
            {
                MessageBox.Show(resultString);
            }


            // Get Weltevel SW version.
            var swResult = weltevelBurner.GetSWVersion(productionViewModel.CurrentSelectedPort);
            // A failed hardware read does not stop the software read, so two error boxes can
            // appear in turn.
            resultString = swResult.Item1;
            productionViewModel.WeltevelSWVer = swResult.Item2;
            if (resultString != "OK")
            {
                MessageBox.Show(resultString);
            }

            // The log is read once after both exchanges, so it shows the hardware and software
            // requests together.
            productionViewModel.SerialLog = weltevelBurner.GetLog();
        }

        /// <summary>
        /// Handles the click event of the 'Read I2C' button for Weltevel.
        /// </summary>
        private void Read_Weltevel_I2c_Click(object sender, RoutedEventArgs e)
        {
            var productionViewModel = App.ProductionViewModel;
            var context = App.TuningContext;

            weltevelBurner.ClearLog();

            // The read length is the write buffer's length, so it covers the same range Write I2C
            // would write, starting at UserSpaceStartAddr; the byte casts keep only the low eight
            // bits of each value.
            var readResult = weltevelBurner.ReadI2cFlash(
                productionViewModel.CurrentSelectedPort
                , productionViewModel.DeviceAddress
                , (byte)context.UserSpaceStartAddr
                , (byte)productionViewModel.WeltevelI2cBufferWrite.Length);

            var resultString = readResult.Item1;
            productionViewModel.WeltevelI2cBufferRead = readResult.Item2;
            // The read buffer and log are stored whether or not the status is "OK".
            productionViewModel.SerialLog = weltevelBurner.GetLog();

            if (resultString != "OK")
            {
                MessageBox.Show(resultString);
            }
        }

        /// <summary>
        /// Handles the click event of the 'Write I2C' button for Weltevel.
        /// </summary>
        private void Write_Weltevel_I2c_Click(object sender, RoutedEventArgs e)
        {
            var productionViewModel = App.ProductionViewModel;
            var context = App.TuningContext;

            // Check user space registers before writing to ensure they have not changed after opening the file.
            var originalUserRegs = context.DBAll.Common.GetUserSpaceRegisters();
            // The check runs only when the opened file carried user-space registers; a null or
            // empty array skips it and the write goes ahead.
            if (originalUserRegs != null && originalUserRegs.Length != 0)
            {
                var currentUserRegs = context.GetUserSpaceRegisters();
                // SequenceEqual compares length and each element in order; any difference shows
                // both versions and both register sets as hex, and the method returns before the
                // log is cleared or anything is sent.
                if (!originalUserRegs.SequenceEqual(currentUserRegs))
                {
                    MessageBox.Show(
                        (string)Application.Current.Resources["langUserSpaceRegisterMismatch"] + System.Environment.NewLine + System.Environment.NewLine +
                        "Origin Version: " + context.DBAll.Common.DBSavedVersion + System.Environment.NewLine +
                        "Origin Registers: " + Convert.ToHexString(originalUserRegs) + System.Environment.NewLine + System.Environment.NewLine +
                        "Current Version: " + context.FullVersion + System.Environment.NewLine +
                        "Current Registers: " + Convert.ToHexString(currentUserRegs)
                        , "Error"
                        , MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            weltevelBurner.ClearLog();

            var burnerName = productionViewModel.BurnerName;
            // Unlike the read, the write returns only a status string; the burner name is passed
            // along with the buffer.
            var resultString = weltevelBurner.WriteI2cFlash(
                                    productionViewModel.CurrentSelectedPort
                                    , productionViewModel.DeviceAddress
                                    , (byte)context.UserSpaceStartAddr
                                    , productionViewModel.WeltevelI2cBufferWrite
                                    , burnerName);

            productionViewModel.SerialLog = weltevelBurner.GetLog();
            if (resultString != "OK")
            {
                MessageBox.Show(resultString);
            }
        }

        /// <summary>
        /// Handles the click event of the 'Refresh Port' button for Weltevel.
        /// </summary>
        private void RefreshPort_Click(object sender, RoutedEventArgs e)
        {
            var productionViewModel = App.ProductionViewModel;
            var context = App.TuningContext;

            productionViewModel.SerialPortList = context.GetAvailableSerialPortNames();
            // When no ports are found, the previous selection is kept; otherwise the last name is
            // chosen, so a list of COM1 and COM3 selects COM3.
            if (productionViewModel.SerialPortList.Length > 0)
            {
                productionViewModel.CurrentSelectedPort = productionViewModel.SerialPortList.Last();
            }
        }


        /// <summary>
        /// Handles the click event of the 'Burn Chip' button for Weltevel.
        /// </summary>
        private void ButtonBurn_Click(object sender, RoutedEventArgs e)
        {
            var productionViewModel = App.ProductionViewModel;

            weltevelBurner.ClearLog();

            // Burning needs only the port; its status string decides whether an error box appears.
            var resultString = weltevelBurner.BurnChip(productionViewModel.CurrentSelectedPort);

            productionViewModel.SerialLog = weltevelBurner.GetLog();
            if (resultString != "OK")
            {
                MessageBox.Show(resultString);
            }
        }
    }

    /// <summary>
    /// Converts the index of FG frequency test to the expected string.
    /// </summary>
    public class FGFrequencyConverter : IValueConverter
    {
        /// <summary>
        /// Each DIVa_bX item maps to the ratio b/a, so DIV3_4X gives "4/3"; DIV4_2X is shown
        /// reduced as "1/2". A value that is not an FgDividerItem, or an item not listed, yields an
        /// empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is FgDividerItem item)
            {
                switch (item)
                {
                    case FgDividerItem.DIV5_1X:
                        return "1/5";
                    case FgDividerItem.DIV4_1X:
                        return "1/4";
                    case FgDividerItem.DIV3_1X:
                        return "1/3";
                    case FgDividerItem.DIV5_2X:
                        return "2/5";
                    case FgDividerItem.DIV4_2X:
                        return "1/2";
                    case FgDividerItem.DIV5_3X:
                        return "3/5";
                    case FgDividerItem.DIV3_2X:
                        return "2/3";
                    case FgDividerItem.DIV4_3X:
                        return "3/4";
                    case FgDividerItem.DIV5_4X:
                        return "4/5";
                    case FgDividerItem.DIV1_1X:
                        return "1";
                    case FgDividerItem.DIV3_4X:
                        return "4/3";
                    case FgDividerItem.DIV1_2X:
                        return "2";
                    case FgDividerItem.DIV1_3X:
                        return "3";
                    case FgDividerItem.DIV1_4X:
                        return "4";
                }
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way; a binding that writes back through this converter throws.
            throw new NotSupportedException();
        }
    }
}
