// Replaces Rebex.Net (paid licence, not used): the SMTP, IMAP and POP3 clients the library calls,
// each handing the real protocol work to MailKit.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MailKit;
using MailKit.Security;
using Rebex.Mail;

namespace Rebex.Net
{
    #region Enumy
    public enum SslMode { None, Implicit, Explicit }
    public enum ImapSecurity { Unsecure, Secure, Explicit }
    public enum Pop3Security { Unsecure, Secure, Explicit }
    public enum SmtpAuthentication { Auto, CramMd5, DigestMd5, GssApi, Login, Ntlm, OAuth20, Plain }
    public enum ImapAuthentication { Auto, ClearText, CramMd5, DigestMd5, GssApi, Login, Ntlm, Plain }
    public enum Pop3Authentication { APop, Auto, ClearText, CramMd5, DigestMd5, GssApi, Login, Ntlm, Plain }
    public enum ImapListFields { UniqueId }
    public enum Pop3ListFields { UniqueId }
    [Flags]
    public enum DeliveryStatusNotificationConditions { None = 0, OnSuccess = 1, OnFailure = 2, Delay = 4 }
    public enum DeliveryStatusNotificationOriginalMessageMethod { Default, HeadersOnly, FullMessage }
    public enum TransferState { Sending, Receiving, Finished }
    public enum SmtpState { Disconnected, Connected, Authenticated, Sending }
    #endregion

    #region Zdarzenia
    public class CommandSentEventArgs : EventArgs { public string Command { get; internal set; } }
    public class ResponseReadEventArgs : EventArgs { public string Response { get; internal set; } }
    public class TransferProgressEventArgs : EventArgs { public TransferState State { get; internal set; } public long BytesTransferred { get; internal set; } }

    public class SmtpCommandSentEventArgs : CommandSentEventArgs { }
    public class SmtpResponseReadEventArgs : ResponseReadEventArgs { }
    public class SmtpTransferProgressEventArgs : TransferProgressEventArgs { }
    public class SmtpRejectedRecipientEventArgs : EventArgs { public string Recipient { get; internal set; } public string Response { get; internal set; } }
    public class SmtpStateChangedEventArgs : EventArgs { public SmtpState OldState { get; internal set; } public SmtpState NewState { get; internal set; } }
    public class ImapCommandSentEventArgs : CommandSentEventArgs { }
    public class ImapResponseReadEventArgs : ResponseReadEventArgs { }
    public class ImapTransferProgressEventArgs : TransferProgressEventArgs { }
    public class Pop3CommandSentEventArgs : CommandSentEventArgs { }
    public class Pop3ResponseReadEventArgs : ResponseReadEventArgs { }
    public class Pop3TransferProgressEventArgs : TransferProgressEventArgs { }

    public delegate void SmtpCommandSentEventHandler(object sender, SmtpCommandSentEventArgs e);
    public delegate void SmtpResponseReadEventHandler(object sender, SmtpResponseReadEventArgs e);
    public delegate void SmtpTransferProgressEventHandler(object sender, SmtpTransferProgressEventArgs e);
    public delegate void SmtpRejectedRecipientEventHandler(object sender, SmtpRejectedRecipientEventArgs e);
    public delegate void SmtpStateChangedEventHandler(object sender, SmtpStateChangedEventArgs e);
    #endregion

    /// <summary>TLS settings of a connection; the system's certificate checks always apply.</summary>
    public class TlsParameters { }

    public class ConnectionState
    {
        internal ConnectionState(bool connected) { Connection = connected; }
        public bool Connection { get; private set; }
    }

    public class NetworkSessionException : Exception
    {
        public NetworkSessionException(string message, Exception inner) : base(message, inner) { }
    }

    public class SmtpException : NetworkSessionException
    {
        private readonly string[] odrzuceni;
        public SmtpException(string message, Exception inner, string[] rejected) : base(message, inner) { odrzuceni = rejected ?? new string[0]; }
        public string[] GetRejectedRecipients() { return odrzuceni; }
    }

    public class ImapException : NetworkSessionException { public ImapException(string message, Exception inner) : base(message, inner) { } }
    public class Pop3Exception : NetworkSessionException { public Pop3Exception(string message, Exception inner) : base(message, inner) { } }

    /// <summary>Shared mapping of settings and failures onto MailKit.</summary>
    internal static class Wspolne
    {
        public static SecureSocketOptions Opcje(SslMode tryb)
        {
            return tryb == SslMode.Implicit ? SecureSocketOptions.SslOnConnect : tryb == SslMode.Explicit ? SecureSocketOptions.StartTls : SecureSocketOptions.None;
        }

        public static SslMode Tryb(int bezpieczenstwo)
        {
            // Unsecure = 0, Secure = 1, Explicit = 2 in both the IMAP and the POP3 enum.
            return bezpieczenstwo == 1 ? SslMode.Implicit : bezpieczenstwo == 2 ? SslMode.Explicit : SslMode.None;
        }

        /// <summary>Runs a connect, turning a socket failure into the system's "connection failed" text.</summary>
        public static void Polacz(MailService klient, string host, int port, SslMode tryb, Func<string, Exception, Exception> blad)
        {
            try
            {
                klient.Connect(host, port, Opcje(tryb));
            }
            catch (SocketException ex)
            {
                throw blad("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond (" + ex.Message + ").", ex);
            }
        }

        /// <summary>Logs in with the named SASL mechanism, or lets MailKit choose for "Auto".</summary>
        public static void Zaloguj(MailService klient, string login, string haslo, string mechanizm, Func<string, Exception, Exception> blad)
        {
            NetworkCredential dane = new NetworkCredential(login, haslo);
            try
            {
                if (mechanizm == null)
                    klient.Authenticate(dane);
                else if (mechanizm == "")
                {
                    // Clear text: the protocol's own LOGIN or USER/PASS command, no SASL.
                    klient.AuthenticationMechanisms.Clear();
                    klient.Authenticate(dane);
                }
                else
                    klient.Authenticate(SaslMechanism.Create(mechanizm, dane));
            }
            catch (AuthenticationException ex)
            {
                throw blad("Authentication failed: invalid username or password (" + ex.Message + ").", ex);
            }
        }
    }

    /// <summary>Forwards MailKit's protocol log to the client's CommandSent and ResponseRead events.</summary>
    internal class Dziennik : IProtocolLogger
    {
        private readonly Action<string> komenda, odpowiedz;

        public Dziennik(Action<string> command, Action<string> response) { komenda = command; odpowiedz = response; }

        public IAuthenticationSecretDetector AuthenticationSecretDetector { get; set; }
        public void LogConnect(Uri uri) { }
        public void LogClient(byte[] buffer, int offset, int count) { komenda(System.Text.Encoding.UTF8.GetString(buffer, offset, count).TrimEnd()); }
        public void LogServer(byte[] buffer, int offset, int count) { odpowiedz(System.Text.Encoding.UTF8.GetString(buffer, offset, count).TrimEnd()); }
        public void Dispose() { }
    }

    /// <summary>Reports MailKit's transfer progress through a callback.</summary>
    internal class Postep : ITransferProgress
    {
        private readonly Action<long> zglos;
        public Postep(Action<long> report) { zglos = report; }
        public void Report(long bytesTransferred, long totalSize) { zglos(bytesTransferred); }
        public void Report(long bytesTransferred) { zglos(bytesTransferred); }
    }

    #region Smtp
    public class Smtp
    {
        /// <summary>MailKit's client with the delivery-status settings of this session.</summary>
        private class KlientSmtp : MailKit.Net.Smtp.SmtpClient
        {
            public DeliveryStatusNotificationConditions Warunki;
            public KlientSmtp(IProtocolLogger logger) : base(logger) { }

            protected override MailKit.DeliveryStatusNotification? GetDeliveryStatusNotifications(MimeKit.MimeMessage message, MimeKit.MailboxAddress mailbox)
            {
                MailKit.DeliveryStatusNotification dsn = 0;
                if ((Warunki & DeliveryStatusNotificationConditions.OnSuccess) != 0) dsn |= MailKit.DeliveryStatusNotification.Success;
                if ((Warunki & DeliveryStatusNotificationConditions.OnFailure) != 0) dsn |= MailKit.DeliveryStatusNotification.Failure;
                if ((Warunki & DeliveryStatusNotificationConditions.Delay) != 0) dsn |= MailKit.DeliveryStatusNotification.Delay;
                return dsn == 0 ? (MailKit.DeliveryStatusNotification?)null : dsn;
            }
        }

        private readonly KlientSmtp klient;
        private SmtpState stan = SmtpState.Disconnected;

        public event SmtpCommandSentEventHandler CommandSent;
        public event SmtpResponseReadEventHandler ResponseRead;
        public event SmtpTransferProgressEventHandler TransferProgress;
        public event SmtpRejectedRecipientEventHandler RejectedRecipient;
        public event SmtpStateChangedEventHandler StateChanged;

        public Smtp()
        {
            klient = new KlientSmtp(new Dziennik(
                c => { if (CommandSent != null) CommandSent(this, new SmtpCommandSentEventArgs { Command = c }); },
                r => { if (ResponseRead != null) ResponseRead(this, new SmtpResponseReadEventArgs { Response = r }); }));
        }

        public DeliveryStatusNotificationConditions DeliveryStatusNotificationConditions
        {
            get { return klient.Warunki; }
            set { klient.Warunki = value; }
        }

        public DeliveryStatusNotificationOriginalMessageMethod DeliveryStatusNotificationOriginalMessageMethod
        {
            get { return klient.DeliveryStatusNotificationType == MailKit.Net.Smtp.DeliveryStatusNotificationType.HeadersOnly ? DeliveryStatusNotificationOriginalMessageMethod.HeadersOnly : klient.DeliveryStatusNotificationType == MailKit.Net.Smtp.DeliveryStatusNotificationType.Full ? DeliveryStatusNotificationOriginalMessageMethod.FullMessage : DeliveryStatusNotificationOriginalMessageMethod.Default; }
            set { klient.DeliveryStatusNotificationType = value == DeliveryStatusNotificationOriginalMessageMethod.FullMessage ? MailKit.Net.Smtp.DeliveryStatusNotificationType.Full : value == DeliveryStatusNotificationOriginalMessageMethod.HeadersOnly ? MailKit.Net.Smtp.DeliveryStatusNotificationType.HeadersOnly : MailKit.Net.Smtp.DeliveryStatusNotificationType.Unspecified; }
        }

        private void UstawStan(SmtpState nowy)
        {
            SmtpState stary = stan;
            stan = nowy;
            if (StateChanged != null && stary != nowy)
                StateChanged(this, new SmtpStateChangedEventArgs { OldState = stary, NewState = nowy });
        }

        private static Exception Blad(string komunikat, Exception ex) { return new SmtpException(komunikat, ex, null); }

        public void Connect(string serverName, int serverPort, SslMode security)
        {
            Wspolne.Polacz(klient, serverName, serverPort, security, Blad);
            UstawStan(SmtpState.Connected);
        }

        public void Login(string userName, string password) { Login(userName, password, SmtpAuthentication.Auto); }

        public void Login(string userName, string password, SmtpAuthentication method)
        {
            string[] nazwy = { null, "CRAM-MD5", "DIGEST-MD5", "GSSAPI", "LOGIN", "NTLM", "XOAUTH2", "PLAIN" };
            Wspolne.Zaloguj(klient, userName, password, nazwy[(int)method], Blad);
            UstawStan(SmtpState.Authenticated);
        }

        /// <summary>Sends the message; a recipient the server refuses raises RejectedRecipient and an SmtpException.</summary>
        public void Send(MailMessage mail)
        {
            SmtpState poprzedni = stan;
            UstawStan(SmtpState.Sending);
            try
            {
                klient.Send(mail.ZbudujMime(), default(System.Threading.CancellationToken), new Postep(b =>
                {
                    if (TransferProgress != null) TransferProgress(this, new SmtpTransferProgressEventArgs { State = TransferState.Sending, BytesTransferred = b });
                }));
            }
            catch (MailKit.Net.Smtp.SmtpCommandException ex)
            {
                string[] odrzuceni = null;
                if (ex.ErrorCode == MailKit.Net.Smtp.SmtpErrorCode.RecipientNotAccepted && ex.Mailbox != null)
                {
                    odrzuceni = new[] { ex.Mailbox.Address };
                    if (RejectedRecipient != null) RejectedRecipient(this, new SmtpRejectedRecipientEventArgs { Recipient = ex.Mailbox.Address, Response = ex.Message });
                }
                throw new SmtpException(ex.Message, ex, odrzuceni);
            }
            finally
            {
                UstawStan(poprzedni);
            }
        }

        public void Disconnect()
        {
            klient.Disconnect(true);
            UstawStan(SmtpState.Disconnected);
        }
    }
    #endregion

    #region Imap
    public class ImapMessageInfo
    {
        public int SequenceNumber { get; internal set; }
        public string UniqueId { get; internal set; }
    }

    public class ImapMessageCollection : Collection<ImapMessageInfo> { }

    public class Imap
    {
        private readonly MailKit.Net.Imap.ImapClient klient;

        public event EventHandler<ImapCommandSentEventArgs> CommandSent;
        public event EventHandler<ImapResponseReadEventArgs> ResponseRead;
        public event EventHandler<ImapTransferProgressEventArgs> TransferProgress;

        public Imap()
        {
            klient = new MailKit.Net.Imap.ImapClient(new Dziennik(
                c => { if (CommandSent != null) CommandSent(this, new ImapCommandSentEventArgs { Command = c }); },
                r => { if (ResponseRead != null) ResponseRead(this, new ImapResponseReadEventArgs { Response = r }); }));
        }

        private static Exception Blad(string komunikat, Exception ex) { return new ImapException(komunikat, ex); }

        private Postep Postep()
        {
            return new Postep(b => { if (TransferProgress != null) TransferProgress(this, new ImapTransferProgressEventArgs { State = TransferState.Receiving, BytesTransferred = b }); });
        }

        /// <summary>Timeout in milliseconds.</summary>
        public int Timeout { get { return klient.Timeout; } set { klient.Timeout = value; } }

        public void Connect(string serverName, int serverPort) { Connect(serverName, serverPort, SslMode.None); }

        public void Connect(string serverName, int serverPort, SslMode security) { Wspolne.Polacz(klient, serverName, serverPort, security, Blad); }

        public void Connect(string serverName, int serverPort, TlsParameters parameters, ImapSecurity security) { Connect(serverName, serverPort, Wspolne.Tryb((int)security)); }

        public void Login(string userName, string password, ImapAuthentication method)
        {
            string[] nazwy = { null, "", "CRAM-MD5", "DIGEST-MD5", "GSSAPI", "LOGIN", "NTLM", "PLAIN" };
            Wspolne.Zaloguj(klient, userName, password, nazwy[(int)method], Blad);
        }

        public ConnectionState GetConnectionState() { return new ConnectionState(klient.IsConnected); }

        public void SelectFolder(string folder) { klient.GetFolder(folder).Open(FolderAccess.ReadWrite); }

        /// <summary>
        /// In this stub, messages are always read, listed and deleted in the Inbox, whichever
        /// folder SelectFolder opened, unlike Rebex, which works on the selected folder.
        /// </summary>
        private IMailFolder Folder
        {
            get
            {
                if (klient.Inbox == null || !klient.Inbox.IsOpen)
                    throw new ImapException("No folder is selected.", null);
                return klient.Inbox;
            }
        }

        public ImapMessageCollection GetMessageList(ImapListFields fields)
        {
            ImapMessageCollection lista = new ImapMessageCollection();
            if (Folder.Count > 0)
                foreach (IMessageSummary s in Folder.Fetch(0, -1, MessageSummaryItems.UniqueId))
                    lista.Add(new ImapMessageInfo { SequenceNumber = s.Index + 1, UniqueId = s.UniqueId.Id.ToString() });
            return lista;
        }

        public ImapMessageInfo GetMessageInfo(int sequenceNumber, ImapListFields fields)
        {
            IMessageSummary s = Folder.Fetch(sequenceNumber - 1, sequenceNumber - 1, MessageSummaryItems.UniqueId).Single();
            return new ImapMessageInfo { SequenceNumber = sequenceNumber, UniqueId = s.UniqueId.Id.ToString() };
        }

        public MailMessage GetMailMessage(int sequenceNumber)
        {
            MailMessage mail = new MailMessage();
            mail.Wczytaj(Folder.GetMessage(sequenceNumber - 1, default(System.Threading.CancellationToken), Postep()));
            return mail;
        }

        /// <summary>Marks the message deleted; the selected folder is expunged when the session ends.</summary>
        public void DeleteMessage(int sequenceNumber) { Folder.AddFlags(sequenceNumber - 1, MessageFlags.Deleted, true); }

        public void Disconnect()
        {
            if (klient.IsAuthenticated && klient.Inbox != null && klient.Inbox.IsOpen)
                klient.Inbox.Close(true);
            klient.Disconnect(true);
        }
    }
    #endregion

    #region Pop3
    public class Pop3MessageInfo
    {
        public int SequenceNumber { get; internal set; }
        public string UniqueId { get; internal set; }
    }

    public class Pop3MessageCollection : Collection<Pop3MessageInfo>
    {
        public Pop3MessageInfo Find(string uniqueId) { return this.FirstOrDefault(m => m.UniqueId == uniqueId); }
    }

    public class Pop3
    {
        private readonly MailKit.Net.Pop3.Pop3Client klient;

        public event EventHandler<Pop3CommandSentEventArgs> CommandSent;
        public event EventHandler<Pop3ResponseReadEventArgs> ResponseRead;
        public event EventHandler<Pop3TransferProgressEventArgs> TransferProgress;

        public Pop3()
        {
            klient = new MailKit.Net.Pop3.Pop3Client(new Dziennik(
                c => { if (CommandSent != null) CommandSent(this, new Pop3CommandSentEventArgs { Command = c }); },
                r => { if (ResponseRead != null) ResponseRead(this, new Pop3ResponseReadEventArgs { Response = r }); }));
        }

        private static Exception Blad(string komunikat, Exception ex) { return new Pop3Exception(komunikat, ex); }

        public void Connect(string serverName, int serverPort, SslMode security) { Wspolne.Polacz(klient, serverName, serverPort, security, Blad); }

        public void Connect(string serverName, int serverPort, TlsParameters parameters, Pop3Security security) { Connect(serverName, serverPort, Wspolne.Tryb((int)security)); }

        public void Login(string userName, string password, Pop3Authentication method)
        {
            string[] nazwy = { null, null, "", "CRAM-MD5", "DIGEST-MD5", "GSSAPI", "LOGIN", "NTLM", "PLAIN" };
            Wspolne.Zaloguj(klient, userName, password, nazwy[(int)method], Blad);
        }

        public bool IsAuthenticated { get { return klient.IsAuthenticated; } }

        public ConnectionState GetConnectionState() { return new ConnectionState(klient.IsConnected); }

        public int GetMessageCount() { return klient.Count; }

        public Pop3MessageCollection GetMessageList() { return GetMessageList(Pop3ListFields.UniqueId); }

        public Pop3MessageCollection GetMessageList(Pop3ListFields fields)
        {
            Pop3MessageCollection lista = new Pop3MessageCollection();
            IList<string> uidy = klient.Count > 0 ? klient.GetMessageUids() : new List<string>();
            for (int i = 0; i < uidy.Count; i++)
                lista.Add(new Pop3MessageInfo { SequenceNumber = i + 1, UniqueId = uidy[i] });
            return lista;
        }

        public Pop3MessageInfo GetMessageInfo(int sequenceNumber, Pop3ListFields fields)
        {
            return new Pop3MessageInfo { SequenceNumber = sequenceNumber, UniqueId = klient.GetMessageUid(sequenceNumber - 1) };
        }

        public MailMessage GetMailMessage(int sequenceNumber)
        {
            MailMessage mail = new MailMessage();
            mail.Wczytaj(klient.GetMessage(sequenceNumber - 1, default(System.Threading.CancellationToken), new Postep(b =>
            {
                if (TransferProgress != null) TransferProgress(this, new Pop3TransferProgressEventArgs { State = TransferState.Receiving, BytesTransferred = b });
            })));
            return mail;
        }

        /// <summary>Marks the message deleted; the server removes it when the session ends with QUIT.</summary>
        public void Delete(int sequenceNumber) { klient.DeleteMessage(sequenceNumber - 1); }

        public void Disconnect() { klient.Disconnect(true); }
    }
    #endregion
}
