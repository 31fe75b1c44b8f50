// Stand-in for 32feet.NET's OBEX listener in InTheHand.Net: each transport is OBEX over TCP on
// 127.0.0.1, on the port in OBEX_BLUETOOTH_PORT (default 6500) or OBEX_IRDA_PORT (default 6501).
using System;
using System.IO;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace InTheHand.Net
{
    public enum ObexTransport
    {
        Bluetooth,
        IrDA
    }

    public class ObexListener
    {
        private readonly ObexTransport transport;
        private ObexTcpServer server;

        public ObexListener(ObexTransport transport)
        {
            this.transport = transport;
        }

        public bool IsListening
        {
            get { return server != null; }
        }

        public void Start()
        {
            if (server != null)
                return;

            bool bluetooth = transport == ObexTransport.Bluetooth;
            string port = Environment.GetEnvironmentVariable(bluetooth ? "OBEX_BLUETOOTH_PORT" : "OBEX_IRDA_PORT");
            server = new ObexTcpServer(port != null ? int.Parse(port) : bluetooth ? 6500 : 6501);

            // A radio going down takes its Bluetooth listener with it.
            if (bluetooth)
                BluetoothRadio.PrimaryRadio.PoweredOff += Stop;
        }

        public void Stop()
        {
            BluetoothRadio.PrimaryRadio.PoweredOff -= Stop;
            ObexTcpServer stopping = server;
            server = null;
            if (stopping != null)
                stopping.Stop();
        }

        public void Close()
        {
            Stop();
        }

        /// <summary>
        /// Blocks until a whole PUT has arrived. Throws once the listener is stopped.
        /// </summary>
        public ObexListenerContext GetContext()
        {
            ObexTcpServer current = server;
            if (current == null)
                throw new InvalidOperationException("The listener is not started.");
            return new ObexListenerContext(current.Receive());
        }
    }

    public class ObexListenerContext
    {
        private readonly ObexListenerRequest request;

        internal ObexListenerContext(ObexListenerRequest request)
        {
            this.request = request;
        }

        public ObexListenerRequest Request
        {
            get { return request; }
        }
    }

    public class ObexListenerRequest
    {
        private readonly string rawUrl;
        private readonly byte[] body;

        internal ObexListenerRequest(string name, byte[] body)
        {
            rawUrl = "/" + Uri.EscapeDataString(name);
            this.body = body;
        }

        public string RawUrl
        {
            get { return rawUrl; }
        }

        public void WriteFile(string fileName)
        {
            File.WriteAllBytes(fileName, body);
        }
    }
}
