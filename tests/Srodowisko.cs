/*
 * Gives the tests shared access to the local services: the Polaczenie text passed to the entry
 * points, SQL on the mail database, the Maildir of jan, and the library globals for the company
 * account. Komunikaty starts a background thread on first use that closes every message box the
 * library shows and queues its text, so a test reads what was shown with Pokazane after a short
 * sleep. All of this is shared state, which is why the assembly attribute turns off parallel test
 * runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELSANIA.RALSAVEL.DMS.Library.Klasy;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELSANIA.RALSAVEL.DMS.Library.Tests
{
    /// <summary>
    /// The local services as the tests see them (started by stubs/services.sh): the database through
    /// the SQL Server stand-in, the local account of company 1 and program 1, the Maildir of "jan".
    /// </summary>
    public static class Srodowisko
    {
        public const string Polaczenie = "localhost,poczta,poczta,poczta";
        public const string ConnectionString = "Data Source=localhost;User Id=poczta;Password=poczta;Initial Catalog=poczta";
        /// <summary>
        /// Resolved once, from the directory that Katalog finds.
        /// </summary>
        public static readonly string Maildir = Path.Combine(Katalog(), ".run", "mail", "jan", "Maildir");

        static string Katalog()
        {
            // Starts at the test assembly's directory and climbs one parent at a time until it
            // finds a directory with a stubs subdirectory; TrimEnd drops a trailing slash so that
            // GetDirectoryName really moves up a level.
            string k = Path.GetDirectoryName(typeof(Srodowisko).Assembly.Location);
            while (!Directory.Exists(Path.Combine(k, "stubs"))) k = Path.GetDirectoryName(k.TrimEnd('/'));
            return k;
        }

        /// <summary>Globals as the entry points set them for the local company account.</summary>
        public static void UstawKonto()
        {
            // The connection string and ids are set before the configuration is read below.
            Globalne.ConnectionString = ConnectionString;
            Globalne.IdFirmy = 1;
            Globalne.IdProgramu = 1;
            Globalne.IdUzytkownika = 1;
            Globalne.KontoIndywidualne = false;
            Globalne.bKontoZmienione = false;
            // The first configuration row supplies the account's address, login, password and
            // outgoing-server settings.
            DataRow r = ProceduryWbudowane.PobierzKonfiguracje(false).Rows[0];
            Globalne.IdKonfiguracji = (int)r["Id"];
            Globalne.AdresEmail = r["Adres_Email"].ToString();
            Globalne.Login = r["Login"].ToString();
            Globalne.Haslo = r["Haslo"].ToString();
            Globalne.SerwerPocztyWych = r["Serwer_Poczty_Wychodzacej"].ToString();
            Globalne.PortPocztyWych = (int)r["Port_Poczty_Wychodzacej"];
            Globalne.SSLPocztyWych = r["SSL_Poczty_Wychodzacej"].ToString();
            Globalne.AutPocztyWych = r["Aut_Poczty_Wychodzacej"].ToString();
            Globalne.Nr_skrzynki = 2;
            Globalne.IdFolderu = null;
            // Cleared first so folder codes from an earlier test do not remain; each folder code
            // is then mapped to its ID_FOLDERU, and a later row with the same code overwrites an
            // earlier one.
            Globalne.dictIdKod.Clear();
            foreach (DataRow f in ProceduryWbudowane.PobierzFoldery(null, null, null, null, true).Rows)
                Globalne.dictIdKod[f["KOD"].ToString()] = (int)f["ID_FOLDERU"];
        }

        /// <summary>Runs SQL on the database (handed on to PostgreSQL as it is), @name values as parameters.</summary>
        public static DataTable Sql(string sql, params object[] nazwyIWartosci)
        {
            using (SqlConnection cnn = new SqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, cnn))
            {
                // The arguments alternate name and value, so an even count is expected; a null
                // value is sent as DBNull.
                for (int i = 0; i < nazwyIWartosci.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)nazwyIWartosci[i], nazwyIWartosci[i + 1] ?? DBNull.Value);
                cnn.Open();
                DataTable dt = new DataTable();
                // ExecuteReader is used for every statement, so INSERT, UPDATE, REVOKE and GRANT
                // calls simply return an empty table.
                using (SqlDataReader r = cmd.ExecuteReader())
                    dt.Load(r);
                return dt;
            }
        }

        public static object Wartosc(string sql, params object[] nazwyIWartosci)
        {
            DataTable dt = Sql(sql, nazwyIWartosci);
            // Returns the first column of the first row, or null when the query gives no rows;
            // count(*) comes back as a long, which is the type the callers cast to.
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0];
        }

        /// <summary>A new session with the host's parameter rows.</summary>
        public static string NowaSesja(params string[] kodyIWartosci)
        {
            // A new Guid names the session, and each code/value pair becomes one zd_parametry row;
            // for example, NowaSesja("do", "a@x") inserts the single row (session, "do", "a@x").
            string sesja = Guid.NewGuid().ToString();
            for (int i = 0; i < kodyIWartosci.Length; i += 2)
                Sql("INSERT INTO zd_parametry VALUES (@s, @k, @w)", "@s", sesja, "@k", kodyIWartosci[i], "@w", kodyIWartosci[i + 1]);
            return sesja;
        }

        public static string[] Maile()
        {
            // Counts both unread files in new and read ones in cur.
            return Directory.GetFiles(Path.Combine(Maildir, "new")).Concat(Directory.GetFiles(Path.Combine(Maildir, "cur"))).ToArray();
        }

        public static void OproznijSkrzynke()
        {
            foreach (string f in Maile()) File.Delete(f);
        }

        /// <summary>Puts a raw message into the mailbox, as a delivery would.</summary>
        public static void Dostarcz(string temat, string doKogo = "jan@localhost", string kopia = "ewa@localhost")
        {
            // Headers are joined with CRLF and followed by an empty line before the body; the To
            // and Cc values are written exactly as given.
            string tresc = "From: Anna <anna@localhost>\r\nTo: " + doKogo + "\r\nCc: " + kopia + "\r\nSubject: " + temat +
                           "\r\nDate: " + DateTime.Now.ToString("r").Replace("GMT", "+0000") + "\r\nMessage-Id: <" + Guid.NewGuid() + "@localhost>\r\n" +
                           "Content-Type: text/plain; charset=utf-8\r\n\r\nTreść: " + temat + "\r\n";
            // Ticks plus a Guid make each file name unique, so deliveries in the same instant do
            // not overwrite each other.
            File.WriteAllText(Path.Combine(Maildir, "new", DateTime.UtcNow.Ticks + "." + Guid.NewGuid().ToString("N") + ".localhost"), tresc);
        }

        public static Rebex.Mail.MailMessage Wczytaj(string plik)
        {
            Rebex.Mail.MailMessage m = new Rebex.Mail.MailMessage();
            m.Load(File.ReadAllBytes(plik));
            return m;
        }
    }

    /// <summary>
    /// Closes every message box the library shows (they would block a run) and keeps its text.
    /// </summary>
    public static class Komunikaty
    {
        /// <summary>
        /// Filled by the watcher thread and read by test threads, hence the concurrent queue.
        /// </summary>
        static readonly ConcurrentQueue<string> pokazane = new ConcurrentQueue<string>();
        /// <summary>
        /// The private msgbox_text field of the nested MessageBoxForm type in the Windows Forms
        /// assembly, read by reflection to get a box's text.
        /// </summary>
        static readonly FieldInfo tekst = typeof(Form).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm")
                                                        .GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);

        static Komunikaty()
        {
            // Remembers the boxes already handled, so a box that is still closing at the next poll
            // is not recorded twice.
            HashSet<Form> zamkniete = new HashSet<Form>();
            Thread t = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(100);
                    Form[] formy;
                    // OpenForms can change while this thread copies it; that poll is then skipped.
                    try { formy = Application.OpenForms.Cast<Form>().ToArray(); } catch (InvalidOperationException) { continue; }
                    foreach (Form f in formy.Where(f => f.GetType() == tekst.DeclaringType && !zamkniete.Contains(f) && f.IsHandleCreated))
                    {
                        zamkniete.Add(f);
                        pokazane.Enqueue((string)tekst.GetValue(f));
                        // DialogResult is set on the box's own thread, which ends its modal loop
                        // as an OK click would.
                        f.BeginInvoke((Action)(() => f.DialogResult = DialogResult.OK));
                    }
                }
            });
            // A background thread, so its endless loop does not keep the test process alive.
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>Starts watching and forgets what was shown before.</summary>
        public static void Wyczysc()
        {
            // Calling this also runs the static constructor on first use, which starts the
            // watcher.
            string s;
            while (pokazane.TryDequeue(out s)) { }
        }

        public static List<string> Pokazane()
        {
            return pokazane.ToList();
        }
    }
}
