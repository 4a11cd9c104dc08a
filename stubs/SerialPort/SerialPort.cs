// Stand-in for the serial device: this machine has no serial port and Mono's SerialPort cannot
// open a pseudo-terminal. The port name is "host:port" of a serial device server; the bytes go
// over TCP, and Read honours ReadTimeout by throwing TimeoutException as a serial port does.
using System.Net.Sockets;

namespace System.IO.Ports
{
    public class SerialPort
    {
        private readonly string portName;
        private TcpClient verbindung;

        public SerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            this.portName = portName;
            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;
        }

        public int BaudRate { get; set; }

        public int DataBits { get; set; }

        public Parity Parity { get; set; }

        public StopBits StopBits { get; set; }

        public Handshake Handshake { get; set; }

        public int ReadTimeout { get; set; }

        public int WriteTimeout { get; set; }

        public void Open()
        {
            int trenner = portName.LastIndexOf(':');
            if (trenner < 0)
            {
                throw new IOException("Der Port '" + portName + "' ist kein serieller Geräteserver (host:port).");
            }
            verbindung = new TcpClient(portName.Substring(0, trenner), Convert.ToInt32(portName.Substring(trenner + 1)));
            verbindung.NoDelay = true;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            verbindung.ReceiveTimeout = ReadTimeout;
            try
            {
                int gelesen = verbindung.GetStream().Read(buffer, offset, count);
                if (gelesen == 0)
                {
                    throw new IOException("Der serielle Geräteserver hat die Verbindung beendet.");
                }
                return gelesen;
            }
            catch (IOException ex) when (ex.InnerException is SocketException && IstTimeout(((SocketException)ex.InnerException).SocketErrorCode))
            {
                throw new TimeoutException("Der Vorgang hat das Timeout überschritten.");
            }
        }

        // Mono reports an expired receive timeout as WouldBlock, .NET as TimedOut.
        private static bool IstTimeout(SocketError fehler)
        {
            return fehler == SocketError.TimedOut || fehler == SocketError.WouldBlock;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            verbindung.SendTimeout = WriteTimeout;
            verbindung.GetStream().Write(buffer, offset, count);
        }
    }
}
