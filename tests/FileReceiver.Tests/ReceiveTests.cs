using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace FileReceiver.Tests
{
    public class ReceiveTests : Ui
    {
        [Fact]
        public void StartMakesTheRadioDiscoverableListensAndShowsTheDefaultFolder()
        {
            Start(null);

            Assert.Equal(Color.Green, Label("Статус BT: Discoverable").ForeColor);
            Assert.True(Menu("Bluetooth видим для других").Checked);
            Assert.Equal(Form.SaveTo, Label(@"\Storage Card\My Documents\").Text);
            Assert.True(Listening(BluetoothPort));
        }

        [Fact]
        public void RadioMenuSetsTheModeChecksAndStatus()
        {
            Start(null);

            Menu("Bluetooth выключен").PerformClick();
            Assert.Equal(Color.Red, Label("Статус BT: PowerOff").ForeColor);
            Assert.True(Menu("Bluetooth выключен").Checked);
            Assert.False(Menu("Bluetooth выключен").Enabled);

            Menu("Bluetooth включен").PerformClick();
            Assert.Equal(Color.Blue, Label("Статус BT: Connectable").ForeColor);
            Assert.True(Menu("Bluetooth включен").Checked);
            Assert.False(Menu("Bluetooth выключен").Checked);
            Assert.True(Menu("Bluetooth выключен").Enabled);

            Menu("Bluetooth видим для других").PerformClick();
            Assert.Equal(Color.Green, Label("Статус BT: Discoverable").ForeColor);
            Assert.True(Menu("Bluetooth видим для других").Checked);
            Assert.False(Menu("Bluetooth включен").Checked);
        }

        [Fact]
        public void BluetoothFileIsAskedAboutAndSavedOnlyOnYesAndABadNameOrAFailedWriteIsSkipped()
        {
            Start(null).SaveTo = Folder;

            Send(BluetoothPort, "photo.jpg");
            Assert.Equal("Вы получили файл photo.jpg. Вы хотите его сохранить?", Answer("Yes"));
            WaitFor(Folder + "photo.jpg");
            Assert.Equal("content of photo.jpg", File.ReadAllText(Folder + "photo.jpg"));

            Directory.CreateDirectory(Folder + "taken.txt"); // a folder of that name: the write fails
            Send(BluetoothPort, "taken.txt");
            Answer("Yes");

            Send(BluetoothPort, "refused.txt");
            Answer("No");
            Send(BluetoothPort, "dots.txt", "..");
            Send(BluetoothPort, "next.txt");
            Assert.Contains("next.txt", Answer("Yes"));
            WaitFor(Folder + "next.txt");
            Assert.Equal(new[] { "next.txt", "photo.jpg" }, Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void IrdaSavesWithoutAskingOnceBluetoothIsOffPastAFailedWriteUntilStopped()
        {
            Start(null).SaveTo = Folder;

            Menu("IrDA включен").PerformClick();
            Menu("Bluetooth выключен").PerformClick();
            Directory.CreateDirectory(Folder + "taken.txt"); // the write fails, and the next file still comes
            Send(IrdaPort, "taken.txt");
            Send(IrdaPort, "beam.txt");
            WaitFor(Folder + "beam.txt");
            Assert.Equal("content of beam.txt", File.ReadAllText(Folder + "beam.txt"));

            Menu("IrDA выключен").PerformClick();
            Assert.False(Listening(IrdaPort));
        }

        [Fact]
        public void ExitAsksAndStopsBothListenersOnlyOnYesAndClosingStopsThemToo()
        {
            Start(null);
            MenuItem exit = Menu("Выход");
            Menu("IrDA включен").PerformClick();

            Task<string> no = Task.Run(() => Answer("No"));
            exit.PerformClick();
            Assert.StartsWith("Если вы закроете это приложение", no.Result);
            Assert.True(Listening(BluetoothPort));

            Task<string> yes = Task.Run(() => Answer("Yes"));
            exit.PerformClick();
            yes.Wait();
            Application.DoEvents(); // takes the quit message that Exit left for this thread's next loop
            Assert.False(Listening(BluetoothPort));
            Assert.False(Listening(IrdaPort));

            Start(null).Show();
            Menu("IrDA включен").PerformClick();
            Form.Close();
            Assert.False(Listening(BluetoothPort));
            Assert.False(Listening(IrdaPort));
        }
    }
}
