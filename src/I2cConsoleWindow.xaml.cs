/*
 * Runs a console window on the shared tuning context that shows I2C traffic and executes typed
 * commands. It subscribes to the context's PropertyChanged on load and unsubscribes on close, and
 * it appends each RecentI2cLog change to the log box. Pressing Enter parses a write line (w dev
 * reg byte...) or a read line (r dev reg count), given in hex with an optional trailing # comment.
 * The command runs through the context, its results or errors are reported through AddI2cCmd, and
 * the input box is then emptied.
 */
using System;
using System.Text.RegularExpressions;

namespace MotorTuning
{
    public partial class I2cConsoleWindow
    {
        public I2cConsoleWindow()
        {
            InitializeComponent();
            var context = App.TuningContext;
            // The anonymous object exposes the context as one property named context, so binding
            // paths start from that property.
            this.DataContext = new { context };
            this.Closing += I2cConsoleWindow_Closing;
            this.Loaded += I2cConsoleWindow_Loaded;
        }

        private void I2cConsoleWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Adding the handler here and removing it in Closing ties it to the window's lifetime,
            // so the long-lived context stops calling into a closed window.
            App.TuningContext.PropertyChanged += Context_PropertyChanged;
        }

        private void I2cConsoleWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            App.TuningContext.PropertyChanged -= Context_PropertyChanged;
        }

        private void Context_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var context = App.TuningContext;

            if(e.PropertyName == nameof(context.RecentI2cLog))
            {
                // Invoke runs the append on the text box's dispatcher thread and waits for it to
                // finish, so this works whatever thread raised the event.
                i2c_log_text.Dispatcher.Invoke(() => {
                    // Each new value of RecentI2cLog goes after the earlier ones; Button_Click
                    // empties only the box, not the context.
                    i2c_log_text.AppendText(context.RecentI2cLog);
                    i2c_log_text.ScrollToEnd();
                });
            }
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            i2c_log_text.Clear();
        }

        private void TextBox_KeyEnterUpdate(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Update the source of the textbox manually
                System.Windows.Controls.TextBox textBox = (System.Windows.Controls.TextBox)sender;
                // Enter pushes the typed text to the bound source at once; if the box has no Text
                // binding, expression is null and nothing happens.
                var expression = System.Windows.Data.BindingOperations.GetBindingExpression(textBox, System.Windows.Controls.TextBox.TextProperty);
                expression?.UpdateSource();
            }
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter) {
                var context = App.TuningContext;
                
                var text = i2c_cmd_input.Text;

                Match match;

                // The write form is w, then device, register and one or more data bytes, each one
                // or two hex digits. For "w 50 10 01 2 # x", group 2 is "50", group 3 is "10" and
                // group 4 is " 01 2", which gives data bytes 0x01 and 0x02.
                match = Regex.Match(text, @"^\s*([wW])\s+([0-9a-fA-F]{1,2})\s+([0-9a-fA-F]{1,2})((?:\s+[0-9a-fA-F]{1,2})+)\s*(\#.*){0,1}$");
                if (match.Success) { 

                    var dev_addr = Byte.Parse(match.Groups[2].Value.Trim(), System.Globalization.NumberStyles.HexNumber);
                    var i2c_reg = Byte.Parse(match.Groups[3].Value.Trim(), System.Globalization.NumberStyles.HexNumber);
                    var data = match.Groups[4].Value.Trim();



                    String[] sArrays = data.Split([' '], StringSplitOptions.RemoveEmptyEntries);
                    int sLength = sArrays.Length;
                    Byte[] bArrays = new Byte[sLength];
                    for (int k = 0; k < sLength; k++)
                    {
                        bArrays[k] = Byte.Parse(sArrays[k], System.Globalization.NumberStyles.HexNumber);
                    }

                    // The parsed device address appears only in this log line; WriteI2C gets only
                    // the register and data, and the line names context.device_address instead.
                    context.AddI2cCmd(Environment.NewLine+ $"# Note: Device Address {dev_addr:x2} temporaily ignored. use {context.device_address:x2} instead");
                    context.WriteI2C(i2c_reg, bArrays);
                    

                }
                else
                {

                    // The read form is r, device, register and byte count, all in hex, so "r 50 10
                    // 10" reads 16 bytes from register 0x10 of device 0x50. A line that matches
                    // neither form, such as a write with no data bytes or a three-digit value,
                    // ends at Invalid Command.
                    match = Regex.Match(text, @"^\s*([rR])\s+([0-9a-fA-F]{1,2})\s+([0-9a-fA-F]{1,2})\s+([0-9a-fA-F]{1,2})\s*(\#.*){0,1}$");
                    if (match.Success)
                    {

                        var dev_addr = Byte.Parse(match.Groups[2].Value.Trim(), System.Globalization.NumberStyles.HexNumber);
                        var i2c_reg = Byte.Parse(match.Groups[3].Value.Trim(), System.Globalization.NumberStyles.HexNumber);
                        var bytes_to_read = UInt16.Parse(match.Groups[4].Value.Trim(), System.Globalization.NumberStyles.HexNumber);                      

                        var (result, buffer) = context.ReadI2CWithDeviceAddress(dev_addr, i2c_reg, bytes_to_read);
                        if (result)
                        { // only if the result is true,  append the log to recentI2cLog 
                            var resultString = "";
                            for (int i = 0; i < buffer.Length; i++)
                            {
                                // Each byte becomes two lowercase hex digits and a space, so
                                // {0x12, 0xAB} gives "12 ab ".
                                resultString += $"{buffer[i]:x2} ";
                            }
                            context.AddI2cCmd(Environment.NewLine + "# result = " + resultString);
                        }
                        else
                        {
                            context.AddI2cCmd(Environment.NewLine + "# error = I2C Read Failure");
                        }
                    }
                    else
                    {
                        context.AddI2cCmd(Environment.NewLine + "# Invalid Command");
                    }
                }
                // The box is cleared after every Enter, whether the command ran, failed or was
                // rejected.
                i2c_cmd_input.Text = "";
            }          
        }
    }
}
