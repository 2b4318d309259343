/*
 * Shared string and character constants for the survey code: workflow outcome keys, file-name
 * prefixes and postfixes for surveys, resources and signatures, and list separators. Most are
 * read-only expression-bodied properties, but the last two are public static fields.
 */
namespace MILEFEN.Survey.Common
{
    public static class CommonStatic
    {
        /// <summary>
        /// The keys complete, removed, servicerequired and serviceauthorizationrequired have the
        /// same spelling as the AssetStatus members with those names.
        /// </summary>
        public static string WorkflowComplete => "complete";
        public static string WorkflowNoTransition => "notransition";
        public static string WorkflowSpawnNewAsset => "spawnnewasset";
        public static string WorkflowCompleteRemoved => "removed";
        public static string WorkflowServiceRequired => "servicerequired";
        public static string WorkflowIncomplete => "incomplete";
        public static string WorkflowServiceAuthorizationRequired => "serviceauthorizationrequired";
        public static string SurveyFileNamePrefix => "survey_";
        public static string SurveyResourceFileNamePrefix => "resource_";
        public static string SignatureFileNamePrefix => "signature_";
        /// <summary>
        /// The survey and resource postfixes are separate members even though both are ".json", so
        /// changing one leaves the other unchanged.
        /// </summary>
        public static string SurveyFileNamePostfix => ".json";
        public static string SurveyResourceFileNamePostfix => ".json";
        public static string SignatureFileNamePostfix => ".png";
        /// <summary>
        /// Both separators are ';'; they are separate members and can be changed independently.
        /// </summary>
        public static char ValidatorMultiValueSeparator => ';';

        public static string ChoiceFilterShow => "default";
        public static char ChoiceFilterMultiValueSeparator => ';';


        /// <summary>
        /// These are assignable static fields rather than get-only properties, so assigning a new
        /// value changes it for every reader in the process.
        /// </summary>
        public static string StatusImageFilePostfix = "_status.svg";
        public static string SurveySubmissionPostPrefix = "****";
    }
}
