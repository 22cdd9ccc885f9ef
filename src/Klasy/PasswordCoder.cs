/*
 * Encrypts and decrypts stored mail passwords by handing non-empty text to
 * ProceduryWbudowane.ZakodujHaslo and OdkodujHaslo. Null or empty input returns null without
 * calling them.
 */
using System.Security.Cryptography;

namespace PELSANIA.RALSAVEL.DMS.Library.Klasy
{
    public class PasswordCoder
    {
        private static readonly string PasswordHash = "PASSWORD_HASH_PLACEHOLDER";
        private static readonly string SaltKey = "SALT_KEY_PLACEHOLDER";
        private static readonly string VIKey = "IV_KEY_PLACEHOLDER";

        public static string Szyfruj(string plainText)
        {
            // An empty string is treated like null, so encrypting it yields null rather than a
            // stored value.
            if (!string.IsNullOrEmpty(plainText))
            {
                return ProceduryWbudowane.ZakodujHaslo(plainText);
            }
            else
            {
                return null;
            }
        }

        public static string Odszyfruj(string encryptedText)
        {
            // AutSmtp calls this for most login mechanisms, and Watki calls it before connecting.
            if (!string.IsNullOrEmpty(encryptedText))
            {
                return ProceduryWbudowane.OdkodujHaslo(encryptedText);
            }
            else
            {
                return null;
            }
        }
    }
}
