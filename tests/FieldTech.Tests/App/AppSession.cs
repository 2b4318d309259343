using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FieldTech.Dal;
using FieldTech.Server;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FieldTech.Tests.App
{
    /// <summary>
    /// One job test's phone: a fresh data folder, the device inputs, and the server stand-in put back to its seed data;
    /// the server is started once in-process on 127.0.0.1 for the whole run (the app's sync queue keeps the address
    /// and the session it first saw).
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public const string Email = "pat.tech@example.com";
        public const string Password = "FieldTech1!";
        public const string Here = "41.8781,-87.6298";

        public static readonly WebApplication Server = CfServicesHubServer.Start();
        public static string ServerUrl => Server.Urls.First();

        public readonly string DataDir = Directory.CreateTempSubdirectory("fieldtech").FullName;
        public readonly StringWriter Log = new StringWriter();
        public Phone Phone { get; private set; }

        public AppSession(string location = Here)
        {
            Environment.SetEnvironmentVariable("FIELDTECH_DATA", DataDir);
            Environment.SetEnvironmentVariable("FIELDTECH_LOCATION", location);
            Environment.SetEnvironmentVariable("FIELDTECH_OFFLINE", null);
            Environment.SetEnvironmentVariable("FIELDTECH_CAMERA", null);
            Environment.SetEnvironmentVariable("FIELDTECH_GALLERY", null);
            Environment.SetEnvironmentVariable("FIELDTECH_SCAN", null);
            Environment.SetEnvironmentVariable("FIELDTECH_SERVER", ServerUrl);
            CfServicesHubServer.Reset();
            Globals.ServerAddress = ServerUrl;
            Globals.DocumentDir = DataDir;
            Globals.AccountBucket.Clear();
            Globals.UserClaims.Clear();
            // A new process has no Newtonsoft defaults until the app's SurveyService sets its camelCase ones.
            JsonConvert.DefaultSettings = null;
            Phone.Log = Log;
            Console.SetOut(Log);
        }

        /// <summary>Starts the app as Android does: the launcher activity's OnCreate.</summary>
        public Phone Start() => Phone = Phone.Start(typeof(FieldTech.App).Assembly);

        /// <summary>Starts the app and signs in through AuthSelectPage and AuthSignInPage.</summary>
        public Phone SignIn(string email = Email, string password = Password)
        {
            Start();
            Phone.Tap("Log In");
            Phone.Type("Email address", email);
            Phone.Type("Password", password);
            Phone.Tap("SignInButton");
            return Phone;
        }

        public string Screen => Phone.Show();

        /// <summary>
        /// Ends the app as its process ends: the sync queue (one for the whole run, started by the first sign-in)
        /// sends what this session queued, then takes no more rows until the next sign-in sets the account again.
        /// </summary>
        public void Dispose()
        {
            if (Globals.AccountBucket.ContainsKey("emailAddress"))
                for (var clock = Stopwatch.StartNew(); new WorkOrderDataStore().HaveAnythingInSyncLog() && clock.Elapsed < TimeSpan.FromSeconds(20); Thread.Sleep(100)) { }
            Globals.AccountBucket.Clear();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
