/*
 * Connects shared IMAP and POP3 clients to a mail server, downloads new POP3 messages, and turns a
 * SQL Server connection string into a shared builder and connection. AutImap and AutPop3 are
 * single instances, each owning one protocol client; every connect overload reuses that client,
 * attaches console logging when bDebugCommand is set, connects and logs in. On any exception it
 * stores a text in Komunikat, disconnects and returns null. Pop3Email.PobierzEmaile takes a
 * connected client and fetches either every message or those after a given unique ID or date.
 * DostepDoBazy must be created with CreateInstance before GetInstance returns anything but null.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Rebex.Mail;
using Rebex.Net;
using DevExpress.XtraEditors;
using DevExpress.Xpo;

namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{
	/// <summary>
	/// Holds one IMAP client for the whole process, reached through Instance; every connect
	/// overload returns that same object, so disconnecting it through one holder affects all
	/// others.
	/// </summary>
	public class AutImap
	{
		#region Zmienne

		/// <summary>
		/// Read at the start of each connect; when true, the three console handlers are attached
		/// before connecting, and setting it back to false later does not detach them.
		/// </summary>
		public bool bDebugCommand;
		private static AutImap Inst;
        /// <summary>
        /// Static and shared by all callers; only the string-configured overload shows a dialog,
        /// and this flag suppresses that dialog while Komunikat is still filled.
        /// </summary>
        public static bool bNiePokazujKomunikatow = false;

		#endregion

		#region Wlasciwosci

		private string KomunikatBledu;
		/// <summary>
		/// Written only on failure and not cleared on success, so a message from an earlier failed
		/// connect is still readable after a later successful one.
		/// </summary>
		public string Komunikat
		{
			get
			{
				return KomunikatBledu;
			}
			set
			{
				KomunikatBledu = value;
			}
		}

		private bool Debug
		{
			get
			{
				return bDebugCommand;
			}
			set
			{
				bDebugCommand = value;
			}
		}

		/// <summary>
		/// Created on first access; every later read returns the same object.
		/// </summary>
		public static AutImap Instance
		{
			get
			{
				if (Inst == null)
				{
					Inst = new AutImap();
				}
				return Inst;
			}
		}

		#endregion

		#region Konstruktor
		//Private constructor so users cannot create instances
		private AutImap()
		{

		}

		#endregion

		#region Polacz
		/// <summary>
		/// The one client that every overload connects, logs in and returns; it is readonly, so
		/// each call works on this same object rather than a new session.
		/// </summary>
		private readonly Imap ImapServer = new Imap();
		/// <summary>
		/// Połączenie z serwerem, domyślnie bez SSL
		/// </summary>
		/// <param name="strImapServer">Host</param>
		/// <param name="strLogin">Login</param>
		/// <param name="strPassword">Hasło</param>
        /// <param name="iPort">Port</param>
		/// <returns></returns>
		public Imap PolaczImap(string strImapServer, string strLogin, string strPassword, int iPort)
		{
			// Connects in the library's default mode and logs in with automatic authentication;
			// the result is the shared client itself, or null after any failure, with the reason
			// in Komunikat.
			try
			{
				// Handlers are removed before they are added, so repeated connects on the shared
				// client print each event once.
				if (bDebugCommand)
				{
					ImapServer.ResponseRead -= ImapServer_ResponseRead;
					ImapServer.CommandSent -= Imap_CommandSent;
					ImapServer.TransferProgress -= Imap_Transfer;
					ImapServer.ResponseRead += ImapServer_ResponseRead;
					ImapServer.CommandSent += Imap_CommandSent;
					ImapServer.TransferProgress += Imap_Transfer;
				}

				// Connect runs before Login; an exception from either lands in the same catch, so
				// a null result does not tell which step failed.
				ImapServer.Connect(strImapServer, iPort);
				ImapServer.Login(strLogin, strPassword, ImapAuthentication.Auto);

				return ImapServer;
			}
			catch (Exception msg)
			{
				Komunikat = "Wystapił błąd w trakcie próby łączenia lub autoryzacji użytkownika: " + msg.Message;
				// The shared client is disconnected so that the next call does not find it
				// half-open.
				RozlaczImap(ImapServer);
				return null;
			}
		}

		/// <summary>
		/// Same flow as the first overload, but the connection mode comes from the Ssl value.
		/// </summary>
		public Imap PolaczImap(string strImapServer, string strLogin, string strPassword, int iPort, Ssl enumerator)
		{
			try
			{
				if (bDebugCommand)
				{
					ImapServer.ResponseRead -= ImapServer_ResponseRead;
					ImapServer.CommandSent -= Imap_CommandSent;
					ImapServer.TransferProgress -= Imap_Transfer;
					ImapServer.ResponseRead += ImapServer_ResponseRead;
					ImapServer.CommandSent += Imap_CommandSent;
					ImapServer.TransferProgress += Imap_Transfer;
				}

				// The enum name is lower-cased and matched, e.g. Ssl.Brak gives "brak" and
				// connects with SslMode.None, Ssl.Implicit gives "implicit" and SslMode.Implicit.
				switch (enumerator.ToString().ToLower())
				{
					case "explicit":
						ImapServer.Connect(strImapServer, iPort, SslMode.Explicit);
						break;
					case "implicit":
						ImapServer.Connect(strImapServer, iPort, SslMode.Implicit);
						break;
					case "brak":
						ImapServer.Connect(strImapServer, iPort, SslMode.None);
						break;
				}

				// Authentication is always Auto in this overload, whatever mode was chosen above.
				ImapServer.Login(strLogin, strPassword, ImapAuthentication.Auto);

				return ImapServer;
			}
			catch (Exception msg)
			{
				Komunikat = "Wystapił błąd w trakcie próby łączenia lub autoryzacji użytkownika: " + msg.Message;
				RozlaczImap(ImapServer);

				return null;
			}
		}

        /// <summary>
        /// Takes the security mode and the authentication method as configuration strings compared
        /// after ToLower; unlike the other two overloads, it maps known error texts to user
        /// messages and may show them in a dialog.
        /// </summary>
        public Imap PolaczImap(string strImapServer, string strLogin, string strPassword, int iPort, string strSsl, string strTypAut)
        {
            try
            {
                if (bDebugCommand)
                {
                    ImapServer.ResponseRead -= ImapServer_ResponseRead;
                    ImapServer.CommandSent -= Imap_CommandSent;
                    ImapServer.TransferProgress -= Imap_Transfer;
                    ImapServer.ResponseRead += ImapServer_ResponseRead;
                    ImapServer.CommandSent += Imap_CommandSent;
                    ImapServer.TransferProgress += Imap_Transfer;
                }

                // "ssl" maps to ImapSecurity.Secure, "tls" to Explicit and "brak" to Unsecure;
                // e.g. a stored "TLS" lower-cases to "tls". A null strSsl throws in ToLower and
                // ends in the catch.
                switch (strSsl.ToLower())
                {
                    case "ssl":
                        ImapServer.Connect(strImapServer, iPort, null, ImapSecurity.Secure);
                        break;
                    case "tls":
                        ImapServer.Connect(strImapServer, iPort, null, ImapSecurity.Explicit);
                        break;
                    case "brak":
                        ImapServer.Connect(strImapServer, iPort, null, ImapSecurity.Unsecure);
                        break;
                }

                // The accepted strings are the lower-cased names of TypAutentykacji, so a value
                // such as "CramMd5" selects CramMd5.
                switch (strTypAut.ToLower())
                {
                    case "auto":
                        ImapServer.Login(strLogin, strPassword, ImapAuthentication.Auto);
                        break;
                    case "cleartext":
                        ImapServer.Login(strLogin, strPassword, ImapAuthentication.ClearText);
                        break;
                    case "crammd5":
                        ImapServer.Login(strLogin, strPassword, ImapAuthentication.CramMd5);
                        break;
                    case "digestmd5":
                        ImapServer.Login(strLogin, strPassword, ImapAuthentication.DigestMd5);
                        break;
                    case "gssapi":
                        ImapServer.Login(strLogin, strPassword, ImapAuthentication.GssApi);
                        break;
                    case "login":
                        ImapServer.Login(strLogin, strPassword, ImapAuthentication.Login);
                        break;
                    case "ntlm":
                        ImapServer.Login(strLogin, strPassword, ImapAuthentication.Ntlm);
                        break;
                    case "plain":
                        ImapServer.Login(strLogin, strPassword, ImapAuthentication.Plain);
                        break;
                }

                return ImapServer;
            }
            catch (Exception msg)
            {
                // Fragments of the exception text are tested in this order and the first hit picks
                // the message; IndexOf here is case-sensitive, so a fragment must match the error
                // wording exactly, and any other error keeps its raw text.
                if (msg.Message.IndexOf("username or password") > 0)
                {
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji.";
                }
                else if (msg.Message.IndexOf("established connection failed") > 0)
                {
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji.";
                }
                else if (msg.Message.IndexOf("Blad autoryzacji") > 0)
                {
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji.";
                }
                else if (msg.Message.IndexOf("valid POP3 response") > 0)
                {
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji. Zwróć uwagę na POP3/IMAP.";
                }
                else if (msg.Message.IndexOf("znany host") > 0)
                {
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Zwróć uwagę na to, czy internet jest aktywny oraz na konfigurację konta.";
                }
                else if (msg.Message.IndexOf("Server certificate was rejected by the verifier because the certificate's common name") > 0)
                {
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Nazwa certyfikatu nie pasuje do nazwy hosta.";
                }
                else
                {
                    Komunikat = msg.Message;
                }
                // The account address is appended in every branch, including the raw-text one, so
                // both Komunikat and the dialog name the account that failed.
                Komunikat += Environment.NewLine + "Dotyczy konta: " + Globalne.AdresEmail;
                // The dialog is modal and is shown before the client is disconnected below.
                if (!bNiePokazujKomunikatow)
                {
                    XtraMessageBox.Show(Komunikat, "Komunikat e-Poczta Syvafen RALSAVEL", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    bNiePokazujKomunikatow = false;
                }

                RozlaczImap(ImapServer);
                return null;
            }
        }

		#endregion

		#region Rozlacz
		/// <summary>
		/// Rozłączanie z serwerem
		/// </summary>
		/// <param name="ImapServer">Połączenie z serwerem</param>
		/// <returns></returns>
		public bool RozlaczImap(Imap ImapServer)
		{
			// The parameter hides the ImapServer field, so any client can be passed. Returns false
			// only for a null client; true after disconnecting, when already disconnected, and
			// also when the state check or Disconnect throws, so true does not prove the session
			// closed.
			try
			{
				if (ImapServer != null)
				{
					var connectionState = ImapServer.GetConnectionState();
					if (connectionState.Connection)
					{
						ImapServer.Disconnect();
					}
					return true;
				}
				return false;
			}
			catch
			{
				return true;
			}
		}
		#endregion

		#region Zdarzenia debugowania

		/// <summary>
		/// These three handlers write each server response, each sent command and each transfer
		/// state to the console; they are attached only by the connect overloads.
		/// </summary>
		private void ImapServer_ResponseRead(object sender, ImapResponseReadEventArgs e)
		{
			Console.WriteLine("ResponseRead_Command: {0}", e.Response.ToString());
		}

		private void Imap_CommandSent(object sender, ImapCommandSentEventArgs e)
		{
			Console.WriteLine("CommandSent_Command: {0}", e.Command);
		}

		private void Imap_Transfer(object sender, ImapTransferProgressEventArgs e1)
		{
			Console.WriteLine("Transfer_Command: {0}", e1.State.ToString());
		}

		#endregion

		#region Enumeracje

		/// <summary>
		/// Dostepne metody uwierzytelniania
		/// </summary>
		public enum TypAutentykacji
		{
			/// <summary>
			/// The lower-cased names are the strings accepted by the string overload of PolaczImap.
			/// </summary>
			Auto, ClearText, CramMd5, DigestMd5, GssApi, Login, Ntlm, Plain
		};

		/// <summary>
		/// Dostepne tryby szyfrowania polaczenia
		/// </summary>
		public enum Ssl
		{
			/// <summary>
			/// Read by the Ssl overload through its lower-cased name; Brak maps to SslMode.None.
			/// </summary>
			Implicit, Explicit, Brak
		}

		#endregion

	}

	/// <summary>
	/// Same single-instance pattern as AutImap with its own Pop3 client and its own static flags,
	/// so suppressing dialogs for IMAP does not suppress them for POP3.
	/// </summary>
	public class AutPop3
	{
		#region Zmienne

		public bool bDebugCommand;
		private static AutPop3 Inst;
        public static bool bNiePokazujKomunikatow = false;

		#endregion

		#region Wlasciwosci

		private string KomunikatBledu;
		public string Komunikat
		{
			get
			{
				return KomunikatBledu;
			}
			set
			{
				KomunikatBledu = value;
			}
		}

		private bool Debug
		{
			get
			{
				return bDebugCommand;
			}
			set
			{
				bDebugCommand = value;
			}
		}

		public static AutPop3 Instance
		{
			get
			{
				if (Inst == null)
				{
					Inst = new AutPop3();
				}
				return Inst;
			}
		}

		#endregion

		#region Konstruktor

		//Private constructor so users cannot create instances
		private AutPop3()
		{

		}
		#endregion

		#region Polacz
		/// <summary>
		/// The one POP3 client shared by all overloads and returned to callers.
		/// </summary>
		private readonly Pop3 Pop3Server = new Pop3();

		/// <summary>
		/// Połączenie z serwerem przez SSL
		/// </summary>
		/// <param name="strPop3Server">Host</param>
		/// <param name="strLogin">Login</param>
		/// <param name="strPassword">Hasło</param>
        /// <param name="iPort">Port</param>
		/// <returns></returns>
		public Pop3 PolaczPop3(string strPop3Server, string strLogin, string strPassword, int iPort)
		{
			// Connects with Pop3Security.Secure whatever the port, and only when not already
			// connected.
			try
			{
				if (bDebugCommand)
				{
					Pop3Server.ResponseRead -= Pop3Server_ResponseRead;
					Pop3Server.CommandSent -= Pop3_CommandSent;
					Pop3Server.TransferProgress -= Pop3_Transfer;
					Pop3Server.ResponseRead += Pop3Server_ResponseRead;
					Pop3Server.CommandSent += Pop3_CommandSent;
					Pop3Server.TransferProgress += Pop3_Transfer;
				}

				// Because of this state check and the IsAuthenticated check, a repeat call with a
				// live session returns the existing session unchanged, even for a different host
				// or login.
				var connectionState = Pop3Server.GetConnectionState();
				if (!connectionState.Connection)
				{
					Pop3Server.Connect(strPop3Server, iPort, null, Pop3Security.Secure);
				}

				if (!Pop3Server.IsAuthenticated)
				{
					Pop3Server.Login(strLogin, strPassword, Pop3Authentication.Auto);
				}

				return Pop3Server;
			}
			catch (Exception msg)
			{
				Komunikat = "Wystapił błąd w trakcie próby łączenia lub autoryzacji użytkownika: " + msg.Message;
				// RozlaczPop3 disconnects only a connected client and swallows its errors, so a
				// connection that never opened still ends in null.
				RozlaczPop3(Pop3Server);
				return null;
			}
		}

		/// <summary>
		/// Unlike the four-argument overload, this one connects and logs in without first checking
		/// the connection or login state.
		/// </summary>
		public Pop3 PolaczPop3(string strPop3Server, string strLogin, string strPassword, int iPort, Ssl enumerator)
		{
			try
			{
				if (bDebugCommand)
				{
					Pop3Server.ResponseRead -= Pop3Server_ResponseRead;
					Pop3Server.CommandSent -= Pop3_CommandSent;
					Pop3Server.TransferProgress -= Pop3_Transfer;
					Pop3Server.ResponseRead += Pop3Server_ResponseRead;
					Pop3Server.CommandSent += Pop3_CommandSent;
					Pop3Server.TransferProgress += Pop3_Transfer;
				}

				// Same mapping as in AutImap, e.g. Ssl.Explicit gives "explicit" and
				// SslMode.Explicit; login is always Auto.
				switch (enumerator.ToString().ToLower())
				{
					case "explicit":
						Pop3Server.Connect(strPop3Server, iPort, SslMode.Explicit);
						break;
					case "implicit":
						Pop3Server.Connect(strPop3Server, iPort, SslMode.Implicit);
						break;
					case "brak":
						Pop3Server.Connect(strPop3Server, iPort, SslMode.None);
						break;
				}

				Pop3Server.Login(strLogin, strPassword, Pop3Authentication.Auto);
				return Pop3Server;
			}
			catch (Exception msg)
			{
				Komunikat = "Wystapił błąd w trakcie próby łączenia lub autoryzacji użytkownika: " + msg.Message;
				RozlaczPop3(Pop3Server);
				return null;
			}
		}

        /// <summary>
        /// Połączenie POP3 ze zmienną konfiguracji
        /// </summary>
        /// <param name="strPop3Server"></param>
        /// <param name="strLogin"></param>
        /// <param name="strPassword"></param>
        /// <param name="iPort"></param>
        /// <param name="strSsl">Bezpieczeństwo konfiguracji 3: SSL/TLS/brak</param>
        /// <param name="strTypAut">strTypAut: typ autoryzacji z konfiguracji 3: APOP/Plain itd.</param>
        /// <returns></returns>
		public Pop3 PolaczPop3(string strPop3Server, string strLogin, string strPassword, int iPort, string strSsl, string strTypAut)
		{
            // Connects without checking the current state but logs in only when the client is not
            // yet authenticated; "apop" is accepted in addition to the IMAP method names.
            try
            {
                if (bDebugCommand)
                {
                    Pop3Server.ResponseRead -= Pop3Server_ResponseRead;
                    Pop3Server.CommandSent -= Pop3_CommandSent;
                    Pop3Server.TransferProgress -= Pop3_Transfer;
                    Pop3Server.ResponseRead += Pop3Server_ResponseRead;
                    Pop3Server.CommandSent += Pop3_CommandSent;
                    Pop3Server.TransferProgress += Pop3_Transfer;
                }

                if (Pop3Server != null)
                {
                    // "ssl" maps to Pop3Security.Secure, "tls" to Explicit and "brak" to Unsecure,
                    // compared after ToLower.
                    switch (strSsl.ToLower())
                    {
                        case "ssl":
                            Pop3Server.Connect(strPop3Server, iPort, null, Pop3Security.Secure);
                            break;
                        case "tls":
                            Pop3Server.Connect(strPop3Server, iPort, null, Pop3Security.Explicit);
                            break;
                        case "brak":
                            Pop3Server.Connect(strPop3Server, iPort, null, Pop3Security.Unsecure);
                            break;
                    }
                }

                // Skipping Login on an authenticated client lets this overload be called on a
                // session that was already logged in.
                if (!Pop3Server.IsAuthenticated)
                {
                    switch(strTypAut.ToLower())
                    {
                        case "apop":
                            Pop3Server.Login(strLogin, strPassword, Pop3Authentication.APop);
                            break;
                        case "auto":
                            Pop3Server.Login(strLogin, strPassword, Pop3Authentication.Auto);
                            break;
                        case "cleartext":
                            Pop3Server.Login(strLogin, strPassword, Pop3Authentication.ClearText);
                            break;
                        case "crammd5":
                            Pop3Server.Login(strLogin, strPassword, Pop3Authentication.CramMd5);
                            break;
                        case "digestmd5":
                            Pop3Server.Login(strLogin, strPassword, Pop3Authentication.DigestMd5);
                            break;
                        case "gssapi":
                            Pop3Server.Login(strLogin, strPassword, Pop3Authentication.GssApi);
                            break;
                        case "login":
                            Pop3Server.Login(strLogin, strPassword, Pop3Authentication.Login);
                            break;
                        case "ntlm":
                            Pop3Server.Login(strLogin, strPassword, Pop3Authentication.Ntlm);
                            break;
                        case "plain":
                            Pop3Server.Login(strLogin, strPassword, Pop3Authentication.Plain);
                            break;
                    }
                }

                return Pop3Server;
            }
            catch (Exception msg)
            {
                // The fragments and user texts are the same as in AutImap.PolaczImap, tested in
                // the same order, first hit wins.
                if (msg.Message.IndexOf("username or password") > 0)
                {
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji.";
                }
                else if (msg.Message.IndexOf("established connection failed") > 0)
                {
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji.";
                }
                else if (msg.Message.IndexOf("Blad autoryzacji") > 0)
                {
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji.";
                }
                else if (msg.Message.IndexOf("valid POP3 response") > 0)
                {
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Sprawdź ustawienia w konfiguracji. Zwróć uwagę na POP3/IMAP.";
                }
                else if (msg.Message.IndexOf("znany host") > 0)
                {
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Zwróć uwagę na to, czy internet jest aktywny oraz na konfigurację konta.";
                }
                else if (msg.Message.IndexOf("Server certificate was rejected by the verifier because the certificate's common name") > 0)
                {
                    Komunikat = "Ustanowienie połączenia nie było możliwe. Nazwa certyfikatu nie pasuje do nazwy hosta.";
                }
                else
                {
                    Komunikat = msg.Message;
                }
                // The account address is added in every branch so the user sees which account
                // failed.
                Komunikat += Environment.NewLine + "Dotyczy konta: " + Globalne.AdresEmail;
                if (!bNiePokazujKomunikatow)
                {
                    XtraMessageBox.Show(Komunikat, "Komunikat e-Poczta Syvafen RALSAVEL", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    bNiePokazujKomunikatow = false;
                }

                RozlaczPop3(Pop3Server);
                return null;
            }
		}

		#endregion

		#region Rozlacz
		/// <summary>
		/// Rozłączanie z serwerem
		/// </summary>
		/// <param name="Pop3Server">Połączenie z serwerem</param>
		/// <returns></returns>
		public bool RozlaczPop3(Pop3 Pop3Server)
		{
			// Returns false only for a null client; a disconnect that throws still reports true.
			try
			{
				if (Pop3Server != null)
				{
					var connectionState = Pop3Server.GetConnectionState();
					if (connectionState.Connection)
					{
						Pop3Server.Disconnect();
					}
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				return true;
			}
		}
		#endregion

		#region Zdarzenia debugowania

		/// <summary>
		/// Console output of responses, commands and transfer states, attached only when
		/// bDebugCommand was true at connect time.
		/// </summary>
		private void Pop3Server_ResponseRead(object sender, Pop3ResponseReadEventArgs e)
		{
			Console.WriteLine("ResponseRead_Command: {0}", e.Response.ToString());
		}

		private void Pop3_CommandSent(object sender, Pop3CommandSentEventArgs e)
		{
			Console.WriteLine("CommandSent_Command: {0}", e.Command);
		}

		private void Pop3_Transfer(object sender, Pop3TransferProgressEventArgs e1)
		{
			Console.WriteLine("Transfer_Command: {0}", e1.State.ToString());
		}
		#endregion

		#region Enumeracje

		/// <summary>
		/// Dostepne metody uwierzytelniania
		/// </summary>
		public enum TypAutentykacji
		{
			/// <summary>
			/// The lower-cased names are the strings accepted by the string overload of PolaczPop3,
			/// APop included.
			/// </summary>
			APop, Auto, ClearText, CramMd5, DigestMd5, GssApi, Login, Ntlm, Plain
		};

		/// <summary>
		/// Dostepne tryby szyfrowania polaczenia
		/// </summary>
		public enum Ssl
		{
			Implicit, Explicit, Brak
		}

		#endregion
	}

    /// <summary>
    /// Runs a delegate and keeps its return value in Result; Result holds default(T) until
    /// OdczytajEmaile has run, and an exception from func propagates and leaves Result unchanged.
    /// </summary>
    public class MetodyDlaWatkow<T>
    {
        public MetodyDlaWatkow()
        {
        }

        private T mResult;

        public T Result
        {
            get { return mResult; }
            private set { mResult = value; }
        }

        public void OdczytajEmaile(Func<T> func)
        {
            Result = func.Invoke();
        }
    }

    /// <summary>
    /// Parses a connection string into a static builder and hands out one static SqlConnection
    /// built from it; CreateInstance must run before GetInstance, which otherwise returns null.
    /// </summary>
    public class DostepDoBazy
    {
        /// <summary>
        /// Only the first call builds an instance; later calls with another string are ignored,
        /// though the public constructor can still overwrite the shared builder and the Globalne
        /// values.
        /// </summary>
        public static void CreateInstance(string strConn)
        {
            if (Inst == null)
            {
                Inst = new DostepDoBazy(strConn);
            }
        }

        /// <summary>
        /// Returns null until CreateInstance has run; the lock guards only this read.
        /// </summary>
        public static DostepDoBazy GetInstance()
        {
            lock (padlock)
            {
                return Inst;
            }
        }

        /// <summary>
        /// Besides filling the static builder, it copies user, password, server and database into
        /// Globalne, so every new instance replaces those values for the whole program.
        /// </summary>
        public DostepDoBazy(String strConn)
        {
            // Pairs are split on ';' and then on the first '=', so a value may hold '='. A segment
            // without '=' is dropped, and a password that contains ';' is lost, so the indexer
            // below then throws KeyNotFoundException. A repeated key makes Add throw.
            String[] strList = strConn.Split(';');
            Dictionary<String, String> dicDane = new Dictionary<String, String>();

            foreach (string strKey in strList)
            {
                String[] strTemp = strKey.Split(new char[] { '=' }, 2);

                if (strTemp.Length == 2)
                    dicDane.Add(strTemp[0].Trim().ToLower(), strTemp[1].Trim());
            }

            // Keys are matched in lower case, without surrounding spaces. "user id", "password",
            // "data source" and "initial catalog" must all be present. Other spellings such as
            // "server" or "uid" are not recognised.
            Globalne.NazwaUzytkownikaDb = SqlConnBuild.UserID = dicDane["user id"];
            Globalne.Haslo = SqlConnBuild.Password = dicDane["password"];
            // Integrated security is turned off so the builder authenticates with the SQL login
            // and password just read.
            SqlConnBuild.IntegratedSecurity = false;
            Globalne.NazwaSerwera = SqlConnBuild.DataSource = dicDane["data source"];
            Globalne.BazaDanych = SqlConnBuild.InitialCatalog = dicDane["initial catalog"];
        }

        /// <summary>
        /// Zwraca połączenie do bazy SQL z gołym connection stringiem z parametru
        /// </summary>
        /// <returns>Connection string to SQL</returns>
        public SqlConnection PobierzPolaczenieSql(string strSqlConn)
        {
            // Overwrites the connection string of the one shared SqlConnection and returns it, so
            // callers of either overload get the same object; setting ConnectionString on an open
            // SqlConnection throws.
            SqlConn.ConnectionString = strSqlConn;
            return SqlConn;
        }

        /// <summary>
        /// Zwraca połączenie do bazy SQL na podstawie budowniczego SQLConnectionStringBuilder
        /// </summary>
        /// <returns>Connection string to SQL</returns>
        public SqlConnection PobierzPolaczenieSql()
        {
            try
            {
                // The catch hands back the same connection with its previous connection string,
                // e.g. when it is open and its string cannot be changed.
                SqlConn.ConnectionString = SqlConnBuild.ConnectionString.ToString();
                return SqlConn;
            }
            catch
            {
                return SqlConn;
            }
        }

        private static DostepDoBazy Inst = null;
        /// <summary>
        /// Static, so values parsed by any instance are shared by all of them.
        /// </summary>
        private static SqlConnectionStringBuilder SqlConnBuild = new SqlConnectionStringBuilder();
        /// <summary>
        /// One connection object for the whole program, returned by both PobierzPolaczenieSql
        /// overloads.
        /// </summary>
        private static readonly SqlConnection SqlConn = new SqlConnection();
        /// <summary>
        /// Taken only by GetInstance.
        /// </summary>
        private static readonly object padlock = new object();
    }

    /// <summary>
    /// Holds a list of strings for callers and an extra message text that starts empty and has only
    /// a private setter.
    /// </summary>
    public class ImapEmail
    {
        public ImapEmail()
        {
            
        }
        private string strKomunikatDodatkowy = "";
        public String KomunikatDodatkowy
        {
            get { return strKomunikatDodatkowy; }
            private set { strKomunikatDodatkowy = value; }
        }

        /// <summary>
        /// Public and not cleared by any method except WyczyscListe.
        /// </summary>
        public List<String> ImapList = new List<String>();
        public void WyczyscListe()
        {
            ImapList.Clear();
        }
    }

    /// <summary>
    /// Downloads POP3 messages and keeps their unique IDs in Pop3List.
    /// </summary>
    public class Pop3Email
    {
        private string strKomunikatDodatkowy = "";
        public String KomunikatDodatkowy
        {
            get { return strKomunikatDodatkowy; }
            private set { strKomunikatDodatkowy = value; }
        }

        /// <summary>
        /// Gets the unique ID of each message PobierzEmaile fetches, in the order of the returned
        /// messages; it is not cleared between calls, so entries accumulate until WyczyscListe.
        /// </summary>
        public List<String> Pop3List = new List<String>();

        public void WyczyscListe()
        {
            Pop3List.Clear();
        }

        /// <summary>
        /// Needs a positive IdKonf and a non-null, logged-in client, else returns null. With no
        /// strUniqueId it fetches every message; with one, it fetches only messages after that
        /// UID's position, or, when the UID is gone, after the newest message dated at or before
        /// dTempDate. Null means nothing new or a failure before the first fetch.
        /// </summary>
        public List<MailMessage> PobierzEmaile(Pop3 Pop3Server, bool bSkasuj, int IdKonf, String strUniqueId, DateTime? dTempDate)
        {
            List<MailMessage> ltPop3 = new List<MailMessage>();
            try
            {
                if (IdKonf > 0 && Pop3Server != null)
                {
                    int iPop3Liczba = 0;

                    //Ilość wiadomości powinna zwrócić ilość jako INT
                    iPop3Liczba = Pop3Server.GetMessageCount();

                    Pop3MessageCollection pmc = Pop3Server.GetMessageList();
                    
                    // An empty mailbox returns null rather than an empty list.
                    if (pmc.Count == 0)
                        return null;
                    //Znajdź wiadomość z uniqid
                    int iLicznikWiadomosci;
                    if (!String.IsNullOrEmpty(strUniqueId))
                    {
                        // A missing UID yields 0, which starts the date search below.
                        iLicznikWiadomosci = (pmc.Find(strUniqueId) == null ? 0 : pmc.Find(strUniqueId).SequenceNumber);

                        if (iLicznikWiadomosci == 0)
                        {
                            //Szukaj w pętli do tyłu daty porównania z datą:
                            for (var i = iPop3Liczba; i >= 1; i--)
                            {
                                // Sequence numbers run from the newest, iPop3Liczba, down to 1. A
                                // null dTempDate makes the comparison false, so nothing matches
                                // and iLicznikWiadomosci stays 0.
                                if (Pop3Server.GetMailMessage(i).Date.UniversalTime <= dTempDate)
                                {
                                    // Example: with 9 messages whose dates rise with their numbers
                                    // and dTempDate between the dates of 6 and 7, the scan
                                    // downloads 9, 8 and 7, stops at 6, and messages 7 to 9 are
                                    // fetched. Each step downloads a whole message just to read
                                    // its date.
                                    iLicznikWiadomosci = i;
                                    break;
                                }
                            }
                        }

                        int iTempPobrane = 0;

                        // Messages are taken from just after the found sequence number up to the
                        // newest, oldest first. Example: the UID is found at 7 of 9, so messages 8
                        // and 9 are fetched. The found message itself is not included. When the
                        // counter is 0, every message is new.
                        for (var i = iLicznikWiadomosci + 1; i <= iPop3Liczba; i++)
                        {
                            MailMessage msgPop3 = Pop3Server.GetMailMessage(i);

                            ltPop3.Add(msgPop3);
                            // GetMessageInfo asks the server once more, this time only for the
                            // unique ID of message i.
                            Pop3List.Add(Pop3Server.GetMessageInfo(i, Pop3ListFields.UniqueId).UniqueId.ToString());
                            // In POP3 a deleted message is only marked until the session ends, so
                            // sequence numbers stay valid and later indexes in this loop still
                            // reach the right messages.
                            if (bSkasuj)
                                Pop3Server.Delete(i);

                            iTempPobrane++;
                        }

                        // Zero means the matched message was already the newest, so there is
                        // nothing new and null is returned.
                        if (iTempPobrane == 0)
                            return null;
                        if (iTempPobrane == 1)
                            return ltPop3;
                        if (iTempPobrane >= 2 && iTempPobrane <= 4)
                            return ltPop3;

                        KomunikatDodatkowy = strKomunikatDodatkowy.Replace("#x#", iTempPobrane.ToString());

                        return ltPop3;
                    }
                    // Reached only when no UID was given: every message is fetched, from 1 up to
                    // the count.
                    int iLiczbaPobranych = 0;
                    
                    for (var i = 1; i <= iPop3Liczba; i++)
                    {
                        MailMessage msgPop3 = Pop3Server.GetMailMessage(i);

                        ltPop3.Add(msgPop3);
                        Pop3List.Add(Pop3Server.GetMessageInfo(i, Pop3ListFields.UniqueId).UniqueId.ToString());
                        if (bSkasuj)
                            Pop3Server.Delete(i);

                        iLiczbaPobranych++;
                    }

                    if (iLiczbaPobranych == 0)
                        return null;
                    if (iLiczbaPobranych == 1)
                        return ltPop3;
                    if (iLiczbaPobranych >= 2 && iLiczbaPobranych <= 4)
                        return ltPop3;

                    return ltPop3;
                }
                // Reached when IdKonf is not positive or the client is null.
                return null;
            }
            catch
            {
                // The messages fetched before the error, some of them perhaps marked for deletion,
                // still go to the caller.
                return ltPop3.Count == 0 ? null : ltPop3;
            }
        }
    }

	/// <summary>
	/// Optimistic locking is off, so XPO saves rows without checking for concurrent changes.
	/// </summary>
	[OptimisticLocking(false)]
	public class zd_Email_V : XPLiteObject
	{
		public zd_Email_V(Session session) : base(session)
		{
		}

		/// <summary>
		/// Marked as the key, so XPO identifies each row by Id.
		/// </summary>
		[Key]
		public int Id;
		public string Email_Od;
		public string Email_Do;
		public DateTime Data;
		public string Tresc;
		public int Liczba_zalacznikow;
		public bool Potwierdzenie_odczytu;
		public string Priorytet;
		public string Temat;
		public string Email_MessageID;
		/// <summary>
		/// Id_Kategoria_Emaila, Zaznaczone and Email_Przeczytany are nullable, so a missing value
		/// reads as null rather than 0 or false.
		/// </summary>
		public int? Id_Kategoria_Emaila;
		public int Id_Konfiguracji;

        public int Id_Folderu;

        public int? Zaznaczone;

        public Boolean? Email_Przeczytany;
	}

    /// <summary>
    /// Mapped explicitly to the ZD_Email_Zaznaczone table by the Persistent attribute.
    /// </summary>
    [Persistent("ZD_Email_Zaznaczone")]
    public class ZD_Email_Zaznaczone : XPLiteObject
    {
        public ZD_Email_Zaznaczone(Session session) : base(session)
        {
            //do nothing
        }

        public int Id_Sesji;
        public int Uzycie;
        /// <summary>
        /// Id is the key, not the first declared field Id_Sesji.
        /// </summary>
        [Key]
        public int Id;
        public int Id2;
        public int Id_Auto;
    }
}
