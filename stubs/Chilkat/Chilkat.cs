// Stand-in for Chilkat's SSL socket, which is a licensed outside component. UnlockComponent is
// its licence check and always refuses here; while the component is locked the socket does
// nothing: it never connects and has no data.
namespace Chilkat
{
    public class Cert
    {
        public string Sha1Thumbprint = "";
    }

    public class Socket
    {
        public string SessionLog = "";
        public string StringCharset = "";
        public int MaxReadIdleMs;
        public int MaxSendIdleMs;
        public readonly string Version = "Stand-in";

        public bool IsConnected { get { return false; } }

        public bool UnlockComponent(string unlockCode)
        {
            SessionLog += "UnlockComponent: keine gültige Lizenz.\r\n";
            return false;
        }

        public bool Connect(string hostname, int port, bool ssl, int maxWaitMs)
        {
            SessionLog += "Connect: Komponente nicht freigeschaltet.\r\n";
            return false;
        }

        public Cert GetSslServerCert()
        {
            return null;
        }

        public bool PollDataAvailable()
        {
            return false;
        }

        public string ReceiveString()
        {
            return null;
        }

        public bool SendBytes(byte[] data)
        {
            return false;
        }

        public bool Close(int maxWaitMs)
        {
            return true;
        }
    }
}
