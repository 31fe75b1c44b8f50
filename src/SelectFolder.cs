/*
 * Modal folder picker that browses the device's folders from the root and reports the choice
 * through the public dir field. ReadDir fills the list with the subfolders, plus a ".." entry
 * everywhere except the root. Enter moves into a folder or up to the parent. The menu's select
 * item closes the dialog with either the highlighted folder or the one being browsed. Cancel sets
 * dir to an empty string, which the caller reads as no choice.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using System.Timers;

namespace moBlueCF1RUS
{
	/// <summary>
	/// Summary description for SelectFolder.
	/// </summary>
	public class SelectFolder : Form
	{
        private Form1 main;
        private ImageList imageList1;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private MainMenu mainMenu1;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        public string dir = "\\";
        private string AppDir = "";
        private IContainer components = null;

         
        
		public SelectFolder(Form1 main)
		{
            this.main = main;

            // Must be set before InitializeComponent, which loads folder.bmp, file.bmp and
            // back.bmp from this folder.
            AppDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + Path.DirectorySeparatorChar;

			InitializeComponent();
            // Clears the list built in InitializeComponent, including its "Storage Card" entry,
            // and lists the root instead.
            ReadDir(dir);

		}

        /// <summary>
        /// Sets dir before listing, so later navigation and the select item work from the folder
        /// now shown. Image index 2 marks "..", and 0 marks a folder. The first item is selected so
        /// Enter works without moving the selection.
        /// </summary>
        private void ReadDir(string path)
        {
            dir = path;

            listView1.Items.Clear();

            if (path != "\\")
            { 
                listView1.Items.Add(new ListViewItem(".."));
                listView1.Items[0].ImageIndex = 2;            
            }

            string[] folders = Directory.GetDirectories(path);

            for (int i = 0; i < folders.Length; i++)
            {
                listView1.Items.Add(new ListViewItem(Path.GetFileName(folders[i])));
                listView1.Items[listView1.Items.Count - 1].ImageIndex = 0;

            }

            if (listView1.Items.Count>0) listView1.Items[0].Selected = true;
        }

        /// <summary>
        /// Returns the parent path with its trailing backslash. For "\Storage Card\My Documents\",
        /// the trailing backslash is cut off, the last remaining backslash is found at index 13,
        /// and the first 14 characters, "\Storage Card\", are returned. From "\Storage Card\" the
        /// result is "\".
        /// </summary>
        public string GetParentPath(string path)
        {
            var length = path.Length;
            if (path.EndsWith("\\"))
                path = path.Substring(0, path.Length - 1);

            for (var i = path.Length - 1; i > -1; i--)
            {
                if (path[i] != '\\') continue;

                length = i + 1;
                break;
            }

            return path.Substring(0, length);
        }



		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
 				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            ListViewItem lv = new ListViewItem();
            this.mainMenu1 = new MainMenu();
            this.menuItem1 = new MenuItem();
            this.menuItem2 = new MenuItem();
            this.listView1 = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.imageList1 = new ImageList();

            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            this.menuItem1.Text = "Выбрать";
            this.menuItem1.Click += new EventHandler(this.menuItem1_Click);
            this.menuItem2.Text = "Отмена";
            this.menuItem2.Click += new EventHandler(this.menuItem2_Click);


            this.listView1.Font = new Font("Nina", 8, FontStyle.Regular);
            this.listView1.HeaderStyle = ColumnHeaderStyle.None;

            lv.ImageIndex = 0;
            lv.Text = "Storage Card";
            listView1.Items.Add(lv);
            
            this.listView1.Location = new Point(0, 0);
            this.listView1.Size = new Size(176, 180);
            this.listView1.SmallImageList = this.imageList1;
            this.listView1.View = System.Windows.Forms.View.List;
            


            imageList1.Images.Clear();
            imageList1.ImageSize = new Size(16, 16);

            Bitmap bmp = new Bitmap(AppDir + "folder.bmp");
            imageList1.Images.Add(bmp);
            bmp = new Bitmap(AppDir + "file.bmp");
            imageList1.Images.Add(bmp);
            bmp = new Bitmap(AppDir + "back.bmp");
            imageList1.Images.Add(bmp);            
            


            this.Size = new Size(176, 220);
            this.Controls.Add(this.listView1);
            this.Menu = this.mainMenu1;
            this.Text = "Куда сохранять:";
            this.listView1.KeyDown += new KeyEventHandler(SelectFolder_KeyDown);
            
            Rectangle workingRectangle = Screen.PrimaryScreen.Bounds;
            
            if (workingRectangle.Height == 320 && workingRectangle.Width == 240)
            {
                this.Width = workingRectangle.Width;
                this.Height = workingRectangle.Height;


                this.listView1.Size = new Size(240, 250);
            }


        }
        #endregion


        private void menuItem1_Click(object sender, EventArgs e)
        {
            int SelectedIndex = -1;

            for (int i = 0; i < listView1.Items.Count; i++)
            {
                if (listView1.Items[i].Selected == true)
                {
                    SelectedIndex = i;
                    break;
                }
            }


            // Nothing selected counts as "..", so the folder being browsed is the result.
            string item = SelectedIndex == -1 ? ".." : listView1.Items[SelectedIndex].Text;

            // Choosing a highlighted folder descends into it. With dir "\Storage Card\" and item
            // "Photos", dir becomes "\Storage Card\Photos\". Otherwise dir keeps the folder being
            // browsed.
            if (!(item == "..") && Directory.Exists(dir + item) && listView1.Items[SelectedIndex].ImageIndex == 0)
            {
                item = Path.Combine(dir, item);
                item += "\\";
                dir = item;
            }


            this.Close();
            main.BringToFront();

            return;
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
            // An empty dir tells Form1 the dialog was cancelled.
            dir = "";
            this.Close();
            main.BringToFront();

            return;
        }

        /// <summary>
        /// Enter only navigates: ".." goes up and a folder goes down. The dialog stays open, and
        /// with nothing selected Enter does nothing.
        /// </summary>
        private void SelectFolder_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.KeyCode == System.Windows.Forms.Keys.Enter)
            {
                int SelectedIndex = -1;
                for (int i = 0; i < listView1.Items.Count; i++)
                    if (listView1.Items[i].Selected)
                    {
                        SelectedIndex = i;
                        break;
                    }
                if (SelectedIndex == -1)
                    return;

                var item = listView1.Items[SelectedIndex].Text;
                if (item == "..")
                {
                    item = GetParentPath(dir);
                    ReadDir(item);
                    return;
                }

                if (Directory.Exists(dir + item) && listView1.Items[SelectedIndex].ImageIndex == 0)
                {
                    item = System.IO.Path.Combine(dir, item);
                    item += "\\";
                    ReadDir(item);
                    return;
                }
            }
        }
	}
}
