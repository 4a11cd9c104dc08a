/*
 * Holds the program's settings as public fields with built-in defaults and stores them as XML in a
 * file named DALNOREX.config in a caller-given folder. The constructor completes the default
 * database connection string. SaveAppSettings serializes the whole object into the file.
 * LoadAppSettings deserializes the file into a temporary instance and copies its values field by
 * field onto this one. Both methods show any exception in a message box and report it through
 * their bool result instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using static Fias.Fias;

namespace DALNOREX
{
    /// <summary>
    /// XmlSerializer does not use this attribute; it writes the public fields, so the private flag
    /// below never reaches the file.
    /// </summary>
    [Serializable()]
    public class ApplicationSettings
    {
        /// <summary>
        /// Set to true by the constructor and never reset, so SaveAppSettings
        /// always writes the file and returns true unless the write fails.
        /// </summary>
        private bool appSettingsChanged;
        
        public string LogPfad = ".." ;
	public string LizenzText = " K E I N E   G Ü L T I G E   L I Z E N Z ";
        public bool logging ;
        public string Kopf1 = "Softwareentwicklung Musterfirma";
        public string Kopf2 = "A-1010 Musterstadt Musterweg 1";
        public string Fus = "Wir danken für Ihren Besuch" ;
        public int KopfHoehe = 1600;
        /// <summary>
        /// This is completed in the constructor with a data source path, so the value shown here is
        /// only a prefix.
        /// </summary>
        public string GDE_Connectionstring = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=";
        public string CDR_Connectionstring = "";
        public bool GspDatenAnz ;
        public bool SendeDatenAnz;
        public bool WeckRufDatenAnz ;
        public bool LinkDatenAnz;
        public int Lizenznummer;
        public string User = "Admin";
        public string Pw;
        public bool FIAS = true;  
        public bool BP;
        public bool IG;
        public string IG_ADRESS = "";
        public string EIGENE_ADRESSE = "0.0.0.0";
        public int IG_CDR_PORT = 1080;
        public int IG_BEF_PORT = 1051;
        public TELANL telanl;
        public string HotelNst = "9";
	public string UserName = "hotel";
        public string Password = "<PASSWORD>";
        public string VersionP = "I0791";
        public int ZiZu0;
        public int ZiZu1 = 1;
        public int ZiZu2 = 2;
        public int ZiZu3 = 3;
        public bool AaHotNstn;
        public int XPos;
        public int YPos;
        public int AuswH;
        public int AuswW;
        public bool SysTry = true;
        public bool Anmeldenerforderlich;
        public bool UnreinSetzen;
        public string Kundennummer = "";
        public string FingerPrint = "72DC919A8909064038C2329C9939C6FFA1F6674F";
        public int ZellenNr;
        public int Abmeldezeit = 30;

        public string Comport = "COM1";
        public int SendeT = 20;
        public int WarteAufDaten = 5;
 
        #region Einstellungen
        public bool AmtsBer = true;
        public bool DurchwahlBer = true;
        public bool ZiZiWahl = true;
        public bool Vorschau = true;
        public int Bericht = 1;
        #endregion

        #region Waehrung
        public int MwSt = 20;
        public double KostenPP = 0.06;
        public double DefGebPP = 0.22;
        #endregion

        #region OrtsGebuehren
        public int DefRu = 3;
        public int DefKst = 1;
        public bool DefGast = true;
        public string DefName = "Zimmer";
        #endregion

        #region Spezial
        public string SPin0 = "D";
        public string SPin1 = "E";
        public string SPin2 = "F";
        public int SPout0 = 6;
        public int SPout1 = 1;
        public int SPout2 = 5;
        public int Ktrasf = 1;
        #endregion


        public ApplicationSettings()
        {
            // With a common program files folder of C:\Program Files\Common Files, the data source
            // becomes C:\Program Files\Common Files\GARLADEX.mdb;. Deserialization also runs this
            // constructor, but a GDE_Connectionstring element in the file then overwrites the
            // result.
            GDE_Connectionstring = GDE_Connectionstring + System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles) + "\\GARLADEX.mdb;";
            appSettingsChanged = true;
          
        }




        /// <summary>
        /// Writes all public fields to DALNOREX.config in the given folder, replacing any existing
        /// file. The path is built by plain concatenation with a backslash, so Pfad should not end
        /// in one.
        /// </summary>
        public bool SaveAppSettings(string Pfad)
        {
            // The flag is always true after construction, so in practice this branch always runs.
            if (appSettingsChanged)
            {
                StreamWriter sw = null;
                XmlSerializer xmlSer = null;
                try
                {
                    xmlSer = new XmlSerializer(typeof(ApplicationSettings));
                    // The false argument truncates an existing file. A missing folder throws here
                    // and ends in the catch block.
                    sw = new StreamWriter(Pfad + "\\" + "DALNOREX.config", false);
                    
                    // A failure part way through can leave a truncated or partial file behind,
                    // because the file was already opened for overwrite.
                    xmlSer.Serialize(sw, this);
                }
                catch (Exception ex)
                {
                    // Failures are shown to the user and reported as false.
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                    return false;
                }
                finally
                {
                    if (sw != null)
                        sw.Close();
                }
            }
            // This is reached only when no exception occurred, so true here means the file was
            // written.
            return appSettingsChanged;
        }

        /// <summary>
        /// Reads DALNOREX.config from the given folder into this instance and returns true only
        /// when the file existed and was parsed. With no file it returns false without a message,
        /// and every field keeps its current value.
        /// </summary>
        public bool LoadAppSettings(string Pfad)
        {
            XmlSerializer xs = null;
            FileStream fs = null;
            bool result = false;
            try
            {
                xs = new XmlSerializer(typeof(ApplicationSettings));
                // The file path is built the same way as in SaveAppSettings. For example, a Pfad
                // of C:\Daten gives C:\Daten\DALNOREX.config.
                FileInfo fi = new FileInfo(Pfad + "\\" + "DALNOREX.config");
                if (fi.Exists)
                {
                    fs = fi.OpenRead();
                    // Malformed XML throws here, before any field is copied, so a failed load
                    // leaves this object unchanged. An element missing from the file keeps the
                    // temporary instance's default, and that default, not the current value, is
                    // then copied over.
                    ApplicationSettings s = (ApplicationSettings)xs.Deserialize(fs);
                    // The flag is set before the copying, but the copying is plain assignments
                    // that cannot fail, so a true result always comes with all copied values in
                    // place.
                    result = true;
                  
                    // Each field is copied by hand, so a new public field is only restored from
                    // the file if an assignment is added here as well.
                    LizenzText = s.LizenzText;
                    Lizenznummer = s.Lizenznummer;
                    LogPfad = s.LogPfad;
                    logging = s.logging;
                    GspDatenAnz = s.GspDatenAnz;
                    SendeDatenAnz = s.SendeDatenAnz;
                    WeckRufDatenAnz = s.WeckRufDatenAnz;
                    XPos = s.XPos;
                    YPos = s.YPos;
                    AuswH = s.AuswH;
                    AuswW = s.AuswW;

                    Kopf1 = s.Kopf1;
                    Kopf2 = s.Kopf2;
                    Fus = s.Fus;
                    KopfHoehe = s.KopfHoehe;
                    GDE_Connectionstring = s.GDE_Connectionstring;
                    CDR_Connectionstring = s.CDR_Connectionstring;
                    ZellenNr = s.ZellenNr;
                    Anmeldenerforderlich = s.Anmeldenerforderlich;
                    Abmeldezeit = s.Abmeldezeit;
                    Comport = s.Comport;
                    SendeT = s.SendeT;
                    WarteAufDaten = s.WarteAufDaten;

                    User = s.User;
                    Pw = s.Pw;
                    AmtsBer = s.AmtsBer;
                    DurchwahlBer = s.DurchwahlBer;
                    ZiZiWahl = s.ZiZiWahl;
                    Bericht = s.Bericht;
                    Vorschau = s.Vorschau;

                    MwSt = s.MwSt;
                    KostenPP = s.KostenPP;
                    DefGebPP = s.DefGebPP;
                    DefRu = s.DefRu;
                    DefKst = s.DefKst;
                    DefGast = s.DefGast;
                    DefName = s.DefName;
                    SysTry = s.SysTry;
                    SPin0 = s.SPin0;
                    SPin1 = s.SPin1;
                    SPin2 = s.SPin2;
                    SPout0 = s.SPout0;
                    SPout1 = s.SPout1;
                    SPout2 = s.SPout2;
                    Ktrasf = s.Ktrasf;
                    BP = s.BP;
                    IG = s.IG;
                    FIAS = s.FIAS;

                    EIGENE_ADRESSE = s.EIGENE_ADRESSE;
                    IG_ADRESS = s.IG_ADRESS;
                    IG_BEF_PORT = s.IG_BEF_PORT;
                    IG_CDR_PORT = s.IG_CDR_PORT;
                    Password = s.Password;
                    UserName = s.UserName;
                    HotelNst = s.HotelNst;

                    VersionP = s.VersionP;
                    ZiZu0 = s.ZiZu0; 
                    ZiZu1 = s.ZiZu1; 
                    ZiZu2 = s.ZiZu2; 
                    ZiZu3 = s.ZiZu3;
                    AaHotNstn = s.AaHotNstn;

                    UnreinSetzen = s.UnreinSetzen;
                    Kundennummer = s.Kundennummer;
                    FingerPrint = s.FingerPrint;

                    // This copies the reference produced by deserialization, so after loading this
                    // object and the temporary instance share the same telanl value.
                    telanl = s.telanl;
                    LinkDatenAnz = s.LinkDatenAnz;
                }
            }
            catch (Exception ex)
            {
                // Read and parse errors end up here. They are shown to the user, and result stays
                // false.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            
            // False covers both a missing file and a failed read, so callers cannot tell the two
            // cases apart from the return value.
            return result;
        }
    }
}
