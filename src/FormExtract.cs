/*
 * Lets the user choose a zip archive and a destination folder, then extracts the archive with a
 * password fetched from a server. The archive path can come from the first command-line argument,
 * the file dialog or a single dropped file. The destination comes from the folder dialog or the
 * saved setting. btnExtract_Click checks both paths and saves them as settings for the next run.
 * It then calls GetZipPassword, which decrypts a licence file with the local volume serial, posts
 * to the URL stored in it and takes the first returned value. Failures are shown to the user and
 * appended to a log file through WriteLog.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Ionic.Zip;
using System.Collections.Generic;
using System.Configuration;
using System.Management;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace QSRClient
{
    public partial class FormExtract : Form
    {
        /// <summary>
        /// Entry names of the archive just extracted. It is reset to null before each run, so the
        /// completion message only reports a run that reached the end of ExtractAll.
        /// </summary>
        ICollection<string> extractList;

        /// <summary>
        /// Assigning Text below fires txtBox_TextChanged, because InitializeComponent has already
        /// hooked it, so the Extract and Explorer buttons start in the right state.
        /// </summary>
        public FormExtract()
        {
            InitializeComponent();

            // コマンドラインから要求された場合にここが実行される
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the executable path, so args[1] is the first user argument; it is used
            // only if it names an existing file ending in .zip, in any letter case.
            if (args != null && args.Length > 1 && File.Exists(args[1]) && args[1].ToLower().EndsWith(".zip"))
            {
                // zipファイルへのパス指定に入力する
                this.txtArchivePath.Text = Path.GetFullPath(args[1]);
            }

            // 前回展開先が存在する場合は、入力する
            if (!string.IsNullOrEmpty(Properties.Settings.Default.lastExtractDir) && Directory.Exists(Properties.Settings.Default.lastExtractDir))
            {
                this.txtExtractDir.Text = Properties.Settings.Default.lastExtractDir;
            }

            // The saved setting overrides the checked state set by the designer.
            this.cboOverwrite.Checked = Properties.Settings.Default.confirmOverwrite;
        }

        private void btnArchive_Click(object sender, EventArgs e)
        {
            // Falls back to the desktop when no archive folder was saved or the saved folder has
            // since been deleted.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.lastArchiveDir) && Directory.Exists(Properties.Settings.Default.lastArchiveDir))
            {
                this.dlgOpenFile.InitialDirectory = Properties.Settings.Default.lastArchiveDir;
            }
            else
            {
                this.dlgOpenFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }

            if (this.dlgOpenFile.ShowDialog(this) == DialogResult.OK)
            {
                this.txtArchivePath.Text = this.dlgOpenFile.FileName;
            }
        }

        private void btnDestination_Click(object sender, EventArgs e)
        {
            // The folder dialog opens at the current destination only if that text names an
            // existing folder.
            if (!string.IsNullOrEmpty(this.txtExtractDir.Text) && Directory.Exists(this.txtExtractDir.Text))
            {
                this.dlgFolderBrowser.SelectedPath = this.txtExtractDir.Text;
            }
            else
            {
                this.dlgFolderBrowser.SelectedPath = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            }

            if (this.dlgFolderBrowser.ShowDialog(this) == DialogResult.OK)
            {
                this.txtExtractDir.Text = this.dlgFolderBrowser.SelectedPath;
            }
        }

        private void btnExtract_Click(object sender, EventArgs e)
        {
            // The paths are checked again because files can vanish after the button was enabled;
            // the method then returns without a message.
            if (string.IsNullOrEmpty(this.txtArchivePath.Text) || !File.Exists(this.txtArchivePath.Text)) return;
            if (string.IsNullOrEmpty(this.txtExtractDir.Text) || !Directory.Exists(this.txtExtractDir.Text)) return;

            // A failure to save settings is swallowed so that it never blocks extraction.
            try
            {
                // 次回のために入力値を保存する
                Properties.Settings.Default.lastArchiveDir = Path.GetDirectoryName(this.txtArchivePath.Text);
                Properties.Settings.Default.lastExtractDir = this.txtExtractDir.Text;
                Properties.Settings.Default.confirmOverwrite = this.cboOverwrite.Checked;
                Properties.Settings.Default.Save();
            }
            catch { }

            try
            {
                // QC-Tool-QSMクライアント免許証から読み取る
                string zipPassword = GetZipPassword();
                // GetZipPassword has already shown the reason to the user when it returns null, so
                // this returns silently.
                if (string.IsNullOrEmpty(zipPassword))
                {
                    return;
                }

                ReadOptions readOptions = new ReadOptions();
                // Entry names are decoded as Shift_JIS instead of the library default.
                readOptions.Encoding = Encoding.GetEncoding("shift_jis");

                extractList = null;
                using (ZipFile zip = ZipFile.Read(this.txtArchivePath.Text, readOptions))
                {
                    zip.Password = zipPassword;
                    ExtractExistingFileAction extractExistingFile;

                    // 上書き確認が必要か
                    if (this.cboOverwrite.Checked)
                    {
                        // The handler is attached only when confirmation is wanted; with
                        // InvokeExtractProgressEvent the library raises a would-overwrite event
                        // for each existing file and lets the handler decide.
                        zip.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(zipExtractProgress);
                        extractExistingFile = ExtractExistingFileAction.InvokeExtractProgressEvent;
                    }
                    else
                    {
                        extractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                    }

                    zip.ExtractAll(this.txtExtractDir.Text, extractExistingFile);
                    // EntryFileNames lists every entry in the archive, so the count shown includes
                    // entries the user chose not to overwrite.
                    extractList = zip.EntryFileNames;
                }

                // 完了メッセージを出力する
                if (extractList != null && extractList.Count > 0)
                {
                    this.Invoke((MethodInvoker)delegate()
                    {
                        MessageBox.Show(string.Format(Properties.Resources.ExtractCompleteMessage, extractList.Count), Properties.Resources.ExtractCompleteTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    });
                }
            }
            catch (Exception ex)
            {
                this.Invoke((MethodInvoker)delegate()
                {
                    MessageBox.Show(string.Format(Properties.Resources.ExtractErrorMessage, ex.Message), Properties.Resources.ExtractErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                });
                // The user sees only ex.Message; the log gets the full exception text with its
                // stack trace.
                WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Zip展開時の上書き前処理
        /// </summary>
        private static void zipExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // Only the would-overwrite event is handled; every other progress event passes through
            // unchanged.
            if (e.EventType == ZipProgressEventType.Extracting_ExtractEntryWouldOverwrite)
            {
                string extractFile = Path.Combine(e.ExtractLocation, e.CurrentEntry.FileName);
                // Yes overwrites this entry and No keeps the existing file. Cancel, which the box
                // also returns when it is closed, sets e.Cancel to stop the rest of the
                // extraction.
                DialogResult dr = MessageBox.Show(string.Format(Properties.Resources.ExtractOverwriteConfirmMessage, extractFile), Properties.Resources.ExtractOverwriteConfirmTitle, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    e.CurrentEntry.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                }
                else if (dr == DialogResult.No)
                {
                    e.CurrentEntry.ExtractExistingFile = ExtractExistingFileAction.DoNotOverwrite;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void FormExtract_DragEnter(object sender, DragEventArgs e)
        {
            // Any file drop is accepted here; DragDrop does the filtering.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.All;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void FormExtract_DragDrop(object sender, DragEventArgs e)
        {
            string[] fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Only a single existing .zip file is taken; several files or any other type are
            // ignored without feedback.
            if (fileNames.Length == 1 && File.Exists(fileNames[0]) && fileNames[0].ToLower().EndsWith(".zip"))
            {
                this.txtArchivePath.Text = fileNames[0];
                // Moves the caret to the end so the file name part of a long path stays visible.
                this.txtArchivePath.Select(this.txtArchivePath.Text.Length, 0);
            }
        }

        private void txtBox_TextChanged(object sender, EventArgs e)
        {
            // Both text boxes share this handler. Extract needs an existing archive file and an
            // existing folder, while Explorer needs only the folder.
            this.btnExtract.Enabled = !string.IsNullOrEmpty(this.txtArchivePath.Text) && File.Exists(this.txtArchivePath.Text)
                && !string.IsNullOrEmpty(this.txtExtractDir.Text) && Directory.Exists(this.txtExtractDir.Text);

            this.btnExplorer.Enabled = !string.IsNullOrEmpty(this.txtExtractDir.Text) && Directory.Exists(this.txtExtractDir.Text);
        }

        private void btnExplorer_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.txtExtractDir.Text) && Directory.Exists(this.txtExtractDir.Text))
            {
                // Passing a folder path to Process.Start opens that folder in the shell.
                System.Diagnostics.Process.Start(this.txtExtractDir.Text);
            }
            else
            {
                // The folder was deleted after the button was enabled, so the button is turned off
                // instead.
                this.btnExplorer.Enabled = false;
            }
        }

        //--------------------------------------------------------------
        // 以下、QCサイトからダウンロードするツール専用の機能

        /// <summary>
        /// Zipファイルを展開するためのパスワードを取得する
        /// </summary>
        private string GetZipPassword()
        {
            // パスワードは、「QC-Tool-QSMクライアント」で使用している免許証から取得する
            string appDataLocalDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The licence path is the local application data folder joined with the relative name
            // stored in the QSMConfig app setting.
            string licencePath = Path.Combine(appDataLocalDir, ConfigurationManager.AppSettings["QSMConfig"]);

            string zipPassword = null;
            if (File.Exists(licencePath))
            {
                // クライアント免許証から必要情報を取得する
                string volSerial = GetVolumeSerial(Path.GetPathRoot(appDataLocalDir).TrimEnd(new char[] { '\\' }));
                // The serial is a hex string; for example, "1A2B3C4D" parses to 0x1A2B3C4D =
                // 439041101. This value is the decryption flag, while the string form is sent to
                // the server.
                uint dwFlags = Convert.ToUInt32(volSerial, 16);

                string qsmUrl = null;
                string regCd = null;
                try
                {
                    using (FileStream fs = new FileStream(licencePath, FileMode.Open, FileAccess.Read))
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // The file holds two fixed 1024-byte encrypted blocks, the registration
                        // code first and then the server URL; each block decrypts to UTF-16 text.
                        // Any failure is logged and leaves both values null.
                        byte[] chiper = br.ReadBytes(1024);
                        byte[] plainData;
                        QsmClientLibrary.CryptProvider.UnProtectData(chiper, out plainData, dwFlags);
                        regCd = Encoding.Unicode.GetString(plainData);

                        chiper = br.ReadBytes(1024);
                        QsmClientLibrary.CryptProvider.UnProtectData(chiper, out plainData, dwFlags);
                        qsmUrl = Encoding.Unicode.GetString(plainData);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString());
                }

                // Without both values no request is made, and control falls through to the
                // not-registered message below.
                if (!string.IsNullOrEmpty(qsmUrl) && !string.IsNullOrEmpty(regCd))
                {
                    int resultCd = -1;
                    // The body is a JSON array made of a fixed number, the volume serial string
                    // and the registration code.
                    QSMResponse res = PostRequest(qsmUrl, string.Format("[ 161, \"{0}\", \"{1}\" ]", volSerial, regCd));
                    if (res != null)
                    {
                        // A password is taken only when the status is 0 and at least one value
                        // came back.
                        if (res.status == 0 && res.val.Count > 0)
                        {
                            zipPassword = res.val[0];
                        }

                        // サーバーステータスコードでエラー内容を分類
                        resultCd = res.status;
                    }

                    // A server-supplied ErrorDetail is preferred; otherwise the status is shown,
                    // which stays -1 when no response object came back. Returning null here keeps
                    // the not-registered message below from also appearing.
                    if (string.IsNullOrEmpty(zipPassword))
                    {
                        if (res != null && !string.IsNullOrEmpty(res.ErrorDetail))
                        {
                            MessageBox.Show(string.Format(Properties.Resources.QSMErrorMessageDetail, res.ErrorDetail), Properties.Resources.QSMErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            MessageBox.Show(string.Format(Properties.Resources.QSMErrorMessage, resultCd), Properties.Resources.QSMErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }

                        return null;
                    }
                }
            }

            // Reached with no password only when the licence file is missing, unreadable or lacks
            // the URL or the code.
            if (string.IsNullOrEmpty(zipPassword))
            {
                MessageBox.Show(Properties.Resources.QSMNotRegisteredMessage, Properties.Resources.QSMErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            return zipPassword;
        }

        /// <summary>
        /// ドライブ名からドライブのシリアルNoを取得する
        /// </summary>
        private string GetVolumeSerial(string driveLetter)
        {
            // Win32_LogicalDisk is keyed by a device ID such as "C:", and its VolumeSerialNumber
            // is a hex string.
            using (ManagementObject mo = new ManagementObject("Win32_LogicalDisk=\"" + driveLetter + "\""))
            {
                string volSerial = (string)mo.Properties["VolumeSerialNumber"].Value;
                return volSerial;
            }
        }

        private QSMResponse PostRequest(string url, string message)
        {
            // Both settings are process-wide, so they apply to every later request this process
            // makes, not only this one.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);
            ServicePointManager.Expect100Continue = false;

            byte[] msgBytes = Encoding.ASCII.GetBytes(message);
            WebRequest wr = WebRequest.Create(url);
            QSMResponse resp = null;
            try
            {
                wr.Method = "POST";
                wr.ContentType = "application/x-www-form-urlencoded";
                // The body is ASCII bytes, so ContentLength equals the byte count of the message.
                wr.ContentLength = msgBytes.Length;

                using (Stream reqStrm = wr.GetRequestStream())
                {
                    reqStrm.Write(msgBytes, 0, msgBytes.Length);
                }

                // GetResponse throws a WebException for HTTP error statuses, so those reach the
                // catch block with status -1, not the non-OK branch below.
                HttpWebResponse webResp = wr.GetResponse() as HttpWebResponse;
                if (webResp.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream respStrm = webResp.GetResponseStream())
                    using (StreamReader sr = new StreamReader(respStrm))
                    {
                        string respJson = sr.ReadToEnd();
                        resp = Newtonsoft.Json.JsonConvert.DeserializeObject<QSMResponse>(respJson);

                        return resp;
                    }
                }

                // Any other non-OK status is only logged and its response closed, and the method
                // returns null.
                WriteLog(string.Format("ResponseStatus[{0}]:[{1}]", webResp.StatusCode, webResp.StatusDescription));
                webResp.Close();
            }
            catch (Exception ex)
            {
                // An exception becomes a response with status -1 and the full exception text in
                // ErrorDetail, which GetZipPassword then shows to the user.
                resp = new QSMResponse();
                resp.status = -1;
                resp.ErrorDetail = ex.ToString();

                WriteLog(ex.ToString());
            }

            return resp;
        }

        private bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts the server certificate only when there are no policy errors at all.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private void WriteLog(string message)
        {
            try
            {
                // The log sits in the current working directory and is named after the assembly
                // file, so app.exe writes app.log.
                string logfilePath = Path.Combine(Directory.GetCurrentDirectory(), string.Format("{0}.log", Path.GetFileNameWithoutExtension(this.GetType().Assembly.Location)));

                // Each entry is one line prefixed with the local time; any write failure is
                // swallowed so that logging never throws.
                File.AppendAllText(logfilePath, string.Format("[{0}] {1}{2}", DateTime.Now.ToString(), message, Environment.NewLine));
            }
            catch { }
        }
    }
}
