/*
 * Main window of a program that receives files sent over OBEX, by Bluetooth and, when switched on,
 * by IrDA, and saves them into a chosen folder. The constructor loads the save folder from a
 * settings file beside the executable and makes the radio discoverable. It then creates a
 * Listener, which keeps a reference to this form and reads SaveTo for each incoming file. Menu
 * items switch the Bluetooth radio mode or start and stop IrDA, and each one then calls GetStatus
 * to update the menu checks and the status label. Pressing Enter opens SelectFolder, whose result
 * replaces SaveTo and is written back to the settings file.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace moBlueCF1RUS
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		#region[definitions]
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ImageList imageList1;
        private MainMenu mainMenu1;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        /// <summary>
        /// Listener appends the incoming file name directly to this value, so it relies on a
        /// trailing backslash. The default ends with one, and so do the folders chosen in
        /// SelectFolder.
        /// </summary>
        public string SaveTo = @"\Storage Card\My Documents\";

		public ComponentResourceManager resources;
		private MenuItem menuItem3;
		private MenuItem menuItem4;
        MenuItem menuItem5;
        private MenuItem menuItem6;
        private MenuItem menuItem7;
        /// <summary>
        /// Created near the end of the constructor. Its worker thread reads SaveTo each time it
        /// saves a file.
        /// </summary>
        Listener listener;
        private Label label2;
        private Label label3;
        private Label linkLabel1;
        private Label label4;
        private Label label5;
        private IContainer components = null;
		#endregion

        public Form1(bool noform)
		{
			InitializeComponent();
            
            // Runs before the link label is filled from SaveTo below, so the label shows the
            // stored folder rather than the default.
            ReadSettings();

            // Puts the radio in discoverable mode before Listener starts the Bluetooth OBEX
            // listener, so other devices can find this one from startup.
            this.menuItem4_Click(this, EventArgs.Empty);
            GetStatus();

            // Must come after InitializeComponent and the radio setup. The Closing handler and the
            // IrDA menu items dereference this field.
            listener = new Listener(this);

            this.Paint += new PaintEventHandler(Form1_Paint);
            this.Closing += new CancelEventHandler(Form1_Closing);

            linkLabel1.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 8, FontStyle.Underline);
            linkLabel1.ForeColor = Color.Blue;
            linkLabel1.Text = SaveTo;

            label4.BringToFront();

            // On a 240x320 screen the form fills the display. The lower labels move down by 20 or
            // 65 pixels, and two of them switch to a 7-point font and wider sizes.
            Rectangle workingRectangle = Screen.PrimaryScreen.Bounds;

            if (workingRectangle.Height == 320 && workingRectangle.Width == 240)
            {
                this.Width = workingRectangle.Width;
                this.Height = workingRectangle.Height;

                linkLabel1.Location = new Point(linkLabel1.Location.X, linkLabel1.Location.Y + 20);
                label4.Location = new Point(170, label4.Location.Y+65);
                label5.Location = new Point(label5.Location.X, label5.Location.Y + 65);

                label5.Font = new Font("Segoe Condensed", 7, FontStyle.Regular);
                label4.Font = new Font("Segoe Condensed", 7, FontStyle.Regular);
                label5.Size = new Size(237, 65);

                label3.Size = new Size(237, 40);
            }

		}

        public Form1()
        {
            InitializeComponent();
        }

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

        /// <summary>
        /// Stopping both listeners ends the receive loops in Listener, which check IsListening.
        /// Closing itself is never cancelled.
        /// </summary>
        void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (listener.listenerIR.IsListening)
                listener.listenerIR.Stop();

            if (listener.listenerBT.IsListening)
            {
                listener.listenerBT.Stop();
                listener.listenerBT.Close();
                return;
            }

            return;
        }

        void Form1_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Pen p = new Pen(Color.Blue);

            // Draws a blue rule at y=37, under the title row, inset 3 pixels from each screen
            // edge. The title label ends at y=28 and the icon at y=35.
            g.DrawLine(p, 3, 37, Screen.PrimaryScreen.Bounds.Width - 3, 37);
            p.Dispose();
        }

        /// <summary>
        /// Shows the radio's current mode in the Bluetooth submenu. The checked item marks the
        /// mode, and the power-off item is disabled while the radio is already off. Modes other
        /// than these three leave the menu as it was, but the label text is still updated.
        /// </summary>
        private void GetStatus()
        {
            if (BluetoothRadio.PrimaryRadio.Mode == RadioMode.PowerOff)
            {
                menuItem3.Enabled = false;
                menuItem3.Checked = true;
                menuItem4.Checked = false;
                menuItem5.Checked = false;

                label2.ForeColor = Color.Red;
            }

            if (BluetoothRadio.PrimaryRadio.Mode == RadioMode.Connectable)
            {
                menuItem3.Enabled = true;
                menuItem3.Checked = false;
                menuItem4.Checked = false;
                menuItem5.Checked = true;

                label2.ForeColor = Color.Blue;
            }

            if (BluetoothRadio.PrimaryRadio.Mode == RadioMode.Discoverable)
            {
                menuItem3.Enabled = true;
                menuItem3.Checked = false;
                menuItem4.Checked = true;
                menuItem5.Checked = false;

                label2.ForeColor = System.Drawing.Color.Green;
            }
            label2.Text = "Статус BT: " + BluetoothRadio.PrimaryRadio.Mode.ToString();

        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu1 = new MainMenu();
            this.menuItem1 = new MenuItem();
            this.menuItem2 = new MenuItem();
            this.menuItem3 = new MenuItem();
            this.menuItem4 = new MenuItem();
            this.menuItem5 = new MenuItem();
            this.menuItem6 = new MenuItem();
            this.menuItem7 = new MenuItem();
            this.pictureBox1 = new PictureBox();
            this.label1 = new Label();
            this.imageList1 = new ImageList();
            this.label2 = new Label();
            this.label3 = new Label();
            this.linkLabel1 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            this.menuItem1.Text = "Выход";
            this.menuItem1.Click += new EventHandler(this.menuItem1_Click);
            
            this.menuItem2.MenuItems.Add(this.menuItem3);
            this.menuItem2.MenuItems.Add(this.menuItem4);
            this.menuItem2.MenuItems.Add(this.menuItem5);
            this.menuItem2.MenuItems.Add(this.menuItem6);
            this.menuItem2.MenuItems.Add(this.menuItem7);
            this.menuItem2.Text = "Bluetooth";
            this.menuItem3.Text = "Bluetooth выключен";
            this.menuItem3.Click += new EventHandler(this.menuItem3_Click);
            this.menuItem4.Text = "Bluetooth видим для других";
            this.menuItem4.Click += new EventHandler(this.menuItem4_Click);
            this.menuItem5.Text = "Bluetooth включен";
            this.menuItem5.Click += new EventHandler(this.menuItem5_Click);
            this.menuItem6.Text = "IrDA включен";
            this.menuItem6.Click += new EventHandler(this.menuItem6_Click);
            this.menuItem7.Text = "IrDA выключен";
            this.menuItem7.Click += new EventHandler(this.menuItem7_Click);
            
            this.pictureBox1.Location = new Point(212, 3);
            this.pictureBox1.Size = new Size(25, 32);
            
            this.label1.Font = new Font("Nina", 10, FontStyle.Bold);
            this.label1.Location = new Point(3, 9);
            this.label1.Size = new Size(207, 19);
            this.label1.Text = "moBlue RUS for CF1 {ellaLia}";
            
            this.imageList1.ImageSize = new Size(16, 16);
            
            this.label2.Font = new Font("Segoe Condensed", 9, FontStyle.Bold);
            this.label2.ForeColor = Color.Red;
            this.label2.Location = new Point(4, 40);
            this.label2.Size = new Size(176, 23);
            this.label2.Text = "Статус: ";

            this.label3.Font = new Font("Segoe Condensed", 9, FontStyle.Bold);
            this.label3.Location = new Point(4, 66);
            this.label3.Size = new Size(176, 40);
            this.label3.Text = "Сохранять в: (для изменения нажмите джойстик)";

            this.linkLabel1.Font = new Font("Segoe Condensed", 9, FontStyle.Underline);
            this.linkLabel1.Location = new Point(4, 98);
            this.linkLabel1.Size = new Size(176, 27);
            this.linkLabel1.Text = @"\Storage Card\My Documents\";


            this.label4.Font = new Font("Segoe Condensed", 8, FontStyle.Regular);
            this.label4.Location = new Point(110, 145);
            this.label4.Size = new Size(60, 15);
            this.label4.Text = "v 0.1.2 RUS";
            this.label4.TextAlign = ContentAlignment.TopRight;


            this.label5.Font = new Font("Segoe Condensed", 8, FontStyle.Regular);
            this.label5.Location = new Point(3, 145);
            this.label5.Size = new Size (176, 40);
            this.label5.Text = "(c) jaldanor.org 2006,\r\nруссификация и адаптация под .NET 1.0: ellaLia";

			this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Menu = this.mainMenu1;
            this.Text = "moBlue RUS";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);


        }


        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {         
            // Enter opens the folder picker modally. It returns an empty dir only when cancelled,
            // and in that case SaveTo is left as it was.
            if (e.KeyCode == System.Windows.Forms.Keys.Enter)
            {
                SelectFolder sf = new SelectFolder(this);

                sf.Invalidate();
                sf.dir = "\\";
                sf.ShowDialog();

                if (sf.dir != "")
                {
                    SaveTo = sf.dir;
                    
                    try
                    {
                        // Shows "..." plus the last 31 characters of the path. A path shorter than
                        // 31 characters, such as "\Storage Card\" (14), gives Substring a start
                        // index of -17. That throws ArgumentOutOfRangeException, and the catch
                        // then shows the path in full.
                        linkLabel1.Text = ("..."+sf.dir.Substring(sf.dir.Length - 31, 31));
                    }
                    catch (Exception)
                    {
                        linkLabel1.Text = sf.dir;
                    } 
                }

                // Runs whether or not the dialog was cancelled. After a cancel it rewrites the
                // file with the unchanged SaveTo.
                SaveSettings();
                return;
            }
        }
        #endregion

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
            // The default button is No. The listeners are stopped before exit so the receive loops
            // can end.
            if (MessageBox.Show("Если вы закроете это приложение, то вы не сможете получать файлы. Вы уверенны?", "moBlue - Выход", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
                if (listener.listenerBT.IsListening)
                {
                    listener.listenerBT.Stop();
                    listener.listenerBT.Close();
                }
                if (listener.listenerIR.IsListening)
                    listener.listenerIR.Stop();

                Application.Exit();
			}

			return;
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
            // Only writes the mode when the radio is not already off. GetStatus then disables this
            // item.
            if (BluetoothRadio.PrimaryRadio.Mode != RadioMode.PowerOff)
            {
                BluetoothRadio.PrimaryRadio.Mode = RadioMode.PowerOff;
            }

            GetStatus();
        }

		private void menuItem4_Click(object sender, System.EventArgs e)
		{
            BluetoothRadio.PrimaryRadio.Mode = RadioMode.Discoverable;
            GetStatus();
		}

        private void menuItem5_Click(object sender, EventArgs e)
        {
            BluetoothRadio.PrimaryRadio.Mode = RadioMode.Connectable;
            GetStatus();
        }




        private void menuItem6_Click(object sender, EventArgs e)
        {
            // Starts the IrDA OBEX listener. Listener saves the files it receives without a
            // confirmation prompt.
            listener.listenerIR.Start();
            GetStatus();
        }

        private void menuItem7_Click(object sender, EventArgs e)
        {
            listener.listenerIR.Stop();
            GetStatus();
        }

        /// <summary>
        /// The settings file sits beside the executable module, and its first line is the save
        /// folder. With no file, or an empty one (ReadLine returns null), SaveTo keeps its
        /// default.
        /// </summary>
        private void ReadSettings()
        {
            // The path is the folder of the running assembly's first module plus moBlue.conf.
            // SaveSettings builds the same path.
            if (File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().
                                  GetModules()[0].FullyQualifiedName) +
                                  "\\moBlue.conf"))
            {
                StreamReader sr = File.OpenText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().
                                                    GetModules()[0].FullyQualifiedName) +
                                                    "\\moBlue.conf");

                SaveTo = sr.ReadLine() ?? SaveTo;
                sr.Close();
            }
        }

        private void SaveSettings()
        {
            // File.CreateText overwrites any existing file, so afterwards it holds only a single
            // line with the current SaveTo.
            StreamWriter sw = File.CreateText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().
                                                  GetModules()[0].FullyQualifiedName) +
                                                  "\\moBlue.conf");

            sw.WriteLine(SaveTo);
            sw.Close();

        }
	}
}
