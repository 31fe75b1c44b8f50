using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using moBlueCF1RUS;
using Xunit;

// One radio, one settings file and one set of open forms: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileReceiver.Tests
{
    /// <summary>
    /// Starts the program's main form on its own ports, plays the phone with obexftp and answers
    /// the dialogs that the program opens.
    /// </summary>
    public abstract class Ui : IDisposable
    {
        private static int nextPort = 6610;
        protected readonly int BluetoothPort = nextPort++, IrdaPort = nextPort++;
        protected readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName + "/";
        protected static readonly string Settings = Path.Combine(Path.GetDirectoryName(typeof(Form1).Assembly.Location), "moBlue.conf");
        protected Form1 Form;

        /// <summary>
        /// Writes the settings file, or deletes it for null, then starts the form as Main does.
        /// </summary>
        protected Form1 Start(string settings)
        {
            if (settings == null)
                File.Delete(Settings);
            else
                File.WriteAllText(Settings, settings + "\n");
            Environment.SetEnvironmentVariable("OBEX_BLUETOOTH_PORT", BluetoothPort.ToString());
            Environment.SetEnvironmentVariable("OBEX_IRDA_PORT", IrdaPort.ToString());
            return Form = new Form1(true);
        }

        protected MenuItem Menu(string text)
        {
            return Form.Menu.MenuItems.Cast<MenuItem>().Concat(Form.Menu.MenuItems[1].MenuItems.Cast<MenuItem>()).Single(m => m.Text == text);
        }

        protected Label Label(string start)
        {
            return Form.Controls.OfType<Label>().Single(l => l.Text.StartsWith(start));
        }

        /// <summary>
        /// Sends a file from Folder's "out" as a phone does; remoteName sets the name it is sent under.
        /// obexftp exits with 255 even when the file went through, so its output is read instead.
        /// </summary>
        protected void Send(int port, string file, string remoteName = null)
        {
            string outbox = Directory.CreateDirectory(Folder + "out").FullName;
            File.WriteAllText(Path.Combine(outbox, file), "content of " + file);
            string rename = remoteName == null ? "" : "-o \"" + remoteName + "\" ";
            ProcessStartInfo info = new ProcessStartInfo("obexftp", "-n 127.0.0.1 -B " + port + " -U none -H -S " + rename + "-p " + file);
            info.WorkingDirectory = outbox;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process obexftp = Process.Start(info))
            {
                string output = obexftp.StandardOutput.ReadToEnd() + obexftp.StandardError.ReadToEnd();
                obexftp.WaitForExit();
                Assert.Matches("Sending .*done", output);
            }
        }

        protected static bool Listening(int port)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Waits for an open form that the test finds, then runs the action on that form's thread.
        /// </summary>
        protected static T OnForm<T>(Func<Form, bool> find, Func<Form, T> action)
        {
            for (int tries = 0; tries < 200; tries++)
            {
                Form form = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(find);
                if (form != null)
                    return (T)form.Invoke(action, form);
                Thread.Sleep(50);
            }
            throw new TimeoutException("No such form opened.");
        }

        /// <summary>
        /// Clicks a button of the message box that is open and returns the question it asked (Mono
        /// draws it from the box's field msgbox_text).
        /// </summary>
        protected static string Answer(string button)
        {
            return OnForm(f => f.Controls.OfType<Button>().Any(b => b.Text == button), f =>
            {
                f.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
                return (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
            });
        }

        protected static void PressEnter(Control control)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        protected static void WaitFor(string path)
        {
            for (int tries = 0; tries < 100 && !File.Exists(path); tries++)
                Thread.Sleep(50);
        }

        /// <summary>
        /// Stops both listeners so that the receive thread ends, removes the test's folder and
        /// closes any box left open.
        /// </summary>
        public void Dispose()
        {
            if (Form != null)
            {
                Listener listener = (Listener)typeof(Form1).GetField("listener", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
                listener.listenerBT.Stop();
                listener.listenerIR.Stop();
            }
            Directory.Delete(Folder, true);
            foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                open.BeginInvoke(new MethodInvoker(open.Close));
        }
    }
}
