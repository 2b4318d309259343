/*
 * Runs one inspection session over a loaded survey, one asset at a time. Each step asks the
 * workflow service for a transition from the current question. The result is either a terminal
 * constant or the id of the next question, whose answer is stored in a property of the current
 * asset. Session state lives in the current survey, asset, question and property, a snapshot of
 * that property's value and a stack of visited questions. Load must come first, then
 * StartInspection or StartInspectionNewAsset, before navigation, validation or image calls. Images
 * and signatures are stored through the resource repository, and their ids are joined into
 * property values.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

using System;
using System.Collections.Generic;
using System.Linq;

namespace MILEFEN.Survey.Services
{
    using MILEFEN.Survey.Common;
    using MILEFEN.Survey.Common.Extensions;
    using MILEFEN.Survey.Common.Models;

    /// <summary>
    /// Keeps all session state in instance fields, so one instance serves one survey and one open
    /// asset at a time.
    /// </summary>
    public class SurveyManagerService : ISurveyManagerService
    {
        public Asset CurrentAsset { get; private set; }

        public Question CurrentQuestion { get; private set; }

        public Property CurrentProperty { get; private set; }

        /// <summary>
        /// True when no question has been pushed, which means PreviousQuestion would leave the
        /// asset and return null rather than pop a question.
        /// </summary>
        public bool IsPreviousAssetList { get => !questionHistory.Any(); }

        public string WorkOrderNumber => CurrentSurvey?.Details?.WorkOrderNumber ?? string.Empty;

        /// <summary>
        /// With no survey or work order loaded, an empty work order number is passed to build the
        /// file name.
        /// </summary>
        public string SurveyFile => SurveyService.SurveyFullFileNameFromWorkOrder(CurrentSurvey?.Details?.WorkOrderNumber ?? string.Empty);

        /// <summary>
        /// Reads CurrentSurvey without a null check, so it needs a loaded survey and gives
        /// DateTime.MinValue until SetSubmitOn has run.
        /// </summary>
        public DateTime SubmittedOn => !CurrentSurvey.SubmittedOn.HasValue ? DateTime.MinValue : CurrentSurvey.SubmittedOn.Value;
        /// <summary>
        /// Converts the stored UTC time to local time and formats it with the culture's general
        /// short date and time pattern, "g"; gives an empty string when not submitted.
        /// </summary>
        public string SubmittedOnFormatted => !CurrentSurvey.SubmittedOn.HasValue ? string.Empty : CurrentSurvey.SubmittedOn.Value.ToLocalTime().ToString("g");

        #region Private Declarations

        /// <summary>
        /// Set by Load and replaced by the reloaded survey when PreviousQuestion leaves an asset.
        /// </summary>
        private Survey CurrentSurvey;

        /// <summary>
        /// Holds the non-silent questions answered for the current asset, most recent on top; it is
        /// emptied whenever the asset scope is cleared or a question carries
        /// clearhistoryontransition.
        /// </summary>
        private Stack<Question> questionHistory;
        /// <summary>
        /// The current property's value as it was when its question was loaded; PreviousQuestion
        /// writes it back to undo an answer that was not confirmed.
        /// </summary>
        private string OriginalPropertyValue;

        #endregion Private Declarations

        #region Service Injections

        private ILogger Logger;
        private ISurveyService SurveyService;
        private IWorkFlowService WorkFlowService;
        private DAL.ISurveyRepository SurveyRepository;
        private IValidationService ValidationService;
        private DAL.IResourceRepository ResourceRepository;

        #endregion Service Injections

        /// <summary>
        /// Each dependency passes through NullGuard before it is stored; the history stack is
        /// created here and only cleared later, never replaced.
        /// </summary>
        public SurveyManagerService(ILogger logger, ISurveyService surveyService, IWorkFlowService workFlowService, DAL.ISurveyRepository surveyRepository, DAL.IResourceRepository resourceRepository, IValidationService validationService)
        {
            Logger = logger.NullGuard();
            SurveyService = surveyService.NullGuard();
            WorkFlowService = workFlowService.NullGuard();
            SurveyRepository = surveyRepository.NullGuard();
            ValidationService = validationService.NullGuard();
            ResourceRepository = resourceRepository.NullGuard();
            questionHistory = new Stack<Question>();
        }

        /// <summary>
        /// The asset bank holds the template assets that new assets are cloned from, keyed by Type.
        /// </summary>
        public List<Asset> GetAssetBank()
        {
            return CurrentSurvey.AssetBank;
        }

        /// <summary>
        /// These are the surveyed asset instances, including ones added by NewAsset.
        /// </summary>
        public List<Asset> GetAssetList()
        {
            return CurrentSurvey.Assets;
        }

        /// <summary>
        /// Collects the images captured during the inspection by tracing, for each asset, its
        /// workflow's image-type questions, the property each one fills and the resource ids stored
        /// in that property's value.
        /// </summary>
        public List<ImageFileInfo> GetAddedImages()
        {
            List<ImageFileInfo> images = new List<ImageFileInfo>();
            // Customer signatures count as images here, so signature resources appear in the
            // result as well.
            List<string> imageQuestionTypes = new List<string> { QuestionType.image.ToString(), QuestionType.singleimage.ToString(), QuestionType.multiimage.ToString(), QuestionType.customersignature.ToString() };

            foreach (var asset in CurrentSurvey.Assets)
            {
                // The workflow is matched to the asset by type without regard to case; its
                // question ordinals give the set of question ids that apply to this asset.
                var workflow = CurrentSurvey.Workflows.FirstOrDefault(w => string.Equals(w.Type, asset.Type, StringComparison.InvariantCultureIgnoreCase));
                var questionIds = workflow?.QuestionOrdinals?.Select(s => s.QuestionId).ToList();
                var imagequestions = CurrentSurvey.Questions.Where(q => questionIds.Contains(q.Id ?? Guid.Empty) && imageQuestionTypes.Contains(q.Type));

                foreach (var question in imagequestions)
                {
                    var property = asset.Properties.FirstOrDefault(p => p.Name == question.PropertyName);
                    // A property with a blank value has no images and is skipped.
                    if (!string.IsNullOrWhiteSpace(property?.Value))
                    {
                        // The value is a separator-joined list of resource ids, for example "id1"
                        // and "id2" joined into one string, and each id is looked up on its own.
                        foreach (var resourceId in property.Value.Split(CommonStatic.ValidatorMultiValueSeparator).ToList())
                        {
                            var resource = CurrentSurvey?.Resources.FirstOrDefault(r => r.Id.ToString().ToLower() == resourceId.ToLower());
                            // Only resources created after the asset itself are returned; for an
                            // asset created at 10:00, an image stored at 10:05 is kept and one
                            // dated 09:59 is left out.
                            if (resource != null && resource.CreateDate > asset.CreateDate)
                            {
                                images.Add(new ImageFileInfo
                                {
                                    Id = resource.Id.ToString(),
                                    FileName = $"{ResourceRepository.ResourceName(resourceId)}.{resource.Type}",
                                    FullFileName = ResourceRepository.ResourceFileLocation(resourceId),
                                    FilePath = ResourceRepository.StoragePath,
                                    PropertyName = property?.Name,
                                    Type = resource.Type,
                                    CreateDate = resource.CreateDate,
                                    AssetId = asset.Id.ToString(),
                                    AssetType = asset.Type
                                });
                            }
                        }
                    }
                }
            }
            return images;
        }

        /// <summary>
        /// Returns bytes only for ids registered in the survey's resource list, matched without
        /// regard to case; an unknown id gives null without reaching the repository.
        /// </summary>
        public byte[] GetResource(string ResourceId)
        {
            var resource = CurrentSurvey.Resources.FirstOrDefault(o => o.Id.ToString().ToLower() == ResourceId.ToLower());
            if (resource != null)
            {
                return ResourceRepository.GetResourceAsBytes(ResourceId);
            }
            return null;
        }

        public SpecialInstructions GetSpecialInstructions()
        {
            return CurrentSurvey.SpecialInstructions;
        }

        public Asset NewAsset(string AssetType)
        {
            return NewAsset(AssetType, false);
        }

        /// <summary>
        /// Clones the first bank template whose Type matches exactly, including case, and appends
        /// the clone to the survey's assets; returns null when no template has that type.
        /// </summary>
        private Asset NewAsset(string AssetType, bool SaveAsset)
        {
            var assetBankAsset = CurrentSurvey.AssetBank.FirstOrDefault(a => a.Type == AssetType);
            if (assetBankAsset == null)
            {
                return null;
            }
            var newAsset = assetBankAsset.Clone();
            // The clone gets a fresh Id and a UTC CreateDate; that date later serves as the cutoff
            // in GetAddedImages.
            newAsset.Id = Guid.NewGuid();
            newAsset.CreateDate = DateTime.UtcNow;
            Logger.LogInformation("New Asset Created from Type: " + AssetType);

            CurrentSurvey.Assets.Add(newAsset);

            // The whole survey is written to file only when the caller asks for it; otherwise the
            // new asset exists only in memory until the next save.
            if (SaveAsset)
            {
                SurveyService.SaveToFile(CurrentSurvey);
            }

            return newAsset;
        }

        /// <summary>
        /// Asks the workflow for a transition from the current question and the answered property,
        /// then either ends the asset on a terminal constant or loads the question whose id was
        /// returned. A null result tells the caller to return to the asset list.
        /// </summary>
        public Question NextQuestion()
        {
            // Transition receives no asset type, so it relies on the workflow loaded by
            // StartInspection for this asset.
            var trans = WorkFlowService.Transition(CurrentQuestion.Id.ToString(), CurrentAsset.Properties.FirstOrDefault(p => p.Name == CurrentQuestion.PropertyName));

            if (trans == CommonStatic.WorkflowComplete)
            {
                Logger.LogInformation("End of WorkFlow: Inspection Complete, return to Asset List");
                // A completed asset gets its status and a UTC inspected date, the survey is saved,
                // and all asset-scoped state is cleared before returning null.
                CurrentAsset.Status = AssetStatus.complete.ToString();
                CurrentAsset.InspectedDate = DateTime.UtcNow;
                SurveyService.SaveToFile(CurrentSurvey);
                ClearCurrentAsset();
                return null;
            }
            else if (trans == CommonStatic.WorkflowCompleteRemoved)
            {
                Logger.LogInformation("End of WorkFlow: Asset Removed, return to Asset List");
                CurrentAsset.Status = AssetStatus.removed.ToString();
                CurrentAsset.InspectedDate = DateTime.UtcNow;
                SurveyService.SaveToFile(CurrentSurvey);
                ClearCurrentAsset();
                return null;
            }
            else if (trans == CommonStatic.WorkflowSpawnNewAsset)
            {
                Logger.LogInformation("End of WorkFlow: Spawn new asset");
                // The current asset is marked removed and a new asset of the same type is started.
                // CurrentAsset is not cleared here because StartInspectionNewAsset copies tagged
                // values from it.
                CurrentAsset.Status = AssetStatus.removed.ToString();
                CurrentAsset.InspectedDate = DateTime.UtcNow;
                if (CurrentQuestion?.SaveOnTransition == true)
                    SurveyService.SaveToFile(CurrentSurvey);

                // The new asset begins at the workflow's alternate start question, and its first
                // question is returned instead of null.
                return StartInspectionNewAsset(CurrentAsset.Type);
            }
            else if (trans == CommonStatic.WorkflowServiceRequired)
            {
                Logger.LogInformation("End of WorkFlow: Service Required");
                // Unlike the complete and removed branches, the two service branches set no
                // inspected date.
                CurrentAsset.Status = AssetStatus.servicerequired.ToString();
                SurveyService.SaveToFile(CurrentSurvey);
                ClearCurrentAsset();
                return null;
            }
            else if (trans == CommonStatic.WorkflowServiceAuthorizationRequired)
            {
                Logger.LogInformation("End of WorkFlow: Service Required");
                CurrentAsset.Status = AssetStatus.serviceauthorizationrequired.ToString();
                SurveyService.SaveToFile(CurrentSurvey);
                ClearCurrentAsset();
                return null;
            }
            else if (trans == CommonStatic.WorkflowIncomplete)
            {
                Logger.LogInformation("End of WorkFlow: Incomplete (user selected)");
                // The status is set to null before the save, so the asset reverts to not started.
                CurrentAsset.Status = null;
                SurveyService.SaveToFile(CurrentSurvey);
                ClearCurrentAsset();
                return null;
            }

            // Save on Transition is Applicable
            if (CurrentQuestion?.SaveOnTransition == true)
                SurveyService.SaveToFile(CurrentSurvey);

            // Silent questions never enter the history, so PreviousQuestion steps back over them
            // to the last question the user saw.
            if (CurrentQuestion.Type != QuestionType.silent.ToString())
                questionHistory.Push(CurrentQuestion);

            // The clear happens after the push, so the question that carries this option is
            // dropped too; going back from the next question then finds an empty history and
            // leaves the asset.
            if (CurrentQuestion.Options?.Contains(QuestionOptions.clearhistoryontransition.ToString()) == true)
                questionHistory.Clear();

            Logger.LogInformation("End of WorkFlow: Question " + CurrentQuestion?.Name + "  Complete");
            // First throws when no question matches, so every non-terminal transition must be the
            // id of a question in this survey; ids are compared as lower-case strings.
            CurrentQuestion = CurrentSurvey.Questions.First(q => q.Id.ToString().ToLower() == trans.ToLower());
            CurrentProperty = CurrentAsset.Properties.FirstOrDefault(p => p.Name == CurrentQuestion?.PropertyName);
            // The snapshot is taken as soon as a question loads, before any answer is written, so
            // PreviousQuestion can restore it.
            OriginalPropertyValue = CurrentProperty?.Value;
            Logger.LogInformation("WorkFlow: Next Question " + CurrentQuestion?.Name + "  Loaded");

            // A silent question is answered and advanced without user input; a run of silent
            // questions recurses through SilentQuestion and NextQuestion until a visible question
            // or a terminal transition is reached.
            if (CurrentQuestion.Type == QuestionType.silent.ToString())
                return SilentQuestion();
            else
                return CurrentQuestion;
        }

        /// <summary>
        /// Clear All variables that are Asset Scoped
        /// </summary>
        private void ClearCurrentAsset()
        {
            questionHistory.Clear();
            CurrentQuestion = null;
            CurrentProperty = null;
            CurrentAsset = null;
            // Reset to an empty string, not null, so a later restore in PreviousQuestion writes an
            // empty value.
            OriginalPropertyValue = string.Empty;
        }

        /// <summary>
        /// Answers the current question with the first of its possibly filtered choices and
        /// advances at once. The value is written directly, so ModifiedDate is not updated; with no
        /// choices the property keeps its value.
        /// </summary>
        private Question SilentQuestion()
        {
            var choices = GetQuestionChoices();

            if (choices.Any())
            {
                string value = choices.FirstOrDefault()?.Value;
                var currentProperty = CurrentAsset.Properties.FirstOrDefault(p => p.Name == CurrentQuestion.PropertyName);
                currentProperty.Value = value;

                Logger.LogInformation("Silent Question: Update Propert " + currentProperty?.Name + " with Value " + value);
            }

            return NextQuestion();
        }

        /// <summary>
        /// First undoes the answer on the question being left, then either pops the previous
        /// question or, with no history, leaves the asset.
        /// </summary>
        public Question PreviousQuestion()
        {
            if (CurrentProperty != null)
            {
                // Do not reset the property value for signature, image or silent questions
                if (CurrentQuestion?.Type != QuestionType.customersignature.ToString()
                    && CurrentQuestion?.Type != QuestionType.image.ToString()
                    && CurrentQuestion?.Type != QuestionType.singleimage.ToString()
                    && CurrentQuestion?.Type != QuestionType.multiimage.ToString()
                    && CurrentQuestion?.Type != QuestionType.silent.ToString())
                {
                    CurrentProperty.Value = OriginalPropertyValue;
                }
            }

            if (questionHistory.Count > 0)
            {
                // After the pop, the property of the previous question is looked up again and its
                // present value, the answer given earlier, becomes the new snapshot.
                CurrentQuestion = questionHistory.Pop();
                CurrentProperty = CurrentAsset.Properties.FirstOrDefault(p => p.Name == CurrentQuestion?.PropertyName);
                OriginalPropertyValue = CurrentProperty?.Value;

                Logger.LogInformation("Go to previous Question: " + CurrentQuestion?.Name);

                return CurrentQuestion;
            }

            // With nothing left to pop, the asset scope is cleared and null is returned so the
            // caller shows the asset list.
            ClearCurrentAsset();

            // Reload the Survey to ensure good data integration (data ien the object may ahve been updated by user)
            CurrentSurvey = SurveyService.ReloadSurvey(CurrentSurvey);

            return null;
        }

        /// <summary>
        /// Persists one asset through the survey repository rather than writing the whole survey
        /// file; a malformed id or an unknown asset is logged and ignored.
        /// </summary>
        public void SaveAsset(string AssetId)
        {
            Logger.LogDebug($"Begin Save Survey {CurrentSurvey.Id}");

            if (!Guid.TryParse(AssetId, out Guid assetId))
            {
                Logger.LogError("Cannnot Save, Invalid AssetId " + AssetId);
                return;
            }

            // Assets are matched here by Guid value, so differences in case or format of the id
            // string do not matter.
            var asset = CurrentSurvey.Assets.FirstOrDefault(a => a.Id == assetId);
            if (asset == null)
            {
                Logger.LogError("Cannnot Save, Asset not found " + AssetId);
                return;
            }

            SurveyRepository.SaveAsset(asset);

            Logger.LogDebug($"End Save Survey {CurrentSurvey.Id}");
        }

        /// <summary>
        /// Gives the content a new Guid, stores it under that id through the resource repository
        /// and records its metadata in the survey. The metadata stays in memory until the survey is
        /// next saved, and the id string is returned.
        /// </summary>
        public string SaveResource(ResourceType type, byte[] resourceBytes)
        {
            var resource = new Resource()
            {
                Id = Guid.NewGuid(),
                CreateDate = DateTime.UtcNow,
                IsActive = true,
                Type = type.ToString(),
            };

            ResourceRepository.AddResource(resourceBytes, resource.Id.ToString());
            CurrentSurvey.Resources.Add(resource);
            Logger.LogInformation($"Added Resource {resource.Id} type {type}");

            return resource.Id.ToString();
        }

        /// <summary>
        /// Same as the byte overload, but passes an object to the repository's AddResource.
        /// </summary>
        public string SaveResource(ResourceType type, object resourceData)
        {
            var resource = new Resource()
            {
                Id = Guid.NewGuid(),
                CreateDate = DateTime.UtcNow,
                IsActive = true,
                Type = type.ToString(),
            };

            ResourceRepository.AddResource(resourceData, resource.Id.ToString());
            CurrentSurvey.Resources.Add(resource);
            Logger.LogInformation($"Added Resource {resource.Id} type {type}");

            return resource.Id.ToString();
        }

        /// <summary>
        /// Only for image and signature questions: the new resource id is appended to the ids
        /// already in the current property. For example, a value holding id "a" becomes "a" and "b"
        /// joined by the separator. Other question types store nothing and get null.
        /// </summary>
        public string SaveImageAsValue(ResourceType type, byte[] image)
        {
            if (CurrentQuestion.Type == QuestionType.image.ToString()
                || CurrentQuestion.Type == QuestionType.singleimage.ToString()
                || CurrentQuestion.Type == QuestionType.multiimage.ToString()
                || CurrentQuestion.Type == QuestionType.customersignature.ToString())
            {
                List<string> resourceIds = string.IsNullOrWhiteSpace(CurrentProperty.Value) ? new List<string>() : CurrentProperty.Value.Split(CommonStatic.ValidatorMultiValueSeparator).ToList();
                var resourceId = SaveResource(type, image);
                resourceIds.Add(resourceId);
                UpdateCurrentProperty(string.Join(CommonStatic.ValidatorMultiValueSeparator.ToString(), resourceIds.ToArray()));
                return resourceId;
            }

            return null;
        }

        /// <summary>
        /// Removes an image only when its id appears exactly, including case, in the current
        /// property's id list. It then deletes the stored file, drops the metadata entry, matched
        /// without regard to case, and rewrites the value. Returns false for non-image questions or
        /// unknown ids.
        /// </summary>
        public bool RemoveImageFromValue(string resourceId)
        {
            if (CurrentQuestion.Type == QuestionType.image.ToString()
                || CurrentQuestion.Type == QuestionType.singleimage.ToString()
                || CurrentQuestion.Type == QuestionType.multiimage.ToString()
                || CurrentQuestion.Type == QuestionType.customersignature.ToString())
            {
                List<string> resourceIds = string.IsNullOrWhiteSpace(CurrentProperty.Value) ? new List<string>() : CurrentProperty.Value.Split(CommonStatic.ValidatorMultiValueSeparator).ToList();

                if (resourceIds.Contains(resourceId))
                {
                    ResourceRepository.RemoveResource(resourceId);
                    var resource = CurrentSurvey.Resources.FirstOrDefault(r => r.Id.ToString().ToLower() == resourceId.ToLower());
                    if (resource != null)
                    {
                        CurrentSurvey.Resources.Remove(resource);
                    }
                    resourceIds.Remove(resourceId);
                    UpdateCurrentProperty(string.Join(CommonStatic.ValidatorMultiValueSeparator.ToString(), resourceIds.ToArray()));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces the current property's whole image set: the ids in the current value are
        /// removed from the repository and the value is cleared, then each image is saved and the
        /// new ids are joined into the property.
        /// </summary>
        [Obsolete("Use SaveImageAsValue for each image to add")]
        public void SaveImagesAsValue(ResourceType type, List<object> images)
        {
            List<string> resourceIds = new List<string>();

            if (!string.IsNullOrWhiteSpace(CurrentProperty.Value))
            {
                // Remove Images that are still here
                CurrentProperty?.Value?.Split(CommonStatic.ChoiceFilterMultiValueSeparator)?.ToList().ForEach(i =>
                {
                    ResourceRepository.RemoveResource(i);
                });

                UpdateCurrentProperty(string.Empty);
            }

            foreach (var image in images)
            {
                resourceIds.Add(SaveResource(type, image));
            }

            UpdateCurrentProperty(string.Join(CommonStatic.ChoiceFilterMultiValueSeparator.ToString(), resourceIds.ToArray()));
        }

        /// <summary>
        /// Maps the current property's ids to survey resources for image and signature questions.
        /// Empty entries are dropped, an id with no matching resource adds a null entry, and other
        /// question types return an empty list.
        /// </summary>
        public List<Resource> GetCurrentPropertyResourceValues()
        {
            var resources = new List<Resource>();

            if (CurrentQuestion?.Type == QuestionType.customersignature.ToString()
                || CurrentQuestion?.Type == QuestionType.singleimage.ToString()
                || CurrentQuestion?.Type == QuestionType.multiimage.ToString()
                || CurrentQuestion?.Type == QuestionType.image.ToString())
            {
                CurrentProperty?.Value?.Split(new[] { CommonStatic.ChoiceFilterMultiValueSeparator }, StringSplitOptions.RemoveEmptyEntries)?.ToList().ForEach(o =>
                {
                    resources.Add(CurrentSurvey?.Resources.FirstOrDefault(r => r.Id.ToString().ToLower() == o.ToLower()));
                });
            }
            return resources;
        }

        public bool IsSignatureRequired()
        {
            return CurrentSurvey.Details.IsSignaureRequired;
        }

        /// <summary>
        /// The signature is kept on a reserved survey-level property rather than on an asset; the
        /// property is created with UTC dates if missing. Each call stores a new png resource and
        /// points the property at its id.
        /// </summary>
        public void SaveSignature(object signature, string filename)
        {
            var property = CurrentSurvey.Details.Properties.FirstOrDefault(p => p.Name == SurveyReservedPropertyNames.SignatureId);
            if (property == null)
            {
                property = new Property();
                property.CreateDate = DateTime.UtcNow;
                property.Name = SurveyReservedPropertyNames.SignatureId;
                property.Type = PropertyType.String.ToString();
                property.ModifiedDate = DateTime.UtcNow;
                CurrentSurvey.Details.Properties.Add(property);
            }

            property.Value = SaveResource(ResourceType.png, signature);

            Logger.LogInformation("Signature Saved");
        }

        /// <summary>
        /// Same pattern as SaveSignature, but the signer's name is stored directly as the value.
        /// </summary>
        public void SaveSignatureName(string usersname)
        {
            var property = CurrentSurvey.Details.Properties.FirstOrDefault(p => p.Name == SurveyReservedPropertyNames.SignatureName);
            if (property == null)
            {
                property = new Property();
                property.CreateDate = DateTime.UtcNow;
                property.Name = SurveyReservedPropertyNames.SignatureName;
                property.Type = PropertyType.String.ToString();
                property.ModifiedDate = DateTime.UtcNow;
                CurrentSurvey.Details.Properties.Add(property);
            }

            property.Value = usersname;

            Logger.LogInformation("Signature Name Saved");
        }

        /// <summary>
        /// Starts an asset at its workflow's normal first question.
        /// </summary>
        public Question StartInspection(string AssetId)
        {
            return StartInspection(AssetId, false);
        }

        /// <summary>
        /// The status must match an AssetStatus name without regard to case, but it is stored
        /// exactly as passed in. It needs an open asset and saves only that asset through the
        /// repository.
        /// </summary>
        public bool UpdateStatus(string status)
        {
            if (!Enum.GetNames(typeof(AssetStatus)).Select(o => o.ToLower()).ToArray().Contains(status.ToLower()))
            {
                return false;
            }

            if (CurrentAsset != null)
            {
                CurrentAsset.Status = status;
                SurveyRepository.SaveAsset(CurrentAsset);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the current asset's property for the current question against that question's
        /// validation rules and returns the validation service's result.
        /// </summary>
        public string Validate()
        {
            return ValidationService.Validate(CurrentAsset.Properties.FirstOrDefault(p => p.Name == CurrentQuestion.PropertyName), CurrentQuestion.Validation);
        }

        /// <summary>
        /// Creates a new asset of the given type, saving the survey only when the current question
        /// asks for save on transition. It copies values tagged spawnnewassetcopyvalue from the
        /// current asset, then starts the new asset at the alternate start question.
        /// </summary>
        public Question StartInspectionNewAsset(string AssetType)
        {
            var newAsset = NewAsset(AssetType, CurrentQuestion?.SaveOnTransition == true);
            // With no asset open, nothing is copied and the new asset keeps its template values.
            if (CurrentAsset != null)
            {
                // Copy Visibility tagged properties
                foreach (var oldProperty in CurrentAsset.Properties.Where(p => p.VisibilityClaims.Contains(VisibilityClaimTags.spawnnewassetcopyvalue.ToString())).ToList())
                {
                    // Values are copied only to properties with the same name in the new asset;
                    // tagged properties without a counterpart are skipped.
                    var newProperty = newAsset.Properties.FirstOrDefault(p => p.Name == oldProperty.Name);
                    if (newProperty != null)
                    {
                        newProperty.Value = oldProperty.Value;
                    }
                }
            }

            Logger.LogInformation("Added Asset of Type " + AssetType);
            return StartInspection(newAsset.Id.ToString(), true);
        }

        /// <summary>
        /// Clears any previous asset scope, opens the asset matched by id without regard to case,
        /// marks it open and loads the workflow for its type. It then loads the first question id,
        /// normal or alternate, and sets question, property and snapshot.
        /// </summary>
        private Question StartInspection(string AssetId, bool UseAltStartQuestion)
        {
            Logger.LogInformation($"Start Inspection for Asset: {AssetId}, Use Alternate Start: {UseAltStartQuestion}");

            ClearCurrentAsset();

            CurrentAsset = CurrentSurvey.Assets.FirstOrDefault(a => a.Id.ToString().ToLower() == AssetId.ToLower());
            CurrentAsset.Status = AssetStatus.open.ToString();

            // LoadWorkFlow must run before FirstQuestion and every later Transition, since those
            // calls take no asset type.
            WorkFlowService.LoadWorkFlow(CurrentAsset.Type);
            var questionId = WorkFlowService.FirstQuestion(UseAltStartQuestion);

            CurrentQuestion = CurrentSurvey.Questions.First(q => q.Id.ToString().ToLower() == questionId.ToLower());
            CurrentProperty = CurrentAsset.Properties.FirstOrDefault(p => p.Name == CurrentQuestion?.PropertyName);
            OriginalPropertyValue = CurrentProperty?.Value;

            // A silent first question is answered and advanced at once, as in NextQuestion.
            if (CurrentQuestion.Type == QuestionType.silent.ToString())
                return SilentQuestion();
            else
                return CurrentQuestion;
        }

        /// <summary>
        /// Clears asset-scoped state and history before switching surveys, so nothing from a
        /// previous survey carries over.
        /// </summary>
        public void Load(Survey survey)
        {
            ClearCurrentAsset();

            CurrentSurvey = survey;

            Logger.LogInformation("Load Survey: " + survey.Name);
        }

        /// <summary>
        /// Offers one choice per bank template, with the Type as the value so it can be passed
        /// straight to NewAsset or StartInspectionNewAsset.
        /// </summary>
        public List<Choice> GetNewAssetChoices()
        {
            var choicelist = new List<Choice>();
            CurrentSurvey.AssetBank.ForEach(a =>
            {
                choicelist.Add(new Choice { Label = a.Name, Value = a.Type });
            });

            return choicelist;
        }

        /// <summary>
        /// Returns the current question's choices, filtered when the question names a filter
        /// property whose value on the current asset is not blank.
        /// </summary>
        public List<Choice> GetQuestionChoices()
        {
            List<Choice> choices = new List<Choice>();

            if (CurrentQuestion == null)
            {
                return choices;
            }

            // If Question Choice Filtering is set, filter the choice list before populating it
            if (!string.IsNullOrWhiteSpace(CurrentQuestion.ChoiceFilterPropertyName))
            {
                string value = CurrentAsset.Properties.FirstOrDefault(o => string.Equals(o.Name, CurrentQuestion.ChoiceFilterPropertyName, StringComparison.InvariantCultureIgnoreCase))?.Value;

                if (!string.IsNullOrWhiteSpace(value))
                {
                    Logger.LogInformation("Question Filter Value " + value + " for Property " + CurrentQuestion.ChoiceFilterPropertyName);

                    foreach (var choice in CurrentQuestion.Choices)
                    {
                        // A choice is kept when its separator-split keywords contain the filter
                        // value exactly or the ChoiceFilterShow token. For example, with filter
                        // value "Gas", keywords "Gas" and "Oil" keep the choice, keywords "Oil"
                        // alone drop it, and keywords holding the show token always keep it.
                        var allowed = choice.Keywords.Split(CommonStatic.ChoiceFilterMultiValueSeparator).ToList();
                        if (allowed.Contains(value) || allowed.Contains(CommonStatic.ChoiceFilterShow))
                        {
                            choices.Add(choice);
                            Logger.LogInformation("Added Filtered Choice " + choice.Label + " on " + choice.Keywords);
                        }
                    }

                    return choices;
                }
            }

            // Without a filter property, or when its value is blank, the question's full choice
            // list is returned, or an empty list if it has none.
            return CurrentQuestion?.Choices ?? choices;
        }

        /// <summary>
        /// Does nothing when the current question has no matching property; otherwise it sets the
        /// value and stamps ModifiedDate in UTC.
        /// </summary>
        public void UpdateCurrentProperty(string data)
        {
            if (CurrentProperty != null)
            {
                CurrentProperty.Value = data;
                CurrentProperty.ModifiedDate = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Picks an icon by reading the asset property named by StatusIconPropertyName and finding
        /// the icon whose StatusValue equals that value. If none matches, the first icon is used;
        /// an empty string comes back for no survey, a blank or unknown id, or an asset without
        /// icons.
        /// </summary>
        public string GetAssetStatusIconName(string AssetId)
        {
            var result = string.Empty;

            if (CurrentSurvey != null && !string.IsNullOrWhiteSpace(AssetId))
            {
                var asset = CurrentSurvey.Assets.FirstOrDefault(a => a.Id.ToString().ToLower() == AssetId.ToLower());

                if (asset != null)
                {
                    var status = asset.Properties.FirstOrDefault(o => o.Name == asset.StatusIconPropertyName)?.Value;

                    result = asset.AssetStatusIcons.FirstOrDefault(s => s.StatusValue == status)?.IconName ?? string.Empty;

                    if (string.IsNullOrWhiteSpace(result))
                    {
                        result = asset.AssetStatusIcons.FirstOrDefault()?.IconName ?? string.Empty;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Stamps the submission time in UTC and writes the whole survey to file; SubmittedOn and
        /// SubmittedOnFormatted read this value.
        /// </summary>
        public void SetSubmitOn()
        {
            CurrentSurvey.SubmittedOn = DateTime.UtcNow;
            SurveyService.SaveToFile(CurrentSurvey);
        }

        /// <summary>
        /// Exposes the metadata of every resource registered in the loaded survey.
        /// </summary>
        public List<Resource> CurrentResources => CurrentSurvey.Resources;
    }
}
