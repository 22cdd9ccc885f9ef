/*
 * Static helpers for the mail and document code. They clean file names, turn newlines into <br>,
 * and take a file name from a path by reversing the string with Anagram. ZapiszObrazek saves an
 * image given as a base64 data URI or an http URL into a folder: it hands off to
 * ZapiszObrazekZDanych or ZapiszObrazekZInternetu and returns the path where it expects the file.
 * DodajDomyslnyPodpis merges a signature's body and style block into an HTML email.
 * ObetnijAdresyEmailDo900Znakow joins address lists with semicolons and shortens long ones.
 */
namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net;

    public class Utils
    {
        /// <summary>
        /// Each character in the platform's invalid file-name set, and each space, becomes '_', and
        /// all others are kept, so the output is as long as the input. On Windows "a b:c.txt" gives
        /// "a_b_c.txt". A null argument throws.
        /// </summary>
        public static string UsunNiedozwoloneZnakiWSciezce(string fileName)
        {
            string retVal = "";
            char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
            for (int i = 0; i < fileName.Length; i++)
            {
                bool contains = false;
                for (int j = 0; j < invalidFileNameChars.Count(); j++)
                {
                    if (invalidFileNameChars[j] == fileName[i])
                    {
                        contains = true;
                        break;
                    }
                }
                if (contains)
                {
                    retVal += '_';
                }
                else if (fileName[i] == ' ')
                {
                    retVal += '_';
                }
                else
                {
                    retVal += fileName[i];
                }
            }
            return retVal;
        }

        public static string ZamienZnakiNOwejLiniNaBR(string strTekst)
        {
            // Only "\n" is replaced, so "\r\n" becomes "\r<br>" and the carriage return stays.
            return (strTekst.Replace("\n", "<br>"));
        }

        /// <summary>
        /// Reversing the path puts the last backslash first, so the text before it, reversed back,
        /// is the file name. "C:\dir\a.txt" becomes "txt.a\rid\:C", then "txt.a", then "a.txt".
        /// With no backslash the input is returned unchanged, and '/' is not treated as a
        /// separator.
        /// </summary>
        public static string ZwrocNazwePliku(string fullFileName)
        {
            string nazwaPliku = "";
            string odwroconaSciezka = Anagram(fullFileName);
            int pozycjaOstatniegoZnaku = odwroconaSciezka.IndexOf('\\');
            if (pozycjaOstatniegoZnaku != -1)
            {
                string odwroconaNazwa = odwroconaSciezka.Substring(0, pozycjaOstatniegoZnaku);
                nazwaPliku = Anagram(odwroconaNazwa);
            }
            else
            {
                nazwaPliku = fullFileName;
            }
            return nazwaPliku;
        }

        /// <summary>
        /// Builds the reversed string one character at a time, e.g. "abc" gives "cba"; an empty
        /// string stays empty.
        /// </summary>
        public static string Anagram(string argument)
        {
            string NewString = "";
            for (int i = argument.Length; i > 0; i--)
            {
                NewString = NewString + argument[i - 1];
            }
            return (NewString);
        }
        public static string ZapiszObrazek(string sciezkaZapisu, string nazwaPlikuBezRozszerzenia, string ciagObrazkowyDanych)
        {
            //ciagObrazkowyDanych - format base64
            string pelnaScieazkaObrazka = "";
            string rozszerzeniePliku = "";
            int wystapienieSrednika = 0;
            // Expects "data:image/<type>;base64,<data>". Substring(11) drops "data:image/", the
            // text before the first ';' becomes the extension, and +8 skips ";base64,".
            // "data:image/png;base64,iVBOR" yields the extension "png" and the data "iVBOR".
            if (ciagObrazkowyDanych.IndexOf("data:image/") == 0)
            {
                //Rozpoznaj rozszerzenie, wyodrębnij ciąg znaków z danymi obrazka
                ciagObrazkowyDanych = ciagObrazkowyDanych.Substring(11);
                wystapienieSrednika = ciagObrazkowyDanych.IndexOf(';');
                rozszerzeniePliku = ciagObrazkowyDanych.Substring(0, wystapienieSrednika); //rozszerzenie pliku np. jpeg                
                ciagObrazkowyDanych = ciagObrazkowyDanych.Substring(wystapienieSrednika + 8);

                pelnaScieazkaObrazka = (nazwaPlikuBezRozszerzenia + "." + rozszerzeniePliku);
                ZapiszObrazekZDanych(sciezkaZapisu, nazwaPlikuBezRozszerzenia, rozszerzeniePliku, ciagObrazkowyDanych);
            }
            // Only plain http URLs are downloaded, under the name after the URL's last '/'.
            if (ciagObrazkowyDanych.IndexOf("http://") == 0)
            {
                pelnaScieazkaObrazka = Path.GetFileName(ciagObrazkowyDanych);
                ZapiszObrazekZInternetu(sciezkaZapisu, ciagObrazkowyDanych);
            }
            // When neither prefix matches, nothing is saved and the result is the folder followed
            // by a lone backslash.
            return (sciezkaZapisu + "\\" + pelnaScieazkaObrazka);
        }

        /// <summary>
        /// Decodes the base64 text and re-encodes the picture in the format named by the extension:
        /// png, gif, jpg or jpeg, or bmp. For any other extension the image is loaded but no file
        /// is written.
        /// </summary>
        public static void ZapiszObrazekZDanych(string sciezkaZapisu, string nazwaPlikuBezRozszerzeniem, string rozszerzeniePliku, string ciagObrazkowy)
        {
            //ciagObrazkowy - format base64
            // deklaracja zmiennych
            byte[] imageBytes = Convert.FromBase64String(ciagObrazkowy);
            System.Drawing.Image image;
            // Saving happens inside the using block because an Image from Image.FromStream needs
            // its stream open while it is used.
            using (var ms = new MemoryStream(imageBytes))
            {
                // odczytanie ciągu obrazka
                image = System.Drawing.Image.FromStream(ms);
                // zapisanie obrazka w odpowiednim formacie
                // PNG
                if (rozszerzeniePliku == "png")
                {
                    image.Save((sciezkaZapisu + "\\" + nazwaPlikuBezRozszerzeniem + "." + rozszerzeniePliku), System.Drawing.Imaging.ImageFormat.Png);
                }
                // GIF
                else if (rozszerzeniePliku == "gif")
                {
                    image.Save((sciezkaZapisu + "\\" + nazwaPlikuBezRozszerzeniem + "." + rozszerzeniePliku), System.Drawing.Imaging.ImageFormat.Gif);
                }
                //JPEG
                else if (rozszerzeniePliku == "jpg" || rozszerzeniePliku == "jpeg")
                {
                    image.Save((sciezkaZapisu + "\\" + nazwaPlikuBezRozszerzeniem + "." + rozszerzeniePliku), System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                // BMP
                else if (rozszerzeniePliku == "bmp")
                {
                    image.Save((sciezkaZapisu + "\\" + nazwaPlikuBezRozszerzeniem + "." + rozszerzeniePliku), System.Drawing.Imaging.ImageFormat.Bmp);
                }
                image.Dispose();
            }
        }

        public static void ZapiszObrazekZInternetu(string sciezkaZapisu, string uri)
        {
            // The file name is the text after the URL's last '/', found by reversing as
            // ZwrocNazwePliku does with '\'.
            string odwroconyUri = Anagram(uri);
            int pozycjaOstatniegoZnaku = odwroconyUri.IndexOf('/');
            string filenameEx = odwroconyUri.Substring(0, pozycjaOstatniegoZnaku);
            filenameEx = Anagram(filenameEx);

            WebClient myWebClient = new WebClient();
            try
            {
                // Any download error is swallowed, so the caller gets no sign that the file is
                // missing.
                myWebClient.DownloadFile(uri, sciezkaZapisu + "\\" + Path.GetFileName(filenameEx));
            }
            catch
            {
            }
        }


        //Oryginalny podpis - pobrany z outlook-a odświerżony o znaczniki otwierające/zamykające <HTML> <BODY> Tekst podpisu </HTML> </BODY>
        //Treść maila
        public static string DodajDomyslnyPodpis(string orginalPodpis, string trescMailaHTML)
        {
            // The signature must contain lowercase "<body>", "</body>", "<style type=" and
            // "</style>", matched case-sensitively. The +7 skips the six characters of "<body>"
            // plus one more.
            string orginalnySkladnik = orginalPodpis;

            int indexBody = orginalnySkladnik.IndexOf("<body>");
            string skladnikPoprawiony1 = orginalnySkladnik.Substring(indexBody + 7);
            int indexBody2 = skladnikPoprawiony1.IndexOf("</body>");
            string skladnikPoprawiony2 = skladnikPoprawiony1.Substring(0, indexBody2); //skladnik body

            int indexStyle = orginalnySkladnik.IndexOf("<style type=");
            string skladnikStyle = orginalnySkladnik.Substring(indexStyle);
            int indexStyleEnd = skladnikStyle.IndexOf("</style>");
            // The +8 keeps the whole "</style>" tag in the style block.
            string skladnikStylePoprawiony = skladnikStyle.Substring(0, indexStyleEnd + 8);

            string dodanyPodpis = trescMailaHTML;
            int indexTrescMailaBody = dodanyPodpis.IndexOf("<body");
            // The search for '>' starts at "<body", so an opening tag with attributes such as
            // <body lang=pl> stays whole and the signature goes right after it, between two pairs
            // of <br>.
            int indexTrescMailaBodyZamkniecie = dodanyPodpis.IndexOf(">", indexTrescMailaBody);
            string podpis = skladnikPoprawiony2;
            dodanyPodpis = dodanyPodpis.Substring(0, indexTrescMailaBodyZamkniecie + 1) + "<br><br>" + podpis + "<br><br>"
                           + dodanyPodpis.Substring(indexTrescMailaBodyZamkniecie + 1);

            // Despite its name this finds "</head>". The style goes before it when a head exists;
            // otherwise a new <head> holding the style is placed in front of <body.
            int indexTrescMailaBodyEnd = dodanyPodpis.IndexOf("</head>");
            if (indexTrescMailaBodyEnd == -1)
            {
                int indexTrescMailaBody2 = dodanyPodpis.IndexOf("<body");
                dodanyPodpis = dodanyPodpis.Substring(0, indexTrescMailaBody2) + "<head>" + skladnikStylePoprawiony +
                               "</head>" + dodanyPodpis.Substring(indexTrescMailaBody2);
            }
            else
            {
                dodanyPodpis = dodanyPodpis.Substring(0, indexTrescMailaBodyEnd) + skladnikStylePoprawiony +
                               dodanyPodpis.Substring(indexTrescMailaBodyEnd);
            }
            return dodanyPodpis;
        }

        public static string ObetnijAdresyEmailDo900Znakow(string strIn)
        {
            if (string.IsNullOrEmpty(strIn))
                return "";

            // Under 800 characters, commas are only swapped for semicolons.
            if (strIn.Length < 800)
                return strIn.Replace(',', ';');

            strIn = strIn.Replace(',', ';'); //zamiana przecinka na średnik
            //usunięcie ostatniego adresu bo go mogło obciąć
            int indexLastPeriod = strIn.LastIndexOf(';');
            if (indexLastPeriod == -1)
                return strIn;
            string strOut = strIn.Substring(0, indexLastPeriod);

            return strOut;
        }
    }
}
