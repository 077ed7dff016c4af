using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ionic.Zip;
using Xunit;

namespace QSRClient.Tests
{
    /// <summary>
    /// Drives FormExtract as Program creates it, shown, through its own controls and handlers.
    /// </summary>
    public class FormExtractTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, and
        /// Dispose removes it.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly string archive;
        readonly string dest;

        static FormExtractTests()
        {
            // Mono keeps the user settings and looks for the licence under this folder, so a run
            // never touches the user's own and never finds a licence.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        }

        public FormExtractTests()
        {
            // Clears values that an earlier test saved, so each test starts from the defaults.
            Properties.Settings.Default.Reset();
            archive = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "in")).FullName, "a.zip");
            dest = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
            using (ZipFile zip = new ZipFile())
            {
                zip.Password = "secret";
                zip.AddEntry("a.txt", "a");
                zip.Save(archive);
            }
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Start_OpensWithExtractAndOpenFolderDisabled()
        {
            FormExtract form = Open(null, null);

            Assert.True(form.Visible);
            Assert.False(Get<Button>(form, "btnExtract").Enabled);
            Assert.False(Get<Button>(form, "btnExplorer").Enabled);
            Assert.True(Get<CheckBox>(form, "cboOverwrite").Checked);
            form.Close();
        }

        [Fact]
        public void Extract_RemembersFoldersAndOptionForTheNextStart()
        {
            FormExtract form = Open(archive, dest);
            Get<CheckBox>(form, "cboOverwrite").Checked = false;
            CloseMessageBox(Get<Button>(form, "btnExtract").PerformClick);
            form.Close();

            // Read back from disk, as the next start does.
            Properties.Settings.Default.Reload();
            Assert.Equal(Path.GetDirectoryName(archive), Properties.Settings.Default.lastArchiveDir);
            FormExtract next = Open(null, null);
            Assert.Equal(dest, Get<TextBox>(next, "txtExtractDir").Text);
            Assert.False(Get<CheckBox>(next, "cboOverwrite").Checked);
            next.Close();

            // A saved destination that no longer exists is not restored.
            Directory.Delete(dest);
            FormExtract gone = Open(null, null);
            Assert.Equal("", Get<TextBox>(gone, "txtExtractDir").Text);
            gone.Close();
        }

        [Fact]
        public void Drop_TakesOneExistingZipOnly()
        {
            FormExtract form = Open(null, null);
            string upper = Path.Combine(dir, "B.ZIP");
            File.Copy(archive, upper);
            string text = Path.Combine(dir, "c.txt");
            File.WriteAllText(text, "c");

            // Text data is not a file drop, so the form refuses it.
            DragEventArgs textDrag = DragArgs(DataFormats.Text, "a.zip");
            Call(form, "OnDragEnter", textDrag);
            Assert.Equal(DragDropEffects.None, textDrag.Effect);
            // Two files at once, a file that is not a zip, and a zip that does not exist are all
            // ignored.
            foreach (string[] ignored in new[] { new[] { archive, upper }, new[] { text }, new[] { Path.Combine(dir, "missing.zip") } })
            {
                Call(form, "OnDragDrop", DragArgs(DataFormats.FileDrop, ignored));
                Assert.Equal("", Get<TextBox>(form, "txtArchivePath").Text);
            }

            DragEventArgs fileDrag = DragArgs(DataFormats.FileDrop, new[] { upper });
            Call(form, "OnDragEnter", fileDrag);
            // The upper-case extension is still accepted.
            Assert.Equal(DragDropEffects.All, fileDrag.Effect);
            Call(form, "OnDragDrop", fileDrag);
            TextBox box = Get<TextBox>(form, "txtArchivePath");
            Assert.Equal(upper, box.Text);
            // The caret goes to the end of the dropped path.
            Assert.Equal(upper.Length, box.SelectionStart);
            form.Close();
        }

        [Fact]
        public void Buttons_AreEnabledOnlyWhileArchiveAndDestinationExist()
        {
            FormExtract form = Open(null, dest);
            Button extract = Get<Button>(form, "btnExtract");
            Button explorer = Get<Button>(form, "btnExplorer");
            Assert.False(extract.Enabled);
            Assert.True(explorer.Enabled);

            Get<TextBox>(form, "txtArchivePath").Text = archive;
            Assert.True(extract.Enabled);

            Get<TextBox>(form, "txtArchivePath").Text = archive + ".missing";
            Assert.False(extract.Enabled);

            Get<TextBox>(form, "txtArchivePath").Text = archive;
            Get<TextBox>(form, "txtExtractDir").Text = Path.Combine(dest, "missing");
            Assert.False(extract.Enabled);
            Assert.False(explorer.Enabled);
            form.Close();
        }

        [Fact]
        public void Extract_WithoutLicence_ShowsNotRegisteredAndExtractsNothing()
        {
            FormExtract form = Open(archive, dest);
            Button extract = Get<Button>(form, "btnExtract");

            string[] box = CloseMessageBox(extract.PerformClick);
            Assert.Equal(new[] { Properties.Resources.QSMErrorTitle, Properties.Resources.QSMNotRegisteredMessage }, box);
            Assert.Empty(Directory.GetFileSystemEntries(dest));

            // An archive removed since the button was enabled is left alone, with no message.
            File.Delete(archive);
            // The delete does not disable the button, so the click itself has to notice the
            // missing archive.
            Assert.True(extract.Enabled);
            Assert.Null(CloseMessageBox(extract.PerformClick));
            form.Close();
        }

        [Fact]
        public void PostRequest_ReadsTheServersReplyAndTurnsFailuresIntoStatusMinusOne()
        {
            FormExtract form = Open(null, null);
            // Binding port 0 takes a free port from the system. The listener is stopped at once so
            // HttpListener can take that same port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)free.LocalEndpoint).Port);
            free.Stop();

            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                string request = null;
                // The handler is registered before the call, because PostRequest blocks until the
                // reply arrives.
                server.BeginGetContext(result =>
                {
                    HttpListenerContext context = server.EndGetContext(result);
                    request = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // Disposing the writer closes the response stream, which ends the reply.
                    using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
                    {
                        writer.Write("{ \"status\": 3, \"val\": [], \"ErrorDetail\": \"unknown code\" }");
                    }
                }, null);

                QSMResponse reply = (QSMResponse)Call(form, "PostRequest", url, "[ 161, \"1A2B3C4D\", \"code\" ]");
                Assert.Equal("[ 161, \"1A2B3C4D\", \"code\" ]", request);
                Assert.Equal(3, reply.status);
                Assert.Empty(reply.val);
                Assert.Equal("unknown code", reply.ErrorDetail);

                // A success status other than OK gives null, and its reply must not keep one of the
                // host's two connections: else the third call waits out the request's timeout.
                Task.Run(() =>
                {
                    for (int i = 0; i < 3; i++)
                    {
                        HttpListenerContext context = server.GetContext();
                        context.Response.StatusCode = 201;
                        using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
                        {
                            writer.Write("{ \"status\": 0, \"val\": [ \"x\" ] }");
                        }
                    }
                });
                for (int i = 0; i < 3; i++)
                {
                    // Each call runs on a task with a ten-second bound, so a call stuck on a held
                    // connection fails the test instead of hanging it.
                    Task<object> call = Task.Run(() => Call(form, "PostRequest", url, "[]"));
                    Assert.True(call.Wait(10000));
                    Assert.Null(call.Result);
                }
            }

            // Nothing listens any more.
            QSMResponse failed = (QSMResponse)Call(form, "PostRequest", url, "[]");
            Assert.Equal(-1, failed.status);
            Assert.NotEmpty(failed.ErrorDetail);
            form.Close();
        }

        [Fact]
        public void Cancel_ButtonOrEscape_ClosesTheWindow()
        {
            FormExtract form = Open(null, null);
            Get<Button>(form, "btnCancel").PerformClick();
            // Closing a window opened with Show also disposes it.
            Assert.True(form.IsDisposed);

            FormExtract escaped = Open(null, null);
            Call(escaped, "ProcessDialogKey", Keys.Escape);
            Assert.True(escaped.IsDisposed);
        }

        static FormExtract Open(string archivePath, string extractDir)
        {
            FormExtract form = new FormExtract();
            // Showing restores the saved folders, as the restore test relies on. Setting the texts
            // after that keeps them from being overwritten.
            form.Show();
            if (archivePath != null) Get<TextBox>(form, "txtArchivePath").Text = archivePath;
            if (extractDir != null) Get<TextBox>(form, "txtExtractDir").Text = extractDir;
            return form;
        }

        static T Get<T>(Form form, string name) where T : Control
        {
            // Only direct children are searched by name. A missing name gives null.
            return (T)form.Controls[name];
        }

        static object Call(Form form, string method, params object[] args)
        {
            // Only non-public instance methods are found. Exceptions thrown inside come out
            // wrapped in TargetInvocationException.
            return form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        }

        static DragEventArgs DragArgs(string format, object data)
        {
            // The drag allows every effect and starts with None, so the form's handler alone
            // decides the result.
            return new DragEventArgs(new DataObject(format, data), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
        }

        /// <summary>
        /// Runs the action, closes the message box it shows, and returns that box's title and
        /// text, or null when it shows none.
        /// </summary>
        static string[] CloseMessageBox(Action action)
        {
            string[] shown = null;
            // This is the WinForms timer, so its ticks run on this thread from the message loop
            // the message box pumps. It starts before the action because the action does not
            // return until the box closes.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        // Mono's message box keeps its text in this field.
                        FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (text != null)
                        {
                            // Stopped before closing, so a later tick cannot pick up another
                            // message box.
                            timer.Stop();
                            shown = new[] { open.Text, (string)text.GetValue(open) };
                            open.Close();
                            return;
                        }
                    }
                };
                timer.Start();
                action();
            }
            // Stays null when the action returns without a message box, because no tick ran while
            // a box was open.
            return shown;
        }
    }
}
