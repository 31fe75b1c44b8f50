/*
 * Receives files pushed over OBEX on a worker thread that the constructor starts. The Bluetooth
 * listener starts at once, while the IrDA one is only created here; Form1's menu starts and stops
 * it. For each request the sender's name is reduced to a bare file name and written into
 * Form1.SaveTo. Bluetooth transfers ask with a yes/no prompt first.
 */
using System;
using System.IO;
using System.Threading;

using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

using System.Windows.Forms;


namespace moBlueCF1RUS
{
    class Listener
    {
        public ObexListener listenerBT;
        public ObexListener listenerIR;
        private Form1 main;
        public Thread t;
        public bool FileAccepted = false;

        public Listener(Form1 main)
        {
            this.main = main;
                        
            listenerBT = new ObexListener(ObexTransport.Bluetooth);
            listenerIR = new ObexListener(ObexTransport.IrDA);

            listenerBT.Start();

            t = new Thread(new ThreadStart(this.DealWithRequest));
            t.Start();
        }

        public void DealWithRequest()
        {
            ObexListenerContext context;
            ObexListenerRequest request;
            string Filename;

            // Runs until the listener stops; a request that fails is dropped and the next one
            // awaited. Control then falls through to the IrDA loop, which runs only if that
            // listener was started.
            while (listenerBT.IsListening)
            {
                try
                {
                    context = listenerBT.GetContext();
                    request = context.Request;

                    // The leading slashes are removed from the raw URL and it is unescaped before
                    // GetLocalName. For example, "/photo%20one.jpg" becomes "photo one.jpg".
                    Filename = GetLocalName(Uri.UnescapeDataString(request.RawUrl.TrimStart(new char[] { '/' })));
                    if (Filename == null)
                        continue;

                    if (MessageBox.Show("Вы получили файл " + Filename + ". Вы хотите его сохранить?", "moBlue - Получен файл!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {


                        request.WriteFile(main.SaveTo + Filename);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }


            while (listenerIR.IsListening)
            {
                try
                {
                    context = listenerIR.GetContext();
                    request = context.Request;
                    Filename = GetLocalName(Uri.UnescapeDataString(request.RawUrl.TrimStart(new char[] { '/' })));
                    if (Filename == null)
                        continue;

                    // Unlike the Bluetooth loop, this loop writes IrDA files without asking.
                    request.WriteFile(main.SaveTo + Filename);

                }
                catch (Exception)
                {
                    continue;
                }

            }

        }

        /// <summary>
        /// Keeps only the final path segment of the sent name, so any folder parts in it are
        /// dropped. It returns null for an empty name, "." or "..", and both loops skip those
        /// requests.
        /// </summary>
        private static string GetLocalName(string name)
        {
            string local = Path.GetFileName(name);
            if (string.IsNullOrEmpty(local) || local == "." || local == "..")
                return null;
            return local;
        }

    }
}
