/*
 * Converts surveys to and from camel-case JSON and stores or reloads them through the injected
 * file provider, under a name built from the survey's work-order number. Saving serializes to a
 * UTF-8 memory stream and hands it to the provider; reloading reads the provider's stream back
 * through DeserializeFromStream. Each method logs through the injected logger, a no-op logger when
 * none is given.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MILEFEN.Survey.Services
{
    public class SurveyService : ISurveyService
    {
        private IFileProvider fileProvider;
        private ILogger logger;
        public SurveyService(IFileProvider fileProvider) : this(NullLogger.Instance, fileProvider) { }
        public SurveyService(ILogger logger, IFileProvider fileProvider)
        {
            this.fileProvider = fileProvider.NullGuard();
            this.logger = logger.NullGuard();
            // JsonConvert.DefaultSettings is process-wide, so constructing a service changes the
            // settings for every JsonConvert call that passes no explicit settings, and each new
            // instance replaces them; DefaultValueHandling.Ignore leaves out properties holding
            // their type's default, such as null, 0 or false, when writing.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                DefaultValueHandling = DefaultValueHandling.Ignore
            };
        }
        public Stream SerializeToStream(Common.Models.Survey survey)
        {
            logger.LogInformation($"SerializeToStream Survey: {survey.Id}");
            var json = JsonConvert.SerializeObject(survey);
            // The stream starts at position 0 and is not disposed here; whoever receives it owns
            // it.
            return new MemoryStream(Encoding.UTF8.GetBytes(json));
        }
        public string SerializeToJson(Common.Models.Survey survey)
        {
            logger.LogInformation($"SerializeToJson Survey: {survey.Id}");
            return JsonConvert.SerializeObject(survey);
        }
        public Common.Models.Survey DeserializeFromStream(Stream stream)
        {
            // Resetting Position needs a seekable stream and lets a stream that was just written
            // be read again from its start.
            stream.Position = 0;
            // The reader is never disposed, so the underlying stream stays open for the caller.
            StreamReader reader = new StreamReader(stream);
            string json = reader.ReadToEnd();
            Common.Models.Survey survey = JsonConvert.DeserializeObject<Common.Models.Survey>(json);
            logger.LogInformation($"DeserializeFromStream To Survey: {survey.Id}");
            return survey;
        }
        public Common.Models.Survey DeserializeFromJson(string surveyJson)
        {
            Common.Models.Survey survey = JsonConvert.DeserializeObject<Common.Models.Survey>(surveyJson);
            logger.LogInformation($"DeserializeFromJson To Survey: {survey.Id}");
            return survey;
        }
        public List<Common.Models.Survey> DeserializeListFromJson(string json)
        {
            List<Common.Models.Survey> surveys = JsonConvert.DeserializeObject<List<Common.Models.Survey>>(json);
            logger.LogInformation($"DeserializeFromJson To Survey List");
            return surveys;
        }
        public void SaveToFile(Common.Models.Survey survey, string fileName)
        {
            logger.LogInformation($"SaveToFile Survey: {survey.Id} File: {fileName}");
            WriteSurveyToFile(SerializeToStream(survey), fileName);
        }
        public void SaveToFile(Common.Models.Survey survey)
        {
            SaveToFile(survey, SurveyFileNameFromWorkOrder(survey.Details.WorkOrderNumber));
        }

        public Common.Models.Survey ReloadSurvey(Common.Models.Survey survey)
        {
            // Returns a new instance read from the stored file; the survey passed in is used only
            // for its work-order number and is not changed.
            return DeserializeFromStream(fileProvider.ReadFile(SurveyFileNameFromWorkOrder(survey.Details.WorkOrderNumber)));
        }
        private string SurveyFileNameFromWorkOrder(string workOrderNumber)
        {
            // For work order "123" the name is the prefix, then 123, then the postfix, with
            // nothing added between them.
            return CommonStatic.SurveyFileNamePrefix + workOrderNumber + CommonStatic.SurveyFileNamePostfix;
        }

        public string SurveyFullFileNameFromWorkOrder(string workOrderNumber)
        {
            // Path.Combine joins the storage path with the same name that SaveToFile passes to the
            // provider.
            return Path.Combine(fileProvider.StoragePath, SurveyFileNameFromWorkOrder(workOrderNumber));
        }

        private void WriteSurveyToFile(Stream stream, string fileName)
        {
            this.fileProvider.SaveFile(stream, fileName);
        }
    }
}
