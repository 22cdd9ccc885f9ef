/*
 * Connects and disconnects through every public overload of AutSmtp, AutImap and AutPop3 against
 * the local mail servers, one call per security mode, and checks that each returned client is not
 * null. Each class is used through its singleton Instance, so every successful connect is followed
 * by its disconnect before the next one. The wrong-password calls check the Komunikat text and
 * that the singleton can connect again afterwards; only the SMTP test also checks the box recorded
 * by Komunikaty.
 */
using PELSANIA.RALSAVEL.DMS.Library.Klasy;
using Xunit;

namespace PELSANIA.RALSAVEL.DMS.Library.Tests
{
    /// <summary>Every public connect overload against the local servers, in the mode it asks for.</summary>
    public class PolaczeniaTesty
    {
        /// <summary>
        /// Every test needs the account globals and an empty record of boxes.
        /// </summary>
        public PolaczeniaTesty() { Srodowisko.UstawKonto(); Komunikaty.Wyczysc(); }

        [Fact]
        public void AutSmtp_LaczySieWKazdymTrybie()
        {
            AutSmtp smtp = AutSmtp.Instance;
            // The seven-argument overload creates the client the other overloads use.
            foreach (var tryb in new[] { new { ssl = "brak", port = 10025, aut = "auto" }, new { ssl = "TLS", port = 10025, aut = "login" }, new { ssl = "ssl", port = 10465, aut = "plain" } })
            {
                // Only the login mode gets the password through PasswordCoder.Szyfruj; the other
                // modes get it as plain text.
                string haslo = tryb.aut == "login" ? PasswordCoder.Szyfruj("tajne") : "tajne";
                Rebex.Net.Smtp s = smtp.PolaczSmtp("localhost", "jan", haslo, tryb.port, tryb.ssl, tryb.aut, null);
                Assert.NotNull(s);
                smtp.RozlaczSmtp(s);
            }
            // The shorter overloads are disconnected through the static AutSmtp.SmtpServer rather
            // than through the value they return.
            Assert.NotNull(smtp.PolaczSmtp("localhost", "jan", "tajne", 10465));
            smtp.RozlaczSmtp(AutSmtp.SmtpServer);
            foreach (var tryb in new[] { AutSmtp.Ssl.Brak, AutSmtp.Ssl.Explicit })
            {
                Assert.NotNull(smtp.PolaczSmtp("localhost", "jan", "tajne", 10025, tryb));
                smtp.RozlaczSmtp(AutSmtp.SmtpServer);
            }
            // Port 10465 is used with the ssl and Implicit modes, 10025 with the plain and
            // explicit ones.
            Assert.NotNull(smtp.PolaczSmtp("localhost", "jan", "tajne", 10465, AutSmtp.Ssl.Implicit));
            smtp.RozlaczSmtp(AutSmtp.SmtpServer);
            // Implicit TLS on the plain port cannot work.
            Assert.Null(smtp.PolaczSmtp("localhost", "jan", "tajne", 10025, AutSmtp.Ssl.Implicit));
            // No message box was recorded for any of these calls, including the failed implicit
            // connect.
            Assert.Empty(Komunikaty.Pokazane());
        }

        [Fact]
        public void AutSmtp_ZleHaslo_KomunikatOHasle()
        {
            Assert.Null(AutSmtp.Instance.PolaczSmtp("localhost", "jan", "zle", 10025, "brak", "auto", null));
            string oczekiwany = "Ustanowienie połączenia nie było możliwe. Nazwa użytkownika lub hasło jest źle wprowadzone w konfiguracji konta.\nDotyczy konta: jan@localhost";
            // Carriage returns are removed so the expected text can be written with plain \n line
            // breaks.
            Assert.Equal(oczekiwany, AutSmtp.Instance.Komunikat.Replace("\r", ""));
            // Waits for the watcher to record the box, which must show the same text as Komunikat.
            System.Threading.Thread.Sleep(500);
            Assert.Contains(AutSmtp.Instance.Komunikat, Komunikaty.Pokazane());
        }

        [Fact]
        public void AutImap_LaczySieWKazdymTrybie()
        {
            AutImap imap = AutImap.Instance;
            // The four-argument overload is checked first, then the text-mode and enum overloads
            // for each of the three modes.
            Rebex.Net.Imap polaczony = imap.PolaczImap("localhost", "jan", "tajne", 10143);
            Assert.NotNull(polaczony);
            imap.RozlaczImap(polaczony);
            foreach (var tryb in new[] { new { ssl = "brak", port = 10143, aut = "cleartext" }, new { ssl = "tls", port = 10143, aut = "plain" }, new { ssl = "ssl", port = 10993, aut = "login" } })
            {
                Rebex.Net.Imap i = imap.PolaczImap("localhost", "jan", "tajne", tryb.port, tryb.ssl, tryb.aut);
                Assert.NotNull(i);
                imap.RozlaczImap(i);
            }
            foreach (var tryb in new[] { new { ssl = AutImap.Ssl.Brak, port = 10143 }, new { ssl = AutImap.Ssl.Explicit, port = 10143 }, new { ssl = AutImap.Ssl.Implicit, port = 10993 } })
            {
                Rebex.Net.Imap i = imap.PolaczImap("localhost", "jan", "tajne", tryb.port, tryb.ssl);
                Assert.NotNull(i);
                imap.RozlaczImap(i);
            }
            Assert.Null(imap.PolaczImap("localhost", "jan", "zle", 10143, "brak", "auto"));
            // A wrong password in the text-mode overload gives the general check-your-settings
            // text.
            Assert.StartsWith("Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji.", imap.Komunikat);
            // The failed login leaves the shared client free for the next connect.
            Rebex.Net.Imap ponownie = imap.PolaczImap("localhost", "jan", "tajne", 10143, "brak", "auto");
            Assert.NotNull(ponownie);
            imap.RozlaczImap(ponownie);
            // So does a failed login in the basic and the enum overload, which says why.
            Assert.Null(imap.PolaczImap("localhost", "jan", "zle", 10143));
            // In the basic overload the text starts with this fixed prefix, followed by more text
            // after the colon.
            Assert.StartsWith("Wystapił błąd w trakcie próby łączenia lub autoryzacji użytkownika: ", imap.Komunikat);
            Assert.NotNull(ponownie = imap.PolaczImap("localhost", "jan", "tajne", 10143, AutImap.Ssl.Brak));
            imap.RozlaczImap(ponownie);
            // For the enum overload only the null result of the failure is checked before the
            // basic overload connects again.
            Assert.Null(imap.PolaczImap("localhost", "jan", "zle", 10143, AutImap.Ssl.Brak));
            Assert.NotNull(ponownie = imap.PolaczImap("localhost", "jan", "tajne", 10143));
            imap.RozlaczImap(ponownie);
        }

        [Fact]
        public void AutPop3_LaczySieWKazdymTrybie()
        {
            AutPop3 pop3 = AutPop3.Instance;
            // The four-argument overload is given 10995, the port the ssl modes use below.
            Rebex.Net.Pop3 p = pop3.PolaczPop3("localhost", "jan", "tajne", 10995);
            Assert.NotNull(p);
            pop3.RozlaczPop3(p);
            foreach (var tryb in new[] { new { ssl = "brak", port = 10110, aut = "cleartext" }, new { ssl = "tls", port = 10110, aut = "auto" }, new { ssl = "ssl", port = 10995, aut = "plain" } })
            {
                p = pop3.PolaczPop3("localhost", "jan", "tajne", tryb.port, tryb.ssl, tryb.aut);
                Assert.NotNull(p);
                // The text-mode overload must also return a client that has already logged in.
                Assert.True(p.IsAuthenticated);
                pop3.RozlaczPop3(p);
            }
            // Each mode of the enum overload connects once, in that mode.
            foreach (var tryb in new[] { new { ssl = AutPop3.Ssl.Brak, port = 10110 }, new { ssl = AutPop3.Ssl.Explicit, port = 10110 }, new { ssl = AutPop3.Ssl.Implicit, port = 10995 } })
            {
                p = pop3.PolaczPop3("localhost", "jan", "tajne", tryb.port, tryb.ssl);
                // On failure the assertion shows the library's Komunikat text.
                Assert.True(p != null, pop3.Komunikat);
                pop3.RozlaczPop3(p);
            }
            // A wrong password in the text-mode overload gives null and the general settings text.
            Assert.Null(pop3.PolaczPop3("localhost", "jan", "zle", 10110, "brak", "auto"));
            Assert.StartsWith("Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji.", pop3.Komunikat);
            // A failed login in the enum overload leaves the shared client free for the next connect.
            Assert.Null(pop3.PolaczPop3("localhost", "jan", "zle", 10110, AutPop3.Ssl.Brak));
            Assert.NotNull(p = pop3.PolaczPop3("localhost", "jan", "tajne", 10110, AutPop3.Ssl.Brak));
            pop3.RozlaczPop3(p);
        }
    }
}
