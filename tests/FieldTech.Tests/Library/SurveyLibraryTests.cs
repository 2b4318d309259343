/*
 * Exercises the survey library directly, without the app. The constructor saves a bundled survey
 * JSON to a fresh user folder, reads it back as a stream, builds the repository, validation,
 * workflow and manager services around it, and loads the survey. The tests then list assets, walk
 * each asset's questions to the end and check the status saved, run single validation rules, store
 * images and signatures as resources, and save statuses and the submission time back to the file.
 * xUnit builds the class once per test, so each test gets its own random email and its own copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Language;
using MILEFEN.Survey.Services;
using MILEFEN.Survey.Services.DAL;
using Xunit;

namespace FieldTech.Tests.Library
{
    /// <summary>
    /// The survey classes joined as WoDetPage joins them, over Data/survey_WO1001.json saved to a
    /// fresh user folder.
    /// </summary>
    public class SurveyLibraryTests
    {
        const string WorkOrder = "WO1001";
        /// <summary>
        /// These are the ids of the two assets in the bundled survey; Guid.Parse turns them back
        /// into ids to find the assets after a reload.
        /// </summary>
        const string Extinguisher = "a55e0000-0000-0000-0000-000000000001";
        const string ExitSign = "a55e0000-0000-0000-0000-000000000002";

        readonly MobileFileProvider mobileFile;
        readonly SurveyService surveyService;
        readonly SurveyRepositoryJson surveyRepository;
        readonly ResourceRepository resourceRepository;
        readonly SurveyManagerService surveyManagerService;
        readonly MILEFEN.Survey.Common.Models.Survey survey;

        public SurveyLibraryTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "fieldtech-tests"));
            mobileFile = new MobileFileProvider(Guid.NewGuid() + "@example.com");
            surveyService = new SurveyService(mobileFile);
            // The survey is deserialized and saved first, so that it can be read back through the
            // provider by file name.
            surveyService.SaveToFile(surveyService.DeserializeFromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "survey_WO1001.json"))));

            // The file name is CommonStatic's prefix, then the work order, then the postfix.
            var stream = mobileFile.ReadFile($"{CommonStatic.SurveyFileNamePrefix}{WorkOrder}{CommonStatic.SurveyFileNamePostfix}");
            ILogger logger = NullLogger.Instance;
            var resourceManager = new SurveyResourceManager("en-US");
            var validationService = new ValidationService(new ValidatorContext(resourceManager));
            surveyRepository = new SurveyRepositoryJson(stream, surveyService, mobileFile, logger, resourceManager);
            var workflowService = new WorkFlowService(logger, validationService, surveyRepository);
            resourceRepository = new ResourceRepository(mobileFile);
            surveyManagerService = new SurveyManagerService(logger, surveyService, workflowService, surveyRepository, resourceRepository, validationService);
            survey = surveyService.DeserializeFromStream(stream);
            surveyManagerService.Load(survey);
        }

        [Fact]
        public void LoadListsAssetsAssetBankAndSpecialInstructions()
        {
            Assert.Equal(new[] { "Extinguisher 1", "Exit sign 1" }, surveyManagerService.GetAssetList().Select(a => a.Name));
            // Only one new-asset choice is offered, the extinguisher, although the survey also
            // holds an exit sign.
            Assert.Equal("extinguisher", surveyManagerService.GetNewAssetChoices().Single().Value);
            Assert.Equal(2, surveyRepository.GetAssets().Count);
            Assert.Equal("Ask for the key at the front desk.", surveyManagerService.GetSpecialInstructions().Verbiage);
        }

        /// <summary>
        /// Each case gives the asset, the pressure answer, the question names expected in order,
        /// and the status expected at the end (null for none). For example, a pressure of "2" stops
        /// after "pressure" and leaves no status.
        /// </summary>
        [Theory]
        [InlineData(Extinguisher, "150", "intro,pressure,tagged", "removed")] // ordinals, then the tagged=false transition
        [InlineData(ExitSign, "150", "photos", "complete")] // a workflow without transitions ends after its last ordinal
        [InlineData(Extinguisher, "0", "intro,pressure", "servicerequired")] // the status set is the status saved
        [InlineData(Extinguisher, "1", "intro,pressure", "serviceauthorizationrequired")]
        [InlineData(Extinguisher, "2", "intro,pressure", null)] // incomplete: back to not started
        public void WalkQuestionsToEndMarkerSetsStatusAndSavesSurvey(string assetId, string pressure, string path, string status)
        {
            // The answers are keyed by property name; "tagged" is "false" in every case, while the
            // pressure varies.
            var answers = new Dictionary<string, string> { { "pressure", pressure }, { "tagged", "false" } };
            var visited = new List<string>();
            // StartInspection returns the first question and NextQuestion returns null at the end
            // marker, which ends the loop.
            for (var question = surveyManagerService.StartInspection(assetId); question != null; question = surveyManagerService.NextQuestion())
            {
                visited.Add(question.Name);
                // The ?? "" avoids passing a null key, on which Dictionary.TryGetValue throws
                // ArgumentNullException; questions with no matching answer are passed unanswered.
                if (answers.TryGetValue(question.PropertyName ?? "", out var answer))
                    surveyManagerService.UpdateCurrentProperty(answer);
                // An empty message means the step is valid, and every step must be valid.
                Assert.Equal("", surveyManagerService.Validate());
            }

            Assert.Equal(path, string.Join(",", visited));
            // The status is read from the survey reloaded from its file, so it shows what was
            // saved.
            Assert.Equal(status, surveyService.ReloadSurvey(survey).Assets.Single(a => a.Id == Guid.Parse(assetId)).Status);
        }

        [Theory]
        [InlineData("String", "notnullorempty", null, "", "x")]
        [InlineData("Int", "Between", "1;5", "5", "3")]
        [InlineData("Double", "lessthan", "10.5", "11", "3.25")]
        [InlineData("Double", "Between", "1;5", "5", "3")]
        [InlineData("Float", "greaterthanorequalto", "2", "1.5", "2")]
        [InlineData("Float", "isfloat", "", "x", "2")]
        [InlineData("Boolean", "equal", "true", "false", "true")]
        [InlineData("datetime", "greaterthan", "2024-01-01", "2023-06-01", "2024-06-01")]
        public void ValidatorFailsAndPasses(string type, string validationOperator, string ruleValue, string failing, string passing)
        {
            var validationService = new ValidationService(new ValidatorContext(new SurveyResourceManager("en-US")));
            var validation = new Validation { Type = type, Operator = validationOperator, Value = ruleValue };

            // Any non-empty message counts as a failure.
            Assert.NotEqual("", validationService.Validate(new Property { Name = "answer", Value = failing }, validation));
            Assert.Equal("", validationService.Validate(new Property { Name = "answer", Value = passing }, validation));
        }

        [Fact]
        public void DateOutsideBetweenNamesBothBounds()
        {
            var validationService = new ValidationService(new ValidatorContext(new SurveyResourceManager("en-US")));
            var validation = new Validation { Type = "datetime", Operator = "between", Value = "2024-01-01;2024-12-31" };

            var message = validationService.Validate(new Property { Name = "answer", Value = "2025-02-01" }, validation);
            Assert.Contains("must be between", message);
            // The expected bound is formatted with DateTime.ToString in the current culture, the
            // same way the message is expected to show it.
            Assert.Contains(new DateTime(2024, 12, 31).ToString(), message);
        }

        [Fact]
        public void SaveAndReadBackImageAndSignature()
        {
            // StartInspection makes the exit sign's first question the current property, which the
            // image value is saved to.
            surveyManagerService.StartInspection(ExitSign);
            // Any bytes will do; the test checks only that they come back unchanged.
            var image = new byte[] { 0xFF, 0xD8, 1, 2, 3 };
            var imageId = surveyManagerService.SaveImageAsValue(ResourceType.jpg, image);
            Assert.Equal(image, surveyManagerService.GetResource(imageId));
            // The current property's resource values must hold exactly the id that
            // SaveImageAsValue returned.
            Assert.Equal(imageId, surveyManagerService.GetCurrentPropertyResourceValues().Single().Id.ToString());

            var signature = new byte[] { 0x89, 0x50, 0x4E, 0x47 };
            surveyManagerService.SaveSignature(signature, "signature.png");
            surveyManagerService.SaveSignatureName("Jo Tech");
            // The signature is found through the id kept in the survey details under the reserved
            // property; GetResource returns object, hence the cast.
            Assert.Equal(signature, (byte[])resourceRepository.GetResource(survey.Details.Properties.Value(SurveyReservedPropertyNames.SignatureId)));
            Assert.Equal("Jo Tech", survey.Details.Properties.Value(SurveyReservedPropertyNames.SignatureName));
        }

        [Fact]
        public void SaveReloadAndFindSurveyByWorkOrder()
        {
            // SurveyFileName is set from the manager's SurveyFile before any status update, so the
            // repository and the manager name the same file.
            surveyRepository.SurveyFileName = Path.GetFileName(surveyManagerService.SurveyFile);
            surveyManagerService.StartInspection(Extinguisher);
            Assert.True(surveyManagerService.UpdateStatus(AssetStatus.complete.ToString()));
            surveyManagerService.StartInspection(ExitSign);
            Assert.True(surveyManagerService.UpdateStatus(AssetStatus.removed.ToString()));
            var saved = surveyService.ReloadSurvey(survey).Assets;
            Assert.Equal("complete", saved.Single(a => a.Id == Guid.Parse(Extinguisher)).Status); // the second save keeps the first
            Assert.Equal("removed", saved.Single(a => a.Id == Guid.Parse(ExitSign)).Status);

            // SetSubmitOn must record the submission time in the file, since the reload has to
            // carry the same SubmittedOn.
            surveyManagerService.SetSubmitOn();
            Assert.True(File.Exists(surveyService.SurveyFullFileNameFromWorkOrder(WorkOrder)));
            Assert.Equal(survey.SubmittedOn, surveyService.ReloadSurvey(survey).SubmittedOn);
        }
    }
}
