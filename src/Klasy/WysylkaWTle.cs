using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using Rebex.Mail;
using Rebex.Net;

namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{ 
    /// <summary>
    /// Builds one outgoing message from the session's stored parameters and queues it for a shared
    /// SMTP sender that drains the global queue.
    /// </summary>
    public class WysylkaWTle : IDisposable
    {
        #region Zmienne

        private bool WyslijWtle = false;
        public string strIdSesji;

        private bool ZapisNiePytajOZapisanie = false;
        private bool bWybranoWyslij = false;
        private IDictionary<string, string> dictZalacznik = new Dictionary<string, string>();
        private MailKreator NowyEmail = new MailKreator();
        private int? iEmailId = null;
        public string ID_Maila = "-2";
        private string EmailDo = "";
        private string Temat = "";
        private string Tresc = "";

        BackgroundWorker backgroundWorker1 = new BackgroundWorker();

        #endregion

        public WysylkaWTle(string strIdSesjiParam)
        {
            strIdSesji = strIdSesjiParam;
            backgroundWorker1.WorkerSupportsCancellation = true;
            backgroundWorker1.DoWork +=new DoWorkEventHandler(backgroundWorker1_DoWork);
        }

        #region Metody
        /// <summary>
        /// Entry point with no window: marks the send as background before reading parameters, so
        /// the signature step uses the HTML insertion path.
        /// </summary>
        public void WyslijEMailBezWolaniaOkna()
        {
            WyslijWtle = true;
            PobierzParametry();
            WyslijEMail();
        }

        /// <summary>
        /// Reads the "do", "temat", "tresc" and "zalacznik" rows for the session, matching codes
        /// case-insensitively, then wraps the body with the default signature. With a null or empty
        /// session id nothing is read.
        /// </summary>
        private void PobierzParametry()
        {
            if (!string.IsNullOrEmpty(strIdSesji))
            {
                DataTable dtParametry = ProceduryWbudowane.PobierzParametry(strIdSesji);

                if (dtParametry != null)
                {
                    for (int i = 0; i < dtParametry.Rows.Count; i++)
                    {
                        if (dtParametry.Rows[i]["kod"].ToString().ToLower() == "do")
                            EmailDo = dtParametry.Rows[i]["wartosc"].ToString();
                        else if (dtParametry.Rows[i]["kod"].ToString().ToLower() == "temat")
                            Temat = dtParametry.Rows[i]["wartosc"].ToString();
                        else if (dtParametry.Rows[i]["kod"].ToString().ToLower() == "tresc")
                            Tresc = dtParametry.Rows[i]["wartosc"].ToString();
                        else if (dtParametry.Rows[i]["kod"].ToString().ToLower() == "zalacznik" && !string.IsNullOrEmpty(dtParametry.Rows[i]["wartosc"].ToString()))
                        {
                            // Attachments are keyed by file name, so two paths with the same file
                            // name throw on Add; the error is shown and the first path is kept.
                            try
                            {
                                dictZalacznik.Add(Utils.ZwrocNazwePliku(dtParametry.Rows[i]["wartosc"].ToString()), dtParametry.Rows[i]["wartosc"].ToString());
                            }
                            catch (Exception ex)
                            {
                                XtraMessageBox.Show("Wystąpił błąd w trakcie dodawania załącznika: " + ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }

                    // obsługa podpisu
                    int? iPodpisId = ProceduryWbudowane.PobierzPodpisDomyslny();

                    if (iPodpisId != null)
                    {
                        DataTable dtPodpis = ProceduryWbudowane.PobierzSzczegolyPodpisu(iPodpisId.Value);

                        if (dtPodpis != null && dtPodpis.Rows.Count > 0)
                        {
                            // Only the first row of the signature table is used.
                            string msg = dtPodpis.Rows[0]["Podpis"].ToString();
                            int index = dtPodpis.Rows[0]["Podpis"].ToString().IndexOf("<p class=");
                            // The body paragraph is inserted just before the first "<p class=" of
                            // the signature, or at its start when the signature has none.
                            msg = msg.Insert(Math.Max(index, 0), "<p>" + Tresc + "<br></p>");

                            if (WyslijWtle)
                                Tresc = msg;
                            else
                                Tresc = Utils.DodajDomyslnyPodpis(dtPodpis.Rows[0]["Podpis"].ToString(), Tresc);
                        }
                    }
                } 
            }
        }

        /// <summary>
        /// Sends nothing directly. It fills the message, starts the background loop and enqueues
        /// the message on the global queue. A missing subject only warns, but an empty recipient
        /// list stops the send and reports an empty id.
        /// </summary>
        private void WyslijEMail()
        {
            if (string.IsNullOrEmpty(Temat))
            {
                XtraMessageBox.Show("Wiadomość zostanie wysłana bez tematu.", "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            ZapisNiePytajOZapisanie = true;
            bWybranoWyslij = true;
            bool wypelnioneDoKopii = false;

            if (string.IsNullOrEmpty(EmailDo))
                wypelnioneDoKopii = false;
            else
                wypelnioneDoKopii = true;

            if (wypelnioneDoKopii)
            {
                // ustawienie nagłówka
                NowyEmail.UstawTemat(Temat);

                // najpierw required adressees
                if (EmailDo.Length > 0 && EmailDo[EmailDo.Length - 1] == ';')
                    EmailDo = EmailDo.Substring(0, EmailDo.Length - 1);

                // Empty entries, such as one before a leading ';', are skipped.
                if (EmailDo.IndexOf(";") >= 0)
                {
                    string[] arrEmails = EmailDo.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string eml in arrEmails)
                        NowyEmail.UstawTo(eml);
                }
                else
                    NowyEmail.UstawTo(EmailDo);

                NowyEmail.UstawFrom(Globalne.AdresEmail);

                // Body and attachments are set only for a new message. iEmailId is never assigned
                // in this class, so this branch always runs here.
                if (iEmailId == null)
                {
                    NowyEmail.UstawBody(Tresc, true);

                    if (dictZalacznik.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> kvZalcznika in dictZalacznik)
                        {
                            NowyEmail.UtworzZalacznikStream(kvZalcznika.Value);
                        }
                    }
                }

                NowyEmail.UstawEmailPriority(MailKreator.enumPriorytet.Wysoki);
                // The worker is started before the message is enqueued. Its loop spins until this
                // message is first in the queue and no send thread is marked running.
                backgroundWorker1.RunWorkerAsync();
                lock (Globalne.qKolejkaWysylajaca)
                    Globalne.qKolejkaWysylajaca.Enqueue(NowyEmail);
            }
            else
            {
                XtraMessageBox.Show("Należy podać co najmniej jeden adres odbiorcy wiadomości.", "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Nothing is sent or stored; the empty id ends the caller's wait.
                ID_Maila = "";
            }
        }
        #endregion

        /// <summary>
        /// Busy-waits with no sleep. It keeps polling until Wyslij cancels the worker after a
        /// drain. The check and the drain hold the queue's lock, so only one instance drains at a
        /// time, and only once its own message is first in the queue.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            while (!worker.CancellationPending)
            {
                if (!Watki.WatekWysylajacyJestUruchomiony && Globalne.qKolejkaWysylajaca.Count > 0)
                    lock (Globalne.qKolejkaWysylajaca)
                        if (!Watki.WatekWysylajacyJestUruchomiony && Globalne.qKolejkaWysylajaca.Count > 0 && Globalne.qKolejkaWysylajaca.Peek() == NowyEmail)
                        {
                            try
                            {
                                Wyslij();
                            }
                            catch (Exception ex)
                            {
                                // A send or a database write that throws ends the drain: the
                                // connection is closed, the flag cleared and the caller's wait
                                // ended with "-1", the exception marker.
                                AutSmtp.Instance.RozlaczSmtp(AutSmtp.SmtpServer);
                                // A message the error left first in the queue leaves it too, so
                                // it does not hold up the messages behind it.
                                if (Globalne.qKolejkaWysylajaca.Count > 0 && Globalne.qKolejkaWysylajaca.Peek() == NowyEmail)
                                    Globalne.qKolejkaWysylajaca.Dequeue();
                                backgroundWorker1.CancelAsync();
                                Watki.WatekWysylajacyJestUruchomiony = false;
                                ID_Maila = "-1";
                                XtraMessageBox.Show("Wystąpił błąd w trakcie wysyłania wiadomości: " + ex.Message, "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
            }
        }

        /// <summary>
        /// Sends this instance's message, first in the global queue, over one SMTP connection and
        /// stores it as "Sent". If the connection fails, it is taken from the queue and stored as
        /// "Outbox". The messages of other instances stay queued for their own drains. The running
        /// flag keeps other loops from starting a second drain.
        /// </summary>
        public void Wyslij()
        {
            Watki.WatekWysylajacyJestUruchomiony = true;

            int? id_maila = null;

            Smtp smtpServer = AutSmtp.Instance.PolaczSmtp(Globalne.SerwerPocztyWych, Globalne.Login, PasswordCoder.Odszyfruj(Globalne.Haslo),
                                                          Globalne.PortPocztyWych.Value, Globalne.SSLPocztyWych, Globalne.AutPocztyWych, null);

            if (smtpServer != null)
            {
                do
                {
                    MailKreator EmailDoWyslania = Globalne.qKolejkaWysylajaca.Dequeue();
                    SmtpEmail smtpEmail = new SmtpEmail();
                    MailMessage MailMessageDoWyslania = EmailDoWyslania.GetMailMessage();

                    // Sending happens before the database write, so a failure in storing the
                    // message does not undo a send that already went out.
                    smtpEmail.Wyslij(smtpServer, MailMessageDoWyslania, Globalne.IdKonfiguracji.Value);

                    // A message with an existing id updates its row to "Sent". Otherwise a new row
                    // is added, flagged as sent, with its raw UTF-8 text.
                    if (EmailDoWyslania.IdEmaila != null)
                    {
                        ProceduryWbudowane.ModyfikujEmaila(MailMessageDoWyslania.To.ToString(), MailMessageDoWyslania.From.ToString(), MailMessageDoWyslania.BodyHtml, 
                                                           DateTime.Parse(MailMessageDoWyslania.Date.ToString()), MailMessageDoWyslania.Attachments.Count, EmailDoWyslania.Potwierdzenie(), 
                                                           EmailDoWyslania.PobierzPriorytet(MailMessageDoWyslania), MailMessageDoWyslania.Subject, Encoding.UTF8.GetString(MailMessageDoWyslania.ToByteArray()),
                                                           Globalne.dictIdKod["Sent"], EmailDoWyslania.IdEmaila.Value);

                        id_maila = EmailDoWyslania.IdEmaila;
                    }
                    else
                        id_maila = ProceduryWbudowane.DodajEmaila(MailMessageDoWyslania.To.ToString(), MailMessageDoWyslania.CC.ToString(),
                                                                  MailMessageDoWyslania.From.ToString(), MailMessageDoWyslania.Bcc.ToString(),
                                                                  MailMessageDoWyslania.BodyHtml, DateTime.Parse(MailMessageDoWyslania.Date.ToString()),
                                                                  MailMessageDoWyslania.Attachments.Count, EmailDoWyslania.Potwierdzenie(), EmailDoWyslania.PobierzPriorytet(MailMessageDoWyslania),
                                                                  MailMessageDoWyslania.Subject, MailMessageDoWyslania.InReplyTo.ToString(), MailMessageDoWyslania.MessageId.Id, null,
                                                                  true, false, true, System.Text.Encoding.UTF8.GetString(MailMessageDoWyslania.ToByteArray()),
                                                                  Globalne.dictIdKod["Sent"]);

                    // When id_maila is null this becomes an empty string, so the previous "-2"
                    // marker is lost.
                    ID_Maila = id_maila.ToString();

                    if (id_maila != null && strIdSesji != null)
                        UzupelnijObiekt(id_maila);

                    if (id_maila != null)
                        UzupelnijObiektOAdresatowZKsiazkiSyvafen(id_maila);

                    // Ends once this instance's message is stored (ID_Maila is set above), so the
                    // messages queued behind it keep their own instance's session and id.
                } while (ID_Maila == "-2" && Globalne.qKolejkaWysylajaca.Count != 0);


               // Reached once this instance's message is stored. The queue must hold at least one
               // message on entry or Dequeue throws.
               AutSmtp.Instance.RozlaczSmtp(smtpServer, true);
            }
            else                                                                                // nie udało się połączyć. Zapisz do wysyłki
            {
                MailKreator EmailDoWyslania = Globalne.qKolejkaWysylajaca.Dequeue();

                if (!string.IsNullOrEmpty(AutSmtp.Instance.Komunikat))
                    AutSmtp.Instance.RozlaczSmtp(smtpServer);


                MailMessage MailMessageDoWyslania = EmailDoWyslania.GetMailMessage();

                id_maila = ProceduryWbudowane.DodajEmaila(MailMessageDoWyslania.To.ToString(), MailMessageDoWyslania.CC.ToString(), 
                                                          MailMessageDoWyslania.From.ToString(), MailMessageDoWyslania.Bcc.ToString(),
                                                          MailMessageDoWyslania.BodyHtml, DateTime.Parse(MailMessageDoWyslania.Date.ToString()),
                                                          MailMessageDoWyslania.Attachments.Count, EmailDoWyslania.Potwierdzenie(), EmailDoWyslania.PobierzPriorytet(MailMessageDoWyslania),
                                                          MailMessageDoWyslania.Subject, MailMessageDoWyslania.InReplyTo.ToString(), MailMessageDoWyslania.MessageId.Id, null,
                                                          true, false, true, System.Text.Encoding.UTF8.GetString(MailMessageDoWyslania.ToByteArray()),
                                                          Globalne.dictIdKod["Outbox"]);

                ID_Maila = id_maila.ToString();

                if (id_maila != null && strIdSesji != null)
                    UzupelnijObiekt(id_maila);

                if (id_maila != null)
                    UzupelnijObiektOAdresatowZKsiazkiSyvafen(id_maila);
            }

            // Stops the polling loop, clears the running flag, and empties the shared object
            // context and address dictionaries that the last messages used.
            backgroundWorker1.CancelAsync();
            Watki.WatekWysylajacyJestUruchomiony = false;
            Globalne.DictObiektKontekst.Clear();
            Globalne.DictObiektAdres.Clear();
        }

        /// <summary>
        /// Mailbox numbers 1 and 2 both link the mail to the session's objects. Any other number
        /// links nothing.
        /// </summary>
        private void UzupelnijObiekt(int? id_maila)
        {
            if (Globalne.Nr_skrzynki == 1)      //Obiekt
                ProceduryWbudowane.UzupelnijObiektyEmaila(strIdSesji, id_maila);
            else if (Globalne.Nr_skrzynki == 2) //Sprawa
                ProceduryWbudowane.UzupelnijObiektyEmaila(strIdSesji, id_maila);
        }

        /// <summary>
        /// Only mailbox 2 uses address-book picks. Each key in DictObiektAdres must also exist in
        /// DictObiektKontekst, or the indexer throws.
        /// </summary>
        private void UzupelnijObiektOAdresatowZKsiazkiSyvafen(int? id_maila)
        {
            if (Globalne.Nr_skrzynki == 2)     
            {
                foreach (KeyValuePair<int, string> kv in Globalne.DictObiektAdres)
                    ProceduryWbudowane.UzupelnijObiektyEmailaOWyborZKsiazki(Globalne.DictObiektKontekst[kv.Key],kv.Key, id_maila, kv.Value);
            }
        }

        public void Dispose()
        {
        }
    }
}
