/*
 * Entry points, taking ANSI (LPStr) strings, that open the mail editor, send a mail in the
 * background or fetch incoming mail. Each first loads the database connection and account setup
 * into the shared Globalne members. PokazOknoDoWysylki, WyslijWTle and OdbierzWTle each rebuild
 * the connection string from a comma-separated argument, copy the ids and account type, check the
 * database version, and read the first account row and the folder list. They then pass the session
 * id to a helper that creates the nested class. The nested class runs the form or the background
 * worker and copies its result into the static ID_Maila, which the send and window entry points
 * return. Because ID_Maila and Globalne are static, what one call leaves behind is seen by the
 * next.
 */
using System;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using PELSANIA.RALSAVEL.DMS.Library;

using PELSANIA.RALSAVEL.DMS;
using PELSANIA.RALSAVEL.DMS.Library.Formularze;
using DevExpress.LookAndFeel;
using PELSANIA.RALSAVEL.DMS.Library.Klasy;
using DevExpress.Skins;
using System.Data;

namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{
    /// <summary>
    /// State is process-wide, so calls are not independent: each entry point overwrites the
    /// connection string, ids and account settings left by the previous one, and ID_Maila carries
    /// over between calls.
    /// </summary>
    public static class ePocztaExported
    {
        /// <summary>
        /// Result code shared by all entry points and the nested class. It is "-1" at start and
        /// after an exception in a background send, and "-2" when no account row exists. Otherwise
        /// it is the id copied from the form or sender. "-4" is returned directly and is never
        /// stored here.
        /// </summary>
        private static string ID_Maila = "-1";
        /// <summary>
        /// C# runs a static constructor once, before the first access to any member, so resolver
        /// and skin setup happen once whichever entry point is called first; the resolver is set up
        /// ahead of the skin code.
        /// </summary>
        static ePocztaExported()
        {
            AssemblyResolver.Init();
            RejestrujSkorkeRalsavel();
        }

        /// <summary>
        /// Registers the skin assembly and the bonus skins and enables form skinning before the
        /// style is chosen, so the "WF-AukcjeSkin" name is already registered when SetSkinStyle
        /// looks it up.
        /// </summary>
        public static void RejestrujSkorkeRalsavel()
        {
            SkinManager.Default.RegisterAssembly(typeof(DevExpress.UserSkins.WFAukcjeSkinProject).Assembly);
            DevExpress.Skins.SkinManager.EnableFormSkins();
            DevExpress.UserSkins.BonusSkins.Register();
            UserLookAndFeel.Default.SetSkinStyle("WF-AukcjeSkin");
        }

        /// <summary>
        /// Shows the send window for session param1 through PokazOknoWysylkiSTA, so the form runs
        /// on an STA thread. Exceptions are shown in a message box and swallowed, so the caller
        /// learns the outcome only from ID_Maila.
        /// </summary>
        public static void UruchomPokazOknoWysylkiInnerClass([MarshalAs(UnmanagedType.LPStr)]string param1)
        {
            try
            {
                ePocztaExportedInnerClass op = new ePocztaExportedInnerClass();
                op.PokazOknoWysylkiSTA(param1);
            }
            catch (Exception ex)
            {
                string msg = "Wystąpił błąd w metodzie UruchomPokazOknoWysylkiInnerClass:" + ex.Message;
                XtraMessageBox.Show(msg, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        /// <summary>
        /// Runs the background send for session param1 on the calling thread, without the STA
        /// switch used for the window; exceptions are shown and swallowed, and the outcome is read
        /// from ID_Maila afterwards.
        /// </summary>
        public static void UruchomWyslanieMailaWTle([MarshalAs(UnmanagedType.LPStr)]string param1)
        {
            try
            {
                ePocztaExportedInnerClass op = new ePocztaExportedInnerClass();
                op.WyslijEMailaWTle(param1);
            }
            catch (Exception ex)
            {
                string msg = "Wystąpił błąd w metodzie UruchomPokazOknoWysylkiInnerClass:" + ex.Message;
                XtraMessageBox.Show(msg, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Returns the editor's mail id, or one of these codes: "-4" for a version mismatch, "-2"
        /// when no account row matches, "-1" for an exception caught here. If connectionString does
        /// not split into exactly four parts, nothing is set up and the current ID_Maila is
        /// returned unchanged ("-1" on a first call).
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static string PokazOknoDoWysylki([MarshalAs(UnmanagedType.LPStr)]string connectionString, [MarshalAs(UnmanagedType.LPStr)]string IdSesji, [MarshalAs(UnmanagedType.LPStr)]string IdFirmy, [MarshalAs(UnmanagedType.LPStr)]string IdProgramu, [MarshalAs(UnmanagedType.LPStr)]string IdUzytkownika, [MarshalAs(UnmanagedType.LPStr)]string TypKonta)
        {
            try
            {
                // Expected form is server,database,user,password. For example, "srv,db,usr,pwd"
                // gives four parts, mapped to Data Source, Initial Catalog, User Id and Password.
                // A password containing a comma yields five parts and skips the whole setup.
                string[] conn = connectionString.Split(',');
                if (conn.Length == 4)
                {
                    Globalne.ConnectionString = "Data Source=" + conn[0] + ";User Id=" + conn[2] + ";Password=" + conn[3] + ";Initial Catalog=" + conn[1] + ";app='Syvafen RALSAVEL - ePoczta';Connect Timeout=60";
                    // When both credentials are empty, as in "srv,db,,", the string is rebuilt
                    // with Integrated Security (Windows authentication) and without User Id or
                    // Password.
                    if (string.IsNullOrEmpty(conn[2]) && string.IsNullOrEmpty(conn[3]))
                    {
                        Globalne.ConnectionString = "Data Source=" + conn[0] + ";Initial Catalog=" + conn[1] + ";Integrated Security=true;app='Syvafen RALSAVEL - ePoczta';Connect Timeout=60";
                    }
                    // Empty ids keep the values from an earlier call. A non-numeric id makes
                    // int.Parse throw, which lands in the catch below and returns "-1".
                    if (!string.IsNullOrEmpty(IdFirmy))
                    {
                        Globalne.IdFirmy = int.Parse(IdFirmy);
                    }
                    if (!string.IsNullOrEmpty(IdProgramu))
                    {
                        Globalne.IdProgramu = int.Parse(IdProgramu);
                    }
                    if (!string.IsNullOrEmpty(IdUzytkownika))
                    {
                        Globalne.IdUzytkownika = int.Parse(IdUzytkownika);
                    }
                    // Only U/u and F/f change the account type. Any other value keeps what
                    // Globalne.KontoIndywidualne already holds, and that value then selects the
                    // configuration row below.
                    if (TypKonta == "U" || TypKonta == "u")
                        Globalne.KontoIndywidualne = true;
                    else if (TypKonta == "F" || TypKonta == "f")
                        Globalne.KontoIndywidualne = false;


                    // The database version must equal Globalne.wersjaProgramu exactly. On a
                    // mismatch the user sees both values and "-4" is returned before any account
                    // or folder data is loaded.
                    string versja = ProceduryWbudowane.ZwrocNrWersji();
                    if (versja != Globalne.wersjaProgramu)
                    {
                        var msg = "Wersja bazy i wersja programu różnią się." + System.Environment.NewLine + "Wersja programu: " + Globalne.wersjaProgramu + System.Environment.NewLine + "Wersja bazy: " + versja;
                        XtraMessageBox.Show(msg, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return "-4";
                    }

                    // Only the first returned row is used. Port and Potwierdzenie_Odbioru go
                    // through int.Parse and bool.Parse, so a non-numeric port, or flag text other
                    // than True or False (case ignored), throws and yields "-1".
                    DataTable dt = ProceduryWbudowane.PobierzKonfiguracje((bool)Globalne.KontoIndywidualne);
                    if (dt.Rows.Count > 0)
                    {
                        Globalne.IdKonfiguracji = int.Parse(dt.Rows[0]["Id"].ToString());
                        Globalne.NazwaKonta = dt.Rows[0]["Nazwa"].ToString();
                        Globalne.AdresEmail = dt.Rows[0]["Adres_Email"].ToString();
                        Globalne.Haslo = dt.Rows[0]["Haslo"].ToString();
                        Globalne.Login = dt.Rows[0]["Login"].ToString();
                        Globalne.SerwerPocztyWych = dt.Rows[0]["Serwer_Poczty_Wychodzacej"].ToString();
                        // Port text "465" becomes 465. A DBNull port gives "" from ToString, which
                        // makes int.Parse throw.
                        Globalne.PortPocztyWych = int.Parse(dt.Rows[0]["Port_Poczty_Wychodzacej"].ToString());
                        Globalne.SSLPocztyWych = dt.Rows[0]["SSL_Poczty_Wychodzacej"].ToString();
                        Globalne.AutPocztyWych = dt.Rows[0]["Aut_Poczty_Wychodzacej"].ToString();
                        Globalne.Nr_skrzynki = 2;
                        Globalne.PotwierdzenieOdbioru = bool.Parse(dt.Rows[0]["Potwierdzenie_Odbioru"].ToString());
                        // The folder table is fetched only when ds has no table named EmailFolder,
                        // so later calls in the same process reuse the one already loaded.
                        if (Globalne.ds.Tables["EmailFolder"] == null)
                        {
                            Globalne.ds.Tables.Add(ProceduryWbudowane.PobierzFoldery(null, null, null, null, true));
                        }

                        // Both maps are cleared before refilling because Dictionary.Add throws on
                        // an existing key. A repeated KOD or ID_FOLDERU within the rows still
                        // throws and ends in "-1".
                        Globalne.dictIdKod.Clear();
                        Globalne.dictIdNazwa.Clear();
                        for (int i = 0; i < Globalne.ds.Tables[0].Rows.Count; i++)
                        {
                            // A row with KOD "K1", ID_FOLDERU "7" and NAZWA_FOLDERU "N" adds
                            // "K1"→7 to dictIdKod and 7→"N" to dictIdNazwa.
                            Globalne.dictIdKod.Add(Globalne.ds.Tables[0].Rows[i]["KOD"].ToString(), Int32.Parse(Globalne.ds.Tables[0].Rows[i]["ID_FOLDERU"].ToString()));
                            Globalne.dictIdNazwa.Add(Int32.Parse(Globalne.ds.Tables[0].Rows[i]["ID_FOLDERU"].ToString()), Globalne.ds.Tables[0].Rows[i]["NAZWA_FOLDERU"].ToString());
                        }

                        // Blocks until the window closes and its id is copied into ID_Maila, which
                        // is returned below. Errors inside are shown and swallowed there, so they
                        // never reach this method's catch.
                        UruchomPokazOknoWysylkiInnerClass(IdSesji);
                    }
                    else
                    {
                        // Only F/f selects the company-account message; U/u and any other value
                        // get the user-account message.
                        if (TypKonta == "F" || TypKonta == "f")
                        {
                            XtraMessageBox.Show("Konto firmowe nie zostało zdefiniowane w programie e-Poczta RALSAVEL.", "Komunikat e-Poczta RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        else
                        {
                            XtraMessageBox.Show("Konto użytkownika nie zostało zdefiniowane w programie e-Poczta RALSAVEL.", "Komunikat e-Poczta RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        // Stored in the shared field and returned below, so a later call that
                        // skips setup also returns "-2".
                        ID_Maila = "-2";
                    }
                }
                return ID_Maila;
            }
            catch (Exception ex)            
            {
                // ex.ToString() includes the exception type and stack trace, unlike the ex.Message
                // shown by the helpers. ID_Maila is left as it was.
                string msg = "Wystąpił błąd: " + ex.ToString();
                XtraMessageBox.Show(msg, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return "-1";
            }
        }

        /// <summary>
        /// Same setup and return codes as PokazOknoDoWysylki, with two additions: the BlokujLinki
        /// flag is read from the position settings, and the mail is sent through WysylkaWTle
        /// without showing the editor. The sender's id is returned.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static string WyslijWTle([MarshalAs(UnmanagedType.LPStr)]string connectionString, [MarshalAs(UnmanagedType.LPStr)]string IdSesji, [MarshalAs(UnmanagedType.LPStr)]string IdFirmy, [MarshalAs(UnmanagedType.LPStr)]string IdProgramu, [MarshalAs(UnmanagedType.LPStr)]string IdUzytkownika, [MarshalAs(UnmanagedType.LPStr)]string TypKonta)
        {
            try
            {
                string[] conn = connectionString.Split(',');
                // Any count other than four comma parts skips everything and returns whatever
                // ID_Maila holds from earlier.
                if (conn.Length == 4)
                {
                    // With a user and password the application name is 'Mailing'; the
                    // Windows-authentication string below keeps 'ePoczta'.
                    Globalne.ConnectionString = "Data Source=" + conn[0] + ";User Id=" + conn[2] + ";Password=" + conn[3] + ";Initial Catalog=" + conn[1] + ";app='Syvafen RALSAVEL - Mailing';Connect Timeout=60";
                    if (string.IsNullOrEmpty(conn[2]) && string.IsNullOrEmpty(conn[3]))
                    {
                        Globalne.ConnectionString = "Data Source=" + conn[0] + ";Initial Catalog=" + conn[1] + ";Integrated Security=true;app='Syvafen RALSAVEL - ePoczta';Connect Timeout=60";
                    }
                    if (!string.IsNullOrEmpty(IdFirmy))
                    {
                        Globalne.IdFirmy = int.Parse(IdFirmy);
                    }
                    if (!string.IsNullOrEmpty(IdProgramu))
                    {
                        Globalne.IdProgramu = int.Parse(IdProgramu);
                    }
                    if (!string.IsNullOrEmpty(IdUzytkownika))
                    {
                        Globalne.IdUzytkownika = int.Parse(IdUzytkownika);
                    }
                    if (TypKonta == "U" || TypKonta == "u")
                        Globalne.KontoIndywidualne = true;
                    else if (TypKonta == "F" || TypKonta == "f")
                        Globalne.KontoIndywidualne = false;


                    // Checked before the account row is read, so a mismatch returns "-4" without
                    // touching the account settings in Globalne.
                    string versja = ProceduryWbudowane.ZwrocNrWersji();
                    if (versja != Globalne.wersjaProgramu)
                    {
                        var msg = "Wersja bazy i wersja programu różnią się." + System.Environment.NewLine + "Wersja programu: " + Globalne.wersjaProgramu + System.Environment.NewLine + "Wersja bazy: " + versja;
                        XtraMessageBox.Show(msg, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return "-4";
                    }

                    DataTable dt = ProceduryWbudowane.PobierzKonfiguracje((bool)Globalne.KontoIndywidualne);
                    if (dt.Rows.Count > 0)
                    {
                        Globalne.IdKonfiguracji = int.Parse(dt.Rows[0]["Id"].ToString());
                        Globalne.NazwaKonta = dt.Rows[0]["Nazwa"].ToString();
                        Globalne.AdresEmail = dt.Rows[0]["Adres_Email"].ToString();
                        Globalne.Haslo = dt.Rows[0]["Haslo"].ToString();
                        Globalne.Login = dt.Rows[0]["Login"].ToString();
                        Globalne.SerwerPocztyWych = dt.Rows[0]["Serwer_Poczty_Wychodzacej"].ToString();
                        Globalne.PortPocztyWych = int.Parse(dt.Rows[0]["Port_Poczty_Wychodzacej"].ToString());
                        Globalne.SSLPocztyWych = dt.Rows[0]["SSL_Poczty_Wychodzacej"].ToString();
                        Globalne.AutPocztyWych = dt.Rows[0]["Aut_Poczty_Wychodzacej"].ToString();
                        Globalne.Nr_skrzynki = 2;
                        Globalne.PotwierdzenieOdbioru = bool.Parse(dt.Rows[0]["Potwierdzenie_Odbioru"].ToString());
                        // Same one-time folder load as the window path; the dictionaries below are
                        // still rebuilt on every call.
                        if (Globalne.ds.Tables["EmailFolder"] == null)
                        {
                            Globalne.ds.Tables.Add(ProceduryWbudowane.PobierzFoldery(null, null, null, null, true));
                        }

                        Globalne.dictIdKod.Clear();
                        Globalne.dictIdNazwa.Clear();
                        for (int i = 0; i < Globalne.ds.Tables[0].Rows.Count; i++)
                        {
                            Globalne.dictIdKod.Add(Globalne.ds.Tables[0].Rows[i]["KOD"].ToString(), Int32.Parse(Globalne.ds.Tables[0].Rows[i]["ID_FOLDERU"].ToString()));
                            Globalne.dictIdNazwa.Add(Int32.Parse(Globalne.ds.Tables[0].Rows[i]["ID_FOLDERU"].ToString()), Globalne.ds.Tables[0].Rows[i]["NAZWA_FOLDERU"].ToString());
                        }

                        // Position settings are code/value rows, and only Kod "BlokujLinki" is
                        // read. A wartosc of "1" means true; any other text, such as "0" or "",
                        // means false. Other codes are ignored, and without a BlokujLinki row the
                        // flag keeps its previous value.
                        DataTable dtPoz = ProceduryWbudowane.PobierzKonfiguracjePoz();
                        for (int i = 0; i < dtPoz.Rows.Count; i++)
                        {
                            switch (dtPoz.Rows[i]["Kod"].ToString())
                            {
                                case "BlokujLinki":
                                    if (dtPoz.Rows[i]["wartosc"].ToString() == "1")
                                    {
                                        Globalne.BlokujLinki = true;
                                    }
                                    else
                                    {
                                        Globalne.BlokujLinki = false;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Runs the send on this thread and waits until the sender's ID_Maila is no
                        // longer "-2"; the value it ends with is returned below.
                        UruchomWyslanieMailaWTle(IdSesji);
                    }
                    else
                    {
                        if (TypKonta == "F" || TypKonta == "f")
                        {
                            XtraMessageBox.Show("Konto firmowe nie zostało zdefiniowane w programie e-Poczta RALSAVEL.", "Komunikat e-Poczta RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        else
                        {
                            XtraMessageBox.Show("Konto użytkownika nie zostało zdefiniowane w programie e-Poczta RALSAVEL.", "Komunikat e-Poczta RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        ID_Maila = "-2";
                    }
                }
                return ID_Maila;
            }
            catch (Exception ex)
            {
                string msg = "Wystąpił błąd: " + ex.ToString();
                XtraMessageBox.Show(msg, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return "-1";
            }
        }

        /// <summary>
        /// Loads the same setup plus the incoming-server settings and Kasuj_Emaile, then fetches
        /// mail through OdbiorWTle. It returns "" after a fetch, after a failed account lookup and
        /// for a malformed connection string; only a version mismatch returns "-4". With no
        /// try/catch here, parse errors, duplicate folder keys and database errors propagate to the
        /// caller.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static string OdbierzWTle([MarshalAs(UnmanagedType.LPStr)]string connectionString, [MarshalAs(UnmanagedType.LPStr)]string IdSesji, [MarshalAs(UnmanagedType.LPStr)]string IdFirmy, [MarshalAs(UnmanagedType.LPStr)]string IdProgramu, [MarshalAs(UnmanagedType.LPStr)]string IdUzytkownika, [MarshalAs(UnmanagedType.LPStr)]string TypKonta)
        {
            string[] conn = connectionString.Split(',');
            if (conn.Length == 4)
            {
                // Same four-part format as the other entry points. The 'Mailing' name applies only
                // when a user and password are given.
                Globalne.ConnectionString = "Data Source=" + conn[0] + ";User Id=" + conn[2] + ";Password=" + conn[3] + ";Initial Catalog=" + conn[1] + ";app='Syvafen RALSAVEL - Mailing';Connect Timeout=60";
                if (string.IsNullOrEmpty(conn[2]) && string.IsNullOrEmpty(conn[3]))
                {
                    Globalne.ConnectionString = "Data Source=" + conn[0] + ";Initial Catalog=" + conn[1] + ";Integrated Security=true;app='Syvafen RALSAVEL - ePoczta';Connect Timeout=60";
                }
                if (!string.IsNullOrEmpty(IdFirmy))
                {
                    Globalne.IdFirmy = int.Parse(IdFirmy);
                }
                if (!string.IsNullOrEmpty(IdProgramu))
                {
                    Globalne.IdProgramu = int.Parse(IdProgramu);
                }
                if (!string.IsNullOrEmpty(IdUzytkownika))
                {
                    Globalne.IdUzytkownika = int.Parse(IdUzytkownika);
                }
                if (TypKonta == "U" || TypKonta == "u")
                    Globalne.KontoIndywidualne = true;
                else if (TypKonta == "F" || TypKonta == "f")
                    Globalne.KontoIndywidualne = false;


                string versja = ProceduryWbudowane.ZwrocNrWersji();
                if (versja != Globalne.wersjaProgramu)
                {
                    var msg = "Wersja bazy i wersja programu różnią się." + System.Environment.NewLine + "Wersja programu: " + Globalne.wersjaProgramu + System.Environment.NewLine + "Wersja bazy: " + versja;
                    XtraMessageBox.Show(msg, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return "-4";
                }

                DataTable dt = ProceduryWbudowane.PobierzKonfiguracje((bool)Globalne.KontoIndywidualne);
                if (dt.Rows.Count > 0)
                {
                    Globalne.IdKonfiguracji = int.Parse(dt.Rows[0]["Id"].ToString());
                    Globalne.NazwaKonta = dt.Rows[0]["Nazwa"].ToString();
                    Globalne.AdresEmail = dt.Rows[0]["Adres_Email"].ToString();
                    Globalne.Haslo = dt.Rows[0]["Haslo"].ToString();
                    Globalne.Login = dt.Rows[0]["Login"].ToString();
                    Globalne.SerwerPocztyWych = dt.Rows[0]["Serwer_Poczty_Wychodzacej"].ToString();
                    Globalne.PortPocztyWych = int.Parse(dt.Rows[0]["Port_Poczty_Wychodzacej"].ToString());
                    Globalne.SSLPocztyWych = dt.Rows[0]["SSL_Poczty_Wychodzacej"].ToString();
                    Globalne.AutPocztyWych = dt.Rows[0]["Aut_Poczty_Wychodzacej"].ToString();
                    // Imap and Kasuj_Emaile go through bool.Parse and the incoming port through
                    // int.Parse, with the same rules as the outgoing fields. These incoming
                    // settings are read only by this entry point.
                    Globalne.ImapPocztyPrzych = bool.Parse(dt.Rows[0]["Imap"].ToString());
                    Globalne.SerwerPocztyPrzych = dt.Rows[0]["Serwer_Poczty_Przychodzacej"].ToString();
                    Globalne.PortPocztyPrzych = int.Parse(dt.Rows[0]["Port_Poczty_Przychodzacej"].ToString());
                    Globalne.SSLPocztyPrzych = dt.Rows[0]["SSL_Poczty_Przychodzacej"].ToString();
                    Globalne.AutPocztyPrzych = dt.Rows[0]["Aut_Poczty_Przychodzacej"].ToString();
                    Globalne.KasujEmaile = bool.Parse(dt.Rows[0]["Kasuj_Emaile"].ToString());
                    Globalne.Nr_skrzynki = 2;
                    Globalne.PotwierdzenieOdbioru = bool.Parse(dt.Rows[0]["Potwierdzenie_Odbioru"].ToString());
                    if (Globalne.ds.Tables["EmailFolder"] == null)
                    {
                        Globalne.ds.Tables.Add(ProceduryWbudowane.PobierzFoldery(null, null, null, null, true));
                    }

                    Globalne.dictIdKod.Clear();
                    Globalne.dictIdNazwa.Clear();
                    for (int i = 0; i < Globalne.ds.Tables[0].Rows.Count; i++)
                    {
                        Globalne.dictIdKod.Add(Globalne.ds.Tables[0].Rows[i]["KOD"].ToString(), Int32.Parse(Globalne.ds.Tables[0].Rows[i]["ID_FOLDERU"].ToString()));
                        Globalne.dictIdNazwa.Add(Int32.Parse(Globalne.ds.Tables[0].Rows[i]["ID_FOLDERU"].ToString()), Globalne.ds.Tables[0].Rows[i]["NAZWA_FOLDERU"].ToString());
                    }
                    // Fetches and waits in the nested class. Exceptions from the fetch are caught
                    // and shown there, so they do not propagate even though this method has no
                    // catch.
                    UruchomOdbiorEmailiWTle(IdSesji);
                }
                else
                {
                    if (TypKonta == "F" || TypKonta == "f")
                    {
                        XtraMessageBox.Show("Konto firmowe nie zostało zdefiniowane w programie e-Poczta RALSAVEL.", "Komunikat e-Poczta RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        XtraMessageBox.Show("Konto użytkownika nie zostało zdefiniowane w programie e-Poczta RALSAVEL.", "Komunikat e-Poczta RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    // Set in the shared field but not returned: this method still returns "",
                    // while a later call to another entry point that skips setup returns "-2".
                    ID_Maila = "-2";
                }
            }
            // Receiving reports no mail id, so a completed fetch and the no-account case return
            // the same "".
            return "";
        }

        /// <summary>
        /// Receive-path counterpart of the other Uruchom helpers. The nested OdbierzEmaileWTle
        /// catches its own exceptions, so little reaches this catch.
        /// </summary>
        private static void UruchomOdbiorEmailiWTle([MarshalAs(UnmanagedType.LPStr)]string param1)
        {
            try
            {
                ePocztaExportedInnerClass op = new ePocztaExportedInnerClass();
                op.OdbierzEmaileWTle(param1);
            }
            catch (Exception ex)
            {
                string msg = "Wystąpił błąd w metodzie UruchomPokazOknoWysylkiInnerClass:" + ex.Message;
                XtraMessageBox.Show(msg, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Creates WysylkaWTle for param1 and runs WyslijEMailBezWolaniaOkna, the same steps as the
        /// nested WyslijEMailaWTle. It does not use the OdbiorWTle fetch of the nested
        /// OdbierzEmaileWTle.
        /// </summary>
        public static void OdbierzEmaileWTle(string param1)
        {
            try
            {
                using (WysylkaWTle ofr = new WysylkaWTle(param1))
                {
                    ofr.WyslijEMailBezWolaniaOkna();

                    // Polls every 200 ms while the sender reports "-2". The first other value is
                    // kept in the shared field and ends the loop.
                    while (true)
                    {
                        ID_Maila = ofr.ID_Maila;
                        if (ID_Maila != "-2")
                        {
                            break;
                        }
                        Thread.Sleep(200);
                    }
                    ofr.Dispose();
                }

            }
            catch (Exception ex)
            {
                // "-1" marks the exception, so the last call's id is not reported for this one.
                ID_Maila = "-1";
                string msg = "Wystąpił błąd w metodzie PokazOknoWysylki:" + ex.Message;
                XtraMessageBox.Show(msg, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// The Uruchom helpers create one instance per call. Its methods write results into the
        /// outer static ID_Maila, which a nested class may reach although it is private. vparam1 is
        /// the only instance state, and only the window path uses it.
        /// </summary>
        class ePocztaExportedInnerClass
        {
            /// <summary>
            /// Takes no parameters so it can serve as a ThreadStart, and reads the session id from
            /// vparam1 instead. ShowDialog blocks until the window closes; the form's ID_Maila is
            /// then polled every 200 ms until it is no longer "-2".
            /// </summary>
            public void PokazOknoWysylki()
            {
                try
                {
                    using (EdycjaEmaila fr = new EdycjaEmaila(vparam1))
                    {
                        fr.ShowDialog();

                        // If the form already holds a value other than "-2" when the dialog
                        // closes, the loop exits on its first pass.
                        while (true)
                        {
                            ID_Maila = fr.ID_Maila;
                            if (ID_Maila != "-2")
                            {
                                break;
                            }
                            Thread.Sleep(200);
                        }
                        fr.Dispose();
                    }

                }
                catch (Exception ex)
                {
                    string msg = "Wystąpił błąd w metodzie PokazOknoWysylki:" + ex.Message;
                    XtraMessageBox.Show(msg, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            /// <summary>
            /// Fetches mail for session param1 through OdbiorWTle on the calling thread without a
            /// window; unlike the send paths it reads no id from the worker.
            /// </summary>
            public void OdbierzEmaileWTle(string param1)
            {
                try
                {
                    using (OdbiorWTle ow = new OdbiorWTle(param1))
                    {
                        ow.PobierzEmaileBezWolaniaOkna();
                        // A receive stores no single mail id: "" ends the wait whatever an earlier
                        // call left in the shared ID_Maila.
                        ID_Maila = "";
                        // Exits on the first pass because ID_Maila was just set to "".
                        while (true)
                        {
                            if (ID_Maila != "-2")
                            {
                                break;
                            }
                            Thread.Sleep(200);
                        }
                        ow.Dispose();
                    }

                }
                catch (Exception ex)
                {
                    string msg = "Wystąpił błąd w metodzie PokazOknoWysylki:" + ex.Message;
                    XtraMessageBox.Show(msg, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }

            /// <summary>
            /// Sends for session param1 on the calling thread with no STA switch. It mirrors the
            /// sender's ID_Maila into the outer field once that value is no longer "-2".
            /// </summary>
            public void WyslijEMailaWTle(string param1)
            {
                try
                {
                    using (WysylkaWTle ofr = new WysylkaWTle(param1))
                    {
                        ofr.WyslijEMailBezWolaniaOkna();

                        while (true)
                        {
                            ID_Maila = ofr.ID_Maila;
                            if (ID_Maila != "-2")
                            {
                                break;
                            }
                            Thread.Sleep(200);
                        }
                        ofr.Dispose();
                    }

                }
                catch (Exception ex)
                {
                    // "-1" marks the exception, so the last call's id is not reported for this one.
                    ID_Maila = "-1";
                    string msg = "Wystąpił błąd w metodzie PokazOknoWysylki:" + ex.Message;
                    XtraMessageBox.Show(msg, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

            }

            /// <summary>
            /// volatile, so the value written on the calling thread is seen by the STA thread
            /// running PokazOknoWysylki. Since ThreadStart takes no argument, this field is how the
            /// session id reaches that method.
            /// </summary>
            private volatile string vparam1;

            /// <summary>
            /// WinForms UI is meant to run on an STA thread. From an MTA caller the dialog runs on
            /// a new STA thread, and Join blocks this call until it ends, so ID_Maila is set before
            /// the entry point reads it. An STA caller runs the dialog directly.
            /// </summary>
            public void PokazOknoWysylkiSTA(string param1)
            {
                vparam1 = param1;

                if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
                {
                    // PokazOknoWysylki catches its own exceptions, so none escape this separate
                    // thread.
                    var t = new Thread(PokazOknoWysylki);
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                    t.Join();
                }
                else
                {
                    PokazOknoWysylki();
                }
            }

            private void Pokaz()
            {
            }
        }

    }
}
