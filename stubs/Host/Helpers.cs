// Stand-in for the host framework's helpers, written from their callers here.
using System;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;

namespace EPiServer.MarketingAutomationIntegration.Helpers
{
    /// <summary>AES encryption keyed by a purpose; protected text starts with a marker.</summary>
    public static class SecurityHelper
    {
        private const string Marker = "protected:";

        public static string Protect(string purpose, string text)
        {
            using (var aes = CreateAes(purpose))
            using (var encryptor = aes.CreateEncryptor())
            {
                var plain = Encoding.UTF8.GetBytes(text);
                var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                var all = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(all, 0);
                cipher.CopyTo(all, aes.IV.Length);
                return Marker + Convert.ToBase64String(all);
            }
        }

        public static string Unprotect(string purpose, string text)
        {
            var all = Convert.FromBase64String(text.Substring(Marker.Length));
            using (var aes = CreateAes(purpose))
            {
                var iv = new byte[16];
                Array.Copy(all, iv, 16);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(all, 16, all.Length - 16));
                }
            }
        }

        public static bool IsEncrypted(string text)
        {
            return text != null && text.StartsWith(Marker, StringComparison.Ordinal);
        }

        private static Aes CreateAes(string purpose)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes("host-machine-key:" + purpose));
            }
            aes.GenerateIV();
            return aes;
        }
    }

    public static class ModuleHelper
    {
        /// <summary>The site-relative URL of the connector's settings page, from the appSetting MarketingAutomation.SettingsUrl.</summary>
        public static string GetConnectorSettingsUrlString()
        {
            return ConfigurationManager.AppSettings["MarketingAutomation.SettingsUrl"];
        }
    }

    public static class StringExtensions
    {
        public static bool IsValidEmail(this string text)
        {
            try
            {
                return new MailAddress(text).Address == text;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
