/*
 * Receives mail in the background from the configured incoming server, over POP3 or IMAP, and
 * stores each new message in the database. Odbierz picks the protocol from the global settings and
 * connects. It hands the session to the matching PobierzEmaile overload and puts the returned
 * count on a global confirmation queue. Each overload writes the server's unique ids under a new
 * batch Guid to the ZD_EMAIL_Pop3Id table, asks the database which positions to fetch, then stores
 * those messages with their addresses. It can delete the fetched messages on the server, and it
 * removes the batch rows afterwards. Odbierz sets the receive flag in Watki for its whole run, and
 * the worker loop calls it only while no send is marked running and the send queue is not empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using PELSANIA.RALSAVEL.DMS.Library.Formularze;

using DevExpress.XtraEditors;

using Rebex.Mail;
using Rebex.Net;

namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{
    public class OdbiorWTle : IDisposable
    {
        #region Zmienne
        /// <summary>
        /// Batch key of the most recent listing; it is assigned only after the bulk write of that
        /// batch succeeds.
        /// </summary>
        Guid MainGuid;
        #endregion

        #region BackgroundWorkers
        /// <summary>
        /// Cancellation must stay enabled, because Odbierz stops the loop through CancelAsync.
        /// </summary>
        BackgroundWorker backgroundWorker1 = new BackgroundWorker();
        /// <summary>
        /// Cleared at the end of an IMAP batch and in its error path.
        /// </summary>
        public List<string> ImapList = new List<string>();
        /// <summary>
        /// Cleared at the end of a POP3 batch and in its error path.
        /// </summary>
        public List<string> Pop3List = new List<string>();
        #endregion

        #region Konstruktors
        public OdbiorWTle(string strIdSesjiParam)
        {
            backgroundWorker1.WorkerSupportsCancellation = true;
            backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
        }
        #endregion

        /// <summary>
        /// Polls with no sleep until cancellation is requested. Odbierz always calls CancelAsync in
        /// its finally block, so the loop ends after the first pass that actually calls Odbierz.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            while (!worker.CancellationPending)
            {
                if (!Watki.WatekWysylajacyJestUruchomiony && Globalne.qKolejkaWysylajaca.Count > 0)
                    Odbierz();
            }
        }

        /// <summary>
        /// Returns a message for the user. It is "Brak nowych wiadomości do pobrania." only when
        /// IMAP found nothing to fetch; every other path returns an empty string. Exceptions from
        /// connecting are not caught here; they pass to the caller after the finally block has run.
        /// </summary>
        private string Odbierz()
        {
            string Komunikat = "";

            // Set before connecting so that the send side can see a receive in progress; the
            // finally block clears it even when connecting throws.
            Watki.WatekOdbierajacyJestUruchomiony = true;
            Pop3 Pop3Server = null;
            Imap ImapServer = null;

            try
            {
                // Only an explicit false selects POP3. When ImapPocztyPrzych is true or null, the
                // IMAP branch runs instead.
                if (Globalne.ImapPocztyPrzych == false && Globalne.ImapPocztyPrzych != null)
                {
                    // The stored password is decoded just before connecting. The port's Value
                    // throws if no port is configured.
                    Pop3Server = AutPop3.Instance.PolaczPop3(Globalne.SerwerPocztyPrzych, Globalne.Login, PasswordCoder.Odszyfruj(Globalne.Haslo),
                                                             Globalne.PortPocztyPrzych.Value, Globalne.SSLPocztyPrzych, Globalne.AutPocztyPrzych);

                   if (Pop3Server != null)
                    {
                        Pop3Email p3e = new Pop3Email();
                        // Passes the newest stored unique id and date for this configuration, read
                        // from the database before any download.
                        int? IloscEmaili = PobierzEmaile(Pop3Server, Globalne.KasujEmaile.Value, Globalne.IdKonfiguracji.Value, 
                                                         ProceduryWbudowane.PobierzPop3IdNajnowszegoEmaila(Globalne.IdKonfiguracji.Value), 
                                                         ProceduryWbudowane.PobierzDateNajnoweszegoPobraneEmaila(Globalne.IdKonfiguracji.Value));

                        // A null count means there was nothing to fetch or the input was rejected;
                        // a number, even 0 after a caught error, counts as a finished batch.
                        if (IloscEmaili != null)
                        {
                            // The count goes to the shared confirmation queue for its consumer
                            // elsewhere in the program.
                            Globalne.qKolekaPotwierdzajaca.Enqueue(IloscEmaili.Value);

                            p3e.WyczyscListe();
                            AutPop3.Instance.RozlaczPop3(Pop3Server);
                        }
                        else
                        {
                            // Stops the worker loop after this pass because there was nothing to
                            // receive.
                            backgroundWorker1.CancelAsync();
                        }
                        AutPop3.Instance.RozlaczPop3(Pop3Server);
                    }
                    else
                        AutPop3.Instance.RozlaczPop3(Pop3Server);
                }
                else
                {
                    // Same connection settings as the POP3 branch; only the protocol helper
                    // differs.
                    ImapServer = AutImap.Instance.PolaczImap(Globalne.SerwerPocztyPrzych, Globalne.Login, PasswordCoder.Odszyfruj(Globalne.Haslo),
                                                                Globalne.PortPocztyPrzych.Value, Globalne.SSLPocztyPrzych, Globalne.AutPocztyPrzych);
                    if (ImapServer != null)
                    {
                        ImapEmail imail = new ImapEmail();
                        int? IloscEmaili = PobierzEmaile(ImapServer, Globalne.KasujEmaile.Value, Globalne.IdKonfiguracji.Value, 
                                                         ProceduryWbudowane.PobierzPop3IdNajnowszegoEmaila(Globalne.IdKonfiguracji.Value),
                                                         ProceduryWbudowane.PobierzDateNajnoweszegoPobraneEmaila(Globalne.IdKonfiguracji.Value));

                        if (IloscEmaili != null)
                        {
                            Globalne.qKolekaPotwierdzajaca.Enqueue(IloscEmaili.Value);

                            imail.WyczyscListe();
                        }
                        else
                        {
                            Komunikat = "Brak nowych wiadomości do pobrania.";
                            backgroundWorker1.CancelAsync();
                        }
                        AutImap.Instance.RozlaczImap(ImapServer);
                    }
                    else
                    {
                        Komunikat = "";
                        AutImap.Instance.RozlaczImap(ImapServer);
                    }

                    // The IMAP branch always ends the worker loop, whatever the count was.
                    backgroundWorker1.CancelAsync();
                }

            }
            finally
            {
                // Disconnects both sessions regardless of the path taken, so a session left open
                // by an early exit is still closed. The protocol that was not used passes null.
                AutPop3.Instance.RozlaczPop3(Pop3Server);
                AutImap.Instance.RozlaczImap(ImapServer);

                // Clearing the flag here, rather than in each branch, lets the send worker proceed
                // even after an exception.
                Watki.WatekOdbierajacyJestUruchomiony = false;
                backgroundWorker1.CancelAsync();
            }

            return Komunikat;

        }

        /// <summary>
        /// Runs one receive pass on the caller's thread without the worker and discards the
        /// returned message.
        /// </summary>
        public void PobierzEmaileBezWolaniaOkna()
        {
            Odbierz();
        }

        /// <summary>
        /// Returns null when there is no valid configuration or server, when the mailbox is empty,
        /// or when the database lists nothing to fetch. Otherwise it returns the number of messages
        /// stored, including a partial count after an error.
        /// </summary>
        public int? PobierzEmaile(Pop3 Pop3Server, bool bSkasuj, int IdKonf, string strUniqueId, DateTime? dTempDate)
        {
            #region dane
            DataTable dt = new DataTable();
            // One Guid per call tags every staging row of this listing, so that UsunPop3Ids can
            // remove exactly this batch.
            Guid g = Guid.NewGuid();

            dt.Columns.AddRange(new DataColumn[]{
                new DataColumn("Guid", typeof(System.String)),
                new DataColumn("Pop3Id", typeof(System.String)),
                new DataColumn("Pozycja", typeof(System.Int32)),
                new DataColumn("Id_Konfiguracji", typeof(System.Int32))});

            Dictionary<int, string> DictMaileDoPobrania = new Dictionary<int, string>();
            int iEmailCount = 0;
            #endregion

            try
            {
                // IdKonf is only checked here; the rows below take Globalne.IdKonfiguracji, which
                // Odbierz passes as this same value.
                if (IdKonf > 0 && Pop3Server != null)
                {
                    Pop3Server.GetMessageCount();
                    var listaWiadomosci = Pop3Server.GetMessageList(Pop3ListFields.UniqueId);

                    // One row per server message; Pozycja is the zero-based index in the listing.
                    // For example, the third message listed is stored with Pozycja 2.
                    for (int i = 0; i < listaWiadomosci.Count; i++)
                        dt.Rows.Add(new object[] { g, listaWiadomosci[i].UniqueId, i, Globalne.IdKonfiguracji });

                    // Columns are mapped by name, so the destination table's column names must
                    // match the mapping strings below.
                    using (SqlConnection cnn = new SqlConnection(Globalne.ConnectionString))
                    using (SqlBulkCopy bulk = new SqlBulkCopy(cnn))
                    {
                        bulk.DestinationTableName = "ZD_EMAIL_Pop3Id";
                        bulk.ColumnMappings.Add("Pop3Id", "Pop3Id");
                        bulk.ColumnMappings.Add("Pozycja", "Pozycja");
                        bulk.ColumnMappings.Add("Id_Konfiguracji", "Id_konfiguracji");
                        bulk.ColumnMappings.Add("Guid", "Guid");
                        cnn.Open();
                        bulk.WriteToServer(dt);
                        cnn.Close();
                    }

                    MainGuid = g;

                    // An empty mailbox wrote no rows, so it returns without cleanup.
                    if (listaWiadomosci.Count == 0)
                        return null;
                    else
                    {
                        // No batch key is passed. Column 0 of each returned row is read as an
                        // integer position and column 1 as a string.
                        DataTable dtDoPobrania = ProceduryWbudowane.PobierzListeEmailiDoPobrania();

                        if (dtDoPobrania.Rows.Count > 0)
                        {
                            for (int p = 0; p < dtDoPobrania.Rows.Count; p++)
                            {
                                // Repeated positions are skipped, so each message is fetched at
                                // most once per batch.
                                if (!DictMaileDoPobrania.ContainsKey(int.Parse(dtDoPobrania.Rows[p][0].ToString())))
                                    DictMaileDoPobrania.Add(int.Parse(dtDoPobrania.Rows[p][0].ToString()), dtDoPobrania.Rows[p][1].ToString()); 
                            }

                            int? id_maila = 0;

                            foreach (KeyValuePair<int, string> k in DictMaileDoPobrania)
                            {
                                // The key is treated as a zero-based position, like Pozycja above;
                                // adding 1 gives the one-based sequence number the server uses, so
                                // key 0 fetches message 1. The unique id is read again from the
                                // server rather than taken from the dictionary value.
                                string uniqueId = Pop3Server.GetMessageInfo(k.Key + 1, Pop3ListFields.UniqueId).UniqueId.ToString();

                                MailMessage m = Pop3Server.GetMailMessage(k.Key + 1);

                                string AdresWlasnyEmail = "";
                                // The own address is filled in only when it appears in neither To
                                // nor CC. It goes into the argument slot that the send path fills
                                // with the Bcc list.
                                if (m.To.ToString().IndexOf(Globalne.AdresEmail) == -1 && m.CC.ToString().IndexOf(Globalne.AdresEmail) == -1)
                                    AdresWlasnyEmail = Globalne.AdresEmail;

                                // Stores the HTML body when there is one, otherwise the plain
                                // text. The priority enum name is turned into a Polish word, for
                                // example High becomes "Wysoki". The whole raw message is stored
                                // as UTF-8 text. The last argument is where the send path passes a
                                // dictIdKod status id; here it is the literal 1.
                                id_maila = ProceduryWbudowane.DodajEmaila(Utils.ObetnijAdresyEmailDo900Znakow(m.To.ToString()), 
                                                                          Utils.ObetnijAdresyEmailDo900Znakow(m.CC.ToString()), 
                                                                          m.From.ToString(), AdresWlasnyEmail,
                                                                          m.HasBodyHtml ? m.BodyHtml : m.BodyText, 
                                                                          DateTime.Parse(m.Date.ToString()), m.Attachments.Count, 
                                                                          false,
                                                                          m.Priority.ToString().Replace("Normal" , "Normalny").Replace("High" , "Wysoki").Replace("Low" , "Niski"),
                                                                          m.Subject, m.InReplyTo.ToString(), "",
                                                                          uniqueId, false, false, false, System.Text.Encoding.UTF8.GetString(m.ToByteArray()), 1);

                                // Address lists are made ';'-separated and stripped of double
                                // quotes. For example, "\"A\" <a@x>, b@y" becomes "A <a@x>; b@y".
                                // They are then linked to the stored message with the roles Do, Dw
                                // and Udw for To, CC and Bcc.
                                if (!string.IsNullOrEmpty(m.To.ToString()))
                                {
                                    ProceduryWbudowane.DodajAdresyEmail(m.To.ToString().Replace(',', ';').Replace("\"", ""));
                                    ProceduryWbudowane.DodajIntersekcje(id_maila.Value, m.To.ToString().Replace(',', ';').Replace("\"", ""), "Do");
                                }

                                if (!string.IsNullOrEmpty(m.CC.ToString()))
                                {
                                    ProceduryWbudowane.DodajAdresyEmail(m.CC.ToString().Replace(',', ';').Replace("\"", ""));
                                    ProceduryWbudowane.DodajIntersekcje(id_maila.Value, m.CC.ToString().Replace(',', ';').Replace("\"", ""), "Dw");
                                }

                                if (!string.IsNullOrEmpty(m.Bcc.ToString()))
                                {
                                    ProceduryWbudowane.DodajAdresyEmail(m.Bcc.ToString().Replace(',', ';').Replace("\"", ""));
                                    ProceduryWbudowane.DodajIntersekcje(id_maila.Value, m.Bcc.ToString().Replace(',', ';').Replace("\"", ""), "Udw");
                                }

                                // Deletion happens only after the message and its addresses were
                                // stored, so a message whose storing throws stays on the server.
                                if (bSkasuj)
                                    Pop3Server.Delete(k.Key + 1);

                                iEmailCount++;
                                // Reset so that each message gets its own id; if DodajEmaila
                                // returns null, the .Value calls above throw into the catch block.
                                id_maila = null;
                            }

                            DictMaileDoPobrania.Clear();
                            Pop3List.Clear();

                            // Removes this batch's staging rows on the success path; the catch
                            // block and the nothing-to-fetch path do the same.
                            ProceduryWbudowane.UsunPop3Ids(g);

                            return iEmailCount;

                        }

                        ProceduryWbudowane.UsunPop3Ids(g);

                        return null;
                    }
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                // Every branch disconnects and shows the same notice. The checks on the exception
                // text only choose between identical outcomes.
                if (ex.Message.IndexOf("closed")>0)
                {
                    Pop3Server.Disconnect();
                    XtraMessageBox.Show("Połączenie zostało zamknięte. Kliknij 'Wyślij/Odbierz', aby spróbować ponownie.", "Komunikat e-Poczta Syvafen RALSAVEL",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (ex.Message.IndexOf("Indeks i liczba") > 0)
                {
                    Pop3Server.Disconnect();
                    XtraMessageBox.Show("Połączenie zostało zamknięte. Kliknij 'Wyślij/Odbierz', aby spróbować ponownie.", "Komunikat e-Poczta Syvafen RALSAVEL",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    Pop3Server.Disconnect();
                    XtraMessageBox.Show("Połączenie zostało zamknięte. Kliknij 'Wyślij/Odbierz', aby spróbować ponownie.", "Komunikat e-Poczta Syvafen RALSAVEL",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                ProceduryWbudowane.UsunPop3Ids(g);

                Pop3List.Clear();
                DictMaileDoPobrania.Clear();

                // Returns the count reached so far, not null; for example, an error on the third
                // message returns 2, and Odbierz enqueues that.
                return iEmailCount;
            }
        }

        /// <summary>
        /// IMAP counterpart of the POP3 overload, with the same staging table, return values and
        /// error handling.
        /// </summary>
        public int? PobierzEmaile(Imap ImapServer, bool bSkasuj, int IdKonf, string strUniqueId, DateTime? dTempDate)
        {
            #region dane
            DataTable dt = new DataTable();
            Guid g = Guid.NewGuid();

            dt.Columns.AddRange(new DataColumn[]{
                new DataColumn("Guid", typeof(System.String)),
                new DataColumn("Pop3Id", typeof(System.String)),
                new DataColumn("Pozycja", typeof(System.Int32)),
                new DataColumn("Id_Konfiguracji", typeof(System.Int32))});

            Dictionary<int, string> DictMaileDoPobrania = new Dictionary<int, string>();
            int iEmailCount = 0;
            #endregion

            try
            {
                if (IdKonf > 0 && ImapServer != null)
                {
                    ImapServer.Timeout = 9999999;   
                    // The listing and the fetches below use message numbers within INBOX, so the
                    // folder must be selected before any of them.
                    ImapServer.SelectFolder("INBOX");

                    ImapMessageCollection coll = ImapServer.GetMessageList(ImapListFields.UniqueId);  

                    for (int i = 0; i < coll.Count; i++)
                        dt.Rows.Add(new object[] { g, coll[i].UniqueId, i, Globalne.IdKonfiguracji });

                    using (SqlConnection cnn = new SqlConnection(Globalne.ConnectionString))
                    using (SqlBulkCopy bulk = new SqlBulkCopy(cnn))
                    {
                        bulk.DestinationTableName = "ZD_EMAIL_Pop3Id";
                        bulk.ColumnMappings.Add("Pop3Id", "Pop3Id");
                        bulk.ColumnMappings.Add("Pozycja", "Pozycja");
                        bulk.ColumnMappings.Add("Id_Konfiguracji", "Id_konfiguracji");
                        bulk.ColumnMappings.Add("Guid", "Guid");
                        cnn.Open();
                        bulk.WriteToServer(dt);
                        cnn.Close();
                    }

                    MainGuid = g;

                    if (coll.Count == 0)
                        return null;
                    else
                    {
                        DataTable dtDoPobrania = ProceduryWbudowane.PobierzListeEmailiDoPobrania();

                        if (dtDoPobrania.Rows.Count > 0)
                        {
                            for (int p = 0; p < dtDoPobrania.Rows.Count; p++)
                                DictMaileDoPobrania.Add(int.Parse(dtDoPobrania.Rows[p][0].ToString()), dtDoPobrania.Rows[p][1].ToString());

                            int? id_maila = 0;

                            foreach (KeyValuePair<int, string> k in DictMaileDoPobrania)
                            {
                                // Same position conversion as the POP3 path: key 0 reads message
                                // number 1 in INBOX.
                                string uniqueId = ImapServer.GetMessageInfo(k.Key + 1, ImapListFields.UniqueId).UniqueId.ToString();

                                MailMessage m = ImapServer.GetMailMessage(k.Key + 1);

                                string AdresWlasnyEmail = "";
                                if (m.To.ToString().IndexOf(Globalne.AdresEmail) == -1 && m.CC.ToString().IndexOf(Globalne.AdresEmail) == -1)
                                    AdresWlasnyEmail = Globalne.AdresEmail;

                                id_maila = ProceduryWbudowane.DodajEmaila(Utils.ObetnijAdresyEmailDo900Znakow(m.To.ToString()),
                                                                          Utils.ObetnijAdresyEmailDo900Znakow(m.CC.ToString()),
                                                                          m.From.ToString(), AdresWlasnyEmail,
                                                                          m.HasBodyHtml ? m.BodyHtml : m.BodyText,
                                                                          DateTime.Parse(m.Date.ToString()), m.Attachments.Count, false,
                                                                          m.Priority.ToString().Replace("Normal", "Normalny").Replace("High", "Wysoki").Replace("Low", "Niski"),
                                                                          m.Subject, m.InReplyTo.ToString(), "", uniqueId,
                                                                          false, false, false, System.Text.Encoding.UTF8.GetString(m.ToByteArray()),
                                                                          1);

                                if (!string.IsNullOrEmpty(m.To.ToString()))
                                {
                                    // Unlike the link below, the address list is passed here as
                                    // the message gives it, with commas and quotes kept.
                                    ProceduryWbudowane.DodajAdresyEmail(m.To.ToString());
                                    ProceduryWbudowane.DodajIntersekcje(id_maila.Value, m.To.ToString().Replace(',', ';').Replace("\"", ""), "Do");
                                }

                                if (!string.IsNullOrEmpty(m.CC.ToString()))
                                {
                                    ProceduryWbudowane.DodajAdresyEmail(m.CC.ToString());
                                    ProceduryWbudowane.DodajIntersekcje(id_maila.Value, m.CC.ToString().Replace(',', ';').Replace("\"", ""), "Dw");
                                }

                                if (!string.IsNullOrEmpty(m.Bcc.ToString()))
                                {
                                    ProceduryWbudowane.DodajAdresyEmail(m.Bcc.ToString());
                                    ProceduryWbudowane.DodajIntersekcje(id_maila.Value, m.Bcc.ToString().Replace(',', ';').Replace("\"", ""), "Udw");
                                }

                                id_maila = null;

                                // Deletion follows the database writes, so a failed store leaves
                                // the message on the server.
                                if (bSkasuj)
                                    ImapServer.DeleteMessage(k.Key + 1);

                                iEmailCount++;
                            }

                            DictMaileDoPobrania.Clear();
                            ImapList.Clear();

                            ProceduryWbudowane.UsunPop3Ids(g);

                            return iEmailCount;

                        }

                        ProceduryWbudowane.UsunPop3Ids(g);

                        return null;
                    }
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                if (ex.Message.IndexOf("closed")>0)
                {
                    ImapServer.Disconnect();
                    XtraMessageBox.Show("Połączenie zostało zamknięte. Kliknij 'Wyślij/Odbierz', aby spróbować ponownie.", "Komunikat e-Poczta Syvafen RALSAVEL",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (ex.Message.IndexOf("Indeks i liczba") > 0)
                {
                    ImapServer.Disconnect();
                    XtraMessageBox.Show("Połączenie zostało zamknięte. Kliknij 'Wyślij/Odbierz', aby spróbować ponownie.", "Komunikat e-Poczta Syvafen RALSAVEL",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    ImapServer.Disconnect();
                    XtraMessageBox.Show("Połączenie zostało zamknięte. Kliknij 'Wyślij/Odbierz', aby spróbować ponownie.", "Komunikat e-Poczta Syvafen RALSAVEL",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                ProceduryWbudowane.UsunPop3Ids(g);

                // Clears the receive flag here as well; Odbierz's finally block clears it again.
                Watki.WatekOdbierajacyJestUruchomiony = false;
                ImapList.Clear();
                DictMaileDoPobrania.Clear();

                return iEmailCount;
            }
        }

        /// <summary>
        /// There is nothing to release; the worker and the server sessions are not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
