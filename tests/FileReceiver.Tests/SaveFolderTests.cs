using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using moBlueCF1RUS;
using Xunit;

namespace FileReceiver.Tests
{
    public class SaveFolderTests : Ui
    {
        /// <summary>
        /// Selects each named item of the open folder dialog's list (none for a name no item has)
        /// and presses Enter on it, then clicks the dialog's menu item ("Выбрать" or "Отмена").
        /// </summary>
        private void Browse(string[] names, string menu)
        {
            Task<bool> dialog = Task.Run(() => OnForm(f => f is SelectFolder, f =>
            {
                try
                {
                    ListView list = f.Controls.OfType<ListView>().Single();
                    foreach (string name in names)
                    {
                        foreach (ListViewItem item in list.Items)
                            item.Selected = item.Text == name;
                        PressEnter(list);
                    }
                    f.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == menu).PerformClick();
                    return true;
                }
                catch
                {
                    f.Close(); // else ShowDialog never returns and the test hangs
                    throw;
                }
            }));
            PressEnter(Form);
            Assert.True(dialog.Result);
        }

        [Fact]
        public void ChooseTakesTheBrowsedFolderAfterGoingDownAndUpAndShowsItsEnd()
        {
            Directory.CreateDirectory(Folder + "a");
            string[] steps = Folder.Trim('/').Split('/');
            Start(null);

            // No item is named "": Enter with nothing selected stays in "a".
            Browse(steps.Concat(new[] { "a", "", "..", "a" }).ToArray(), "Выбрать");

            string chosen = "\\" + string.Join("\\", steps) + "\\a\\";
            Assert.Equal(chosen, Form.SaveTo);
            Assert.Equal("..." + chosen.Substring(chosen.Length - 31), Label("...").Text);
            Assert.Equal(chosen, File.ReadAllLines(Settings)[0]);
        }

        [Fact]
        public void ChooseTakesTheSelectedFolderWholeOrWithNothingSelectedTheBrowsedOneAndCancelKeepsIt()
        {
            Start(null);

            Browse(new string[0], "Выбрать");
            string first = Form.SaveTo;
            Assert.Equal(Form.SaveTo, Label(Form.SaveTo).Text);

            File.Delete(Settings);
            Browse(new string[0], "Отмена");
            Assert.Equal(first, Form.SaveTo);
            Assert.Equal(first, File.ReadAllLines(Settings)[0]);

            Browse(new[] { "" }, "Выбрать");
            Assert.Equal("\\", Form.SaveTo);
        }

        [Fact]
        public void RememberedFolderIsShownAtStartAndReceivesTheFiles()
        {
            Start(Folder);
            Assert.Equal(Folder, Form.SaveTo);
            Assert.Equal(Folder, Label(Folder).Text);

            Send(BluetoothPort, "photo.jpg");
            Answer("Yes");
            WaitFor(Folder + "photo.jpg");
            Assert.True(File.Exists(Folder + "photo.jpg"));
        }
    }
}
