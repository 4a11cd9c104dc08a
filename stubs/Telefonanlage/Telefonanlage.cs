// Stand-in for the hotel's telephone system (PBX), one mode for each of DALNOREX's links. It
// prints what it receives and sends what the user types on standard input; it makes up no
// records of its own.
//   bp PORT         serial device server of the Business Phone line (Conf.Comport = 127.0.0.1:PORT)
//   fias HOST PORT  FIAS client of the program's server (Conf.EIGENE_ADRESSE, Conf.IG_BEF_PORT)
//   ig PORT [VER]   IntelliGate command port (Conf.IG_ADRESS, Conf.IG_BEF_PORT, VER = Conf.VersionP)
//   cdr HOST PORT   call-record lines to the program's listener (Conf.IG_CDR_PORT)
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal static class Telefonanlage
{
    private const byte STX = 0x02, ETX = 0x03, ENQ = 0x05, ACK = 0x06, NACK = 0x15;
    private static readonly Encoding Zeichen = Encoding.GetEncoding(28591);
    private static readonly BlockingCollection<string> Eingaben = new BlockingCollection<string>();

    private static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("Aufruf: Telefonanlage bp PORT | fias HOST PORT | ig PORT [VERSION] | cdr HOST PORT");
            return 2;
        }
        new Thread(() =>
        {
            string zeile;
            while ((zeile = Console.ReadLine()) != null)
            {
                Eingaben.Add(zeile);
            }
        }) { IsBackground = true }.Start();
        switch (args[0])
        {
            case "bp":
                BusinessPhone(Annehmen(Convert.ToInt32(args[1])));
                break;
            case "fias":
                Fias(new TcpClient(args[1], Convert.ToInt32(args[2])).GetStream());
                break;
            case "ig":
                IntelliGate(Annehmen(Convert.ToInt32(args[1])), args.Length > 2 ? args[2] : "I0791");
                break;
            case "cdr":
                NetworkStream cdr = new TcpClient(args[1], Convert.ToInt32(args[2])).GetStream();
                foreach (string satz in Eingaben.GetConsumingEnumerable())
                {
                    Senden(cdr, Zeichen.GetBytes(satz + "\r\n"), satz);
                }
                break;
        }
        return 0;
    }

    private static NetworkStream Annehmen(int port)
    {
        TcpListener server = new TcpListener(IPAddress.Loopback, port);
        server.Start();
        Console.WriteLine("warte auf DALNOREX an 127.0.0.1:" + port);
        TcpClient client = server.AcceptTcpClient();
        Console.WriteLine("verbunden mit " + client.Client.RemoteEndPoint);
        return client.GetStream();
    }

    private static void Senden(NetworkStream stream, byte[] daten, string anzeige)
    {
        stream.Write(daten, 0, daten.Length);
        Console.WriteLine("-> " + anzeige);
    }

    private static int Lesen(NetworkStream stream)
    {
        int zeichen = stream.ReadByte();
        if (zeichen < 0)
        {
            Console.WriteLine("Verbindung beendet.");
            Environment.Exit(0);
        }
        return zeichen;
    }

    /// <summary>
    /// Serial line: 't' to the 'T' poll while a typed record waits, the record framed with its XOR
    /// checksum on NACK, ACK to ENQ and to the order frame that follows.
    /// </summary>
    private static void BusinessPhone(NetworkStream stream)
    {
        string gesendet = null;
        while (true)
        {
            int zeichen = Lesen(stream);
            string satz;
            if (gesendet != null && (zeichen == ACK || zeichen == NACK))
            {
                Console.WriteLine("<- " + (zeichen == ACK ? "ACK" : "NACK (Satz abgelehnt)"));
                if (zeichen == ACK)
                {
                    Eingaben.TryTake(out satz);
                }
                gesendet = null;
            }
            else if (zeichen == 'T')
            {
                stream.WriteByte((byte)(Eingaben.Count > 0 ? 't' : 'T'));
            }
            else if (zeichen == NACK && Eingaben.Count > 0)
            {
                gesendet = Eingaben.ToArray()[0];
                byte[] text = Zeichen.GetBytes(gesendet);
                byte[] rahmen = new byte[text.Length + 3];
                rahmen[0] = STX;
                text.CopyTo(rahmen, 1);
                rahmen[text.Length + 1] = ETX;
                for (int i = 1; i < rahmen.Length - 1; i++)
                {
                    rahmen[rahmen.Length - 1] ^= rahmen[i];
                }
                Senden(stream, rahmen, gesendet);
            }
            else if (zeichen == ENQ)
            {
                stream.WriteByte(ACK);
                while (Lesen(stream) != STX)
                {
                }
                StringBuilder auftrag = new StringBuilder();
                byte pruefsumme = ETX;
                for (int b = Lesen(stream); b != ETX; b = Lesen(stream))
                {
                    auftrag.Append((char)b);
                    pruefsumme ^= (byte)b;
                }
                bool richtig = Lesen(stream) == pruefsumme;
                Console.WriteLine("<- " + auftrag + (richtig ? "" : "  (Prüfsumme falsch)"));
                stream.WriteByte(richtig ? ACK : NACK);
            }
        }
    }

    /// <summary>
    /// FIAS client: on the program's LS it describes itself (LD, LR, LA), answers the program's
    /// link-alive, prints every record and sends each typed line as a framed record, in UTF-8.
    /// </summary>
    private static void Fias(NetworkStream stream)
    {
        string letzter = "";
        Action<string> sende = satz =>
        {
            lock (stream)
            {
                Senden(stream, Encoding.UTF8.GetBytes("\x02" + satz + "\x03"), satz);
                letzter = satz;
            }
        };
        new Thread(() =>
        {
            foreach (string satz in Eingaben.GetConsumingEnumerable())
            {
                sende(satz);
            }
        }) { IsBackground = true }.Start();
        System.IO.MemoryStream satzEin = new System.IO.MemoryStream();
        while (true)
        {
            int zeichen = Lesen(stream);
            if (zeichen == STX)
            {
                satzEin.SetLength(0);
            }
            else if (zeichen != ETX)
            {
                satzEin.WriteByte((byte)zeichen);
            }
            else
            {
                string satz = Encoding.UTF8.GetString(satzEin.ToArray());
                Console.WriteLine("<- " + satz);
                string jetzt = "|DA" + DateTime.Now.ToString("yyMMdd") + "|TI" + DateTime.Now.ToString("HHmmss") + "|";
                if (satz.StartsWith("LS"))
                {
                    sende("LD" + jetzt.TrimEnd('|') + "|V#1.0|IFPBX|");
                    foreach (string art in new[] { "GI|FLRNGNGLGAGDDATI", "GO|FLRNDATI", "GC|FLRNGNDATI", "WR|FLRNDATI", "WC|FLRNDATI", "RE|FLRNMLDATI", "PS|FLRNDATIDDDUTA", "PA|FLRNASP#DATI" })
                    {
                        sende("LR|RI" + art + "|");
                    }
                    sende("LA" + jetzt);
                }
                else if (satz.StartsWith("LA") && !letzter.StartsWith("LA"))
                {
                    sende("LA" + jetzt);
                }
                else if (satz.StartsWith("LA"))
                {
                    letzter = "";
                }
            }
        }
    }

    /// <summary>
    /// IntelliGate command port: greeting, "Username:", "Password:", the version text, then the
    /// ready prompt "e0" on each empty line. Each h-command is answered with the command and the
    /// next result the user has typed (e.g. 0 or 1 for h7, or an error such as e5), or with the
    /// command alone when nothing was typed.
    /// </summary>
    private static void IntelliGate(NetworkStream stream, string version)
    {
        Senden(stream, Zeichen.GetBytes("\r\n"), "(Telnet-Kopf)");
        StringBuilder zeile = new StringBuilder();
        int schritt = 0;
        while (true)
        {
            int zeichen = Lesen(stream);
            if (schritt == 0)
            {
                if (zeichen == 0x01)
                {
                    Senden(stream, Zeichen.GetBytes("Username:"), "Username:");
                    schritt = 1;
                }
            }
            else if (zeichen != '\r')
            {
                zeile.Append((char)zeichen);
            }
            else
            {
                string text = zeile.ToString();
                zeile.Clear();
                if (schritt == 1)
                {
                    Console.WriteLine("<- Benutzer " + text);
                    Senden(stream, Zeichen.GetBytes("\r\nPassword:"), "Password:");
                    schritt = 2;
                }
                else if (schritt == 2)
                {
                    Console.WriteLine("<- Passwort");
                    Senden(stream, Zeichen.GetBytes("\r\n" + version), version);
                    schritt = 3;
                }
                else if (text.Trim() == "")
                {
                    stream.Write(Zeichen.GetBytes("e0\r\n"), 0, 4);
                }
                else
                {
                    Console.WriteLine("<- " + text.Replace('\t', ' '));
                    string ergebnis;
                    Eingaben.TryTake(out ergebnis);
                    Senden(stream, Zeichen.GetBytes(text + ergebnis), (text + ergebnis).Replace('\t', ' '));
                }
            }
        }
    }
}
