using System.Data;
using System.Linq;
using System.Threading;
using PELSANIA.RALSAVEL.DMS.Library.Klasy;
using Xunit;

namespace PELSANIA.RALSAVEL.DMS.Library.Tests
{
    /// <summary>Background receive through OdbierzWTle, over IMAP and POP3.</summary>
    public class OdbiorTesty
    {
        public OdbiorTesty()
        {
            Srodowisko.OproznijSkrzynke();
            Srodowisko.Sql("UPDATE zd_email_konfiguracja SET imap = true, port_poczty_przychodzacej = 10143, kasuj_emaile = false WHERE id = 1");
            Komunikaty.Wyczysc();
        }

        static string Odbierz()
        {
            return ePocztaExported.OdbierzWTle(Srodowisko.Polaczenie, "odbior", "1", "1", "1", "F");
        }

        static DataTable Odebrane(string przedrostek)
        {
            return Srodowisko.Sql("SELECT id, temat, pop3_uniqueid, email_udw FROM zd_email WHERE id_folderu = 1 AND temat LIKE @p || '%' ORDER BY temat", "@p", przedrostek);
        }

        /// <summary>
        /// After the first run of messages 1 and 2: a second run stores nothing new and the mail
        /// stays on the server; with Kasuj_Emaile a new message 3 is stored and deleted there.
        /// </summary>
        static void DrugiPrzebiegIKasowanie(string p)
        {
            Odbierz();
            Assert.Equal(2, Odebrane(p).Rows.Count);
            Assert.Equal(2, Srodowisko.Maile().Length);

            Srodowisko.Sql("UPDATE zd_email_konfiguracja SET kasuj_emaile = true WHERE id = 1");
            Srodowisko.Dostarcz(p + "3");
            Odbierz();
            Assert.Equal(3, Odebrane(p).Rows.Count);
            Assert.Equal(new[] { p + "1", p + "2" }, Srodowisko.Maile().Select(f => Srodowisko.Wczytaj(f).Subject).OrderBy(s => s));
        }

        [Fact]
        public void Imap_ZapisujeNoweRazIKasujeNaSerwerze()
        {
            string p = "imap " + System.Guid.NewGuid() + " ";
            Srodowisko.Dostarcz(p + "1");
            Srodowisko.Dostarcz(p + "2", "Piotr <piotr@localhost>", "jan@localhost");
            Assert.Equal("", Odbierz());

            DataTable dt = Odebrane(p);
            Assert.Equal(new[] { p + "1", p + "2" }, dt.Rows.Cast<DataRow>().Select(r => r["temat"].ToString()));
            Assert.All(dt.Rows.Cast<DataRow>(), r => Assert.NotEqual("", r["pop3_uniqueid"].ToString()));
            // The account's address stands in To or Cc, so the Bcc slot stays empty.
            Assert.Equal(new[] { "", "" }, dt.Rows.Cast<DataRow>().Select(r => r["email_udw"].ToString()));
            DataTable adresy = Srodowisko.Sql("SELECT a.adres || ':' || i.pole FROM zd_email_intersekcja i JOIN zd_adres_email a ON a.id = i.id_adresu WHERE i.id_email = @id ORDER BY 1", "@id", dt.Rows[1]["id"]);
            Assert.Equal(new[] { "jan@localhost:Dw", "piotr@localhost:Do" }, adresy.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            Assert.Equal(0L, Srodowisko.Wartosc("SELECT count(*) FROM \"ZD_EMAIL_Pop3Id\""));
            Thread.Sleep(300);
            // The background receive shows no message box when all goes well.
            Assert.Empty(Komunikaty.Pokazane());

            DrugiPrzebiegIKasowanie(p);
        }

        [Fact]
        public void Pop3_ZapisujeNoweIKasujeNaSerwerze()
        {
            Srodowisko.Sql("UPDATE zd_email_konfiguracja SET imap = false, port_poczty_przychodzacej = 10110 WHERE id = 1");
            string p = "pop3 " + System.Guid.NewGuid() + " ";
            Srodowisko.Dostarcz(p + "1");
            Srodowisko.Dostarcz(p + "2", "piotr@localhost", "ewa@localhost");
            Odbierz();
            DataTable dt = Odebrane(p);
            Assert.Equal(new[] { p + "1", p + "2" }, dt.Rows.Cast<DataRow>().Select(r => r["temat"].ToString()));
            // Addressed to neither To nor Cc of the account: kept in the Bcc slot.
            Assert.Equal("jan@localhost", dt.Rows[1]["email_udw"]);

            DrugiPrzebiegIKasowanie(p);
        }

        /// <summary>A "-2" left by a call that found no account does not keep a later receive waiting.</summary>
        [Fact]
        public void PoBrakuKonta_OdbiorKonczySieIZapisuje()
        {
            string p = "po braku konta " + System.Guid.NewGuid();
            Srodowisko.Dostarcz(p);
            Assert.Equal("-2", ePocztaExported.WyslijWTle(Srodowisko.Polaczenie, WysylkaTesty.SesjaZMailem("x"), "1", "1", "99", "U"));

            string wynik = null;
            Thread odbior = new Thread(() => wynik = Odbierz()) { IsBackground = true };
            odbior.Start();
            Assert.True(odbior.Join(60000), "OdbierzWTle did not return");
            Assert.Equal("", wynik);
            Assert.Equal(1, Odebrane(p).Rows.Count);
        }

        [Fact]
        public void PustaSkrzynka_NicNieZapisuje()
        {
            long przed = (long)Srodowisko.Wartosc("SELECT count(*) FROM zd_email");
            Assert.Equal("", Odbierz());
            Assert.Equal(przed, Srodowisko.Wartosc("SELECT count(*) FROM zd_email"));
        }
    }
}
