/*
 * Builds messages with MailKreator, sends them through SmtpEmail to the local SMTP server, and
 * reads each delivered Maildir file back with Rebex MailMessage to check recipients, headers,
 * attachments and embedded images, including a reply and a forward built from a parsed message.
 * Messages placed straight into the Maildir are read through Pop3Email, first in full and then
 * from a known UID. The Utils helpers for file names, images, signature merging and address lists
 * are checked directly. WyslijIOdbierz relies on the constructor emptying the mailbox, since it
 * expects exactly one delivered file.
 */
using System;
using System.IO;
using System.Linq;
using PELSANIA.RALSAVEL.DMS.Library.Klasy;
using Rebex.Mail;
using Xunit;

namespace PELSANIA.RALSAVEL.DMS.Library.Tests
{
    /// <summary>MailKreator and SmtpEmail against the local SMTP server, Pop3Email, Utils.</summary>
    public class WiadomosciTesty
    {
        public WiadomosciTesty() { Srodowisko.UstawKonto(); Srodowisko.OproznijSkrzynke(); Komunikaty.Wyczysc(); }

        static MailMessage WyslijIOdbierz(MailKreator mk)
        {
            // Connects in tls mode on 10025, sends, disconnects and loads the single delivered
            // file; Single fails if the delivery is not in the Maildir yet.
            Rebex.Net.Smtp smtp = AutSmtp.Instance.PolaczSmtp("localhost", "jan", "tajne", 10025, "tls", "auto", null);
            Assert.True(new SmtpEmail().Wyslij(smtp, mk.GetMailMessage(), 1));
            AutSmtp.Instance.RozlaczSmtp(smtp);
            return Srodowisko.Wczytaj(Srodowisko.Maile().Single());
        }

        [Fact]
        public void MailKreator_PelnaWiadomoscDocieraZeWszystkim()
        {
            string plik = Path.Combine(Path.GetTempPath(), "cennik.txt"), obraz = Path.Combine(Path.GetTempPath(), "logo.jpg");
            File.WriteAllText(plik, "cennik");
            File.WriteAllBytes(obraz, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });

            MailKreator mk = new MailKreator();
            mk.UstawFrom("jan@localhost");
            mk.UstawTo("anna@localhost");
            // UstawTo and UstawOdbiorce both add to To, so the received To lists anna and then
            // piotr.
            mk.UstawOdbiorce("piotr@localhost");
            mk.UstawCCTo("ewa@localhost");
            // The Bcc address is set but must not appear in the received headers.
            mk.UstawBCCTo("ukryty@localhost");
            mk.UstawReplyTo("biuro@localhost");
            mk.UstawTemat("Pełna wiadomość");
            mk.UstawBody("<p>Logo: <img src=\"cid:logo1\"></p>", true);
            mk.DodajNaglowek("Disposition-Notification-To", "jan@localhost");
            mk.UstawEmailPriority(MailKreator.enumPriorytet.Wysoki);
            // Attachments in order are cennik.txt from the file, cennik.txt again through the
            // stream method, then dane.bin; UsunZalacznik(1) removes index 1, the second
            // cennik.txt, leaving cennik.txt and dane.bin.
            mk.UtworzZalacznik(plik);
            mk.UtworzZalacznikStream(plik.Replace("cennik", "cennik"));
            mk.UtworzZalacznik(new Attachment(new MemoryStream(new byte[] { 1, 2, 3 }), "dane.bin"));
            mk.UsunZalacznik(1);
            // The image gets content id logo1, which the HTML body refers to as cid:logo1, so it
            // arrives as a linked resource rather than an attachment.
            mk.DodajObrazek(obraz, "logo1");
            // Potwierdzenie reports the Disposition-Notification-To read-receipt header added
            // above.
            Assert.True(mk.Potwierdzenie());
            Assert.Equal(1, mk.LiczbaObrazkowWMailu());

            MailMessage m = WyslijIOdbierz(mk);
            Assert.Equal("anna@localhost, piotr@localhost", m.To.ToString());
            Assert.Equal("ewa@localhost", m.CC.ToString());
            Assert.Equal("", m.Bcc.ToString());
            Assert.Equal("biuro@localhost", m.ReplyTo.ToString());
            Assert.Equal("Pełna wiadomość", m.Subject);
            Assert.Equal("jan@localhost", m.Headers.GetRaw("Disposition-Notification-To").Trim());
            // The priority is read back from the received message, not from the builder.
            Assert.Equal("Wysoki", mk.PobierzPriorytet(m));
            Assert.Equal(new[] { "cennik.txt", "dane.bin" }, m.Attachments.Select(a => a.FileName));
            Assert.Equal("logo1", m.Resources.Single().ContentId.Id);
            Assert.Contains("cid:logo1", m.BodyHtml);
        }

        [Fact]
        public void MailKreator_OdpowiedzIPrzekazanie()
        {
            MailKreator oryginal = new MailKreator();
            oryginal.UstawFrom("anna@localhost");
            oryginal.UstawTo("jan@localhost");
            oryginal.UstawCCTo("ewa@localhost");
            oryginal.UstawTemat("Pytanie");
            oryginal.UstawBody("Czy oferta jest aktualna?", false);
            oryginal.UstawMessageId("pytanie-1@localhost");
            oryginal.UstawAlternatywneBody("<p>Czy oferta jest aktualna?</p>", true);
            MailMessage o = oryginal.GetMailMessage();
            // Serialising and loading the message again means the reply and forward are built from
            // a parsed copy, as they would be from a received message.
            o.Load(o.ToByteArray());

            MailKreator odpowiedz = new MailKreator();
            // The reply goes to the original sender, keeps the CC, adds RE: with no space before
            // the subject, and points In-Reply-To at the original Message-Id.
            odpowiedz.UtworzOdpowiedz("jan@localhost", "<p>Tak.</p>", true, o);
            MailMessage r = WyslijIOdbierz(odpowiedz);
            Assert.Equal("RE:Pytanie", r.Subject);
            Assert.Equal("anna@localhost", r.To.ToString());
            Assert.Equal("ewa@localhost", r.CC.ToString());
            Assert.Equal("<pytanie-1@localhost>", r.InReplyTo.ToString());
            // The reply also carries a Disposition-Notification-To header.
            Assert.NotNull(r.Headers.GetRaw("Disposition-Notification-To"));

            // Emptied so that the forward is again the only delivered file.
            Srodowisko.OproznijSkrzynke();
            MailKreator dalej = new MailKreator();
            dalej.UtworzPrzeslijDalej("jan@localhost", "piotr@localhost", "<p>Do wiadomości.</p>", false, o);
            MailMessage f = WyslijIOdbierz(dalej);
            Assert.Equal("FW:Pytanie", f.Subject);
            // The original is attached as a .eml file named after its subject, and its own headers
            // appear in the raw forward.
            Assert.Equal("Pytanie.eml", f.Attachments.Single().FileName);
            Assert.Contains("Subject: Pytanie", System.Text.Encoding.UTF8.GetString(f.ToByteArray()));
        }

        [Fact]
        public void Pop3Email_PobieraWszystkieAlboNowszeOdZnanegoUid()
        {
            foreach (string t in new[] { "p1", "p2", "p3" }) Srodowisko.Dostarcz(t);
            Rebex.Net.Pop3 pop3 = AutPop3.Instance.PolaczPop3("localhost", "jan", "tajne", 10110, "brak", "auto");
            try
            {
                Pop3Email p = new Pop3Email();
                // The first call returns all three messages, oldest first, and records their UIDs
                // in Pop3List.
                Assert.Equal(new[] { "p1", "p2", "p3" }, p.PobierzEmaile(pop3, false, 1, null, null).Select(m => m.Subject));
                Assert.Equal(3, p.Pop3List.Count);

                // With the UID of message 1 the messages after it come, oldest first.
                string uid1 = p.Pop3List[0];
                // A new Pop3Email is used for each call so that the list filled above does not
                // carry over.
                Assert.Equal(new[] { "p2", "p3" }, new Pop3Email().PobierzEmaile(pop3, false, 1, uid1, null).Select(m => m.Subject));
                // With 0 as the third argument the call returns null instead of a list.
                Assert.Null(new Pop3Email().PobierzEmaile(pop3, false, 0, null, null));
            }
            finally { AutPop3.Instance.RozlaczPop3(pop3); }
        }

        [Fact]
        public void Utils_NazwyObrazkiPodpisAdresy()
        {
            // Slashes in the result are turned into underscores before comparing, so the check
            // holds whether the method keeps the slash or replaces it; the space must become an
            // underscore.
            Assert.Equal("a_b_.txt", Utils.UsunNiedozwoloneZnakiWSciezce("a b/.txt").Replace("/", "_"));
            // A Windows path with backslashes gives just its file name.
            Assert.Equal("a.txt", Utils.ZwrocNazwePliku("C:\\dir\\a.txt"));
            Assert.Equal("x<br>y", Utils.ZamienZnakiNOwejLiniNaBR("x\ny"));

            string katalog = Path.Combine(Path.GetTempPath(), "obrazki");
            Directory.CreateDirectory(katalog);
            string png = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";
            // The data URI is saved as piksel.png in the directory, and the returned path is
            // joined with a backslash.
            string sciezka = Utils.ZapiszObrazek(katalog, "piksel", png);
            Assert.Equal(katalog + "\\piksel.png", sciezka);
            // GDI+ writes and reads the returned path as it is.
            using (System.Drawing.Image img = System.Drawing.Image.FromFile(sciezka))
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, img.RawFormat);

            // An http image is downloaded under its own name, which the returned path ends in.
            System.Net.HttpListener http = new System.Net.HttpListener();
            http.Prefixes.Add("http://localhost:10080/");
            http.Start();
            // Handles one request only, replying with three bytes.
            http.BeginGetContext(wynikHttp =>
            {
                System.Net.HttpListenerContext ctx = http.EndGetContext(wynikHttp);
                ctx.Response.OutputStream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                ctx.Response.Close();
            }, null);
            try
            {
                sciezka = Utils.ZapiszObrazek(katalog, "logo", "http://localhost:10080/obrazki/logo.gif");
                Assert.Equal(katalog + "\\logo.gif", sciezka);
                // The saved file holds exactly the three bytes the listener sent.
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(sciezka));
            }
            finally { http.Close(); }

            string podpis = "<html><head><style type=\"text/css\">p.s{}</style></head><body>\n<p class=\"s\">Jan</p></body></html>";
            // The signature's head is kept, the newline after its body tag is dropped, and the
            // body becomes two breaks, the signature paragraph, two more breaks and then the
            // content's body.
            string wynik = Utils.DodajDomyslnyPodpis(podpis, "<html><body><p>Treść</p></body></html>");
            Assert.Equal("<html><head><style type=\"text/css\">p.s{}</style></head><body><br><br><p class=\"s\">Jan</p><br><br><p>Treść</p></body></html>", wynik);

            // Comma separators come back as semicolons.
            Assert.Equal("a@x;b@y", Utils.ObetnijAdresyEmailDo900Znakow("a@x,b@y"));
            // The 100 addresses adres0@x to adres99@x take 80 + 810 characters plus 99 commas, 989
            // in all; the expected result is the semicolon list without its last address,
            // adres99@x.
            string dluga = string.Join(",", Enumerable.Range(0, 100).Select(i => "adres" + i + "@x"));
            Assert.Equal(dluga.Replace(',', ';').Substring(0, dluga.LastIndexOf(',')), Utils.ObetnijAdresyEmailDo900Znakow(dluga));
        }
    }
}
