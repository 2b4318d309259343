using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace FieldTech.Bll
{
    /// <summary>
    /// A WebClient whose requests share one CookieContainer, so the session cookie set at login is
    /// sent again.
    /// </summary>
    public class CookieAwareWebClient : WebClient
    {
        public CookieContainer CookieContainer { get; } = new CookieContainer();

        /// <summary>
        /// Set by account actions so that CfServicesHub.GetUserClaims starts a new client.
        /// </summary>
        public bool IsActionBeforeLogin { get; set; }

        /// <summary>
        /// Restores the cookies that CfServicesHub.WriteLoginCookieEncrypted saved for the server
        /// address, a "name=value; name2=value2" header.
        /// </summary>
        public CookieAwareWebClient()
        {
            var cookieFile = Path.Combine(Globals.DocumentDir, "loginCookie.txt");
            if (!File.Exists(cookieFile))
                return;

            RijndaelManaged RMCrypto = new RijndaelManaged();
            var key = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_");
            var vector = Encoding.UTF8.GetBytes("IV_PLACEHOLDER__");
            using (FileStream fs = File.OpenRead(cookieFile))
            using (CryptoStream cs = new CryptoStream(fs, RMCrypto.CreateDecryptor(key, vector), CryptoStreamMode.Read))
            using (StreamReader sr = new StreamReader(cs))
            {
                foreach (var cookie in sr.ReadToEnd().Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int equals = cookie.IndexOf('=');
                    CookieContainer.Add(new Uri(Globals.ServerAddress), new Cookie(cookie.Substring(0, equals), cookie.Substring(equals + 1), "/"));
                }
            }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request is HttpWebRequest httpRequest)
                httpRequest.CookieContainer = CookieContainer;
            return request;
        }
    }
}
