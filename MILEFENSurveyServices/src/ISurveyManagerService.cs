/*
 * Declares a stateful session over one survey passed to Load. It exposes the current question,
 * asset and property, and lists assets and bank assets. It starts inspections on existing or new
 * assets, steps back and forth through questions, and saves assets, signatures and image
 * resources. It also validates and records the submission time. The Current* members and the
 * others at the top are get-only, so callers change that state only through the methods.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services.DAL;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace MILEFEN.Survey.Services
{
    public interface ISurveyManagerService
    {
        Question CurrentQuestion { get; }
        Asset CurrentAsset { get; }
        Property CurrentProperty { get; }
        bool IsPreviousAssetList { get; }
        string WorkOrderNumber { get; }
        string SurveyFile { get; }
        DateTime SubmittedOn { get; }
        string SubmittedOnFormatted { get; }
        List<Resource> CurrentResources { get; }

        void Load(Common.Models.Survey survey);
        void SaveAsset(string AssetId);
        string Validate();
        byte[] GetResource(string ResourceId);
        SpecialInstructions GetSpecialInstructions();
        string SaveResource(ResourceType type, object Resource);
        void SaveSignature(object signature, string filename);
        void SaveSignatureName(string usersname);
        bool IsSignatureRequired();

        /// <returns>return list of all Resources on current property</returns>
        List<Resource> GetCurrentPropertyResourceValues();
        /// <param name="AssetId"></param>
        /// <returns>Returns an icon name based upon whether the asset is not required, is VALID, or not valid</returns>
        string GetAssetStatusIconName(string AssetId);
        List<Asset> GetAssetList();
        List<Asset> GetAssetBank();
        List<Choice> GetNewAssetChoices();
        List<Choice> GetQuestionChoices();
        /// <summary>
        /// An inspection starts either from the id of an existing asset or from an asset type for a
        /// new one, and both return a Question.
        /// </summary>
        Question StartInspection(string AssetId);
        Question StartInspectionNewAsset(string AssetType);
        Asset NewAsset(string AssetType);
        Question PreviousQuestion();
        Question NextQuestion();
        bool UpdateStatus(string status);
        void UpdateCurrentProperty(string data);
        /// <summary>
        /// Images are saved either as a batch of objects, with no result, or one byte array at a
        /// time, which returns a string. RemoveImageFromValue takes a resource id string and
        /// returns a bool.
        /// </summary>
        void SaveImagesAsValue(ResourceType type, List<object> images);
        string SaveImageAsValue(ResourceType type, byte[] image);
        bool RemoveImageFromValue(string resourceId);
        List<ImageFileInfo> GetAddedImages();
        void SetSubmitOn();
    }
}
