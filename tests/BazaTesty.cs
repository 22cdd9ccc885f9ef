/*
 * Integration tests that drive the ProceduryWbudowane wrappers, PasswordCoder and DostepDoBazy
 * against a local database, then check the results either through the wrappers' own readers or
 * through direct SQL via Srodowisko.Sql and Srodowisko.Wartosc. xUnit builds a new instance per
 * test, so the constructor prepares the mail account before every test. Tests share database rows
 * and static Globalne fields. Several steps depend on order: a Globalne value is set before the
 * wrapper calls that follow it, and a selection or message is created before it is read back.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using PELSANIA.RALSAVEL.DMS.Library.Klasy;
using Xunit;

namespace PELSANIA.RALSAVEL.DMS.Library.Tests
{
    /// <summary>ProceduryWbudowane, PasswordCoder and DostepDoBazy against the local database.</summary>
    public class BazaTesty
    {
        public BazaTesty() { Srodowisko.UstawKonto(); }

        /// <summary>
        /// Inserts a message through the long DodajEmaila overload, wrapping the subject in the
        /// body, message id and header text, and unwraps the returned id with .Value. The folder
        /// defaults to 1, the folder id the Received count and selection tests work with.
        /// </summary>
        static int DodajMaila(string temat, int folder = 1)
        {
            return ProceduryWbudowane.DodajEmaila("jan@localhost", "", "anna@localhost", "", "<p>" + temat + "</p>", new DateTime(2024, 3, 1, 10, 20, 30), 0,
                                                  false, "Normalny", temat, "", "<" + temat + "@x>", null, false, false, false, "Subject: " + temat, folder).Value;
        }

        [Fact]
        public void Konfiguracja_ZapisOdczytPrzepiecieUsuniecie()
        {
            // The user-account save and the later DodajEmaila call both use user 42, so
            // PobierzKonfiguracje(true) sees exactly the row saved here.
            Globalne.IdUzytkownika = 42;
            ProceduryWbudowane.ZapiszKonfiguracje("Konto Jana", "jan2@localhost", "jan2", "sekret", 587, "smtp.local", "tls", 995, "pop.local", "ssl",
                                                  "plain", "login", false, true, 10, true, true, 2, true);
            DataTable dt = ProceduryWbudowane.PobierzKonfiguracje(true);
            Assert.Equal(1, dt.Rows.Count);
            DataRow r = dt.Rows[0];
            Assert.Equal("jan2@localhost", r["Adres_Email"]);
            Assert.Equal(587, r["Port_Poczty_Wychodzacej"]);
            Assert.Equal("ssl", r["SSL_Poczty_Przychodzacej"]);
            Assert.Equal(false, r["Imap"]);
            Assert.Equal(true, r["Potwierdzenie_Odbioru"]);
            // The password is stored encrypted: the column differs from the plain text but
            // decrypts back to it.
            Assert.NotEqual("sekret", r["Haslo"]);
            Assert.Equal("sekret", PasswordCoder.Odszyfruj(r["Haslo"].ToString()));
            // The new account's id drives the position, move and delete steps below.
            int idNowe = (int)r["Id"];

            // A second save of the same user's account updates it.
            ProceduryWbudowane.ZapiszKonfiguracje("Konto Jana 2", "jan2@localhost", "jan2", "sekret", 25, "smtp.local", "brak", 110, "pop.local", "brak",
                                                  "auto", "auto", true, false, 5, false, true, 2, false);
            // A second save for the same user still leaves one row, now carrying the new name.
            dt = ProceduryWbudowane.PobierzKonfiguracje(true);
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("Konto Jana 2", dt.Rows[0]["Nazwa"]);
            // The company account is a separate row.
            Assert.Equal("jan@localhost", ProceduryWbudowane.PobierzKonfiguracje(false).Rows[0]["Adres_Email"]);

            // The position saves and reads below run with this account id set; after
            // UsunKonfiguracje the position read returns no rows.
            Globalne.IdKonfiguracji = idNowe;
            ProceduryWbudowane.ZapiszKonfiguracjePoz("BlokujLinki", "1");
            ProceduryWbudowane.ZapiszKonfiguracjePoz("BlokujLinki", "0");
            DataTable poz = ProceduryWbudowane.PobierzKonfiguracjePoz();
            // Single throws on a duplicate, so the second save of the same code must replace the
            // first rather than add a row.
            Assert.Equal("0", poz.Rows.Cast<DataRow>().Single(p => p["Kod"].ToString() == "BlokujLinki")["wartosc"]);

            int idMaila = ProceduryWbudowane.DodajEmaila("a@x", "", "b@x", "", "t", DateTime.Now, 0, false, "Normalny", "do przepięcia", "", "", null, false, false, false, "m", 1, idNowe, 42).Value;
            // Moves mail from the new account to account 1, which the next query confirms.
            ProceduryWbudowane.PrzepnijMaileNaKonfiguracje(idNowe, 1);
            Assert.Equal(1, Srodowisko.Wartosc("SELECT id_konfiguracji FROM zd_email WHERE id = @id", "@id", idMaila));
            // The message is moved back first so UsunMaileKonfiguracji removes it together with
            // the account's mail.
            ProceduryWbudowane.PrzepnijMaileNaKonfiguracje(1, idNowe);
            ProceduryWbudowane.UsunMaileKonfiguracji(idNowe);
            Assert.Null(Srodowisko.Wartosc("SELECT id FROM zd_email WHERE id = @id", "@id", idMaila));
            ProceduryWbudowane.UsunKonfiguracje(idNowe);
            Assert.Equal(0, ProceduryWbudowane.PobierzKonfiguracje(true).Rows.Count);
            Assert.Equal(0, ProceduryWbudowane.PobierzKonfiguracjePoz().Rows.Count);
        }

        [Fact]
        public void HasloWersjaIDostepDoBazy()
        {
            // The round trip uses Polish diacritics to cover non-ASCII text.
            Assert.Equal("zażółć gęślą jaźń", PasswordCoder.Odszyfruj(PasswordCoder.Szyfruj("zażółć gęślą jaźń")));
            // Empty input encrypts to null, and null decrypts to null.
            Assert.Null(PasswordCoder.Szyfruj(""));
            Assert.Null(PasswordCoder.Odszyfruj(null));
            Assert.Equal("8.10.6", ProceduryWbudowane.ZwrocNrWersji());
            // The bad password only takes effect if the stored connection string literally
            // contains "Password=poczta"; otherwise Replace changes nothing and the expected
            // exception never comes.
            Globalne.ConnectionString = Srodowisko.ConnectionString.Replace("Password=poczta", "Password=zle");
            Assert.Contains("Login failed", Assert.Throws<System.Data.SqlClient.SqlException>(() => ProceduryWbudowane.ZwrocNrWersji()).Message);
            // Restores the shared static connection string, which later calls read.
            Globalne.ConnectionString = Srodowisko.ConnectionString;
            // With all filters null, the folders come back in this fixed order of codes.
            Assert.Equal(new[] { "Received", "Sent", "Outbox", "Deleted" },
                         ProceduryWbudowane.PobierzFoldery(null, null, null, null, true).Rows.Cast<DataRow>().Select(r => r["KOD"].ToString()));

            // A password may hold '=', and keys may stand between spaces.
            new DostepDoBazy("Data Source=localhost;User Id=poczta;Password=a=b;Initial Catalog=poczta");
            // The value is split at the first '=' only, so "a=b" survives whole as the password.
            Assert.Equal("a=b", Globalne.Haslo);
            // Spaces around keys and '=' are accepted; GetInstance then returns the instance
            // CreateInstance set up.
            DostepDoBazy.CreateInstance("Data Source = localhost; User Id = poczta; Password = poczta; Initial Catalog = poczta");
            using (var cnn = DostepDoBazy.GetInstance().PobierzPolaczenieSql())
            {
                cnn.Open();
                // The database name is taken from Initial Catalog with the surrounding spaces
                // dropped.
                Assert.Equal("poczta", Globalne.BazaDanych);
                Assert.Equal("8.10.6", new System.Data.SqlClient.SqlCommand("SELECT wersja FROM zd_wersja", cnn).ExecuteScalar());
            }
        }

        [Fact]
        public void Maile_DodanieModyfikacjaTrescPrzeczytanieFoldery()
        {
            int id = DodajMaila("pierwszy");
            Assert.Equal("pierwszy", ProceduryWbudowane.PobierzEmailMimeFormat(id).Subject);
            ProceduryWbudowane.ZapiszTrescEmaila(id, "<p>nowa treść</p>");
            Assert.Equal("<p>nowa treść</p>", ProceduryWbudowane.PobierzTrescEmaila(id));

            // Among other fields, the message moves into the Sent folder; the row check below
            // shows Sent has id 2.
            ProceduryWbudowane.ModyfikujEmaila("ewa@localhost", "jan@localhost", "<p>zmieniony</p>", new DateTime(2024, 4, 1), 2, true, "Wysoki", "zmieniony",
                                               "Subject: zmieniony", Globalne.dictIdKod["Sent"], id);
            DataRow r = Srodowisko.Sql("SELECT * FROM zd_email WHERE id = @id", "@id", id).Rows[0];
            Assert.Equal("ewa@localhost", r["email_do"]);
            Assert.Equal(2, r["id_folderu"]);
            Assert.Equal("Wysoki", r["priorytet"]);

            ProceduryWbudowane.UstawEmailPrzeczytany(id, true);
            Assert.Equal(true, Srodowisko.Wartosc("SELECT email_przeczytany FROM zd_email WHERE id = @id", "@id", id));

            // The second message starts in Outbox, then PrzeniesEmailaDoWyslanych moves it to
            // Sent.
            int drugi = DodajMaila("drugi", Globalne.dictIdKod["Outbox"]);
            ProceduryWbudowane.PrzeniesEmailaDoWyslanych(drugi);
            // UsunEmaila keeps the row and moves it to Deleted, as the next assertion shows.
            ProceduryWbudowane.UsunEmaila(id);
            Assert.Equal(Globalne.dictIdKod["Sent"], Srodowisko.Wartosc("SELECT id_folderu FROM zd_email WHERE id = @id", "@id", drugi));
            Assert.Equal(Globalne.dictIdKod["Deleted"], Srodowisko.Wartosc("SELECT id_folderu FROM zd_email WHERE id = @id", "@id", id));
            // PoliczEmaile returns the count as a string, so the SQL count is converted with
            // ToString before comparing. Folder 4 is Deleted, as the later UsunEmaile check
            // confirms.
            Assert.Equal(Srodowisko.Wartosc("SELECT count(*)::int FROM zd_email WHERE id_konfiguracji = 1 AND id_folderu = 4").ToString(), ProceduryWbudowane.PoliczEmaile(4));

            // The overload with account and user: a user id sends the current user.
            int trzeci = ProceduryWbudowane.DodajEmaila("a@x", "", "b@x", "", "t", DateTime.Now, 0, null, "Niski", "trzeci", "", "", "UID-3", false, true, false, "m", 3, 1, 5).Value;
            // The stored user is 1 even though 5 is passed.
            Assert.Equal(1, Srodowisko.Wartosc("SELECT id_uzytkownika FROM zd_email WHERE id = @id", "@id", trzeci));
        }

        [Fact]
        public void Zaznaczenia_KategorieIPrzeczytanieZaznaczonych()
        {
            int a = DodajMaila("zazn-a"), b = DodajMaila("zazn-b"), c = DodajMaila("zazn-c");
            // Clearing first keeps selections left from earlier runs out of the check below.
            ProceduryWbudowane.UsunWszystkieZaznaczenia();
            ProceduryWbudowane.DodajZaznaczenie(1, a, 0);
            ProceduryWbudowane.DodajZaznaczenie(1, b, 0);
            ProceduryWbudowane.DodajZaznaczenie(2, c, 0);
            ProceduryWbudowane.UsunZaznaczenie(b);
            // Session 1 held a and b, and session 2 held c. Removing b and clearing session 2
            // leaves only a.
            ProceduryWbudowane.OdznaczZaznaczenia(2);
            Assert.Equal(new[] { a }, Srodowisko.Sql("SELECT id FROM zd_email_zaznaczone WHERE id_sesji = 1").Rows.Cast<DataRow>().Select(r => (int)r[0]));

            DataTable kategorie = ProceduryWbudowane.PobierzKategorie();
            Assert.True(kategorie.Rows.Count >= 2);
            // Uses the first two categories, so the table needs at least two rows in a stable
            // order.
            int k1 = (int)kategorie.Rows[0]["Id"], k2 = (int)kategorie.Rows[1]["Id"];
            ProceduryWbudowane.ZmienNazweKategorii(k1, "Pilne");
            Assert.Equal("Pilne", ProceduryWbudowane.PobierzKategorie().Rows[0]["Nazwa"]);

            Globalne.Id = b;
            // With Globalne.Id = b, the single-message form sets b to k2. The next call, given
            // null, sets the selected message a to k1.
            ProceduryWbudowane.ZmienKategorieEmaila(k2);
            ProceduryWbudowane.ZmienKategorieEmaila(null, k1);
            // Only a is still selected, so the read flags come out as true, false, false.
            ProceduryWbudowane.UstawEmailPrzeczytany(true);
            DataTable dt = Srodowisko.Sql("SELECT id, id_kategoria_emaila, email_przeczytany FROM zd_email WHERE id IN (@a, @b, @c) ORDER BY id", "@a", a, "@b", b, "@c", c);
            Assert.Equal(new object[] { k1, k2, DBNull.Value }, dt.Rows.Cast<DataRow>().Select(r => r[1]));
            Assert.Equal(new object[] { true, false, false }, dt.Rows.Cast<DataRow>().Select(r => r[2]));

            // UsunEmaile moves the selected message a to folder 4 (Deleted).
            ProceduryWbudowane.UsunEmaile();
            Assert.Equal(4, Srodowisko.Wartosc("SELECT id_folderu FROM zd_email WHERE id = @id", "@id", a));
            ProceduryWbudowane.UsunWszystkieZaznaczenia();
            // count(*) comes back as a 64-bit value, so the expected value is 0L; a boxed int 0
            // would not compare equal.
            Assert.Equal(0L, Srodowisko.Wartosc("SELECT count(*) FROM zd_email_zaznaczone WHERE id_sesji = 1"));
        }

        [Fact]
        public void AdresyIntersekcjeIUsuniete()
        {
            int id = DodajMaila("adresy");
            // Display names are dropped: the joined query below lists only bare addresses, each
            // with its field.
            ProceduryWbudowane.DodajAdresyEmail("Anna Nowak <anna@localhost>, ewa@localhost");
            ProceduryWbudowane.DodajIntersekcje(id, "Anna Nowak <anna@localhost>, ewa@localhost", "Do");
            ProceduryWbudowane.DodajIntersekcje(id, "piotr@localhost", "Dw");
            DataTable dt = Srodowisko.Sql("SELECT a.adres, i.pole FROM zd_email_intersekcja i JOIN zd_adres_email a ON a.id = i.id_adresu WHERE i.id_email = @id ORDER BY 1", "@id", id);
            Assert.Equal(new[] { "anna@localhost:Do", "ewa@localhost:Do", "piotr@localhost:Dw" }, dt.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]));
            // Removes the two "Do" links and returns true, leaving only the "Dw" link, hence a
            // count of 1L.
            Assert.True(ProceduryWbudowane.UsunAdresyIntersekcji(id, "Do"));
            Assert.Equal(1L, Srodowisko.Wartosc("SELECT count(*) FROM zd_email_intersekcja WHERE id_email = @id", "@id", id));

            // A fresh GUID cannot already be recorded, so the lookup returns null before
            // DodajEmailUsuniety and the uid after it.
            string uid = Guid.NewGuid().ToString();
            Assert.Null(ProceduryWbudowane.PobierzEmailUsuniety(uid));
            ProceduryWbudowane.DodajEmailUsuniety(uid);
            Assert.Equal(uid, ProceduryWbudowane.PobierzEmailUsuniety(uid));
        }

        [Fact]
        public void Podpisy()
        {
            // FirstOrDefault yields null when no signature of that name exists yet.
            Assert.Null(ProceduryWbudowane.PobierzSzczegolyPodpisuPoNazwie("Nowy").Rows.Cast<DataRow>().FirstOrDefault());
            // A null id creates a new signature, and true makes it the default.
            ProceduryWbudowane.ZapiszPodpis(null, "Nowy", "<p class=\"x\">Nowy</p>", true);
            DataRow nowy = ProceduryWbudowane.PobierzSzczegolyPodpisuPoNazwie("Nowy").Rows[0];
            int id = (int)nowy["Id"];
            Assert.Equal(id, ProceduryWbudowane.PobierzPodpisDomyslny());
            Assert.Equal("<p class=\"x\">Nowy</p>", ProceduryWbudowane.PobierzSzczegolyPodpisu(id).Rows[0]["Podpis"]);
            // Two rows means the environment holds exactly one signature besides the new one.
            Assert.Equal(2, ProceduryWbudowane.PobierzPodpisy().Rows.Count);

            // Saving the old one as default again takes the default from the new one.
            int stary = ProceduryWbudowane.PobierzPodpisy().Rows.Cast<DataRow>().Select(r => (int)r["Id"]).Single(i => i != id);
            DataRow s = ProceduryWbudowane.PobierzSzczegolyPodpisu(stary).Rows[0];
            // Re-saves the old signature with its own name and text, changing only the default
            // flag.
            ProceduryWbudowane.ZapiszPodpis(stary, s["Nazwa"].ToString(), s["Podpis"].ToString(), true);
            Assert.Equal(stary, ProceduryWbudowane.PobierzPodpisDomyslny());
            // Deleting the new signature returns true and leaves the old one alone.
            Assert.True(ProceduryWbudowane.UsunPodpis(id));
            Assert.Equal(1, ProceduryWbudowane.PobierzPodpisy().Rows.Count);
        }

        [Fact]
        public void ParametrySesjiObiektyIKsiazka()
        {
            // Arguments come in code/value pairs; PobierzParametry returns the four codes in the
            // order given.
            string sesja = Srodowisko.NowaSesja("do", "a@localhost", "temat", "T", "SPRAWA", "12", "KLIENT", "34");
            DataTable p = ProceduryWbudowane.PobierzParametry(sesja);
            Assert.Equal(new[] { "do", "temat", "SPRAWA", "KLIENT" }, p.Rows.Cast<DataRow>().Select(r => r["kod"].ToString()));

            int id = DodajMaila("obiekty");
            // Copies the session's object parameters SPRAWA 12 and KLIENT 34 to the message. The
            // next two calls add ZADANIE 56 and an address-book entry KONTRAHENT 78 with its
            // addressee.
            ProceduryWbudowane.UzupelnijObiektyEmaila(sesja, id);
            ProceduryWbudowane.UzupelnijObiektyEmaila("ZADANIE", 56, sesja, id);
            ProceduryWbudowane.UzupelnijObiektyEmailaOWyborZKsiazki("KONTRAHENT", 78, id, "piotr@localhost");
            // COALESCE turns a missing addressee into '', which is why the first three expected
            // strings end with ':'.
            DataTable o = Srodowisko.Sql("SELECT kod || ':' || id_obiektu || ':' || COALESCE(adresat, '') FROM zd_email_obiekty WHERE id_email = @id ORDER BY id_obiektu", "@id", id);
            Assert.Equal(new[] { "SPRAWA:12:", "KLIENT:34:", "ZADANIE:56:", "KONTRAHENT:78:piotr@localhost" }, o.Rows.Cast<DataRow>().Select(r => r[0].ToString()));

            // Deleting ids above 900 first lets the test rerun without duplicate inserts. The two
            // rows differ in the fifth value (1 and 2), and only 901 is expected in the listing.
            Srodowisko.Sql("DELETE FROM zd_ksiazka_adresowa WHERE id_obiektu > 900; INSERT INTO zd_ksiazka_adresowa VALUES (901, 'KONTRAHENT', 'Zenon', 'zenon@localhost', 1, 1), (902, 'KONTRAHENT', 'Obcy', 'obcy@localhost', 2, 1)");
            DataTable k = ProceduryWbudowane.PobierzListeAdresowEMail();
            Assert.Contains(k.Rows.Cast<DataRow>(), r => (int)r["ID_OBIEKTU"] == 901 && r["EMAIL"].ToString() == "zenon@localhost");
            Assert.DoesNotContain(k.Rows.Cast<DataRow>(), r => (int)r["ID_OBIEKTU"] == 902);
        }

        [Fact]
        public void UstawieniaKontrolekIZmienne()
        {
            string xml = "<Layout><Kolumna Nazwa=\"Temat\" Szerokość=\"120\"/></Layout>";
            ProceduryWbudowane.ZapiszUstawieniaKontrolek(new MemoryStream(Encoding.UTF8.GetBytes(xml)), "gridEmaile");
            // Both saves write to the same control's row, which then holds the XML, width and
            // height in that order.
            ProceduryWbudowane.ZapiszUstawieniaKontrolek("gridEmaile", 800, 600);
            DataRow r = ProceduryWbudowane.PobierzUstawieniaKontrolek("gridEmaile").Rows[0];
            Assert.Equal(new object[] { xml, 800, 600 }, r.ItemArray);
            // Reading the stream back as UTF-8 must reproduce the non-ASCII attribute name
            // exactly.
            Assert.Equal(xml, new StreamReader(ProceduryWbudowane.PobierzUstawieniaKontrolekStream("gridEmaile"), Encoding.UTF8).ReadToEnd());
            // A control with no saved settings gives a null stream.
            Assert.Null(ProceduryWbudowane.PobierzUstawieniaKontrolekStream("brak"));

            // The table is emptied and seeded with one variable for program 1 and one for program
            // 2; only the program 1 variable is expected back.
            Srodowisko.Sql("DELETE FROM zd_zmienne; INSERT INTO zd_zmienne (id_programu, nazwa, wartosc) VALUES (1, '#FIRMA#', 'Pelsania'), (2, '#INNY#', 'x')");
            DataTable z = ProceduryWbudowane.PobierzZmienne();
            Assert.Equal(new[] { "#FIRMA#" }, z.Rows.Cast<DataRow>().Select(w => w["nazwa"].ToString()));
        }
    }
}
