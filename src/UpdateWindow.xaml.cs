/*
 * Shows details of an available update and, when the user accepts, downloads the package, checks
 * it and saves it. The window is its own data context, so the version, notes, URL, hash and
 * release time set on its properties appear in the bound UI, and progress flows back through
 * DownloadPercentage and DownloadLengthUnknown. The Yes path asks for a target file, streams
 * DownloadUrl into a file in a new temp folder, compares its SHA-256 with PackageSha256, then
 * moves it to the chosen path and deletes the temp folder. Success and each failure it handles end
 * by closing the window.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace MotorTuning
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : Window, INotifyPropertyChanged
    {
        private string _UpdateExec = "";
        private string _ReleaseNote = "";
        private string _NewVersion = "";
        private string _DownloadUrl = "";
        private string _PackageSha256 = "";
        private string _ReleaseTime = "";
        /// <summary>
        /// Holds a whole-number percent from 0 to 100 and is raised only while bytes arrive with a
        /// known total length.
        /// </summary>
        private int _DownloadPercentage = 0;
        /// <summary>
        /// Set to true when the response gives no Content-Length or a length of zero; in that case
        /// the percentage is never advanced.
        /// </summary>
        private bool _DownloadLengthUnknown = false;
        /// <summary>
        /// Stays hidden until the user clicks Yes.
        /// </summary>
        private Visibility _ProgressShow = Visibility.Hidden;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter here raises PropertyChanged on each assignment, even for an unchanged
        /// value.
        /// </summary>
        public string UpdateExec
        {
            get { return _UpdateExec; }
            set { _UpdateExec = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UpdateExec")); }
        }
        public string ReleaseNote
        {
            get { return _ReleaseNote; }
            set { _ReleaseNote = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReleaseNote")); }
        }
        public string NewVersion
        {
            get { return _NewVersion; }
            set { _NewVersion = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NewVersion")); }
        }
        public string DownloadUrl
        {
            get { return _DownloadUrl; }
            set { _DownloadUrl = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadUrl")); }
        }
        public string PackageSha256
        {
            get { return _PackageSha256; }
            set { _PackageSha256 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PackageSha256")); }
        }
        public string ReleaseTime
        {
            get { return _ReleaseTime; }
            set { _ReleaseTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReleaseTime")); }
        }
        public int DownloadPercentage
        {
            get { return _DownloadPercentage; }
            set { _DownloadPercentage = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadPercentage")); }
        }
        public bool DownloadLengthUnknown
        {
            get { return _DownloadLengthUnknown; }
            set { _DownloadLengthUnknown = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadLengthUnknown")); }
        }
        public Visibility ProgressShow
        {
            get { return _ProgressShow; }
            set { _ProgressShow = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressShow")); }
        }

        public UpdateWindow()
        {
            InitializeComponent();
            // Makes the window its own data context, so bindings resolve directly against the
            // properties above.
            this.DataContext = this;
        }

        /// <summary>
        /// Closing here skips the download entirely.
        /// </summary>
        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Hashes the whole file and compares it with the expected hex digest. Any mismatch,
        /// IOException or UnauthorizedAccessException while hashing returns false, with the
        /// exception message written to the console.
        /// </summary>
        bool VerifyDownloadedFile(string path, string sha256)
        {
            bool verified = false;
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                // Opening the file happens outside the try, so a failure to open propagates to the
                // caller instead of returning false.
                using (var fileStream = File.OpenRead(path))
                {
                    try
                    {
                        fileStream.Position = 0;

                        // Compute the hash
                        byte[] hashBytes = sha.ComputeHash(fileStream);

                        // Convert the hash to a hexadecimal string
                        string hashString = BitConverter.ToString(hashBytes).Replace("-", string.Empty);
                        // BitConverter gives uppercase hex without dashes, and the ordinal
                        // case-insensitive compare lets a lowercase expected digest match too.
                        if (hashString.Equals(sha256, StringComparison.OrdinalIgnoreCase))
                        {
                            verified = true;
                        }
                    }
                    catch (IOException e)
                    {
                        Console.WriteLine("I/O Exception: " + e.Message);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Console.WriteLine("Access Exception: " + e.Message);
                    }
                }
            }


            return verified;
        }

        /// <summary>
        /// Takes the last segment of the URL path as the suggested name; a path ending in
        /// /files/setup.zip gives setup.zip, and any query string is ignored. A DownloadUrl that is
        /// not an absolute URI throws.
        /// </summary>
        string GetLocalFilename()
        {
            Uri uri = new Uri(DownloadUrl);
            return Path.GetFileName(uri.LocalPath);
        }

        /// <summary>
        /// Both buttons are disabled and the progress area is shown before the save dialog opens,
        /// so the window cannot be dismissed by another button click during the download.
        /// </summary>
        private async void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            btnNo.IsEnabled = false;
            btnYes.IsEnabled = false;
            this.ProgressShow = Visibility.Visible;

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Zip Files(*.zip)|*.zip|All Files|*.*";
            sfd.FileName = GetLocalFilename(); // 默认文件名
            sfd.DefaultExt = "zip"; // 默认后缀
            sfd.AddExtension = true; // 是否自动在文件名中添加后缀
            if (sfd.ShowDialog() != true)
            {
                this.Close();
                return;
            }

            // A random name under the temp path gives each download its own folder, so tmp.zip
            // never collides with an earlier run.
            string tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDir);
            string tempZipFile = Path.Combine(tempDir, "tmp.zip");


            // A failed download, verification or move shows its error and closes the window, and
            // the temp folder is removed on every exit.
            try
            {
                using (var client = new HttpClient())
                {
                    // ResponseHeadersRead returns once the headers arrive, so the body is read as
                    // a stream below and progress can be reported per chunk.
                    using (var response = client.GetAsync(DownloadUrl, HttpCompletionOption.ResponseHeadersRead).Result)
                    {
                        try
                        {
                            // A non-success status shows the full exception text and closes the
                            // window; the return still runs the finally block that deletes the
                            // temp folder.
                            response.EnsureSuccessStatusCode();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                            this.Close();
                            return;
                        }
                        var totalBytes = response.Content.Headers.ContentLength;
                        if (totalBytes == null || totalBytes == 0)
                        {
                            DownloadLengthUnknown = true;
                        }
                        else
                        {
                            DownloadLengthUnknown = false;
                        }

                        using (var contentStream = await response.Content.ReadAsStreamAsync())
                        {
                            // The file is opened for asynchronous writes with an 8 KB buffer,
                            // matching the 8 KB read buffer.
                            using (var fileStream = new FileStream(tempZipFile, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                            {
                                var totalRead = 0L;
                                var buffer = new byte[8192];
                                var isMoreToRead = true;

                                do
                                {
                                    var read = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                                    // A read of zero bytes marks the end of the response body and
                                    // ends the loop.
                                    if (read == 0)
                                    {
                                        isMoreToRead = false;
                                    }
                                    else
                                    {
                                        await fileStream.WriteAsync(buffer, 0, read);

                                        totalRead += read;
                                        if (totalBytes != null && totalBytes != 0)
                                        {
                                            // Integer math floors the percent; 8192 bytes of a
                                            // 100000-byte package gives 819200 / 100000 = 8. The
                                            // property only ever rises.
                                            long value = totalRead * 100 / (long)totalBytes;
                                            if (value > this.DownloadPercentage)
                                            {
                                                this.DownloadPercentage = (int)value;
                                            }
                                        }
                                    }
                                }
                                while (isMoreToRead);
                            }
                        }
                    }
                }

                // Verification runs after both streams are disposed, so the file is closed and
                // complete before it is hashed.
                if (!VerifyDownloadedFile(tempZipFile, PackageSha256))
                {
                    MessageBox.Show("File Verified Failure.");
                    this.Close();
                    return;
                }
                try
                {
                    // Overwrite is enabled, so an existing file at the chosen path is replaced.
                    // The file must leave the temp folder before the finally block deletes it.
                    File.Move(tempZipFile, sfd.FileName, true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    this.Close();
                    return;
                }
                MessageBox.Show("Downloaded file saved to " + sfd.FileName);
            }
            catch (Exception ex)
            {
                // Catches any other failure, such as a network error or a disk write error; the
                // window is then closed after the temp folder is removed.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The recursive delete removes the folder together with any tmp.zip still left in
                // it.
                Directory.Delete(tempDir, true);
            }

            this.Close();
        }
    }
}
