/*
 * Hosts the main window's menu, toolbar and lifetime handling, passing most actions to the shared
 * App.MainWindowModel and App.TuningContext, which also form the window's data context. On
 * initialization it restores the saved size from the current user's registry, runs the model's
 * startup sequence, starts a WMI watcher that calls ConnectDebugger when a USB hub appears, and
 * checks for updates. On closing it stops the watcher and stores the size back. Rapid click
 * streaks on the version and part-number labels switch on premium modes, and one I2C console
 * window is reused while it stays open.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Win32;
using System.Security.AccessControl;
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics.Contracts;
using System.Windows.Input;
using System.Drawing.Imaging;
using System.ComponentModel.Design;
using System.Dynamic;
using System.Threading.Tasks;
using System.Data;
using System.Net.Http.Json;
using System.Net.Http;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics.Eventing.Reader;
using System.Text.Json;
using System.Windows.Ink;
using static System.Net.Mime.MediaTypeNames;
using System.Net.NetworkInformation;
using static MotorTuning.TuningContext;
using System.Text.Json.Nodes;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics.Metrics;
using System.Net.Http.Headers;
using System.Reflection.Emit;
using ScottPlot;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Security.Policy;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Management;
using NLog;

namespace MotorTuning
{
	/// <summary>
	/// Logics for application toolbar and menu.
	/// </summary>
	public partial class MainWindow : Window
	{
		I2cConsoleWindow? i2cConsoleWindow;
		/// <summary>
		/// The USB insertion watcher, started at initialization and stopped when the window closes.
		/// </summary>
		ManagementEventWatcher? watcher;

		public MainWindow()
		{
			InitializeComponent();
			TuningContext context = App.TuningContext;
			MainWindowModel model = App.MainWindowModel;
			// The anonymous object exposes model, context and BasicSettingsViewModel under those
			// property names, so bindings reach them by paths such as model.X or context.Y.
			DataContext = new
			{
				model,
				context,
				App.BasicSettingsViewModel
			};
		}

		public void OnWindowClosing(object sender, CancelEventArgs e)
		{
			// The null-conditional calls skip the watcher when Window_Initialized never created
			// it.
			watcher?.Stop();
			watcher?.Dispose();
			//write registry
			if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// The key is opened writable so the size can be stored, and it is created below
				// when nothing has been saved before.
				var key = Registry.CurrentUser?.OpenSubKey(@"SOFTWARE\AcmeSemi\MotorTuning", true);
				if (key == null)
				{
					key = Registry.CurrentUser?.CreateSubKey(@"SOFTWARE\AcmeSemi\MotorTuning", true);
				}
				if (key != null)
				{
					// The size is truncated to whole units and stored as text, the form
					// Window_Initialized reads back with as string and double.Parse; for example a
					// width of 1024.6 is saved as "1024".
					key.SetValue("Width", (int)(this.Width), RegistryValueKind.String);
					key.SetValue("Height", (int)(this.Height), RegistryValueKind.String);
					key.Close();
				}
			}
		}

		private void OpenBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		private void OpenBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			App.MainWindowModel.OpenDb();
		}
		private void CloseBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CloseBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close();
		}

		private void SaveAsBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void SaveAsBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			App.MainWindowModel.SaveAs();
		}

		private void SaveBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void SaveBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			App.MainWindowModel.Save();
		}

		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			AboutWindow about = new AboutWindow();
			about.Show();
		}

		private void CheckUpdates_Click(object sender, RoutedEventArgs e)
		{
			CheckUpdates(true);
		}

		/// <summary>
		/// Keeps at most one I2C console: the first click creates and shows it, and later clicks
		/// restore it from minimized and bring it to the front.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (i2cConsoleWindow == null)
			{
				//I2C Console Window
				i2cConsoleWindow = new I2cConsoleWindow();
				i2cConsoleWindow.Closing += I2cConsoleWindow_Closing;
				i2cConsoleWindow.Show();
			}
			else
			{
				if (i2cConsoleWindow.WindowState == WindowState.Minimized)
					i2cConsoleWindow.WindowState = WindowState.Normal;
				i2cConsoleWindow.Activate();
			}
		}

		/// <summary>
		/// Clearing the reference when the console closes makes the next click build a new window
		/// instead of activating a closed one.
		/// </summary>
		private void I2cConsoleWindow_Closing(object? sender, CancelEventArgs e)
		{
			i2cConsoleWindow = null;
		}

		private void ButtonLoadBasicSettings_Click(object sender, RoutedEventArgs e)
		{
			// LoadBasicSettings reports failure through its return value; only a failure is shown,
			// and success is silent.
			bool res = App.TuningContext.DBAll.LoadBasicSettings();
			if (res == false)
			{
				MessageBox.Show("Load Basic Settings failed.");
				return;
			}
		}

		private void ButtonReload_Click(object sender, RoutedEventArgs e)
		{
			TuningContext context = App.TuningContext;
			// The database is round-tripped through its own JSON: the current state is serialized
			// by GetJson and loaded straight back by LoadJson, and only a failed load is reported.
			string json = context.DBAll.GetJson();

			bool res = context.DBAll.LoadJson(json);
			if (res == false)
			{
				MessageBox.Show("Reload failed.");
				return;
			}
		}

		private void Window_Initialized(object sender, EventArgs e)
		{
			if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				//read registry
				var key = Registry.CurrentUser?.OpenSubKey(@"SOFTWARE\AcmeSemi\MotorTuning");
				if (key != null)
				{
					// A missing or blank value leaves the size from the window markup in place.
					string? width = key.GetValue("Width") as string;
					if (!String.IsNullOrWhiteSpace(width))
					{
						this.Width = double.Parse(width);
					}
					string? height = key.GetValue("Height") as string;
					if (!String.IsNullOrWhiteSpace(height))
					{
						this.Height = double.Parse(height);
					}
					key.Close();
				}


				// The I2C console control stays hidden unless F7 is held down while the window
				// initializes.
				if (Keyboard.IsKeyDown(Key.F7))
				{
					i2c_console.Visibility = Visibility.Visible;
				}
			}

			// Model startup runs before the watcher starts, so its chip setup and settings load
			// are done before a USB event can trigger ConnectDebugger.
			App.MainWindowModel.Window_Startup();

			//watch for USB insertion
			watcher = new ManagementEventWatcher();
			// WITHIN 2 makes WMI poll every 2 seconds for new Win32_USBHub instances, so an
			// insertion is noticed up to about two seconds late.
			WqlEventQuery query = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");
			watcher.EventArrived += watcher_EventArrived;
			watcher.Query = query;
			watcher.Start();

			// Passing false keeps the startup check quiet when there is no update; only the menu
			// item asks for the "No updates." message.
			CheckUpdates(false);
		}

		private void watcher_EventArrived(object sender, EventArrivedEventArgs e)
		{
			App.Logger.Info("USB Insertion Event Arrived.");
			// Any new USB hub, not only the debugger, triggers a reconnect attempt.
			RefreshSerialPortList();
		}

		private void VersionString_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			TuningContext context = App.TuningContext;
			long current_time = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
			// A click within 1000 ms of the previous one extends the streak, and a slower one
			// resets it to 0. Counting from the reset click, the ninth quick click raises the
			// count to 8, the first value above 7, and sets Tier2PremiumMode; since
			// last_version_click starts at 0, the very first click always resets.
			if (current_time - last_version_click < 1000)
			{
				version_clicks += 1;
				if (version_clicks > 7)
				{
					context.Tier2PremiumMode = true;
				}

			}
			else
			{
				version_clicks = 0;
			}
			last_version_click = current_time;
		}

		/// <summary>
		/// Streak state for the version and part-number labels: each pair holds a click count and
		/// the time of the last click in milliseconds.
		/// </summary>
		private int version_clicks = 0;
		private long last_version_click = 0;
		private int partnum_clicks = 0;
		private long last_partnum_click = 0;

		private void ButtonEnglish_Click(object sender, RoutedEventArgs e)
		{
			App.TuningContext.UILanguage = UILanguage.English;
		}

		private void ButtonChinese_Click(object sender, RoutedEventArgs e)
		{
			App.TuningContext.UILanguage = UILanguage.Chinese;
		}

		/// <summary>
		/// True comes from the menu and false from startup; the flag only decides whether "No
		/// updates." is shown.
		/// </summary>
		private void CheckUpdates(bool pop_if_no_updates)
		{
			bool update = false;
			Updater updater = new Updater();
			string? updateJson = null;
			try
			{
				// CheckUpdateAsync runs on the thread pool and Wait blocks the caller until it
				// finishes; any exception, including one wrapped by Wait, leaves updateJson null,
				// so the check ends as no update.
				Task<string?> task = Task.Run(() => { return updater.CheckUpdateAsync(); });
				task.Wait();
				updateJson = task.Result;
			}
			catch (Exception)
			{

			}
			JsonObject? updateObj = null;
			// A reply that is not JSON, or whose version_num is not a string holding an integer,
			// also counts as no update.
			try
			{
				if (updateJson != null)
				{
					JsonNode? updateNode = JsonNode.Parse(updateJson);
					if (updateNode != null)
					{
						updateObj = updateNode.AsObject();
						if (updateObj["version_num"] is JsonValue updateVersionNum)
						{
							long version_num_latest = long.Parse(updateVersionNum.GetValue<String>());
							// The comparison is numeric: a reply of "1205" against a built-in 1204
							// counts as an update, while "1204" does not.
							if (version_num_latest > Version.version_num)
							{
								update = true;
							}
						}
					}
				}
			}
			catch (Exception)
			{

			}
			if (update)
			{
				//show new version update windows
				if (updateObj != null)
				{
					UpdateWindow updateWindow = new UpdateWindow();
					// Each field falls back to an empty string when its key is missing or is not a
					// JSON value.
					updateWindow.ReleaseNote = (updateObj["release_note"] is JsonValue release_note) ? release_note.GetValue<string>() : "";
					updateWindow.ReleaseTime = (updateObj["release_time"] is JsonValue release_time) ? release_time.GetValue<string>() : "";
					updateWindow.NewVersion = (updateObj["version_string"] is JsonValue version) ? version.GetValue<string>() : "";
					updateWindow.DownloadUrl = (updateObj["zip_url"] is JsonValue download_url) ? download_url.GetValue<string>() : "";
					updateWindow.PackageSha256 = (updateObj["zip_sha256"] is JsonValue sha256) ? sha256.GetValue<string>() : "";
					updateWindow.Show();
				}
			}
			else if (pop_if_no_updates)
			{
                MessageBox.Show("No updates.");
            }
		}

		private void LabelPartNum_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			TuningContext context = App.TuningContext;
			long current_time = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
			// Same streak rule as the version label: the ninth click in a quick run sets
			// PremiumMode.
			if (current_time - last_partnum_click < 1000)
			{
				partnum_clicks += 1;
				if (partnum_clicks > 7)
				{
					context.PremiumMode = true;
				}

			}
			else
			{
				partnum_clicks = 0;
			}
			last_partnum_click = current_time;
		}

		private void MenuMotorTest_Click(object sender, RoutedEventArgs e)
		{
			var context = App.TuningContext;

			context.MotorTestViewShow = !context.MotorTestViewShow;
		}



		#region Buttons

		/// <summary>
		/// Refreshing the port list is done by reconnecting the debugger through the context; the
		/// Refresh button and the USB watcher both come here.
		/// </summary>
		private void RefreshSerialPortList()
		{
			var context = App.TuningContext;
			context.ConnectDebugger();
		}

		private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
		{
			RefreshSerialPortList();
		}

		private void MenuItemCH341_Click(object sender, RoutedEventArgs e)
		{
			var context = App.TuningContext;
			// The connection menu items only set ConnectionMode on the shared context.
			context.ConnectionMode = ConnectionMode.CH341;
		}

		private void MenuItemDebuggerBoard_Click(object sender, RoutedEventArgs e)
		{
			var context = App.TuningContext;
			context.ConnectionMode = ConnectionMode.DebuggerBoard;
		}

		private void ButtonChipPowerOff_Click(object sender, RoutedEventArgs e)
		{
			var context = App.TuningContext;
			context.PowerOffACM6732Debugger();
		}

		private void ButtonChipPowerOn_Click(object sender, RoutedEventArgs e)
		{
			var context = App.TuningContext;
			context.StartACM6732Debugger();
			// After the debugger starts, speed input is switched to I2C control and the I2C speed
			// command is set to 33.
			context.DBAll.BasicSettings.SpeedInputMode = SpeedInputMode.I2cSpeedControl;
			context.DBAll.BasicSettings.I2cSpeedCommand = 33;
		}

        #endregion


    }
}
