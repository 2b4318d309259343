/*
 * Implements ISurveyRepository over a JSON survey held in a Stream. Each query delegates to one of
 * four private scanners: single match, full list, filtered list, or section. Each scanner seeks to
 * offset 0 and walks tokens with Newtonsoft's JsonTextReader, and ModelComparator matches elements
 * on ModelBase fields such as id, type or name. SaveAsset stamps InspectedDate and either inserts
 * or replaces the asset in a fully deserialized survey, which SaveSurveyFile writes through
 * IFileProvider. SurveyFileName must be assigned before any save, and every call moves the
 * position of the one shared stream.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MILEFEN.Survey.Services.DAL
{
    /// <summary>
    /// Reads the survey JSON by scanning one shared stream from the start on every query, so only
    /// the requested section or array element is deserialized. Writes go through the file provider
    /// under SurveyFileName, and the saved survey becomes the stream that later queries and saves read.
    /// </summary>
    public class SurveyRepositoryJson : ISurveyRepository, IDisposable
    {
        /// <summary>
        /// The stream every scanner reads. SaveSurveyFile replaces it with the freshly serialized
        /// survey, and Dispose sets it to null, so this instance is not usable after Dispose.
        /// </summary>
        private Stream SurveyStream;
        private ISurveyService SurveyService;
        private IFileProvider FileProvider;
        private ILogger logger;
        private ISurveyResourceManager SurveyResourceManager;

        /// <summary>
        /// Buffer size handed to each StreamReader the scanners create.
        /// </summary>
        private int StreamCacheSizeBytes = 4096;
        /// <summary>
        /// Not set by the constructor; SaveSurveyFile guards it with NullOrEmptyGuard, so SaveAsset
        /// fails until a caller assigns it.
        /// </summary>
        public string SurveyFileName;


        /// <summary>
        /// Each dependency passes NullGuard before being stored, and the stream is kept as given.
        /// Queries need it to be readable and seekable; otherwise they return null or an empty list
        /// instead of throwing.
        /// </summary>
        public SurveyRepositoryJson(Stream surveyStream, ISurveyService surveyService, IFileProvider fileProvider, ILogger logger, ISurveyResourceManager surveyResourceManager)
        {
            SurveyStream = surveyStream.NullGuard();
            SurveyService = surveyService.NullGuard();
            FileProvider = fileProvider.NullGuard();
            this.logger = logger.NullGuard();
            SurveyResourceManager = surveyResourceManager.NullGuard();
            logger.LogDebug("Created SurveyRepositoryJson Object");
        }
        /// <summary>
        /// Flushes the stream but does not close or dispose it, then drops the reference.
        /// </summary>
        public void Dispose()
        {
            if (SurveyStream != null)
                SurveyStream.Flush();
            SurveyStream = null;
            logger.LogDebug("Disposed SurveyRepositoryJson Object");
        }

        /// <summary>
        /// Get a single asset using the specified assetID
        /// </summary>
        /// <param name="AssetId"></param>
        /// <returns></returns>
        public Asset GetAsset(string AssetId)
        {
            AssetId.NullOrEmptyGuard();
            logger.LogDebug("loading asset " + AssetId);
            // A missing asset throws rather than returning null, and a non-GUID id throws from
            // Guid.Parse inside ModelComparator.
            return GetObjectByBaseValue<Asset>(SurveyNodesJson.Assets, "id", AssetId) ?? throw new KeyNotFoundException("Asset " + AssetId + " " + SurveyResourceManager.GetResource("errorNotFoundInSurvey"));
        }

        /// <summary>
        /// Get a new asset from the asset bank, using the asset type. Throws KeyNotFoundException if not found.
        /// </summary>
        /// <param name="AssetType"></param>
        /// <returns></returns>
        public Asset GetAssetFromBank(string AssetType)
        {
            logger.LogDebug("loading new asset from bank " + AssetType);
            AssetType.NullOrEmptyGuard();
            // Returns the first bank entry whose Type equals AssetType exactly, so "Boiler" does
            // not match an entry typed "boiler".
            return GetObjectByBaseValue<Asset>(SurveyNodesJson.AssetBank, "type", AssetType) ?? throw new KeyNotFoundException("AssetBank " + AssetType + " " + SurveyResourceManager.GetResource("errorNotFoundInSurvey"));
        }

        /// <summary>
        /// Get All Assets in the survey
        /// </summary>
        /// <returns></returns>
        public List<Asset> GetAssets()
        {
            logger.LogDebug("Get all assets");
            // GetObjectList returns an empty list, not null, when the stream cannot be read or the
            // Assets array is absent.
            return GetObjectList<Asset>(SurveyNodesJson.Assets) ?? throw new KeyNotFoundException("Assets " + SurveyResourceManager.GetResource("errorNotFoundInSurvey"));
        }

        public List<Asset> GetAssetsFromBank()
        {
            logger.LogDebug("Get all assets from bank");
            return GetObjectList<Asset>(SurveyNodesJson.AssetBank) ?? throw new KeyNotFoundException("Asset Bank " + SurveyResourceManager.GetResource("errorNotFoundInSurvey"));
        }


        /// <summary>
        /// Results follow the order of the questions array, not the order of QuestionIds. Each
        /// question is added at most once, even if its id is listed twice.
        /// </summary>
        public List<Question> GetQuestions(List<string> QuestionIds)
        {
            return GetObjectListByBaseValue<Question>(SurveyNodesJson.Questions, "id", QuestionIds);
        }

        /// <summary>
        /// Scans the stream twice: first for the workflow whose type matches, then for the
        /// questions it names. A missing workflow or null QuestionOrdinals leaves the id list
        /// empty, so the result is an empty list.
        /// </summary>
        public List<Question> GetQuestions(string WorkflowType)
        {
            logger.LogDebug("Get Questions for Workflow " + WorkflowType);
            List<string> workFlowQuestionIds = new List<string>();
            GetObjectByBaseValue<Workflow>(SurveyNodesJson.Workflows, "type", WorkflowType)?.QuestionOrdinals?.ForEach(o =>
            {
                // Guid.ToString gives lowercase hyphenated text, the same form the list
                // ModelComparator compares against.
                workFlowQuestionIds.Add(o.QuestionId.ToString());
            });
            return GetObjectListByBaseValue<Question>(SurveyNodesJson.Questions, "id", workFlowQuestionIds);
        }

        public SpecialInstructions GetSpecialInstructions()
        {
            logger.LogDebug("Get Special Instructions");
            // Returns null when no top-level object of that name exists.
            return GetSection<SpecialInstructions>(SurveyNodesJson.SpecialInstructions);
        }

        public List<Property> GetSurveyProperties()
        {
            logger.LogInformation("Get list of Survey Properties");
            var details = GetSection<SurveyDetails>(SurveyNodesJson.Details);
            // A missing details section, or one with null Properties, yields an empty list rather
            // than null.
            return details?.Properties ?? new List<Property>();
        }

        public Workflow GetWorkflow(string AssetType)
        {
            logger.LogDebug("Get Workflow for AssetType " + AssetType);
            AssetType.NullOrEmptyGuard();
            // Unlike GetAsset, a workflow type that is not found returns null instead of throwing.
            return GetObjectByBaseValue<Workflow>(SurveyNodesJson.Workflows, "type", AssetType);
        }

        /// <summary>
        /// Chooses insert or update from the Id. For example, Id null or Guid.Empty gets a new Guid
        /// and is appended, while any other Id replaces the stored asset with that Id. Both paths
        /// stamp InspectedDate in UTC and rewrite the whole survey file.
        /// </summary>
        public void SaveAsset(Asset asset)
        {
            asset.NullGuard();
            logger.LogDebug("Begin SaveAsset " + asset?.Id);
            if (asset.Id == null || asset.Id == Guid.Empty)
            {
                asset.Id = Guid.NewGuid();
                asset.InspectedDate = DateTime.UtcNow;
                InsertAsset(asset);
                return;
            }
            asset.InspectedDate = DateTime.UtcNow;
            UpdateAsset(asset);
        }

        private void InsertAsset(Asset asset)
        {
            logger.LogDebug("Begin AddAsset " + asset?.Id);
            // Deserializes the whole survey at the root of the stream and appends to its Assets.
            var survey = SurveyService.DeserializeFromStream(SurveyStream);
            survey.Assets.Add(asset);
            SaveSurveyFile(survey);
        }

        private void UpdateAsset(Asset asset)
        {
            logger.LogDebug("Begin UpdateAsset " + asset?.Id);
            var survey = SurveyService.DeserializeFromStream(SurveyStream);
            // Matches on Id. The replacement is appended, so an updated asset moves to the end of
            // Assets. When no asset has that Id, nothing is added, but the survey is still saved.
            var existing = survey.Assets.FirstOrDefault(a => a.Id == asset.Id);
            if (existing != null)
            {
                survey.Assets.Remove(existing);
                survey.Assets.Add(asset);
            }
            SaveSurveyFile(survey);
        }

        /// <summary>
        /// Serializes the whole survey and saves it through FileProvider. Only after SaveFile
        /// returns does that stream become SurveyStream, so a failing save leaves the previous
        /// stream in place for later queries.
        /// </summary>
        public void SaveSurveyFile(Common.Models.Survey survey)
        {
            survey.NullGuard();
            SurveyFileName.NullOrEmptyGuard();
            logger.LogDebug("Begin SaveSurvey " + survey?.Id);
            var ms = SurveyService.SerializeToStream(survey);
            FileProvider.SaveFile(ms, SurveyFileName);
            SurveyStream = ms;
        }

        /// <summary>
        /// Returns the first element of the named top-level array for which ModelComparator is
        /// true. The scan stops at the end of that array, and the method returns default(T) when
        /// the array is absent or has no match.
        /// </summary>
        private T GetObjectByBaseValue<T>(string parentName, string field, string value)
        {
            parentName.NullOrEmptyGuard();
            if (SurveyStream.CanRead && SurveyStream.CanSeek)
            {
                SurveyStream.Seek(0, SeekOrigin.Begin); // get to begining of file
                // leaveOpen is true, so disposing the reader does not close the shared
                // SurveyStream that later queries reuse.
                using (StreamReader sr = new StreamReader(SurveyStream, Encoding.UTF8, true, StreamCacheSizeBytes, true))
                {
                    using (JsonTextReader jtr = new JsonTextReader(sr))
                    {
                        var serializer = new JsonSerializer();
                        while (jtr.Read())
                        {
                            // Path equals the bare name only for a property of the root object.
                            // For example, {"assets":[...]} gives Path "assets", while the same
                            // array nested under "survey" would give "survey.assets" and be
                            // skipped.
                            if (jtr.TokenType == JsonToken.StartArray && jtr.Path == parentName)
                            {
                                while (jtr.Read())
                                {
                                    if (jtr.TokenType == JsonToken.EndArray)
                                        break;
                                    // Deserialize consumes the whole element, including any arrays
                                    // inside it, and leaves the reader on its EndObject. The next
                                    // EndArray seen is therefore the parent array's.
                                    if (jtr.TokenType == JsonToken.StartObject)
                                    {
                                        var source = serializer.Deserialize<T>(jtr);
                                        if (source != null)
                                        {
                                            if (ModelComparator(source as ModelBase, field, value))
                                                return source;
                                        }
                                    }
                                }
                                // Only the first array with that name is scanned; the outer loop
                                // is left as soon as it ends.
                                break;
                            }
                        }
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Field names are compared case-insensitively, while values must match exactly. "id" uses
        /// Guid.Parse and "isactive" uses Convert.ToBoolean, so "true" and "True" both match;
        /// "createdate" uses Convert.ToDateTime with the current culture. An unknown field logs a
        /// warning and never matches.
        /// </summary>
        private bool ModelComparator(ModelBase subject, string field, string value)
        {
            switch (field?.ToLower())
            {
                case "id":
                    var val = Guid.Parse(value);
                    // A subject with no Id never matches, whatever the value.
                    return subject.Id.HasValue && subject.Id.Value == val;
                case "name":
                    return subject.Name == value;
                case "type":
                    return subject.Type == value;
                case "isactive":
                    var isAct = Convert.ToBoolean(value);
                    return subject.IsActive == isAct;
                case "createdate":
                    var dt = Convert.ToDateTime(value);
                    return subject.CreateDate == dt;
            }
            logger.LogWarning("ModelComparator Field " + field + " not found");
            return false;
        }
        /// <summary>
        /// Only id, name and type are supported here. Ids are compared as text, so an uppercase
        /// GUID in values does not match the lowercase form of Guid.ToString.
        /// </summary>
        private bool ModelComparator(ModelBase subject, string field, List<string> values)
        {
            switch (field?.ToLower())
            {
                case "id":
                    // A null Id turns into an empty string, which matches only if values contains
                    // "".
                    return values.Contains(subject?.Id.ToString());
                case "name":
                    return values.Contains(subject.Name);
                case "type":
                    return values.Contains(subject.Type);
            }
            logger.LogWarning("ModelComparator (list) Field " + field + " not found");
            return false;
        }

        /// <summary>
        /// Gets a list of objects, if the json contains the parent name in the first level.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parentName"></param>
        /// <returns></returns>
        private List<T> GetObjectList<T>(string parentName)
        {
            // Adds every object element of the named top-level array in document order, without
            // any filtering.
            parentName.NullOrEmptyGuard();
            var lst = new List<T>();
            if (SurveyStream.CanRead && SurveyStream.CanSeek)
            {
                SurveyStream.Seek(0, SeekOrigin.Begin); // get to begining of file
                using (StreamReader sr = new StreamReader(SurveyStream, Encoding.UTF8, true, StreamCacheSizeBytes, true))
                {
                    using (JsonTextReader jtr = new JsonTextReader(sr))
                    {
                        var serializer = new JsonSerializer();
                        while (jtr.Read())
                        {
                            if (jtr.TokenType == JsonToken.StartArray && jtr.Path == parentName)
                            {
                                while (jtr.Read())
                                {
                                    if (jtr.TokenType == JsonToken.EndArray)
                                        break;
                                    if (jtr.TokenType == JsonToken.StartObject)
                                    {
                                        var item = serializer.Deserialize<T>(jtr);
                                        lst.Add(item);
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// Same scan as GetObjectByBaseValue, but it collects every element matched against the
        /// list instead of stopping at the first.
        /// </summary>
        private List<T> GetObjectListByBaseValue<T>(string parentName, string baseFieldName, List<string> values)
        {
            parentName.NullOrEmptyGuard();
            var lst = new List<T>();
            if (SurveyStream.CanRead && SurveyStream.CanSeek)
            {
                SurveyStream.Seek(0, SeekOrigin.Begin); // get to begining of file
                using (StreamReader sr = new StreamReader(SurveyStream, Encoding.UTF8, true, StreamCacheSizeBytes, true))
                {
                    using (JsonTextReader jtr = new JsonTextReader(sr))
                    {
                        var serializer = new JsonSerializer();
                        while (jtr.Read())
                        {
                            if (jtr.TokenType == JsonToken.StartArray && jtr.Path == parentName)
                            {
                                while (jtr.Read())
                                {
                                    if (jtr.TokenType == JsonToken.EndArray)
                                        break;
                                    if (jtr.TokenType == JsonToken.StartObject)
                                    {
                                        var source = serializer.Deserialize<T>(jtr);
                                        if (source != null)
                                        {
                                            if (ModelComparator(source as ModelBase, baseFieldName, values))
                                                lst.Add(source);
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// Returns the first object whose Path equals sectionName, which means a property of the
        /// root object. The root object's own Path is empty and never matches. Returns default(T)
        /// when the section is absent or the stream cannot be read and sought.
        /// </summary>
        private T GetSection<T>(string sectionName)
        {
            sectionName.NullOrEmptyGuard();
            if (SurveyStream.CanRead && SurveyStream.CanSeek)
            {
                SurveyStream.Seek(0, SeekOrigin.Begin); // get to begining of file
                using (StreamReader sr = new StreamReader(SurveyStream, Encoding.UTF8, true, StreamCacheSizeBytes, true))
                {
                    using (JsonTextReader jtr = new JsonTextReader(sr))
                    {
                        var serializer = new JsonSerializer();
                        while (jtr.Read())
                        {
                            if (jtr.TokenType == JsonToken.StartObject && jtr.Path == sectionName)
                            {
                                return serializer.Deserialize<T>(jtr);
                            }
                        }
                    }
                }
            }
            return default(T);
        }
    }
}
