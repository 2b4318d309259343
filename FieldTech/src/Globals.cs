using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace FieldTech
{
    /// <summary>
    /// Values shared by the whole app: its data folder, its server and the signed-in account.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// The app's private folder: login files, claims, images and the sqlite database.
        /// </summary>
        public static string DocumentDir { get; set; } = FileSystem.AppDataDirectory;

        /// <summary>
        /// Base address of the services hub, read once at start from FIELDTECH_SERVER.
        /// </summary>
        public static string ServerAddress = Environment.GetEnvironmentVariable("FIELDTECH_SERVER") ?? "https://www.evralia.com";

        public static Dictionary<string, string> AccountBucket = new Dictionary<string, string>();

        public static Dictionary<string, string> UserClaims = new Dictionary<string, string>();

        public const string CanUseSurveyClaimKey = "canusesurvey";
    }
}
