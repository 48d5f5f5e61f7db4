/*
 * Lets the user load or type a script of I2C commands and run it line by line against the device
 * through App.TuningContext, appending each executed line and its outcome to the view model's
 * result text. RunCmd_Executed splits the script into lines and hands them to BulkRunThread on a
 * new thread, and RunCmd_CanExecute keeps Run disabled while that thread is alive. The script
 * knows write (w), read (r), continuation write (>) and delay (d) lines and stops at the first
 * failed read or write.
 */
using CommunityToolkit.Mvvm.Input;
using NLog.Targets;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MotorTuning;
using System.IO;
using Microsoft.Win32;
using NLog;
using System.Text.RegularExpressions;

namespace MotorTuning
{
	/// <summary>
	/// Interaction logic for ManualI2CWindow.xaml
	/// </summary>
	public partial class ManualI2CWindow : Window
	{
		public static RoutedCommand OpenCfgCmd = new RoutedCommand();
		public static RoutedCommand RunCmd = new RoutedCommand();

		public ManualI2CWindow()
        {
			InitializeComponent();
			ManualI2CViewModel model = App.ManualI2CViewModel;
			TuningContext context = App.TuningContext;
			DataContext = new
			{
				model,
				context
			};
		}

		private void OpenCfgCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void OpenCfgCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ManualI2CViewModel model = App.ManualI2CViewModel;
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Text Files|*.txt;*.cfg|All Files|*.*";
			openFileDialog.ValidateNames = true;
			openFileDialog.CheckPathExists = true;
			openFileDialog.CheckFileExists = true;
			if (openFileDialog.ShowDialog() == true)
			{
				String path_name = openFileDialog.FileName;
				StringBuilder stringBuilder = new StringBuilder();
				using StreamReader sr = new StreamReader(path_name);
				string? line;
				while ((line = sr.ReadLine()) != null)
				{
					// Each line, the last included, is rejoined with Environment.NewLine, so the
					// loaded text replaces the script and ends with a line break.
					stringBuilder.Append(line + System.Environment.NewLine);
				}
				model.BulkI2cCommands = stringBuilder.ToString();
			}
		}

		/// <summary>
		/// The script that is running, if any; Run is disabled until it has finished.
		/// </summary>
		Thread? runThread;

		private void RunCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = runThread == null || !runThread.IsAlive;
		}

		private void BulkRunThread(object? param)
		{
			TuningContext context = App.TuningContext;
			ManualI2CViewModel model = App.ManualI2CViewModel;
			// param is the array of script lines from RunCmd_Executed; a null param runs nothing.
			if (param == null)
				return;

			string[] commands = (string[])param;
			// Remembered from the last w line, these give the device and the next offset for >
			// lines; both are 0 before any write.
			byte current_address = 0;
			byte current_length = 0;
			for (int i = 0; i < commands.Length; i++)
			{
				bool bError = false;
				string cmd = commands[i].Trim();
				string result = "";
				Match match;
				// Form: w DEV OFF B1 [B2 ...] [#comment], each field one or two hex digits, with
				// at least one data byte.
				if ((match = Regex.Match(cmd, @"^\s*([wW])\s+([0-9a-fA-F]{1,2})\s+([0-9a-fA-F]{1,2})((?:\s+[0-9a-fA-F]{1,2})+)\s*(\#.*){0,1}$")).Success)
				{
					byte device = byte.Parse(match.Groups[2].Value.Trim(), System.Globalization.NumberStyles.HexNumber);
					byte offset = byte.Parse(match.Groups[3].Value.Trim(), System.Globalization.NumberStyles.HexNumber);
					String bytesCSV = match.Groups[4].Value.Trim();
					String[] bytesStr = bytesCSV.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					int blength = bytesStr.Length;
					byte[] bytes = new byte[blength];
					for (int j = 0; j < blength; j++)
					{
						bytes[j] = byte.Parse(bytesStr[j], System.Globalization.NumberStyles.HexNumber);
					}
					bool res = context.WriteI2CWithDeviceAddress(device, offset, bytes);
					// Next offset after the written bytes, cast to byte: "w 5a 10 01 02 03" writes
					// three bytes at 0x10 and leaves 0x13 for a following > line; sums past 0xFF
					// wrap.
					current_length = (byte)(offset + blength);
					current_address = device;
					result = "result = " + (res ? "I2C Write Successful" : "I2C Write Failure");
					if (res == false)
					{
						bError = true;
					}
				}
				else if ((match = Regex.Match(cmd, @"^\s*([rR])\s+([0-9a-fA-F]{1,2})\s+([0-9a-fA-F]{1,2})\s+([0-9a-fA-F]+)\s*(\#.*){0,1}$")).Success)
				{
					byte device = byte.Parse(match.Groups[2].Value.Trim(), System.Globalization.NumberStyles.HexNumber);
					byte offset = byte.Parse(match.Groups[3].Value.Trim(), System.Globalization.NumberStyles.HexNumber);
					// Form: r DEV OFF LEN with LEN in hex of any length, so "r 5a 00 10" reads 16
					// bytes, printed as two-digit lowercase hex.
					uint rlength = uint.Parse(match.Groups[4].Value.Trim(), System.Globalization.NumberStyles.HexNumber);
					var (lres, bytes) = context.ReadI2CWithDeviceAddress(device, offset, rlength);
					if (lres == true)
					{
						String sbytes = "";
						for (int j = 0; j < bytes.Length; j++)
						{
							sbytes += $"{bytes[j]:x2} ";
						}
						result = "read = " + sbytes;
					}
					else
					{
						result = "error = I2C Read Failures";
						bError = true;
					}

				}
				else if ((match = Regex.Match(cmd, @"^\s*(>)\s+([0-9a-fA-F]{1,2})$")).Success)
				{
					// Form: > BB, exactly one hex byte and no comment, written to the remembered
					// device at the remembered offset; after the example above, "> ff" writes 0xff
					// at 0x13 and moves the offset to 0x14.
					byte device = current_address;
					byte offset = current_length;
					String bytesCSV = match.Groups[2].Value.Trim();
					String[] bytesStr = bytesCSV.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					int blength = bytesStr.Length;
					byte[] bytes = new byte[blength];
					for (int j = 0; j < blength; j++)
					{
						bytes[j] = byte.Parse(bytesStr[j], System.Globalization.NumberStyles.HexNumber);
					}
					bool res = context.WriteI2CWithDeviceAddress(device, offset, bytes);
					current_length += (byte)blength;
					result = "result = " + (res ? "I2C Write Successful" : "I2C Write Failure");
					if (res == false)
					{
						bError = true;
					}
				}
				else if ((match = Regex.Match(cmd, @"^\s*([dD])\s+(\d+)\s*(\#.*){0,1}$")).Success)
				{
					// Form: d N waits N milliseconds, N in decimal, on this worker thread and
					// gives no result line.
					int delay = int.Parse(match.Groups[2].Value.Trim());
					Thread.Sleep(delay);
				}
				else
				{
					//ignore for now
					continue;
				}
				// Executed lines are echoed, and read or write lines add a "# " result line and a
				// blank line; blank, commented or unrecognized lines were skipped by continue and
				// leave no trace.
				model.BulkI2cResult = model.BulkI2cResult + cmd + System.Environment.NewLine;
				if (result != "")
				{
					model.BulkI2cResult = model.BulkI2cResult + "# " + result + System.Environment.NewLine;
					model.BulkI2cResult += System.Environment.NewLine;
                }
				// The first failed read or write stops the script after its result has been
				// appended, so later lines do not run.
				if (bError)
				{
					MessageBox.Show("Done. Error occured.");
					return;
				}
			}
		}

		private void RunCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ManualI2CViewModel model = App.ManualI2CViewModel;
			model.BulkI2cResult = "";
			string[] separatingStrings = { "\r\n", "\r", "\n" };
			// StringSplitOptions.None keeps empty lines, which the parser then skips.
			string[] commands = model.BulkI2cCommands.Split(separatingStrings, StringSplitOptions.None);
			// Each Run starts a new thread without waiting, and the result text is cleared right
			// away. Run is disabled while that thread is alive, so two scripts never interleave.
			runThread = new Thread(new ParameterizedThreadStart(BulkRunThread));
			runThread.Start(commands);
		}

	}
}
