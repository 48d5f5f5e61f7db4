/*
 * Holds the text state for a manual I2C script panel: the script the user enters, the result text,
 * and a fixed help text built once in the constructor that describes the script syntax.
 */
using System;
using System.Linq;

namespace MotorTuning
{
    internal class ManualI2CViewModel : BaseViewModel
    {
        string _BulkI2CCommands = "";
        public string BulkI2cCommands {
            get => _BulkI2CCommands; 
            set
            {
                SetProperty(ref _BulkI2CCommands, value);
            }        
        }

        string _BulkI2cResult = "";
        public string BulkI2cResult { 
            get => _BulkI2cResult;  
            set
            {
                SetProperty(ref _BulkI2cResult, value);
            }
        }


        public string I2cComments { get; }

        public ManualI2CViewModel()
        {
            // The help lines are joined with the platform newline so they display as separate
            // lines; the examples describe 'w address register data…', 'r address register count'
            // and 'd milliseconds' commands.
            I2cComments = string.Join(Environment.NewLine,
                  "Manual I2C is used to manually write / read current register value:",
                "",
                "1.Manual type script->Run.",
                "# 'w' -> write I2C; 'r' -> read I2C; '#'-> comment. Ex:",
                "  w 58 00 00     # '58' is device I2C address, switch Page to '00'.",
                "  w 58 0f d0     # write 'd0' to Page '00' Register '0f'.",
                "  w 58 0f d0 cf  # bulk write 'd0 cf' to Register starting at '0f' ('cf' to Register '10')",
                "  r 58 0f 02     # read 2 bytes from Register starting at '0f'",
                "  d 10           # delay 10ms (in decimal)",
                "",
                "2.Open.cfg file->Run."
          );
        }
    }
}
