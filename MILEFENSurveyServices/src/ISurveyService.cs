/*
 * Declares conversion of the Survey model to and from JSON text and streams, saving to a file with
 * or without an explicit name, reloading, and mapping a work order number to a full file name.
 * SurveyRepositoryJson uses DeserializeFromStream to load a survey for edits and SerializeToStream
 * to build the stream it saves and then reads.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services.DAL;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;

namespace MILEFEN.Survey.Services
{
    public interface ISurveyService
    {
        Common.Models.Survey DeserializeFromStream(Stream stream);
        Common.Models.Survey DeserializeFromJson(string surveyJson);
        List<Common.Models.Survey> DeserializeListFromJson(string json);
        System.IO.Stream SerializeToStream(Common.Models.Survey survey);
        string SerializeToJson(Common.Models.Survey survey);
        void SaveToFile(Common.Models.Survey survey, string fileName);
        void SaveToFile(Common.Models.Survey survey);
        Common.Models.Survey ReloadSurvey(Common.Models.Survey survey);
        string SurveyFullFileNameFromWorkOrder(string workOrderNumber);
    }
}
