/*
 * Declares read access to a survey's sections (property details, special instructions, workflows,
 * assets, the asset bank and questions) plus saving a single asset. Questions can be fetched by
 * workflow or by an explicit list of ids.
 */
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MILEFEN.Survey.Services.DAL
{
    public interface ISurveyRepository
    {
        List<Property> GetSurveyProperties(); // loads only the "details" information
        SpecialInstructions GetSpecialInstructions(); // loads only the specialInstructions information

        Workflow GetWorkflow(string AssetType);

        Asset GetAsset(string AssetId);
        List<Asset> GetAssets();
        void SaveAsset(Asset asset);

        Asset GetAssetFromBank(string AssetType);
        List<Asset> GetAssetsFromBank();

        List<Question> GetQuestions(string WorkflowId);
        List<Question> GetQuestions(List<string> QuestionIds);
    }
}
