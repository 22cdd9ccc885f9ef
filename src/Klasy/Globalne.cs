/*
 * Holds process-wide shared state in one static class: mail account and server settings, database
 * connection parts, current record and folder ids, fields of a message being composed, a date
 * filter range, queues of outgoing items and some lookup dictionaries. Most entries are properties
 * that only read and write a private static backing field declared further down, with no checks
 * and no locking. Nullable types leave "not set" as null. Any code that changes a value here
 * changes it for every later reader in the process.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{
    public static class Globalne
    {
        #region -----> Zmienne Globalne <-----
        #region Zmeinne globalne wiadomości Email
        /// <summary>
        /// Each getter returns the last value set; string settings start as empty strings rather
        /// than null.
        /// </summary>
        public static string NazwaKonta { get { return strNazwa; } set { strNazwa = value; } }
        public static string AdresEmail { get { return strAdresEmail; } set { strAdresEmail = value; } }
        public static string Login { get { return strLogin; } set { strLogin = value; } }
        public static string EmailHaslo { get { return strEmailHaslo; } set { strEmailHaslo = value; } }
        /// <summary>
        /// Ports and the interval are null until assigned, so readers must handle the no-value
        /// case.
        /// </summary>
        public static int? PortPocztyWych { get { return iPortPocztyWych; } set { iPortPocztyWych = value; } }
        public static string SerwerPocztyWych { get { return strSerwerPocztyWych; } set { strSerwerPocztyWych = value; } }
        public static string SSLPocztyWych { get { return strSSLPocztyWych; } set { strSSLPocztyWych = value; } }
        public static string AutPocztyWych { get { return strAutPocztyWych; } set { strAutPocztyWych = value; } }
        public static int? PortPocztyPrzych { get { return iPortPocztyPrzych; } set { iPortPocztyPrzych = value; } }
        public static string SerwerPocztyPrzych { get { return strSerwerPocztyPrzych; } set { strSerwerPocztyPrzych = value; } }
        public static string SSLPocztyPrzych { get { return strSSLPocztyPrzych; } set { strSSLPocztyPrzych = value; } }
        /// <summary>
        /// Of these flags, KontoIndywidualne starts false and ZmianaFolderu starts true; the others
        /// start null.
        /// </summary>
        public static bool? KasujEmaile { get { return bKasujEmaile; } set { bKasujEmaile = value; } }
        public static bool? KontoIndywidualne { get { return bKontoIndywidualne; } set { bKontoIndywidualne = value; } }
        public static bool? ZmianaFolderu { get { return bZmianaFolderu; } set { bZmianaFolderu = value; } }
        public static string AutPocztyPrzych { get { return strAutPocztyPrzych; } set { strAutPocztyPrzych = value; } }
        public static bool? ImapPocztyPrzych { get { return bImapPocztyPrzych; } set { bImapPocztyPrzych = value; } }
        public static bool? OdbierzAutomatycznie { get { return bOdbierzAutomat; } set { bOdbierzAutomat = value; } }
        public static int? Interwal { get { return iInterwal; } set { iInterwal = value; } }
        /// <summary>
        /// A plain public field rather than a property; it starts false and any code can set it.
        /// </summary>
        public static bool bPrzerwijPentle = false;
        #endregion
        #region Zmienne globalne bazodanowe
        /// <summary>
        /// Stored separately from the user, password, database and server parts below; nothing here
        /// builds one from the others.
        /// </summary>
        public static string ConnectionString { get { return strConnection; } set { strConnection = value; } }
        public static string NazwaUzytkownikaDb { get { return strUzytkownik; } set { strUzytkownik = value; } }
        public static string Haslo { get { return strHaslo; } set { strHaslo = value; } }
        public static string BazaDanych { get { return strBazaDanych; } set { strBazaDanych = value; } }
        public static string NazwaSerwera { get { return strSerwer; } set { strSerwer = value; } }
        #endregion
        #region Zmienne globalne Id
        /// <summary>
        /// All ids are null until assigned after setup.
        /// </summary>
        public static int? IdFirmy { get { return iIdFirmy; } set { iIdFirmy = value; } }
        public static int? IdProgramu { get { return iIdProgramu; } set { iIdProgramu = value; } }
        public static int? IdUzytkownika { get { return iIdUzytkownika; } set { iIdUzytkownika = value; } }
        public static int? IdKonfiguracji { get { return iIdKonfiguracji; } set { iIdKonfiguracji = value; } }
        public static int? IdFolderu { get { return iIdFolderu; } set { iIdFolderu = value; } }
        public static string KodFolderu { get { return strKodFolderu; } set { strKodFolderu = value; } }

        #endregion
        #region Zmienne globalne tworzenia Email

        public static string Tresc { get { return strTresc; } set { strTresc = value; } }
        public static string Temat { get { return strTemat; } set { strTemat = value; } }
        public static string EmailOd { get { return strEmailOd; } set { strEmailOd = value; } }
        public static string EmailDo { get { return strEmailDo; } set { strEmailDo = value; } }
        public static string Priorytet { get { return strPriorytet; } set { strPriorytet = value; } }

        /// <summary>
        /// Backed by iIdEmail; the property name does not show which record the id belongs to.
        /// </summary>
        public static int? Id { get { return iIdEmail; } set { iIdEmail = value; } }
        public static int? WybraneIdKategorii { get { return iWybraneIdKategorii; } set { iWybraneIdKategorii = value; } }
        public static int? IdPodpisDomyslny { get { return iIdPodpisDomyslny; } set { iIdPodpisDomyslny = value; } }

        #endregion
        #region Zmienne globalne dla filtrów
        /// <summary>
        /// The start date defaults to a fixed date; the end date is taken once, when the class is
        /// initialized.
        /// </summary>
        public static DateTime? DataPoczatkowa { get { return dDataPoczatkowa; } set { dDataPoczatkowa = value; } }
        public static DateTime? DataKoncowa { get { return dDataKoncowa; } set { dDataKoncowa = value; } }
        /// <summary>
        /// PelnyZakres starts true and Nr_skrzynki starts at 2.
        /// </summary>
        public static bool PelnyZakres = true;
        public static int Nr_skrzynki = 2;

        #endregion

        /// <summary>
        /// FIFO queues created at type initialization; Queue&lt;T&gt; does no locking, so code on
        /// different threads has to coordinate access to them.
        /// </summary>
        public static Queue<MailKreator> qKolejkaWysylajaca = new Queue<MailKreator>();
        public static Queue<Rebex.Mail.MailMessage> qKolejkaWysylajaca1 = new Queue<Rebex.Mail.MailMessage>();

        /// <summary>
        /// Holds int values in the order they were enqueued.
        /// </summary>
        public static Queue<int> qKolekaPotwierdzajaca = new Queue<int> ();

        #region Zmienne globalne powiadomienie potwierdzenie i blokowanie linków/załączników
        /// <summary>
        /// Both start null until assigned.
        /// </summary>
        public static bool? PotwierdzenieOdbioru { get { return bPotwierdzenieOdbioru; } set { bPotwierdzenieOdbioru = value; } }
        public static bool? BlokujLinki { get { return bBlokujLinkiZalaczniki; } set { bBlokujLinkiZalaczniki = value; } }
        #endregion

        /// <summary>
        /// A single DataSet shared by all code; tables added to it stay for the life of the process
        /// unless removed.
        /// </summary>
        public static DataSet ds = new DataSet();

        /// <summary>
        /// Słownik z obiektami(xtragrid) - key globalna tablica
        /// </summary>
        public static Dictionary<int, string> DictObiektAdres = new Dictionary<int, string>();
        /// <summary>
        /// Keyed by int like DictObiektAdres.
        /// </summary>
        public static Dictionary<int, string> DictObiektKontekst = new Dictionary<int, string>();
        public static string wersjaProgramu = "8.10.6";
        /// <summary>
        /// Starts at 0.
        /// </summary>
        public static int iUprawnienia = 0;
        private static string strNazwa = "";
        private static string strAdresEmail = "";
        private static string strLogin = "";
        private static string strEmailHaslo = "";
        private static int? iPortPocztyWych = null;
        private static string strSerwerPocztyWych = "";
        private static string strSSLPocztyWych = "";
        private static string strAutPocztyWych = "";
        private static int? iPortPocztyPrzych = null;
        private static string strSerwerPocztyPrzych = "";
        private static string strSSLPocztyPrzych = "";
        private static string strAutPocztyPrzych = "";
        private static bool? bImapPocztyPrzych = null;
        private static bool? bOdbierzAutomat = null;
        private static int? iInterwal = null;
        private static bool? bKasujEmaile = null;
        /// <summary>
        /// Unlike the other nullable flags, these two start with values, false and true, rather
        /// than null.
        /// </summary>
        private static bool? bKontoIndywidualne = false;
        private static bool? bZmianaFolderu = true;
        // Połączenie z bazą
        private static string strConnection = "";
        private static string strUzytkownik = "";
        private static string strHaslo = "";
        private static string strBazaDanych = "";
        private static string strSerwer = "";
        private static int? iIdFirmy = null;
        private static int? iIdProgramu = null;
        private static int? iIdUzytkownika = null;
        private static int? iIdKonfiguracji = null;
        private static int? iIdFolderu = null;
        private static string strKodFolderu = "";
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, while assigning through the indexer overwrites
        /// the existing entry.
        /// </summary>
        public static Dictionary<string, int> dictIdKod = new Dictionary<string, int>();
        public static Dictionary<int, string> dictIdNazwa = new Dictionary<int, string>();

        private static string strTresc = "";
        private static string strTemat = "";
        private static string strEmailOd = "";
        private static string strEmailDo = "";
        private static string strPriorytet = "";

        private static int? iIdEmail = null;
        private static int? iWybraneIdKategorii = null;
        private static int? iIdPodpisDomyslny = null;
        private static DateTime? dDataPoczatkowa = new DateTime(2010, 1, 1);
        /// <summary>
        /// DateTime.Now is read once, at type initialization, so this end date stays at that moment
        /// until it is set again.
        /// </summary>
        private static DateTime? dDataKoncowa = System.DateTime.Now;
        private static bool? bPotwierdzenieOdbioru = null;
        private static bool? bBlokujLinkiZalaczniki = null;

        /// <summary>
        /// Null until assigned elsewhere.
        /// </summary>
        public static DataTable dtDrugieKonto;
        #endregion
        #region -----> Funkcje i Procedury <-----
        /// <summary>
        /// Starts false.
        /// </summary>
        public static bool bKontoZmienione = false; //flaga określająca wybór innego konta.
        #endregion
    }
}
