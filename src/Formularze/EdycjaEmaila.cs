/*
 * Builds the new-message window in code, then fills it from the session's parameter rows, the
 * default signature and the address book. On Send, it checks the fields, builds the message with
 * MailKreator, and sends it over an AutSmtp connection. It then stores the MIME source through
 * ProceduryWbudowane.DodajEmaila and links the session's objects and the address-book picks to the
 * new id. Picks are collected in Globalne.DictObiektAdres and DictObiektKontekst, which only
 * WyslijEMail clears. The caller learns the outcome from ID_Maila once the form has closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using PELSANIA.RALSAVEL.DMS.Library.Klasy;

using Rebex.Mail;
using Rebex.Net;

namespace PELSANIA.RALSAVEL.DMS.Library.Formularze
{
    /// <summary>
    /// Okno nowej wiadomości: wypełnia się z parametrów sesji, wysyła przez SMTP i zapisuje maila
    /// w Wysłanych (w Do wysłania, gdy SMTP zawiedzie). Okienny odpowiednik klasy WysylkaWTle.
    /// </summary>
    public class EdycjaEmaila : XtraForm
    {
        #region Zmienne

        /// <summary>
        /// Session whose parameters fill the form and whose objects are linked to the saved mail;
        /// when it is null or empty no parameters are read.
        /// </summary>
        public string strIdSesji;
        /// <summary>
        /// "-2" dopóki okno jest otwarte; po wysłaniu id zapisanego maila, po zamknięciu bez wysyłki "".
        /// </summary>
        public string ID_Maila = "-2";
        /// <summary>
        /// Ustawiane przez AutSmtp.PolaczSmtp, gdy połączenie z serwerem SMTP się nie uda.
        /// </summary>
        public bool bWybranoWyslijWystapilException = false;

        /// <summary>
        /// Key is the bare file name shown in lbZalaczniki, value the full path. A second file with
        /// the same name makes Add throw, which DodajZalacznik catches and reports, so that file is
        /// not added.
        /// </summary>
        private IDictionary<string, string> dictZalacznik = new Dictionary<string, string>();
        /// <summary>
        /// Rows stay in the same order as the lbKsiazka items, so a list index selects its row in
        /// DodajAdresataZKsiazki.
        /// </summary>
        private DataTable dtKsiazka;

        private TextEdit teDo = new TextEdit { Name = "teDo" };
        private TextEdit teTemat = new TextEdit { Name = "teTemat" };
        private MemoEdit meTresc = new MemoEdit { Name = "meTresc" };
        private ListBoxControl lbZalaczniki = new ListBoxControl { Name = "lbZalaczniki" };
        private ListBoxControl lbKsiazka = new ListBoxControl { Name = "lbKsiazka" };
        private SimpleButton btnWyslij = new SimpleButton { Name = "btnWyslij", Text = "Wyślij" };
        private SimpleButton btnDodajZalacznik = new SimpleButton { Name = "btnDodajZalacznik", Text = "Dodaj załącznik" };
        private SimpleButton btnUsunZalacznik = new SimpleButton { Name = "btnUsunZalacznik", Text = "Usuń załącznik" };
        private SimpleButton btnDodajZKsiazki = new SimpleButton { Name = "btnDodajZKsiazki", Text = "Dodaj adresata z książki" };

        #endregion

        #region Konstruktor

        public EdycjaEmaila(string strIdSesjiParam)
        {
            strIdSesji = strIdSesjiParam;
            // Controls are created first because the two loaders below write into them.
            UtworzKontrolki();
            PobierzParametry();
            PobierzKsiazkeAdresowa();
        }

        /// <summary>
        /// Rozmieszcza kontrolki okna.
        /// </summary>
        private void UtworzKontrolki()
        {
            Text = "Nowa wiadomość";
            ClientSize = new System.Drawing.Size(760, 520);
            StartPosition = FormStartPosition.CenterScreen;

            Controls.Add(new LabelControl { Text = "Do:", Left = 10, Top = 14, Width = 60 });
            Controls.Add(new LabelControl { Text = "Temat:", Left = 10, Top = 44, Width = 60 });
            teDo.SetBounds(75, 10, 430, 24);
            teTemat.SetBounds(75, 40, 430, 24);
            meTresc.SetBounds(10, 75, 495, 435);
            btnWyslij.SetBounds(520, 10, 230, 54);
            Controls.Add(new LabelControl { Text = "Załączniki:", Left = 520, Top = 75, Width = 230 });
            lbZalaczniki.SetBounds(520, 95, 230, 110);
            btnDodajZalacznik.SetBounds(520, 210, 112, 28);
            btnUsunZalacznik.SetBounds(638, 210, 112, 28);
            Controls.Add(new LabelControl { Text = "Książka adresowa:", Left = 520, Top = 250, Width = 230 });
            lbKsiazka.SetBounds(520, 270, 230, 206);
            btnDodajZKsiazki.SetBounds(520, 482, 230, 28);
            Controls.AddRange(new Control[] { teDo, teTemat, meTresc, btnWyslij, lbZalaczniki, btnDodajZalacznik, btnUsunZalacznik, lbKsiazka, btnDodajZKsiazki });

            btnWyslij.Click += (s, e) => WyslijEMail();
            btnDodajZalacznik.Click += (s, e) => WybierzZalacznik();
            btnUsunZalacznik.Click += (s, e) => UsunZalacznik();
            btnDodajZKsiazki.Click += (s, e) => DodajAdresataZKsiazki();
            lbKsiazka.DoubleClick += (s, e) => DodajAdresataZKsiazki();
            // WyslijEMail sets ID_Maila before calling Close, so this handler only changes it when
            // the window closes unsent.
            FormClosing += (s, e) => { if (ID_Maila == "-2") ID_Maila = ""; };
        }

        #endregion

        #region Metody

        /// <summary>
        /// Wypełnia adresatów, temat, treść i załączniki z parametrów sesji ("do", "temat", "tresc",
        /// "zalacznik"); do treści dokleja domyślny podpis konta.
        /// </summary>
        private void PobierzParametry()
        {
            if (string.IsNullOrEmpty(strIdSesji))
                return;

            string Tresc = "";
            foreach (DataRow dr in ProceduryWbudowane.PobierzParametry(strIdSesji).Rows)
            {
                // Codes are compared in lower case, so "DO" matches too. A repeated "do", "temat"
                // or "tresc" row overwrites the earlier one, while each non-empty "zalacznik" row
                // adds one more attachment.
                string kod = dr["kod"].ToString().ToLower();
                string wartosc = dr["wartosc"].ToString();
                if (kod == "do")
                    teDo.Text = wartosc;
                else if (kod == "temat")
                    teTemat.Text = wartosc;
                else if (kod == "tresc")
                    Tresc = wartosc;
                else if (kod == "zalacznik" && !string.IsNullOrEmpty(wartosc))
                    DodajZalacznik(wartosc);
            }

            // obsługa podpisu
            int? iPodpisId = ProceduryWbudowane.PobierzPodpisDomyslny();
            // The signature is applied after all rows are read, so it joins the final body; with
            // no default signature or no detail row the body stays as read.
            if (iPodpisId != null)
            {
                DataTable dtPodpis = ProceduryWbudowane.PobierzSzczegolyPodpisu(iPodpisId.Value);
                if (dtPodpis.Rows.Count > 0)
                    Tresc = Utils.DodajDomyslnyPodpis(dtPodpis.Rows[0]["Podpis"].ToString(), Tresc);
            }
            meTresc.Text = Tresc;
        }

        /// <summary>
        /// Wczytuje książkę adresową programu i firmy do listy wyboru.
        /// </summary>
        private void PobierzKsiazkeAdresowa()
        {
            dtKsiazka = ProceduryWbudowane.PobierzListeAdresowEMail();
            // Each item reads "NAZWA <EMAIL>", e.g. "Piotr Nowak <piotr@localhost>".
            foreach (DataRow dr in dtKsiazka.Rows)
                lbKsiazka.Items.Add(dr["NAZWA"] + " <" + dr["EMAIL"] + ">");
        }

        /// <summary>
        /// Dopisuje wybranego adresata do pola "Do" i zapamiętuje obiekt, z którym mail zostanie
        /// powiązany po wysłaniu.
        /// </summary>
        private void DodajAdresataZKsiazki()
        {
            if (lbKsiazka.SelectedIndex < 0)
                return;

            DataRow dr = dtKsiazka.Rows[lbKsiazka.SelectedIndex];
            // int.Parse throws when ID_OBIEKTU is not integer text, e.g. an empty value.
            int idObiektu = int.Parse(dr["ID_OBIEKTU"].ToString());
            string email = dr["EMAIL"].ToString();

            // Adds the address after a single ';'. "jan@x;" becomes "jan@x" + ";" + email, and an
            // empty field becomes just the email.
            teDo.Text = teDo.Text.Trim().TrimEnd(';') + (teDo.Text.Trim().Length > 0 ? ";" : "") + email;
            // Keyed by object id, so picking the same entry twice keeps one pair; the pairs stay
            // in Globalne until WyslijEMail clears them.
            Globalne.DictObiektAdres[idObiektu] = email;
            Globalne.DictObiektKontekst[idObiektu] = dr["KOD"].ToString();
        }

        private void DodajZalacznik(string sciezka)
        {
            // Załączniki są kluczowane nazwą pliku, tak jak w WysylkaWTle.
            try
            {
                dictZalacznik.Add(Utils.ZwrocNazwePliku(sciezka), sciezka);
                lbZalaczniki.Items.Add(Utils.ZwrocNazwePliku(sciezka));
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Wystąpił błąd w trakcie dodawania załącznika: " + ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void WybierzZalacznik()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                if (ofd.ShowDialog(this) == DialogResult.OK)
                    DodajZalacznik(ofd.FileName);
            }
        }

        private void UsunZalacznik()
        {
            if (lbZalaczniki.SelectedIndex < 0)
                return;

            // The displayed item is the file name, which is also the dictionary key.
            dictZalacznik.Remove(lbZalaczniki.SelectedItem.ToString());
            lbZalaczniki.Items.RemoveAt(lbZalaczniki.SelectedIndex);
        }

        /// <summary>
        /// Sprawdza temat i adresatów jak WysylkaWTle, wysyła przez SMTP i zapisuje maila w
        /// Wysłanych albo, gdy połączenie się nie uda, w Do wysłania; potem zamyka okno.
        /// </summary>
        private void WyslijEMail()
        {
            // A missing subject only shows a notice; sending continues.
            if (string.IsNullOrEmpty(teTemat.Text))
            {
                XtraMessageBox.Show("Wiadomość zostanie wysłana bez tematu.", "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // The trailing ';' is dropped so Split yields no empty last address: "a@x;b@y;" gives
            // "a@x" and "b@y".
            string EmailDo = teDo.Text.Trim().TrimEnd(';');
            if (string.IsNullOrEmpty(EmailDo))
            {
                XtraMessageBox.Show("Należy podać co najmniej jeden adres odbiorcy wiadomości.", "Komunikat e-Poczta Syvafen RALSAVEL", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            MailKreator NowyEmail = new MailKreator();
            NowyEmail.UstawTemat(teTemat.Text);
            foreach (string eml in EmailDo.Split(';'))
                NowyEmail.UstawTo(eml);
            NowyEmail.UstawFrom(Globalne.AdresEmail);
            NowyEmail.UstawBody(meTresc.Text, true);
            foreach (string sciezka in dictZalacznik.Values)
                NowyEmail.UtworzZalacznikStream(sciezka);
            // Every message from this window is sent with high priority.
            NowyEmail.UstawEmailPriority(MailKreator.enumPriorytet.Wysoki);
            MailMessage MailMessageDoWyslania = NowyEmail.GetMailMessage();

            // Cleared before connecting, because PolaczSmtp sets it when the connection fails and
            // it chooses the folder below.
            bWybranoWyslijWystapilException = false;
            Smtp smtpServer = AutSmtp.Instance.PolaczSmtp(Globalne.SerwerPocztyWych, Globalne.Login, PasswordCoder.Odszyfruj(Globalne.Haslo),
                                                          Globalne.PortPocztyWych.Value, Globalne.SSLPocztyWych, Globalne.AutPocztyWych, this);
            // Without a connection nothing is sent, but the message is still stored below.
            if (smtpServer != null)
            {
                new SmtpEmail().Wyslij(smtpServer, MailMessageDoWyslania, Globalne.IdKonfiguracji.Value);
                AutSmtp.Instance.RozlaczSmtp(smtpServer);
            }

            // "Outbox" when connecting failed, otherwise "Sent"; the name is turned into a folder
            // id through Globalne.dictIdKod.
            string strFolder = bWybranoWyslijWystapilException ? "Outbox" : "Sent";
            // The whole MIME message is decoded as UTF-8 text and stored as the mail's source.
            byte[] mime = MailMessageDoWyslania.ToByteArray();
            int? id_maila = ProceduryWbudowane.DodajEmaila(MailMessageDoWyslania.To.ToString(), MailMessageDoWyslania.CC.ToString(),
                                                           MailMessageDoWyslania.From.ToString(), MailMessageDoWyslania.Bcc.ToString(),
                                                           MailMessageDoWyslania.BodyHtml, DateTime.Parse(MailMessageDoWyslania.Date.ToString()),
                                                           MailMessageDoWyslania.Attachments.Count, NowyEmail.Potwierdzenie(), NowyEmail.PobierzPriorytet(MailMessageDoWyslania),
                                                           MailMessageDoWyslania.Subject, MailMessageDoWyslania.InReplyTo.ToString(), MailMessageDoWyslania.MessageId.Id, null,
                                                           true, false, true, Encoding.UTF8.GetString(mime, 0, mime.Length), Globalne.dictIdKod[strFolder]);

            // Links are made only when the insert returned an id: first the session's objects,
            // then each address-book pick with its KOD as context.
            if (id_maila != null)
            {
                ProceduryWbudowane.UzupelnijObiektyEmaila(strIdSesji, id_maila);
                foreach (KeyValuePair<int, string> kv in Globalne.DictObiektAdres)
                    ProceduryWbudowane.UzupelnijObiektyEmailaOWyborZKsiazki(Globalne.DictObiektKontekst[kv.Key], kv.Key, id_maila, kv.Value);
            }
            // Cleared in all cases, so picks never carry over to the next message.
            Globalne.DictObiektKontekst.Clear();
            Globalne.DictObiektAdres.Clear();

            // A null id gives "" here, since a Nullable without a value turns into an empty
            // string.
            ID_Maila = id_maila.ToString();
            Close();
        }

        #endregion
    }
}
