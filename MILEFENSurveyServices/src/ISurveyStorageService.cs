/*
 * Declares storing, fetching and removing surveys by work order number, kept apart by completion
 * state. SaveSurvey takes revision by ref so the implementation can pass a revision back, and
 * GetSurvey defaults to revision 0.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services.DAL;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace MILEFEN.Survey.Services
{
    public interface ISurveyStorageService
    {
        string SaveSurvey(string workOrderNumber, Common.Models.Survey survey, bool IsCompleted, ref int revision);
        Common.Models.Survey GetSurvey(string workOrderNumber, bool IsCompleted, int revision = 0);
        void RemoveSurvey(string workOrderNumber, bool IsCompleted);
    }
}
