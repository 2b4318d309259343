using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FieldTech.Bll;
using Xunit;

namespace FieldTech.Tests.App
{
    [Collection("Globals")]
    public class CookieTests
    {
        [Fact]
        public void ANewClientCarriesTheSavedLoginCookie()
        {
            Globals.DocumentDir = Directory.CreateTempSubdirectory().FullName;
            // Written as CfServicesHub.WriteLoginCookieEncrypted writes it.
            using (var aes = Aes.Create())
            using (var cs = new CryptoStream(File.Create(Path.Combine(Globals.DocumentDir, "loginCookie.txt")),
                aes.CreateEncryptor(Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_"), Encoding.UTF8.GetBytes("IV_PLACEHOLDER__")), CryptoStreamMode.Write))
            using (var sw = new StreamWriter(cs))
                sw.Write("session=abc123; theme=dark");

            var client = new CookieAwareWebClient();

            Assert.Equal("session=abc123; theme=dark", client.CookieContainer.GetCookieHeader(new Uri(new Uri(Globals.ServerAddress), "/cfserviceshub/v1.0/Api/Settings")));
        }
    }
}
