/*
 * Sends one prepared Rebex mail message over an SMTP client that is already connected and logged
 * in, and reports success as a bool.
 */
using Rebex.Mail;
using System;
using DevExpress.XtraEditors;
using System.Windows.Forms;

namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{
    public class SmtpEmail
    {
        public SmtpEmail()
        {
            
        } 

        /// <summary>
        /// Returns false for a null client or an SmtpException. Any other exception type propagates
        /// to the caller; in Watki.Wyslij such an exception ends the send loop.
        /// </summary>
        public bool Wyslij(Rebex.Net.Smtp SmtpServer, Rebex.Mail.MailMessage EmailDoWyslania, Int32 IdKonf)
        {
            try
            {
                if (SmtpServer != null)
                {
                    SmtpServer.DeliveryStatusNotificationConditions = Rebex.Net.DeliveryStatusNotificationConditions.OnFailure;
                    SmtpServer.DeliveryStatusNotificationOriginalMessageMethod = Rebex.Net.DeliveryStatusNotificationOriginalMessageMethod.FullMessage;
                    SmtpServer.Send(EmailDoWyslania);

                    return true;
                }
                else
                    return false;
            }
            catch (Rebex.Net.SmtpException e)
            {
                e.GetRejectedRecipients();
                return false;
            }
        }
    }
}
