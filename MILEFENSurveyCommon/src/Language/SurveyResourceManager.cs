using MILEFEN.Survey.Common.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace MILEFEN.Survey.Language
{
    /// <summary>
    /// Texts by key for one culture, read from the embedded {cultureName}.json beside this class.
    /// A key that is not there gives null.
    /// </summary>
    public class SurveyResourceManager : ISurveyResourceManager
    {
        private readonly Dictionary<string, string> resources;

        public SurveyResourceManager(string cultureName)
        {
            using (var stream = typeof(SurveyResourceManager).Assembly.GetManifestResourceStream($"MILEFEN.Survey.Language.{cultureName}.json"))
            using (var reader = new StreamReader(stream))
            {
                resources = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
            }
        }

        public string GetResource(string value)
        {
            return resources.TryGetValue(value, out string text) ? text : null;
        }
    }
}
