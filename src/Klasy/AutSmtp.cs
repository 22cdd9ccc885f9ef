/*
 * Opens an SMTP session with the Rebex library, logs in and closes it again, all through one
 * shared instance that is created on first use. There are three PolaczSmtp overloads, and they
 * differ in how they pick the TLS mode and the login mechanism. The seven-argument overload puts a
 * new client into the static SmtpServer field. The other two set up and reuse whatever client that
 * field already holds. Each overload sets failure-only delivery status notifications, connects,
 * logs in and returns the client; on an exception it returns null and leaves a Polish message in
 * Komunikat.
 */
using System;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using Rebex.Mail;
using Rebex.Net;
using PELSANIA.RALSAVEL.DMS.Library.Formularze;

namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{
    public class AutSmtp
    {
        #region Enumy
        /// <summary>
        /// TLS choice for the five-argument PolaczSmtp, matched there through the lowercased member
        /// name: Implicit maps to SslMode.Implicit, Explicit to SslMode.Explicit and Brak to
        /// SslMode.None.
        /// </summary>
        public enum Ssl
        {
            Implicit,   //smtps
            Explicit,   //starttls
            Brak
        }
        /// <summary>
        /// Each member name, lowercased, equals a string that the seven-argument PolaczSmtp
        /// switches on (CramMD5 becomes crammd5, OAuth20 becomes oauth20). That overload takes the
        /// string, not this enum.
        /// </summary>
        public enum TypAutentykacji
        {
            Auto,       //na podst wiad -ehlo
            CramMD5,    //po login: help -> AUTH CRAM-MD5 	(RFC2195)
            DigestMD5,  //po login: help -> AUTH DIGEST-MD5 (RFC2831)
            GssApi,     //po login: help -> AUTH GSSAPI	(RFC1731)
            Login,      //po login: help -> AUTH LOGIN
            Ntlm,       //po login: help -> AUTH NTLM
            OAuth20,    //po login: help -> AUTH XOAUTH2
            Plain       //po login: help -> AUTH PLAIN	(RFC4616)
        }
        #endregion Enumy

        #region pola
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static AutSmtp Inst= null;
        #endregion pola

        #region properties
        /// <summary>
        /// Holds the last user-facing error text. The PolaczSmtp catch blocks write it and nothing
        /// here clears it on success, so after a good connect it can still hold an earlier failure.
        /// </summary>
        private string KomunikatBledu;
        public string Komunikat
		{
			get{ return KomunikatBledu;}
			set{ KomunikatBledu = value;}
		}
        /// <summary>
        /// Private alias for bDebugCommand; the methods read the field directly.
        /// </summary>
        private Boolean Debug
		{
			get{ return bDebugCommand;}
			set{ bDebugCommand = value;}
		}
        /// <summary>
        /// Defaults to true, so the first and five-argument overloads attach the console handlers
        /// unless a caller turns it off. The seven-argument overload never reads it.
        /// </summary>
        public Boolean bDebugCommand = true;
        /// <summary>
        /// When true, the first PolaczSmtp overload skips its message box. The seven-argument
        /// overload shows its box whatever this holds.
        /// </summary>
        public static Boolean bNiePokazujKomunikatow = false;
        /// <summary>
        /// Shared client. Within this class only the seven-argument PolaczSmtp assigns it; the
        /// other two overloads call methods on it as it stands, so they depend on an earlier
        /// assignment.
        /// </summary>
        public static Rebex.Net.Smtp SmtpServer;
        
        /// <summary>
		/// Spełnienie założeń dla wzorca Singleton   
        /// </summary>
        public static AutSmtp Instance
		{
			get
			{
				// The first read creates the object; every later read returns that same object.
				if (Inst == null)
                    Inst = new AutSmtp();
				
                return Inst;
			}
		}
		#endregion properties

        #region konstruktor
        private AutSmtp()
		{
            //konstruktor prywatny spełniający założenia dla wzorca Singleton
		}
        #endregion konstruktor

        #region metody

        #region metoda zmodyfikowana
        /// <summary>
        /// Metoda wykonująca połączenie i autoryzację użytkownika na serwerze poczty SMTP. 
        /// Przyjmuje adres serwera, login użytkownika, hasło do konta i port poczty wychodzącej. 
        /// </summary>
        public Rebex.Net.Smtp PolaczSmtp(string strSmtpServer, string strLogin, string strPassword, int iPort)
        {
            // Works on the existing SmtpServer client, connects with implicit TLS whatever port is
            // given, and logs in with the two-argument Login.
            try
            {
                // Handlers are removed before they are added, so repeated connects on the same Smtp
                // object print each event once.
                if (bDebugCommand)
                {
                    SmtpServer.ResponseRead -= new SmtpResponseReadEventHandler(SmtpServer_ResponseRead);
                    SmtpServer.RejectedRecipient -= new Rebex.Net.SmtpRejectedRecipientEventHandler(SmtpServer_RejectedRecipient);
                    SmtpServer.CommandSent -= new Rebex.Net.SmtpCommandSentEventHandler(smtp_CommandSent);
                    SmtpServer.TransferProgress -= new Rebex.Net.SmtpTransferProgressEventHandler(smtp_Transfer);
                    SmtpServer.StateChanged -= new Rebex.Net.SmtpStateChangedEventHandler(smtp_StateChanged);
                    SmtpServer.ResponseRead += new SmtpResponseReadEventHandler(SmtpServer_ResponseRead);
                    SmtpServer.RejectedRecipient += new Rebex.Net.SmtpRejectedRecipientEventHandler(SmtpServer_RejectedRecipient);
                    SmtpServer.CommandSent += new Rebex.Net.SmtpCommandSentEventHandler(smtp_CommandSent);
                    SmtpServer.TransferProgress += new Rebex.Net.SmtpTransferProgressEventHandler(smtp_Transfer);
                    SmtpServer.StateChanged += new Rebex.Net.SmtpStateChangedEventHandler(smtp_StateChanged);
                } 
                // Asks the server for a delivery status notification only on failure, returning
                // the full original message. The same two settings are repeated in every overload
                // and in SmtpEmail.Wyslij.
                SmtpServer.DeliveryStatusNotificationConditions = Rebex.Net.DeliveryStatusNotificationConditions.OnFailure;
                SmtpServer.DeliveryStatusNotificationOriginalMessageMethod = Rebex.Net.DeliveryStatusNotificationOriginalMessageMethod.FullMessage;
                // With implicit TLS the handshake starts straight after connecting, so iPort must
                // be a port where the server speaks TLS from the first byte.
                SmtpServer.Connect(strSmtpServer, iPort, Rebex.Net.SslMode.Implicit);
                // Login runs only after Connect returned; an exception from either one lands in
                // the catch below.
                SmtpServer.Login(strLogin, strPassword);
                return SmtpServer;
            }
            #region obsługa wyjątków
            catch (Exception e)
            {

                // Searches the exception text for fixed fragments to choose a shorter Polish
                // message. Any text that matches none of them is shown as the raw exception
                // message.
                if(e.Message.IndexOf("established connection failed") > 0)
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji.";
                else if(e.Message.IndexOf("Blad autoryzacji") > 0)
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji.";
                else if(e.Message.IndexOf("valid POP3 response") > 0)
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji. Zwróć uwagę na POP3/IMAP.";
                else if (e.Message.IndexOf("znany host") > 0)
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Zwróć uwagę na to, czy internet jest aktywny oraz na konfigurację konta.";
                else Komunikat = e.Message;
                // The account named here comes from Globalne.AdresEmail, not from the strLogin
                // passed in.
                Komunikat = Komunikat + Environment.NewLine + "Dotyczy konta: " + Globalne.AdresEmail;
                if (!bNiePokazujKomunikatow)
                {
                    XtraMessageBox.Show(Komunikat, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    bNiePokazujKomunikatow = false;
                }

                // Null tells the caller that the connect or the login failed; the reason is in
                // Komunikat.
                return null;
            }
            #endregion obsługa wyjątków
        }
        #endregion metoda zmodyfikowana

        #region metoda przeciążona
        /// <summary>
        /// Metoda wykonująca połączenie i autoryzację użytkownika na serwerze poczty SMTP. 
        /// Przyjmuje adres serwera, login użytkownika, hasło do konta i port poczty wychodzącej 
        /// oraz dwa pomocicze - rodzaj zabezpieczenia SSL(połączenie implicit, explicit lub brak)
        /// oraz typ autentykacji.
        /// </summary>
        public Rebex.Net.Smtp PolaczSmtp(string strSmtpServer, string strLogin, string strPassword, int iPort, string strSSL, string strTypAut, EdycjaEmaila edycjaEmaila)
        {
            // Unlike the other overloads, this one replaces SmtpServer with a new client on each
            // call and attaches no debug handlers.
            try
            {
                #region połączenie z wykorzystaniem podanych paramatrów SSL i Autentykacja
                SmtpServer = new Rebex.Net.Smtp();
                SmtpServer.DeliveryStatusNotificationConditions = Rebex.Net.DeliveryStatusNotificationConditions.OnFailure;
                SmtpServer.DeliveryStatusNotificationOriginalMessageMethod = Rebex.Net.DeliveryStatusNotificationOriginalMessageMethod.FullMessage;
                if (SmtpServer != null) {
                    // strSSL is lowercased, so "TLS" selects explicit TLS. A value other than ssl,
                    // tls or brak makes no Connect call, and Login then runs on the client that
                    // was never connected.
                    switch (strSSL.ToLower())
                    {
                        case "ssl":
                            SmtpServer.Connect(strSmtpServer, iPort, Rebex.Net.SslMode.Implicit);
                            break;
                        case "tls":
                            SmtpServer.Connect(strSmtpServer, iPort, Rebex.Net.SslMode.Explicit);
                            break;
                        case "brak":
                            SmtpServer.Connect(strSmtpServer, iPort, Rebex.Net.SslMode.None);
                            break;
                    }
                }
                // Only auto and plain pass strPassword as given; the other mechanisms pass it
                // through PasswordCoder.Odszyfruj first. A value that matches no case makes no
                // Login call, so the client is returned connected but not authenticated.
                switch (strTypAut.ToLower())
                {
                    case "auto":
                        SmtpServer.Login(strLogin, strPassword, Rebex.Net.SmtpAuthentication.Auto);
                        break;
                    case "crammd5":
                        SmtpServer.Login(strLogin, PasswordCoder.Odszyfruj(strPassword), Rebex.Net.SmtpAuthentication.CramMd5);
                        break;
                    case "digestmd5":
                        SmtpServer.Login(strLogin, PasswordCoder.Odszyfruj(strPassword), Rebex.Net.SmtpAuthentication.DigestMd5);
                        break;
                    case "gssapi":
                        SmtpServer.Login(strLogin, PasswordCoder.Odszyfruj(strPassword), Rebex.Net.SmtpAuthentication.GssApi);
                        break;
                    case "login":
                        SmtpServer.Login(strLogin, PasswordCoder.Odszyfruj(strPassword), Rebex.Net.SmtpAuthentication.Login);
                        break;
                    case "ntlm":
                        SmtpServer.Login(strLogin, PasswordCoder.Odszyfruj(strPassword), Rebex.Net.SmtpAuthentication.Ntlm);
                        break;
                    case "oauth20":
                        SmtpServer.Login(strLogin, PasswordCoder.Odszyfruj(strPassword), Rebex.Net.SmtpAuthentication.OAuth20);
                        break;
                    case "plain":
                        SmtpServer.Login(strLogin, strPassword, Rebex.Net.SmtpAuthentication.Plain);
                        break;
                }

                #endregion połączenie z wykorzystaniem podanych paramatrów SSL i Autentykacja

                
                // The returned client also stays in SmtpServer, so later calls of the other two
                // overloads reuse it.
                return SmtpServer;
            }
            #region obsługa wyjątków
            catch (Exception e)
            {
                // On this exact message the current client is returned unchanged: no disconnect,
                // no Komunikat and no message box.
                if (e.Message == "Another operation is pending.")
                {
                    return SmtpServer;
                }
                // A client that connected but did not log in is closed before the next call
                // replaces the shared field.
                RozlaczSmtp(SmtpServer);
                // The fragments are checked in order and the first match wins. The authentication
                // check accepts both capitalisations of the phrase.
                if (e.Message.IndexOf("established connection failed") > 0 || e.Message.IndexOf("has been encountered") > 0)
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji.";
                else if (e.Message.IndexOf("valid POP3 response") > 0)
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji. Zwróć uwagę na POP3/IMAP.";
                else if (e.Message.IndexOf("znany host") > 0)
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Zwróć uwagę na to, czy internet jest aktywny oraz na konfigurację konta.";
                else if (e.Message.IndexOf("authentication failed") >= 0 || e.Message.IndexOf("Authentication failed") >= 0)
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Nazwa użytkownika lub hasło jest źle wprowadzone w konfiguracji konta.";
                else if (e.Message.IndexOf("Server certificate was rejected by the verifier because the certificate's common name") > 0)
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Nazwa certyfikatu nie pasuje do nazwy hosta.";
                else
                    Komunikat = e.Message;
                Komunikat = Komunikat + Environment.NewLine + "Dotyczy konta: " + Globalne.AdresEmail;
                // Marks the edit form that the send attempt raised an exception. Watki.Wyslij
                // passes null, so the background sender flags no form.
                if (edycjaEmaila != null)
                    edycjaEmaila.bWybranoWyslijWystapilException = true;
                // Unlike the first overload, this box ignores bNiePokazujKomunikatow.
                XtraMessageBox.Show(Komunikat, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);                
                return null;
            }
            #endregion obsługa wyjątków
        }
        #endregion metoda przeciążona
        
        #region metoda przeciążona
        /// <summary>
        /// Metoda wykonująca połączenie i autoryzację użytkownika na serwerze poczty SMTP. 
        /// Przyjmuje adres serwera, login użytkownika, hasło do konta i port poczty wychodzącej 
        /// oraz wartość enumeracji SSL, do wybrania: SSL, TLS lub brak. 
        /// </summary>
        public Rebex.Net.Smtp PolaczSmtp(string strSmtpServer, string strLogin, string strPassword, int iPort, Ssl enumerator)
        {
            // Holds the result so the method has a single return point: the shared client on
            // success, null on failure.
            Rebex.Net.Smtp servi;

            try
            {
                if (bDebugCommand)
                {
                    SmtpServer.ResponseRead -= new SmtpResponseReadEventHandler(SmtpServer_ResponseRead);
                    SmtpServer.RejectedRecipient -= new Rebex.Net.SmtpRejectedRecipientEventHandler(SmtpServer_RejectedRecipient);
                    SmtpServer.CommandSent -= new Rebex.Net.SmtpCommandSentEventHandler(smtp_CommandSent);
                    SmtpServer.TransferProgress -= new Rebex.Net.SmtpTransferProgressEventHandler(smtp_Transfer);
                    SmtpServer.StateChanged -= new Rebex.Net.SmtpStateChangedEventHandler(smtp_StateChanged);
                    SmtpServer.ResponseRead += new SmtpResponseReadEventHandler(SmtpServer_ResponseRead);
                    SmtpServer.RejectedRecipient += new Rebex.Net.SmtpRejectedRecipientEventHandler(SmtpServer_RejectedRecipient);
                    SmtpServer.CommandSent += new Rebex.Net.SmtpCommandSentEventHandler(smtp_CommandSent);
                    SmtpServer.TransferProgress += new Rebex.Net.SmtpTransferProgressEventHandler(smtp_Transfer);
                    SmtpServer.StateChanged += new Rebex.Net.SmtpStateChangedEventHandler(smtp_StateChanged);
                }
                SmtpServer.DeliveryStatusNotificationConditions = Rebex.Net.DeliveryStatusNotificationConditions.OnFailure;
                SmtpServer.DeliveryStatusNotificationOriginalMessageMethod = Rebex.Net.DeliveryStatusNotificationOriginalMessageMethod.FullMessage;

                // Lowercases the enum member name and compares it with string labels. The three
                // Ssl members cover all three cases; for example Ssl.Brak gives "brak" and a plain
                // connection.
                switch (enumerator.ToString().ToLower())
                {
                    case "explicit":                        
                        SmtpServer.Connect(strSmtpServer, iPort, Rebex.Net.SslMode.Explicit);                        
                        break;
                    case "implicit":
                        SmtpServer.Connect(strSmtpServer, iPort, Rebex.Net.SslMode.Implicit);                        
                        break;
                    case "brak":
                        SmtpServer.Connect(strSmtpServer, iPort, Rebex.Net.SslMode.None);
                        break;
                }

                // Always uses automatic mechanism selection and passes the password as given, with
                // no PasswordCoder step.
                SmtpServer.Login(strLogin, strPassword, Rebex.Net.SmtpAuthentication.Auto);
                servi = SmtpServer;
            }
            #region obsługa wyjątków
            catch (Exception e)
            {
                // Shows no message box; the caller sees only null and must read Komunikat. Here
                // Komunikat holds a prefixed raw exception text without the account line.
                Komunikat = "Wystapił błąd w trakcie próby łączenia lub autoryzacji użytkownika: " + e.Message;
                servi = null;
            }
            #endregion obsługa wyjątków

            return servi;
        }
        #endregion metoda przeciążona

        #region metoda rozłączająca
        /// <summary>
        /// Disconnects the given client; the parameter hides the static field of the same name. It
        /// returns false on every path, so the result carries no success information, and any
        /// exception from Disconnect is swallowed.
        /// </summary>
        public bool RozlaczSmtp(Rebex.Net.Smtp SmtpServer)
        {
            if (SmtpServer != null)
            {
                try
                {
                    SmtpServer.Disconnect();                    
                }
                catch
                {
                    SmtpServer = null;
                }

                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Works like the overload above but has no try, so an exception from Disconnect reaches
        /// the caller. It also returns false.
        /// </summary>
        public bool RozlaczSmtp(Rebex.Net.Smtp SmtpServer,Boolean inst)
        {
            if (SmtpServer != null)
            {
                
                    SmtpServer.Disconnect();
                    return false;

            }
            else
                return false;
        }
        #endregion metoda rozłączająca

        #region metody używane przy debugowaniu
        /// <summary>
        /// Debug handler attached while bDebugCommand is true. It writes the old and the new
        /// session state to the console, and like the handlers below it prints one field of the
        /// event arguments.
        /// </summary>
        void smtp_StateChanged(object sender, SmtpStateChangedEventArgs e)
        {
            System.Console.WriteLine("StateChanged_OldState: {0}", e.OldState);
            System.Console.WriteLine("StateChanged_NewState: {0}", e.NewState);
        }

        // The event handler to display the SMTP response sent title
        private void SmtpServer_ResponseRead(object sender, Rebex.Net.SmtpResponseReadEventArgs e)
        {
            System.Console.WriteLine("ResponseRead_Command: {0}", e.Response);
        }

        // The event handler to display the SMTP command sent title
        private void smtp_CommandSent(object sender, SmtpCommandSentEventArgs e)
        {
            System.Console.WriteLine("CommandSent_Command: {0}", e.Command);
        }

        private void SmtpServer_RejectedRecipient(object sender, SmtpRejectedRecipientEventArgs e1)
        {
            System.Console.WriteLine("RejectedRecipient_Command: {0}", e1.Response);
        }

        /// <summary>
        /// Prints the transfer state once for each progress event raised during a send.
        /// </summary>
        private void smtp_Transfer(object sender, Rebex.Net.SmtpTransferProgressEventArgs e1)
        {
            System.Console.WriteLine("Transfer_Command: {0}", e1.State);
        }
        #endregion metody używane przy debugowaniu
        #endregion metody
    }
}
