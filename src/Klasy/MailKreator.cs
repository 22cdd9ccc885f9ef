/*
 * Builds one Rebex MailMessage kept in the Wiadomosc field, which each public method changes in
 * place and GetMailMessage hands out. Callers set recipients, subject, body, priority, headers,
 * inline images and attachments in any order. The reply and forward helpers fill sender,
 * recipients and subject from an earlier message through the private six-argument UtworzEmaila.
 * Because an instance keeps a single message, calls add up: the Ustaw*To methods and attachment
 * calls append, while UtworzEmaila overwrites From, To and Subject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{
    public class MailKreator
    {
        /// <summary>
        /// Priority names used by UstawEmailPriority, which maps them to Rebex priorities by their
        /// lowercased names.
        /// </summary>
        public enum enumPriorytet
        {
            Niski = 0,
            Normalny = 1,
            Wysoki = 2,
        }       

        private List<string> ReplyToList = new List<string>();

        private int? iId = null;
        public int? IdEmaila
        {
            get { return iId; }
            set { iId = value; }
        }

        /// <summary>
        /// The single message every method edits; it is created with the instance, so one
        /// MailKreator builds one email.
        /// </summary>
        Rebex.Mail.MailMessage Wiadomosc = new Rebex.Mail.MailMessage();

        public MailKreator()
        {
          
        }

        /// <summary>
        /// Assigns From and To from strings, replacing any recipients added before. CC is set only
        /// for a non-empty string, so null or "" leaves earlier CC entries alone. It returns the
        /// same shared object, not a copy.
        /// </summary>
        private MailMessage UtworzEmaila(string strNadawca, string strOdbiorca, string strKopiaDo,
                                      string strTemat, string strTresc)
        {
            Wiadomosc.From = strNadawca;
            Wiadomosc.To = strOdbiorca;

            if (!string.IsNullOrEmpty(strKopiaDo))
                Wiadomosc.CC = strKopiaDo;

            Wiadomosc.Subject = strTemat;
            Wiadomosc.BodyHtml = strTresc;

            // Priority is reset to Normal here, so UstawEmailPriority must run after a message is
            // created to take effect.
            Wiadomosc.Priority = Rebex.Mail.MailPriority.Normal;

            return Wiadomosc;
        }

        public void UstawOdbiorce(string strAdresEmail)
        {
            Wiadomosc.To.Add(strAdresEmail);
        }

        public void UstawTemat(string strTemat)
        {
            Wiadomosc.Subject = strTemat;
        }

        public void UstawBody(string strBody, bool bHmtlBody)
        {
            if (bHmtlBody)
                Wiadomosc.BodyHtml = strBody;
            else
                Wiadomosc.BodyText = strBody;
        }

        /// <summary>
        /// Only the HTML case adds a view; with false the call changes nothing.
        /// </summary>
        public void UstawAlternatywneBody(string strBody, bool bHmtlBody)
        {
            if (bHmtlBody)
            {
                AlternateView htmlView = new AlternateView();
                htmlView.SetContent(strBody, "text/html");
                Wiadomosc.AlternateViews.Add(htmlView);
            }
        }

        public void UstawAlternatywneBody(AlternateView htmlView, bool bHmtlBody)
        {
            if (bHmtlBody)
            {
                Wiadomosc.AlternateViews.Add(htmlView);
            }
        }

        /// <summary>
        /// True when the Disposition-Notification-To header has a non-empty raw value. That is,
        /// after UtworzEmaila asked for a read receipt or DodajNaglowek added that header.
        /// </summary>
        public bool Potwierdzenie()
        {
            MimeHeaderCollection zbiorNaglowkow = Wiadomosc.Headers;
            if (!string.IsNullOrEmpty(zbiorNaglowkow.GetRaw("Disposition-Notification-To")))
                return true;
            else return false;
        }

        /// <summary>
        /// Same as the five-argument overload, but it first adds a read-receipt header that points
        /// back to the sender, and it returns nothing.
        /// </summary>
        private void UtworzEmaila(string strNadawca, string strOdbiorca, string strKopiaDo,
                                   string strTemat, string strTresc, bool PotwierdzeniePrzeczytania)
        {
            if (PotwierdzeniePrzeczytania)
                Wiadomosc.Headers.Add("Disposition-Notification-To", strNadawca);

            Wiadomosc.From = strNadawca;
            Wiadomosc.To = strOdbiorca;

            if (!string.IsNullOrEmpty(strKopiaDo))
                Wiadomosc.CC = strKopiaDo;

            Wiadomosc.Subject = strTemat;
            Wiadomosc.BodyHtml = strTresc;

            Wiadomosc.Priority = Rebex.Mail.MailPriority.Normal;

        }

        /// <summary>
        /// The new message goes to the original sender and copies the original CC text. The subject
        /// is prefixed "RE:" with no space and no check for an existing prefix, so "RE:Offer"
        /// becomes "RE:RE:Offer".
        /// </summary>
        public void UtworzOdpowiedz(string strNadawca, string strTresc, bool PotwierdzeniePrzeczytania, MailMessage OriginalEmail)
        {
            UtworzEmaila(strNadawca, OriginalEmail.From.ToString(), OriginalEmail.CC.ToString(), "RE:" + OriginalEmail.Subject, strTresc, PotwierdzeniePrzeczytania);
            // The reply is linked to the original through In-Reply-To only when the original
            // carries a message id.
            if (OriginalEmail.MessageId.Id != null)
            {
                Wiadomosc.InReplyTo.Add(OriginalEmail.MessageId);
            }
        }

        public void UtworzPrzeslijDalej(string strNadawca, string strOdbiorca, string strTresc, bool PotwierdzeniePrzeczytania, MailMessage OriginalEmail)
        {
            // A forward passes null for CC, so no CC is set, and attaches the whole original
            // message as an attachment rather than quoting it in the body.
            UtworzEmaila(strNadawca, strOdbiorca, null, "FW:" + OriginalEmail.Subject, strTresc, PotwierdzeniePrzeczytania);
            Wiadomosc.Attachments.Add(new Attachment(OriginalEmail));
        }

        public void UstawEmailPriority(enumPriorytet enumerator)
        {
            // The enum name is lowercased and matched, e.g. Wysoki gives "wysoki" and High. The
            // default is reached only for a cast value outside the three names, such as
            // (enumPriorytet)5.
            switch (enumerator.ToString().ToLower())
            {
                case "normalny":
                    Wiadomosc.Priority = Rebex.Mail.MailPriority.Normal;
                    break;
                case "wysoki":
                    Wiadomosc.Priority = Rebex.Mail.MailPriority.High;
                    break;
                case "niski":
                    Wiadomosc.Priority = Rebex.Mail.MailPriority.Low;
                    break;
                default:
                    Wiadomosc.Priority = Rebex.Mail.MailPriority.Normal;
                    break;
            }
        }

        /// <summary>
        /// Reverse mapping from the priority of any given message, not only Wiadomosc, to the
        /// Polish enum names. Any name other than normal, low or high falls back to "Normalny".
        /// </summary>
        public string PobierzPriorytet(MailMessage Email)
        {
            switch (Email.Priority.ToString().ToLower())
            {
                case "normal":
                    return "Normalny";
                case "low":
                    return "Niski";
                case "high":
                    return "Wysoki";
                default:
                    return "Normalny";
            }
        }

        public void UstawMessageId(string strMessageId)
        {
            // The string is turned into a Rebex MessageId by an explicit cast.
            Wiadomosc.MessageId = (MessageId)strMessageId;
        }

        public void DodajNaglowek(string strNazwaNaglowka, string strWartosc)
        {
            Wiadomosc.Headers.Add(strNazwaNaglowka, strWartosc);
        }

        public void UstawReplyTo(string strEmailAdress)
        {
            Wiadomosc.ReplyTo.Add(strEmailAdress);
        }

        public void UstawCCTo(string strEmailAdress)
        {
            Wiadomosc.CC.Add(strEmailAdress);
        }

        public void UstawBCCTo(string strEmailAdress)
        {
            Wiadomosc.Bcc.Add(strEmailAdress);
        }

        public void UstawTo(string strEmailAdress)
        {
            Wiadomosc.To.Add(strEmailAdress);
        }

        /// <summary>
        /// From is cleared first so the message keeps exactly one sender, unlike UstawTo, UstawCCTo
        /// and UstawBCCTo, which append.
        /// </summary>
        public void UstawFrom(string strEmailAdress)
        {
            Wiadomosc.From.Clear();
            Wiadomosc.From.Add(strEmailAdress);
        }

        /// <summary>
        /// The resource is always typed image/jpeg whatever the file holds. Its ContentId lets the
        /// HTML body show it inline as cid:strObrazekId.
        /// </summary>
        public void DodajObrazek(string strSciezka, string strObrazekId)
        {
            LinkedResource inlineLogo = new LinkedResource(strSciezka, "image/jpeg");
            inlineLogo.ContentId = (MessageId)strObrazekId;
            inlineLogo.SetContentFromFile(strSciezka, "image/jpeg");
            Wiadomosc.Resources.Add(inlineLogo);
        }

        public void DodajObrazek(LinkedResource picture)
        {
            Wiadomosc.Resources.Add(picture);
        }
        public int LiczbaObrazkowWMailu()
        {
            int liczbaObrazkow = Wiadomosc.Resources.Count();
            return liczbaObrazkow;
        }

        public void UtworzZalacznik(string strSciezka)
        {
            Rebex.Mail.Attachment zalacznik = new Rebex.Mail.Attachment(strSciezka);
            Wiadomosc.Attachments.Add(zalacznik);
        }

        public void UtworzZalacznik(Rebex.Mail.Attachment a)
        {
            Wiadomosc.Attachments.Add(a);
        }

        /// <summary>
        /// The attachment takes only the file's name, without its folder.
        /// </summary>
        public void UtworzZalacznikStream(string strSciezka)
        {
            // The attachment reads the stream when it is made, so the file is closed right after.
            using (System.IO.FileStream fs = new System.IO.FileStream(strSciezka, System.IO.FileMode.Open))
            {
                Rebex.Mail.Attachment zalacznik = new Rebex.Mail.Attachment(fs, System.IO.Path.GetFileName(strSciezka));
                Wiadomosc.Attachments.Add(zalacznik);
            }
        }

        /// <summary>
        /// Zero-based position in the attachment list, in the order attachments were added.
        /// </summary>
        public void UsunZalacznik(int iIndex)
        {
            Wiadomosc.Attachments.RemoveAt(iIndex);
        }

        /// <summary>
        /// Returns the live message, so later setter calls on this instance still change what the
        /// caller holds.
        /// </summary>
        public MailMessage GetMailMessage()
        {
            return Wiadomosc;
        }

    }
}
