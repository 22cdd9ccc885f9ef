// Replaces Rebex.Mail (paid licence, not used): a mail message and its parts, kept as real MIME through MimeKit.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MimeKit;
using Rebex.Mime.Headers;

namespace Rebex.Mail
{
    public enum MailPriority { Lowest, Low, Normal, High, Highest }

    /// <summary>A list of addresses; assigning a string parses it, ToString gives "a, b".</summary>
    public class MailAddressCollection
    {
        internal readonly InternetAddressList Lista;

        public MailAddressCollection() : this(new InternetAddressList()) { }

        internal MailAddressCollection(InternetAddressList lista) { Lista = lista; }

        public void Add(string address)
        {
            if (!string.IsNullOrWhiteSpace(address))
                Lista.AddRange(InternetAddressList.Parse(address.Replace(';', ',')));
        }

        public void Clear() { Lista.Clear(); }

        public int Count { get { return Lista.Count; } }

        public static implicit operator MailAddressCollection(string addresses)
        {
            MailAddressCollection kolekcja = new MailAddressCollection();
            kolekcja.Add(addresses);
            return kolekcja;
        }

        public override string ToString() { return Lista.ToString(); }
    }

    /// <summary>Date of a message.</summary>
    public class MailDateTime
    {
        private readonly DateTimeOffset data;

        internal MailDateTime(DateTimeOffset date) { data = date; }

        public DateTime UniversalTime { get { return data.UtcDateTime; } }
        public DateTime LocalTime { get { return data.LocalDateTime; } }

        public override string ToString() { return LocalTime.ToString(); }
    }

    /// <summary>A file, stream or whole message attached to a mail.</summary>
    public class Attachment
    {
        internal readonly MimeEntity Czesc;

        internal Attachment(MimeEntity part) { Czesc = part; }

        public Attachment(string path) : this(new MemoryStream(File.ReadAllBytes(path)), Path.GetFileName(path)) { }

        public Attachment(Stream stream, string fileName)
        {
            MemoryStream kopia = new MemoryStream();
            stream.CopyTo(kopia);
            kopia.Position = 0;
            Czesc = new MimePart(MimeTypes.GetMimeType(fileName))
            {
                Content = new MimeContent(kopia),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = fileName
            };
        }

        public Attachment(MailMessage message)
        {
            Czesc = new MessagePart { Message = message.ZbudujMime(), ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) };
            Czesc.ContentDisposition.FileName = (message.Subject ?? "message") + ".eml";
        }

        public string FileName { get { return Czesc.ContentDisposition == null ? null : Czesc.ContentDisposition.FileName; } }
    }

    /// <summary>An alternative body of a mail (for example its HTML form).</summary>
    public class AlternateView
    {
        internal TextPart Czesc;

        public void SetContent(string content, string mediaType)
        {
            Czesc = new TextPart(ContentType.Parse(mediaType).MediaSubtype) { Text = content };
        }
    }

    /// <summary>An inline resource (an image that the HTML body shows by cid:).</summary>
    public class LinkedResource
    {
        internal MimePart Czesc;

        public LinkedResource(string path, string mediaType) { SetContentFromFile(path, mediaType); }

        internal LinkedResource(MimePart part) { Czesc = part; }

        public MessageId ContentId
        {
            get { return new MessageId(Czesc.ContentId); }
            set { Czesc.ContentId = value == null ? null : value.Id; }
        }

        public void SetContentFromFile(string path, string mediaType)
        {
            string id = Czesc == null ? null : Czesc.ContentId;
            Czesc = new MimePart(ContentType.Parse(mediaType))
            {
                Content = new MimeContent(new MemoryStream(File.ReadAllBytes(path))),
                ContentDisposition = new ContentDisposition(ContentDisposition.Inline),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = Path.GetFileName(path),
                ContentId = id
            };
        }
    }

    public class AttachmentCollection : Collection<Attachment> { }
    public class AlternateViewCollection : Collection<AlternateView> { }
    public class LinkedResourceCollection : Collection<LinkedResource> { }

    /// <summary>
    /// A mail message. Headers live in a MimeKit message; the bodies, views, resources and
    /// attachments are kept apart and built into its MIME tree when the message is written.
    /// </summary>
    public class MailMessage
    {
        private MimeMessage mime = new MimeMessage();
        private MailAddressCollection from, to, cc, bcc, replyTo;
        private MimeHeaderCollection headers;

        public MailMessage() { Powiaz(); }

        private void Powiaz()
        {
            from = new MailAddressCollection(mime.From);
            to = new MailAddressCollection(mime.To);
            cc = new MailAddressCollection(mime.Cc);
            bcc = new MailAddressCollection(mime.Bcc);
            replyTo = new MailAddressCollection(mime.ReplyTo);
            headers = new MimeHeaderCollection(mime.Headers);
            InReplyTo = new MessageIdCollection();
            Attachments = new AttachmentCollection();
            AlternateViews = new AlternateViewCollection();
            Resources = new LinkedResourceCollection();
            BodyText = "";
            BodyHtml = "";
        }

        private static void Zastap(InternetAddressList cel, MailAddressCollection zrodlo)
        {
            InternetAddress[] adresy = zrodlo.Lista.ToArray();
            cel.Clear();
            cel.AddRange(adresy);
        }

        public MailAddressCollection From { get { return from; } set { Zastap(mime.From, value); } }
        public MailAddressCollection To { get { return to; } set { Zastap(mime.To, value); } }
        public MailAddressCollection CC { get { return cc; } set { Zastap(mime.Cc, value); } }
        public MailAddressCollection Bcc { get { return bcc; } set { Zastap(mime.Bcc, value); } }
        public MailAddressCollection ReplyTo { get { return replyTo; } set { Zastap(mime.ReplyTo, value); } }
        public MimeHeaderCollection Headers { get { return headers; } }

        public string Subject { get { return mime.Subject; } set { mime.Subject = value; } }
        public string BodyText { get; set; }
        public string BodyHtml { get; set; }
        public bool HasBodyHtml { get { return !string.IsNullOrEmpty(BodyHtml); } }
        public MailDateTime Date { get { return new MailDateTime(mime.Date); } }

        public MessageId MessageId
        {
            get { return new MessageId(mime.MessageId); }
            set { mime.MessageId = value == null ? null : value.Id; }
        }

        public MessageIdCollection InReplyTo { get; private set; }
        public AttachmentCollection Attachments { get; private set; }
        public AlternateViewCollection AlternateViews { get; private set; }
        public LinkedResourceCollection Resources { get; private set; }

        /// <summary>Priority, written as X-Priority and Importance.</summary>
        public MailPriority Priority
        {
            get
            {
                switch (mime.XPriority)
                {
                    case XMessagePriority.Highest: return MailPriority.Highest;
                    case XMessagePriority.High: return MailPriority.High;
                    case XMessagePriority.Low: return MailPriority.Low;
                    case XMessagePriority.Lowest: return MailPriority.Lowest;
                }
                return mime.Importance == MessageImportance.High ? MailPriority.High
                     : mime.Importance == MessageImportance.Low ? MailPriority.Low : MailPriority.Normal;
            }
            set
            {
                mime.XPriority = value == MailPriority.Highest ? XMessagePriority.Highest : value == MailPriority.High ? XMessagePriority.High
                               : value == MailPriority.Low ? XMessagePriority.Low : value == MailPriority.Lowest ? XMessagePriority.Lowest : XMessagePriority.Normal;
                mime.Importance = value > MailPriority.Normal ? MessageImportance.High : value < MailPriority.Normal ? MessageImportance.Low : MessageImportance.Normal;
            }
        }

        /// <summary>Builds the MIME tree: alternative bodies, related resources, mixed attachments.</summary>
        internal MimeMessage ZbudujMime()
        {
            Multipart alternatywa = new Multipart("alternative");
            if (!string.IsNullOrEmpty(BodyText) || string.IsNullOrEmpty(BodyHtml))
                alternatywa.Add(new TextPart("plain") { Text = BodyText ?? "" });
            if (!string.IsNullOrEmpty(BodyHtml))
                alternatywa.Add(new TextPart("html") { Text = BodyHtml });
            foreach (AlternateView widok in AlternateViews)
                alternatywa.Add(widok.Czesc);

            MimeEntity tresc = alternatywa.Count == 1 ? alternatywa[0] : alternatywa;
            if (Resources.Count > 0)
            {
                Multipart powiazane = new Multipart("related") { tresc };
                foreach (LinkedResource zasob in Resources)
                    powiazane.Add(zasob.Czesc);
                tresc = powiazane;
            }
            if (Attachments.Count > 0)
            {
                Multipart mieszane = new Multipart("mixed") { tresc };
                foreach (Attachment zalacznik in Attachments)
                    mieszane.Add(zalacznik.Czesc);
                tresc = mieszane;
            }

            mime.Body = tresc;
            // Only the first In-Reply-To id is written in this stub; Rebex writes every id in the
            // collection.
            mime.InReplyTo = InReplyTo.Count > 0 ? InReplyTo[0].Id : null;
            return mime;
        }

        public byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ZbudujMime().WriteTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>Replaces this message with the one parsed from the given MIME bytes.</summary>
        public void Load(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
                Wczytaj(MimeMessage.Load(ms));
        }

        internal void Wczytaj(MimeMessage wiadomosc)
        {
            mime = wiadomosc;
            Powiaz();
            BodyText = wiadomosc.TextBody ?? "";
            BodyHtml = wiadomosc.HtmlBody ?? "";
            if (!string.IsNullOrEmpty(wiadomosc.InReplyTo))
                InReplyTo.Add(new MessageId(wiadomosc.InReplyTo));

            foreach (MimeEntity czesc in wiadomosc.BodyParts)
            {
                if (czesc.IsAttachment)
                    Attachments.Add(new Attachment(czesc));
                else if (czesc is MimePart && !(czesc is TextPart) && !string.IsNullOrEmpty(czesc.ContentId))
                    Resources.Add(new LinkedResource((MimePart)czesc));
                else if (czesc is TextPart && !((TextPart)czesc).IsPlain && !((TextPart)czesc).IsHtml)
                    AlternateViews.Add(new AlternateView { Czesc = (TextPart)czesc });
            }
        }
    }
}
