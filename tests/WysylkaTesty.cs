/*
 * Sends mail through the background entry points of ePocztaExported, through WysylkaWTle and
 * through the queue thread of Watki, then checks the delivered Maildir files, the zd_email rows
 * with their folder ids, the zd_email_obiekty links and the boxes recorded by Komunikaty. Sessions
 * are built as zd_parametry rows by SesjaZMailem or NowaSesja. WyslijWTle returns the new mail's
 * id as text, an empty string or a negative code. Several tests change the database version,
 * grants, default signature or outgoing port and restore them in finally so that later tests see
 * the usual setup. Guid suffixes on subjects keep row counts exact across repeated runs.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using PELSANIA.RALSAVEL.DMS.Library.Klasy;
using Xunit;

namespace PELSANIA.RALSAVEL.DMS.Library.Tests
{
    /// <summary>Background send through the entry points, the send queue thread and the folder listing.</summary>
    public class WysylkaTesty
    {
        /// <summary>
        /// The mailbox must start empty because several tests expect exactly one delivered file.
        /// </summary>
        public WysylkaTesty() { Srodowisko.OproznijSkrzynke(); Komunikaty.Wyczysc(); }

        public static string SesjaZMailem(string temat, string doKogo = "jan@localhost;anna@localhost")
        {
            // Each session gets its own temporary directory holding oferta.txt, so the attachment
            // name stays the same while the file is new.
            string zalacznik = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, "oferta.txt");
            File.WriteAllText(zalacznik, "oferta");
            // The parameters are the recipients, subject, HTML body, attachment path and a SPRAWA
            // link with object id 11.
            return Srodowisko.NowaSesja("do", doKogo, "temat", temat, "tresc", "<html><body><p>Treść " + temat + "</p></body></html>",
                                        "zalacznik", zalacznik, "SPRAWA", "11");
        }

        static DataRow Mail(string id)
        {
            // The id arrives as text from the entry points and is parsed to int for the query;
            // Rows[0] throws if no such row exists.
            return Srodowisko.Sql("SELECT * FROM zd_email WHERE id = @id", "@id", int.Parse(id)).Rows[0];
        }

        [Fact]
        public void WyslijWTle_WysylaZapisujeWWyslanychIPowiazuje()
        {
            string sesja = SesjaZMailem("Oferta w tle");
            // Returns the stored mail's id as text.
            string id = ePocztaExported.WyslijWTle(Srodowisko.Polaczenie, sesja, "1", "1", "1", "F");

            Rebex.Mail.MailMessage m = Srodowisko.Wczytaj(Srodowisko.Maile().Single());
            Assert.Equal("Oferta w tle", m.Subject);
            Assert.Equal("jan@localhost, anna@localhost", m.To.ToString());
            // The session's whole HTML body is placed inside a paragraph with a trailing break,
            // just before the signature's first paragraph.
            Assert.Contains("<body>\n<p><html><body><p>Treść Oferta w tle</p></body></html><br></p><p class=", m.BodyHtml);
            Assert.Equal("oferta.txt", m.Attachments.Single().FileName);
            DataRow r = Mail(id);
            // The sent mail is stored with folder id 2 together with its MIME text.
            Assert.Equal(2, r["id_folderu"]);
            Assert.Contains("Subject: Oferta w tle", r["email_mime"].ToString());
            // The SPRAWA parameter becomes one link row with object id 11.
            Assert.Equal("SPRAWA:11", Srodowisko.Wartosc("SELECT kod || ':' || id_obiektu FROM zd_email_obiekty WHERE id_email = @id", "@id", r["id"]));
            Assert.Empty(Komunikaty.Pokazane());

            // The same session handling through the other two entry points.
            string drugi = "Drugi " + Guid.NewGuid(), trzeci = "Trzeci " + Guid.NewGuid();
            // These two entry points take only the session; each still sends and stores its mail.
            ePocztaExported.UruchomWyslanieMailaWTle(SesjaZMailem(drugi));
            ePocztaExported.OdbierzEmaileWTle(SesjaZMailem(trzeci));
            // Ordering by subject gives Drugi, Oferta, Trzeci, whatever order the deliveries
            // arrived in.
            Assert.Equal(new[] { drugi, "Oferta w tle", trzeci }, Srodowisko.Maile().Select(f => Srodowisko.Wczytaj(f).Subject).OrderBy(s => s));
            Assert.Equal(2L, Srodowisko.Wartosc("SELECT count(*) FROM zd_email WHERE temat IN (@d, @t) AND id_folderu = 2", "@d", drugi, "@t", trzeci));
        }

        [Fact]
        public void WyslijWTle_WersjaBrakKontaIBrakOdbiorcy()
        {
            // A database version of 8.10.5 against the program's 8.10.6 makes the call return -4;
            // the version is restored in finally.
            Srodowisko.Sql("UPDATE zd_wersja SET wersja = '8.10.5'");
            try { Assert.Equal("-4", ePocztaExported.WyslijWTle(Srodowisko.Polaczenie, SesjaZMailem("x"), "1", "1", "1", "F")); }
            finally { Srodowisko.Sql("UPDATE zd_wersja SET wersja = '8.10.6'"); }
            // User 99 with U as the last argument has no account, and the call returns -2.
            Assert.Equal("-2", ePocztaExported.WyslijWTle(Srodowisko.Polaczenie, SesjaZMailem("x"), "1", "1", "99", "U"));

            long przed = (long)Srodowisko.Wartosc("SELECT count(*) FROM zd_email");
            // An empty recipient gives an empty string, with no new row and no delivery.
            Assert.Equal("", ePocztaExported.WyslijWTle(Srodowisko.Polaczenie, SesjaZMailem("Bez odbiorcy", ""), "1", "1", "1", "F"));
            Assert.Equal(przed, Srodowisko.Wartosc("SELECT count(*) FROM zd_email"));
            Assert.Empty(Srodowisko.Maile());
            Thread.Sleep(300);
            // The three boxes are recorded in the order of the three calls.
            Assert.Equal(new[] {
                "Wersja bazy i wersja programu różnią się." + Environment.NewLine + "Wersja programu: 8.10.6" + Environment.NewLine + "Wersja bazy: 8.10.5",
                "Konto użytkownika nie zostało zdefiniowane w programie e-Poczta RALSAVEL.",
                "Należy podać co najmniej jeden adres odbiorcy wiadomości." }, Komunikaty.Pokazane());
        }

        /// <summary>
        /// The body goes just before the signature's first paragraph, also with no line break
        /// after &lt;body&gt;, and before the whole signature when it has no such paragraph.
        /// </summary>
        [Fact]
        public void WyslijWTle_TrescPrzedPodpisem()
        {
            // The default signature is saved so it can be written back in finally.
            string domyslny = (string)Srodowisko.Wartosc("SELECT podpis FROM zd_email_podpis WHERE podpis_domyslny");
            try
            {
                // The # in each expected text stands for the session body and is filled in by
                // Replace.
                foreach (var przypadek in new[] {
                    new { podpis = "<html><body><p class=\"s\">Jan</p></body></html>", oczekiwany = "<html><body><p>#<br></p><p class=\"s\">Jan</p>" },
                    new { podpis = "<html><body>Jan</body></html>", oczekiwany = "<p>#<br></p><html><body>Jan" } })
                {
                    // Emptied each round so that Single finds only this round's mail.
                    Srodowisko.OproznijSkrzynke();
                    Srodowisko.Sql("UPDATE zd_email_podpis SET podpis = @p WHERE podpis_domyslny", "@p", przypadek.podpis);
                    string tresc = "<html><body><p>Treść</p></body></html>";
                    ePocztaExported.WyslijWTle(Srodowisko.Polaczenie, Srodowisko.NowaSesja("do", "jan@localhost", "temat", "Podpis", "tresc", tresc), "1", "1", "1", "F");
                    Assert.Contains(przypadek.oczekiwany.Replace("#", tresc), Srodowisko.Wczytaj(Srodowisko.Maile().Single()).BodyHtml);
                }
            }
            finally { Srodowisko.Sql("UPDATE zd_email_podpis SET podpis = @p WHERE podpis_domyslny", "@p", domyslny); }
            Assert.Empty(Komunikaty.Pokazane());
        }

        /// <summary>
        /// A database write that fails after the send, or a session attachment that is gone, ends
        /// the send with "-1" and a message, not with a wait or the last call's id; the next send
        /// goes through.
        /// </summary>
        [Fact]
        public void WyslijWTle_BladWTrakcieWysylki_MinusJeden()
        {
            string wynik = null;
            // Without INSERT on zd_email the mail cannot be stored; GRANT restores the right in
            // finally.
            Srodowisko.Sql("REVOKE INSERT ON zd_email FROM poczta");
            try
            {
                // Runs on a background thread with a 60-second Join, so a hanging send fails the
                // test instead of blocking the run.
                Thread wysylka = new Thread(() => wynik = ePocztaExported.WyslijWTle(Srodowisko.Polaczenie, SesjaZMailem("Błąd zapisu"), "1", "1", "1", "F")) { IsBackground = true };
                wysylka.Start();
                Assert.True(wysylka.Join(60000), "WyslijWTle did not return");
            }
            finally { Srodowisko.Sql("GRANT INSERT ON zd_email TO poczta"); }
            Assert.Equal("-1", wynik);
            // The send-thread flag is released after the error.
            Assert.False(Watki.WatekWysylajacyJestUruchomiony);
            Thread.Sleep(300);
            Assert.StartsWith("Wystąpił błąd w trakcie wysyłania wiadomości: ", Komunikaty.Pokazane().Single());

            // The next send is stored normally, with folder id 2.
            Assert.Equal(2, Mail(ePocztaExported.WyslijWTle(Srodowisko.Polaczenie, SesjaZMailem("Po błędzie"), "1", "1", "1", "F"))["id_folderu"]);
            // The attachment path names a file that does not exist, which also ends the send with
            // -1.
            string bezPliku = Srodowisko.NowaSesja("do", "jan@localhost", "temat", "Bez pliku", "tresc", "<html><body></body></html>", "zalacznik", "/tmp/nie-ma-" + Guid.NewGuid() + ".txt");
            Assert.Equal("-1", ePocztaExported.WyslijWTle(Srodowisko.Polaczenie, bezPliku, "1", "1", "1", "F"));
        }

        /// <summary>Two background sends at the same time: each sends, stores and links its own mail.</summary>
        [Fact]
        public void DwieWysylkiNaraz_KazdaZapisujeSwojegoMaila()
        {
            Srodowisko.UstawKonto();
            string p = Guid.NewGuid().ToString();
            // Two sessions, for cases 21 and 22, share the Guid suffix p so their rows can be told
            // apart from those of earlier runs.
            WysylkaWTle[] wysylki = new[] { "21", "22" }.Select(sprawa => new WysylkaWTle(Srodowisko.NowaSesja("do", "anna@localhost", "temat", sprawa + " " + p,
                "tresc", "<html><body><p>" + sprawa + "</p></body></html>", "SPRAWA", sprawa))).ToArray();
            // Both sends start at once, each on its own thread.
            Thread[] watki = wysylki.Select(w => new Thread(w.WyslijEMailBezWolaniaOkna)).ToArray();
            foreach (Thread t in watki) t.Start();
            foreach (Thread t in watki) t.Join();
            // Waits up to 300 × 100 ms while any ID_Maila is still -2 or the send thread is still
            // running.
            for (int i = 0; i < 300 && (wysylki.Any(w => w.ID_Maila == "-2") || Watki.WatekWysylajacyJestUruchomiony); i++) Thread.Sleep(100);

            Assert.DoesNotContain("-2", wysylki.Select(w => w.ID_Maila));
            // Each object's id must point to the row with its own subject, not to the other send's
            // row.
            Assert.Equal(new[] { "21 " + p, "22 " + p }, wysylki.Select(w => Mail(w.ID_Maila)["temat"].ToString()));
            // Each stored mail must also carry only its own SPRAWA link.
            Assert.Equal(new object[] { "SPRAWA:21", "SPRAWA:22" },
                         wysylki.Select(w => Srodowisko.Wartosc("SELECT kod || ':' || id_obiektu FROM zd_email_obiekty WHERE id_email = @id", "@id", int.Parse(w.ID_Maila))));
            Assert.Equal(2, Srodowisko.Maile().Length);
        }

        [Fact]
        public void WyslijWTle_BezSerweraSmtpZapisujeWDoWyslania()
        {
            // The outgoing port in configuration row 1 is moved from 10025 to 10026 and restored
            // in finally, so the connect fails.
            Srodowisko.Sql("UPDATE zd_email_konfiguracja SET port_poczty_wychodzacej = 10026 WHERE id = 1");
            string id;
            try { id = ePocztaExported.WyslijWTle(Srodowisko.Polaczenie, SesjaZMailem("Do kolejki"), "1", "1", "1", "F"); }
            finally { Srodowisko.Sql("UPDATE zd_email_konfiguracja SET port_poczty_wychodzacej = 10025 WHERE id = 1"); }

            // The unsent mail is stored with folder id 3 instead of 2, nothing is delivered, and
            // one connection box is recorded.
            Assert.Equal(3, Mail(id)["id_folderu"]);
            Assert.Empty(Srodowisko.Maile());
            Thread.Sleep(300);
            Assert.StartsWith("Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji.", Komunikaty.Pokazane().Single());
        }

        [Fact]
        public void WyslijWTle_BezTematuOstrzegaIWysyla()
        {
            // An empty subject still sends, after a single warning box.
            string id = ePocztaExported.WyslijWTle(Srodowisko.Polaczenie, SesjaZMailem(""), "1", "1", "1", "F");
            Assert.Equal(2, Mail(id)["id_folderu"]);
            Assert.Single(Srodowisko.Maile());
            Thread.Sleep(300);
            Assert.Equal(new[] { "Wiadomość zostanie wysłana bez tematu." }, Komunikaty.Pokazane());
        }

        /// <summary>
        /// Queues one MailKreator per subject on the global send queue, starts the send thread, and
        /// waits up to 100 × 100 ms for it to finish.
        /// </summary>
        static void WyslijKolejke(params string[] tematy)
        {
            foreach (string temat in tematy)
            {
                MailKreator mk = new MailKreator();
                mk.UstawFrom("jan@localhost");
                mk.UstawTo("anna@localhost");
                mk.UstawTemat(temat);
                mk.UstawBody("<p>" + temat + "</p>", true);
                Globalne.qKolejkaWysylajaca.Enqueue(mk);
            }
            Watki.UruchomWatekWysylajacy();
            for (int i = 0; i < 100 && Watki.WatekWysylajacyJestUruchomiony; i++) Thread.Sleep(100);
        }

        [Fact]
        public void Watki_WatekWysylajacyWysylaKolejke()
        {
            Srodowisko.UstawKonto();
            string przebieg = Guid.NewGuid().ToString();
            WyslijKolejke("Kolejka 1 " + przebieg, "Kolejka 2 " + przebieg);

            // The thread empties the queue, delivers both mails and stores them with folder id 2,
            // marked as sent.
            Assert.Empty(Globalne.qKolejkaWysylajaca);
            Assert.Equal(2, Srodowisko.Maile().Length);
            // LIKE '%' || @p matches subjects that end in this run's Guid.
            Assert.Equal(2L, Srodowisko.Wartosc("SELECT count(*) FROM zd_email WHERE temat LIKE '%' || @p AND id_folderu = 2 AND email_wyslany", "@p", przebieg));

            // A database write that fails ends the thread with a message and releases the flag,
            // so the next start sends.
            Srodowisko.Sql("REVOKE INSERT ON zd_email FROM poczta");
            try { WyslijKolejke("Błąd " + przebieg); }
            finally { Srodowisko.Sql("GRANT INSERT ON zd_email TO poczta"); }
            Assert.False(Watki.WatekWysylajacyJestUruchomiony);
            Assert.StartsWith("Wystąpił błąd w trakcie wysyłania wiadomości: ", Komunikaty.Pokazane().Single());
            WyslijKolejke("Po błędzie " + przebieg);
            // Three rows: the first two mails and the one sent after the error; the refused insert
            // left no row for the failed one.
            Assert.Equal(3L, Srodowisko.Wartosc("SELECT count(*) FROM zd_email WHERE temat LIKE '%' || @p AND id_folderu = 2", "@p", przebieg));
        }

        [Fact]
        public void Watki_PobierzEmaileZwracaBiezacyFolder()
        {
            Srodowisko.UstawKonto();
            // Stores a mail with folder id 2 as its last argument, so the listing below contains
            // at least one known row.
            ProceduryWbudowane.DodajEmaila("a@x", "", "b@x", "", "t", DateTime.Now, 0, false, "Normalny", "W wysłanych", "", "", null, false, false, true, "m", 2);
            Globalne.IdFolderu = 2;
            // With IdFolderu 2 the listing holds only that folder's rows, and PoliczEmaile returns
            // their count as text.
            DataTable dt = Watki.UruchomWatekPobierzEmaile();
            Assert.Contains(dt.Rows.Cast<DataRow>(), r => r["Temat"].ToString() == "W wysłanych");
            Assert.All(dt.Rows.Cast<DataRow>(), r => Assert.Equal(2, r["Id_Folderu"]));
            Assert.Equal(dt.Rows.Count.ToString(), ProceduryWbudowane.PoliczEmaile());
            // With no current folder set, the listing no longer contains that row.
            Globalne.IdFolderu = null;
            Assert.DoesNotContain(Watki.UruchomWatekPobierzEmaile().Rows.Cast<DataRow>(), r => r["Temat"].ToString() == "W wysłanych");
        }
    }
}
