/*
 * Drives survey navigation for one asset type's workflow. LoadWorkFlow fetches the workflow from
 * the repository and must run before Transition or FirstQuestion, which read that stored workflow.
 * Transition first evaluates the current question's conditional transitions through a
 * TransitionService. When none fires, it falls back to the next question by ordinal and returns
 * the completion marker when no later question exists.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services.DAL;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace MILEFEN.Survey.Services
{
    public class WorkFlowService : IWorkFlowService
    {
        private readonly IValidationService validationService;
        
        private readonly ISurveyRepository surveyRepository;
        
        private Workflow Workflow;
        
        private ILogger logger;
        
        /// <summary>
        /// Stays empty until a workflow is loaded.
        /// </summary>
        public string AssetType { get; private set; } = string.Empty;

        public WorkFlowService(ILogger logger, IValidationService validationService, ISurveyRepository surveyRepository)
        {
            this.validationService = validationService.NullGuard();
            this.surveyRepository = surveyRepository.NullGuard();
            this.logger = logger.NullGuard();
        }

        public void LoadWorkFlow(string assetType)
        {
            if (string.IsNullOrWhiteSpace(assetType))
            {
                // Rejects empty input before any state changes, so the previously loaded workflow
                // stays in place.
                throw new ArgumentOutOfRangeException(nameof(assetType));
            }
            logger.LogInformation("Loading Workflow: " + assetType);

            AssetType = assetType;
            Workflow = surveyRepository.GetWorkflow(assetType);
        }

        public string Transition(string questionId, Property property)
        {
            if (string.IsNullOrWhiteSpace(questionId))
            {
                // An empty question id is treated as the end of the survey.
                return CommonStatic.WorkflowComplete;
            }

            logger.LogDebug("Transition QuestionId: " + questionId + " Property: " + property?.Name + ", " + property?.Value);
            string nextTransitionId = string.Empty;
            // Throws FormatException when the id is not a GUID.
            Guid currentQuestionId = Guid.Parse(questionId);

            // Yields null when the workflow has no transitions; TransitionService treats that as
            // an empty list.
            var transitionsForCurrentQuestion = Workflow.QuestionTransitions?.Where(o => o.QuestionId == currentQuestionId).ToList();
            //Check the transitions.
            TransitionService transitionService = new TransitionService(validationService, transitionsForCurrentQuestion);
            nextTransitionId = transitionService.TransitionNext(property);
            //if there is no transition found, select the next Ordinal.
            if (nextTransitionId == CommonStatic.WorkflowNoTransition)
            {
                // Matches the id case-insensitively as a string; First throws if the question has
                // no ordinal entry.
                var currentQuestionOrdinal = Workflow.QuestionOrdinals.First(o => o.QuestionId.ToString().ToLower() == questionId.ToLower()).Ordinal;
                // With ordinals 1, 2 and 5 and current ordinal 2, this picks 5; from 5 nothing
                // remains, so the result is the completion marker.
                var nextQuestionOrdinal = Workflow.QuestionOrdinals.Where(o => o.Ordinal > currentQuestionOrdinal).OrderBy(o => o.Ordinal).FirstOrDefault();
                nextTransitionId = nextQuestionOrdinal?.QuestionId.ToString() ?? CommonStatic.WorkflowComplete;
            }
            logger.LogDebug("Transition result: " + nextTransitionId);
            return nextTransitionId;
        }

        /// <summary>
        /// Get First question for the survey. When the secondary start is requested, the first question
        /// marked as secondary start is used, falling back to the first question.
        /// </summary>
        /// <param name="useSecondaryStart">Whether to start at the secondary start question.</param>
        /// <returns>The id of the first question.</returns>
        public string FirstQuestion(bool useSecondaryStart)
        {
            // Requires at least one ordinal, because the null from FirstOrDefault is dereferenced.
            var firstQuestionId = Workflow.QuestionOrdinals.OrderBy(o => o.Ordinal).FirstOrDefault().QuestionId.ToString();
            // The secondary start is the lowest-ordinal question flagged IsSecondaryStart; if none
            // is flagged, the first question is used.
            var result = useSecondaryStart ? Workflow.QuestionOrdinals.OrderBy(o => o.Ordinal).FirstOrDefault(q => q.IsSecondaryStart)?.QuestionId.ToString() ?? firstQuestionId : firstQuestionId;
            logger.LogInformation("First Question " + result);
            return result;
        }
    }
}
