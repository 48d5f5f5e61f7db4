/*
 * Implements the database file workflow and the status properties the main window binds to.
 * OpenDb, SaveAs and Save move the tuning database between JSON files and App.TuningContext, with
 * WriteDBToFile as the shared writer that clears the modified flag only after a successful write.
 * Window_Startup runs the chip setup calls, loads basic settings from the chip, then subscribes to
 * context changes so I2CStatus is announced again whenever RecentI2CSuccess changes.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Win32;
using CommunityToolkit.Mvvm.Input;
using MotorTuning;
using System.Printing;
using System.Windows;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.IO;
using static System.Net.Mime.MediaTypeNames;

namespace MotorTuning
{
	internal class MainWindowModel : ObservableRecipient
	{

		public void WriteDBToFile(String path)
		{
			TuningContext context = App.TuningContext;
			// The database is serialized before anything else; if the write fails the message is
			// shown and modified keeps its value.
			var json = context.DBAll.GetJson();

			// The user register block plus one trailing byte for its CRC, as GetJson saves it.
			byte[] userspace = context.GetUserSpaceRegisters();

			try
			{
				// GetJson has already put the version and user-space registers set below into the
				// file's Common node. Only a file that was written marks the database clean.
				System.IO.File.WriteAllText(path, json);
				context.modified = false;
				context.DBAll.Common.DBSavedVersion = context.FullVersion;
				context.DBAll.Common.UserSpaceRegisters = Convert.ToHexString(userspace);

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		public void OpenDb()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "DB Files(*.json)|*.json|All Files|*.*";
			openFileDialog.ValidateNames = true;
			openFileDialog.CheckPathExists = true;
			openFileDialog.CheckFileExists = true;
			// ShowDialog returns true only when the user confirms a file; cancelling does nothing.
			if (openFileDialog.ShowDialog() == true)
			{
				String path_name = openFileDialog.FileName;
				TuningContext context = App.TuningContext;
				if (File.Exists(path_name))
				{
					string jsonText = File.ReadAllText(path_name);
					try
					{
						// A false result from LoadJson leaves CurrentFile and modified unchanged
						// with no message; only exceptions are shown.
						bool result = context.DBAll.LoadJson(jsonText);
						if (result)
						{
							context.CurrentFile = path_name;
							context.modified = false;
						}
					}
					catch (Exception e)
					{
						MessageBox.Show(e.Message);
					}
				}
			}
		}

		public void SaveAs()
		{
			TuningContext context = App.TuningContext;
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "DB Files(*.json)|*.json|所有文件|*.*";
			saveFileDialog.FileName = "db";
			saveFileDialog.DefaultExt = "json";
			saveFileDialog.AddExtension = true;
			if (saveFileDialog.ShowDialog() == true)
			{
				WriteDBToFile(saveFileDialog.FileName);
				// CurrentFile takes the chosen path after WriteDBToFile returns, so the next Save
				// writes there without a dialog.
				context.CurrentFile = saveFileDialog.FileName;
			}
		}
		public void Save()
		{
			TuningContext context = App.TuningContext;
			// "new" is the file name while the database has no file yet, so Save falls back to the
			// SaveAs dialog.
			if (context.CurrentFile == "new")
			{
				this.SaveAs();
			}
			else
			{
				this.WriteDBToFile(context.CurrentFile);
			}
		}


		public string I2CStatus
		{
			get
			{
				// Empty while the last I2C transfer succeeded, so the status shows text only after
				// an error.
				if (App.TuningContext.RecentI2CSuccess)
					return "";
				return "I2C Error";
			}
		}

		public string DeviceTitle
		{
			get
			{
				return "ACM6262-Q1";
            }
		}

		public void Window_Startup()
		{
			// The chip configuration calls run before settings are read back from the chip, and
			// the change subscription is added last.
			TuningContext context = App.TuningContext;
			//enable LOOK_AHREAD_EN for spec2.0
			context.LookAheadEnable();

			//LT mode
			context.SetSTFSTSTBL(true);
			context.SetLT_MODE();

			//load settings from chip
			context.DBAll.LoadBasicSettings();

			context.PropertyChanged += Context_PropertyChanged;
		}

        private void Context_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
			// I2CStatus is computed and has no setter to raise its own change, so the context's
			// RecentI2CSuccess notification is forwarded under the I2CStatus name.
			if (e.PropertyName == "RecentI2CSuccess")
			{
				OnPropertyChanged(nameof(I2CStatus));
            }
        }

        public MainWindowModel() { }
		public void TriggerAllPropertiesChanged()
		{
			OnPropertyChanged(string.Empty);//string.Empty means all properties.
		}

	}

}
