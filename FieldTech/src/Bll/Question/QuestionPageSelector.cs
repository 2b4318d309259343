/*
 * Maps a survey question's type text to a new page. Each page is built with the same two survey
 * services that were passed to the constructor, and it reads the current question from them.
 * Enum.Parse is case-sensitive. It throws on null, and on text that names no QuestionType member.
 * A parsed value that has no case below ends in NotSupportedException.
 */
using System;
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Services;
using Xamarin.Forms;

namespace FieldTech.Bll.Question
{
    /// <summary>
    /// Builds a new page for the current question of the survey service. The type is the
    /// question's Type text, a QuestionType member name.
    /// </summary>
    public class QuestionPageSelector : IQuestionPageSelector
    {
        private ISurveyManagerService surveyManagerService;
        private ISurveyResourceManager surveyResourceManager;

        /// <summary>
        /// Every page that SelectPage builds gets these same two instances.
        /// </summary>
        public QuestionPageSelector(ISurveyManagerService sms, ISurveyResourceManager srm)
        {
            surveyManagerService = sms;
            surveyResourceManager = srm;
        }

        public Page SelectPage(string questionType)
        {
            // Example: "yesno" parses to QuestionType.yesno and falls through to the single-select
            // page, the same page singleselect and truefalse get.
            switch ((QuestionType)Enum.Parse(typeof(QuestionType), questionType))
            {
                case QuestionType.text:
                    return new SurveyQuestionTextPage(surveyManagerService, surveyResourceManager);
                case QuestionType.multiline:
                    return new SurveyQuestionMultilinePage(surveyManagerService, surveyResourceManager);
                // Whole and decimal numbers share one numeric page.
                case QuestionType.numeric:
                case QuestionType.numericdecimal:
                    return new SurveyQuestionNumericPage(surveyManagerService, surveyResourceManager);
                case QuestionType.date:
                    return new SurveyQuestionDatePage(surveyManagerService, surveyResourceManager);
                case QuestionType.datetime:
                    return new SurveyQuestionDateTimePage(surveyManagerService, surveyResourceManager);
                case QuestionType.detail:
                    return new SurveyQuestionDetailPage(surveyManagerService, surveyResourceManager);
                case QuestionType.singleselect:
                case QuestionType.yesno:
                case QuestionType.truefalse:
                    return new SurveyQuestionSingleSelectPage(surveyManagerService, surveyResourceManager);
                case QuestionType.confirmation:
                    return new SurveyQuestionConfirmationPage(surveyManagerService, surveyResourceManager);
                // All three image kinds share one image page.
                case QuestionType.image:
                case QuestionType.singleimage:
                case QuestionType.multiimage:
                    return new SurveyQuestionImagePage(surveyManagerService, surveyResourceManager);
                default:
                    throw new NotSupportedException("No page for question type " + questionType);
            }
        }
    }
}
