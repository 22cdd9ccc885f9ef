/*
 * Runs mail work on separate threads. UruchomWatekWysylajacy starts a sender unless the static
 * flag says one is running. That sender connects with the global outgoing settings, sends queued
 * messages one by one, records each one in the database and then disconnects.
 * UruchomWatekPobierzEmaile runs the mail fetch on a new thread but waits for it, so its caller
 * blocks until the table is ready.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using Rebex.Mail;
using PELSANIA.RALSAVEL.DMS.Library.Klasy;
using PELSANIA.RALSAVEL.DMS.Library.Formularze;
using DevExpress.XtraEditors;

namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{
    public static class Watki
    {
        /// <summary>
        /// Set before the sender thread starts and cleared at the end of Wyslij.
        /// </summary>
        public static bool WatekWysylajacyJestUruchomiony;
        public static bool WatekOdbierajacyJestUruchomiony;

        public static DataTable UruchomWatekPobierzEmaile()
        {
            MetodyDlaWatkow<DataTable> MetodyWatku = new MetodyDlaWatkow<DataTable>();
            Thread watekPobierajacyMaila = new Thread(
                (unused) =>
                {           
                    // The lambda hands ProceduryWbudowane.PobierzEmaile to MetodyWatku, and the
                    // table is read from MetodyWatku.Result once the thread has finished.
                    MetodyWatku.OdczytajEmaile(() =>
                    {
                        return ProceduryWbudowane.PobierzEmaile();
                    }
                    );
                }
            );

            watekPobierajacyMaila.Start();
            // Join blocks the calling thread until the fetch ends, so Result is read only after
            // the worker has run.
            watekPobierajacyMaila.Join();
            return MetodyWatku.Result;
        }

        public static void UruchomWatekWczytujace()
        {
        }

        // Metoda uruchamiająca watek wysyłający email
        public static void UruchomWatekWysylajacy()
        {
            // The flag is set on the calling thread before Start, so a call made after this one
            // has returned sees it and starts no second thread.
            if (!WatekWysylajacyJestUruchomiony)
            {
                WatekWysylajacyJestUruchomiony = true;
                Thread watekWysylajacy = new Thread(new ThreadStart(Wyslij));
                watekWysylajacy.Start();
            }
        }

        public static void Wyslij()
        {
            // The password is decrypted here before it is passed in. The null form means a connect
            // failure only shows the message box from PolaczSmtp.
            Rebex.Net.Smtp SmtpWysylajace = AutSmtp.Instance.PolaczSmtp(Globalne.SerwerPocztyWych, Globalne.Login, PasswordCoder.Odszyfruj(Globalne.Haslo), Globalne.PortPocztyWych.Value, Globalne.SSLPocztyWych, Globalne.AutPocztyWych, null);

            MailKreator mk;
            SmtpEmail smail;
            Rebex.Mail.MailMessage wiadomosc;

            // When the connect fails, the queue is left untouched and only the flag is cleared.
            if (SmtpWysylajace != null)
            {
                try
                {
                    // The do-while takes one message before it checks Count, so it expects at
                    // least one message in the queue.
                    do
                    {
                        mk = Globalne.qKolejkaWysylajaca.Dequeue();
                        smail = new SmtpEmail();
                        wiadomosc = mk.GetMailMessage();


                        // The bool result is not checked, so the record below is written for this
                        // message even when Wyslij returns false.
                        smail.Wyslij(SmtpWysylajace, wiadomosc, Globalne.IdKonfiguracji.Value);

                        // The raw MIME is stored as UTF-8 text, which changes bytes of non-UTF-8
                        // parts.
                        ProceduryWbudowane.DodajEmaila(wiadomosc.To.ToString(), wiadomosc.CC.ToString(), wiadomosc.From.ToString(), wiadomosc.Bcc.ToString(), wiadomosc.BodyHtml, DateTime.Parse(wiadomosc.Date.ToString()), wiadomosc.Attachments.Count, mk.Potwierdzenie(), mk.PobierzPriorytet(wiadomosc), wiadomosc.Subject, wiadomosc.InReplyTo.ToString(), wiadomosc.MessageId.Id.ToString(), null, true, false, true, Encoding.UTF8.GetString(wiadomosc.ToByteArray()), 2);
                    }
                    while (Globalne.qKolejkaWysylajaca.Count != 0);
                }
                catch (Exception ex)
                {
                    // A send or a database write that throws ends the loop; the messages after
                    // it stay queued, and the connection and the flag are released below.
                    XtraMessageBox.Show("Wystąpił błąd w trakcie wysyłania wiadomości: " + ex.Message, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Runs after the loop ends normally and also after a caught error.
                AutSmtp.Instance.RozlaczSmtp(SmtpWysylajace);
            }

            // Cleared on both paths, also after an error, so a later call can start a new sending
            // thread.
            WatekWysylajacyJestUruchomiony = false;
        }
    }
}
