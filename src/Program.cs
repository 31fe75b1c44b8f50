/*
 * Entry point that runs the main form, which starts the file listeners when it is created.
 */
using System.Windows.Forms;

namespace moBlueCF1RUS
{
    class Program
    {
        static void Main(string[] args)
        {
            Application.Run(new Form1(false));
			return;
        }
    }
}
