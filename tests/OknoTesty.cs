/*
 * Drives the compose window of the PokazOknoDoWysylki entry point from a second thread, as a user
 * would, then checks the database rows, the delivered Maildir file and the recorded message boxes.
 * Pokaz starts a thread that finds the visible EdycjaEmaila and runs a test's steps on the
 * window's own thread, passing any failure back, while the test thread makes the entry-point call.
 * The constructor resets the shared mailbox, the recorded boxes and address-book entry 801 before
 * each test.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELSANIA.RALSAVEL.DMS.Library.Formularze;
using PELSANIA.RALSAVEL.DMS.Library.Klasy;
using Xunit;

namespace PELSANIA.RALSAVEL.DMS.Library.Tests
{
    /// <summary>The compose window opened by PokazOknoDoWysylki, driven as a user would.</summary>
    public class OknoTesty
    {
        public OknoTesty()
        {
            Srodowisko.OproznijSkrzynke();
            Komunikaty.Wyczysc();
            // Entry 801 is deleted before it is inserted, so a repeated run does not add a second
            // row with the same id.
            Srodowisko.Sql("DELETE FROM zd_ksiazka_adresowa WHERE id_obiektu = 801; INSERT INTO zd_ksiazka_adresowa VALUES (801, 'KONTRAHENT', 'Zofia', 'zofia@localhost', 1, 1)");
        }

        /// <summary>Waits for the window on its own thread, then runs the user's steps on it.</summary>
        static string Pokaz(string sesja, Action<EdycjaEmaila, Func<string, Control>> kroki)
        {
            Exception blad = null;
            Thread uzytkownik = new Thread(() =>
            {
                EdycjaEmaila okno = null;
                // Polls every 100 ms for up to 300 tries, about 30 seconds, for a window whose
                // handle exists and which is shown.
                for (int i = 0; i < 300 && okno == null; i++)
                {
                    Thread.Sleep(100);
                    okno = Application.OpenForms.OfType<EdycjaEmaila>().FirstOrDefault(f => f.IsHandleCreated && f.Visible);
                }
                // Invoke runs the steps on the window's thread, as WinForms controls need; the
                // finder searches child controls by name recursively, and Single throws unless
                // exactly one control matches.
                try { okno.Invoke((Action)(() => kroki(okno, n => okno.Controls.Find(n, true).Single()))); }
                catch (Exception ex)
                {
                    // A failed step closes the window, so that the test reports instead of hanging.
                    blad = ex;
                    if (okno != null) okno.BeginInvoke((Action)okno.Close);
                }
            });
            // The thread starts before the entry point is called so it can find the window while
            // the call shows it; Join then waits for the steps, and blad is asserted afterwards so
            // that a failure on the other thread fails the test.
            uzytkownik.Start();
            string wynik = ePocztaExported.PokazOknoDoWysylki(Srodowisko.Polaczenie, sesja, "1", "1", "1", "F");
            uzytkownik.Join();
            Assert.Null(blad);
            return wynik;
        }

        [Fact]
        public void Okno_WypelnioneZSesji_WysylaZAdresatemZKsiazki()
        {
            string sesja = WysylkaTesty.SesjaZMailem("Z okna", "jan@localhost");
            string id = Pokaz(sesja, (okno, c) =>
            {
                Assert.Equal("jan@localhost", c("teDo").Text);
                Assert.Equal("Z okna", c("teTemat").Text);
                Assert.Contains("<p class=\"podpis\">", c("meTresc").Text);
                Assert.Contains("<p>Treść Z okna</p>", c("meTresc").Text);
                Assert.EndsWith("oferta.txt", ((ListBox)c("lbZalaczniki")).Items.Cast<string>().Single());
                ListBox ksiazka = (ListBox)c("lbKsiazka");
                // The address-book item is chosen by the index of the entry that contains zofia's
                // address; the add button then appends it to the existing recipient with a
                // semicolon.
                ksiazka.SelectedIndex = ksiazka.Items.Cast<string>().ToList().FindIndex(a => a.Contains("zofia@localhost"));
                ((Button)c("btnDodajZKsiazki")).PerformClick();
                Assert.Equal("jan@localhost;zofia@localhost", c("teDo").Text);
                ((Button)c("btnWyslij")).PerformClick();
            });

            DataRow r = Srodowisko.Sql("SELECT * FROM zd_email WHERE id = @id", "@id", int.Parse(id)).Rows[0];
            Assert.Equal(2, r["id_folderu"]);
            // The stored recipients are separated by a comma and space, not by the semicolon used
            // in the text box.
            Assert.Equal("jan@localhost, zofia@localhost", r["email_do"]);
            // ORDER BY 1 sorts the joined strings, so KONTRAHENT comes before SPRAWA; the contact
            // link keeps the chosen address, while the SPRAWA link from the session parameter has
            // none, which COALESCE turns into an empty string.
            DataTable obiekty = Srodowisko.Sql("SELECT kod || ':' || id_obiektu || ':' || COALESCE(adresat, '') FROM zd_email_obiekty WHERE id_email = @id ORDER BY 1", "@id", int.Parse(id));
            Assert.Equal(new[] { "KONTRAHENT:801:zofia@localhost", "SPRAWA:11:" }, obiekty.Rows.Cast<DataRow>().Select(o => o[0].ToString()));
            Rebex.Mail.MailMessage m = Srodowisko.Wczytaj(Srodowisko.Maile().Single());
            Assert.Equal("Z okna", m.Subject);
            Assert.Equal("oferta.txt", m.Attachments.Single().FileName);
            // The global object-to-address map is left empty after the send.
            Assert.Empty(Globalne.DictObiektAdres);
        }

        [Fact]
        public void Okno_BezOdbiorcyNieWysylaAZamknieteZwracaPusty()
        {
            long przed = (long)Srodowisko.Wartosc("SELECT count(*) FROM zd_email");
            string id = Pokaz(WysylkaTesty.SesjaZMailem("Porzucony"), (okno, c) =>
            {
                // With no recipient the send click leaves the window open, and the warning box it
                // raises is closed by the watcher in Komunikaty.
                c("teDo").Text = "";
                ((Button)c("btnWyslij")).PerformClick();
                Assert.True(okno.Visible);
                okno.Close();
            });
            // Closing the window without sending makes the entry point return an empty string and
            // store nothing.
            Assert.Equal("", id);
            Assert.Equal(przed, Srodowisko.Wartosc("SELECT count(*) FROM zd_email"));
            Assert.Empty(Srodowisko.Maile());
            // Gives the watcher, which polls every 100 ms, time to record the box.
            Thread.Sleep(300);
            Assert.Equal(new[] { "Należy podać co najmniej jeden adres odbiorcy wiadomości." }, Komunikaty.Pokazane());
        }
    }
}
