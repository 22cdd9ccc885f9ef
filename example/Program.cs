/*
 * Runs one ePocztaExported entry point against a local database and prints its result. The first
 * argument picks the mode, and a fresh session id is created. For every mode except "odbierz", the
 * session rows are inserted before the call, because the call is given only that id and the
 * connection text. Main returns 0 after printing the result and 2 for an unknown mode.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using PELSANIA.RALSAVEL.DMS.Library.Klasy;

namespace PELSANIA.RALSAVEL.DMS.Example
{
    /// <summary>
    /// Does what the host program does: writes a new session's parameters and calls one entry point
    /// of ePocztaExported ("okno", "wyslij" or "odbierz"), then prints what it returned.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Passed unchanged to every entry point; ConnectionString below is used only by this
        /// program to insert the session rows itself.
        /// </summary>
        const string Polaczenie = "localhost,poczta,poczta,poczta";
        const string ConnectionString = "Data Source=localhost;User Id=poczta;Password=poczta;Initial Catalog=poczta";

        /// <summary>
        /// An STA thread is required for the WinForms window and its OpenFileDialog in the "okno"
        /// mode.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // With no argument the window mode is used; "Example.exe wyslij" sends in the
            // background instead.
            string tryb = args.Length > 0 ? args[0] : "okno";
            // A new GUID per run, so the rows inserted below are the only ones under this session
            // id.
            string idSesji = Guid.NewGuid().ToString();

            // Receiving takes nothing from the session, so no rows are written for "odbierz"; the
            // id is still passed to the call.
            if (tryb != "odbierz")
                ZapiszParametrySesji(idSesji);

            string wynik;
            switch (tryb)
            {
                case "okno": wynik = ePocztaExported.PokazOknoDoWysylki(Polaczenie, idSesji, "1", "1", "1", "F"); break;
                case "wyslij": wynik = ePocztaExported.WyslijWTle(Polaczenie, idSesji, "1", "1", "1", "F"); break;
                case "odbierz": wynik = ePocztaExported.OdbierzWTle(Polaczenie, idSesji, "1", "1", "1", "F"); break;
                // An unknown mode gets here only after ZapiszParametrySesji has already inserted
                // its rows.
                default: Console.Error.WriteLine("usage: Example.exe [okno|wyslij|odbierz]"); return 2;
            }
            // The quotes make an empty result visible, e.g. "okno: ''".
            Console.WriteLine(tryb + ": '" + wynik + "'");
            return 0;
        }

        /// <summary>
        /// Recipients, subject, HTML body, one attachment and one object of the session; and one
        /// address-book entry the window can pick from.
        /// </summary>
        static void ZapiszParametrySesji(string idSesji)
        {
            // The attachment must exist on disk, because only its full path is stored as the
            // "zalacznik" value.
            string zalacznik = Path.Combine(Path.GetTempPath(), "oferta.txt");
            File.WriteAllText(zalacznik, "Oferta z " + DateTime.Now.ToString("yyyy-MM-dd HH:mm"));

            using (SqlConnection cnn = new SqlConnection(ConnectionString))
            {
                cnn.Open();
                // Code/value pairs; "do" holds two addresses joined by ';', which EdycjaEmaila
                // splits on sending. "SPRAWA" is not one of the four codes the form copies into
                // its fields.
                string[,] parametry = {
                    { "do", "jan@localhost;anna@localhost" },
                    { "temat", "Oferta " + DateTime.Now.ToString("HH:mm:ss") },
                    { "tresc", "<html><body><p>Dzień dobry, w załączniku przesyłam ofertę.</p></body></html>" },
                    { "zalacznik", zalacznik },
                    { "SPRAWA", "101" } };
                // GetLength(0) is the row count (5 here), giving one parameterised INSERT per
                // pair.
                for (int i = 0; i < parametry.GetLength(0); i++)
                {
                    SqlCommand cmd = new SqlCommand("INSERT INTO zd_parametry (id_sesji, kod, wartosc) VALUES (@sesja, @kod, @wartosc)", cnn);
                    cmd.Parameters.AddWithValue("@sesja", idSesji);
                    cmd.Parameters.AddWithValue("@kod", parametry[i, 0]);
                    cmd.Parameters.AddWithValue("@wartosc", parametry[i, 1]);
                    cmd.ExecuteNonQuery();
                }

                // The NOT EXISTS guard inserts object 501 only once, so repeated runs leave a
                // single address-book entry.
                SqlCommand ksiazka = new SqlCommand("INSERT INTO zd_ksiazka_adresowa (id_obiektu, kod, nazwa, email, id_programu, id_firmy) " +
                    "SELECT @id, @kod, @nazwa, @email, 1, 1 WHERE NOT EXISTS (SELECT 1 FROM zd_ksiazka_adresowa WHERE id_obiektu = @id)", cnn);
                ksiazka.Parameters.AddWithValue("@id", 501);
                ksiazka.Parameters.AddWithValue("@kod", "KONTRAHENT");
                ksiazka.Parameters.AddWithValue("@nazwa", "Piotr Nowak");
                ksiazka.Parameters.AddWithValue("@email", "piotr@localhost");
                ksiazka.ExecuteNonQuery();
            }
        }
    }
}
