/*
 * Enumerations for asset states, property and validation value types, question kinds and options,
 * resource formats, status icons, log events, queue actions and states, survey states, validation
 * operators and visibility tags. It also defines SurveyNodesJson, a set of node-name constants.
 * Members carry no explicit values, so each member is numbered from 0 in declared order. Inserting
 * or reordering members shifts the numbers of all later members, which matters anywhere these
 * values are stored as integers.
 */
namespace MILEFEN.Survey.Common
{
    public enum AssetStatus
    {
        open,
        complete,
        removed,
        servicerequired,
        serviceauthorizationrequired,
        inprogresswithupdates
    }

    /// <summary>
    /// The first six members match ValidationType in name and order, so none through Boolean have
    /// the same numbers 0 to 5 in both enums.
    /// </summary>
    public enum PropertyType
    {
        none,
        String,
        Int,
        Double,
        Float,
        Boolean,
    }

    public enum QuestionOptions
    {
        clearhistoryontransition
    }

    public enum QuestionType
    {
        text,
        multiline,
        detail,
        truefalse,
        yesno,
        numeric,
        numericdecimal,
        information,
        singleselect,
        multiselect,
        confirmation,
        image,
        singleimage,
        multiimage,
        date,
        datetime,
        time,
        silent,
        customersignature
    }

    public enum ResourceType
    {
        jpeg,
        text,
        icon,
        jpg,
        png
    }

    /// <summary>
    /// default is a C# keyword, so the first member is spelled _default, and its name text includes
    /// the underscore.
    /// </summary>
    public enum StatusIcons
    {
        _default,
        complete,
        removed,
        repaired,
        swapped
    }

    public enum SurveyLogEvent
    {
        CREATED,
        UPLOADED,
        SUBMITTED,
        REMOVED,
        UPDATED,
        ERROR
    }

    /// <summary>
    /// These are const strings, so other assemblies compile the values into their own code. A
    /// change here only reaches them after they are rebuilt.
    /// </summary>
    public static class SurveyNodesJson
    {
        public const string Survey = "survey";
        public const string Details = "details";
        public const string SpecialInstructions = "specialInstructions";
        public const string Assets = "assets";
        public const string Asset = "asset";
        public const string AssetBank = "assetBank";
        public const string Questions = "questions";
        public const string Question = "question";
        public const string Workflows = "workflows";
        public const string Workflow = "workflow";
        public const string Resources = "resources";
        public const string Resource = "resource";
        public const string Properties = "properties";
        public const string Property = "property";
    }

    /// <summary>
    /// Like SurveyLogEvent, this enum has an UPLOADED member, but the two are unrelated types with
    /// their own numbering. Here UPLOADED is 1; in SurveyLogEvent it is 1 as well only because of
    /// member order.
    /// </summary>
    public enum SurveyQueueAction
    {
        CREATE,
        UPLOADED,
        UPDATE,
        REMOVE,
        SYNCREVISION,
        COMPLETE
    }

    public enum SurveyQueueStatus
    {
        NEW,
        PROCESSING,
        COMPLETED,
        ERROR
    }

    public enum SurveyStatus
    {
        CREATED,
        SUBMITTED,
        UPDATED,
        SYNCED,
        COMPLETED,
        ERROR,
        DELETED,
        REVISED
    }

    public enum ValidationOperator
    {
        nullorempty,
        notnullorempty,
        equal,
        notequal,
        lessthan,
        greaterthan,
        lessthanorequalto,
        greaterthanorequalto,
        between,
        isbool,
        isdouble,
        isfloat,
        isint
    }

    /// <summary>
    /// Adds date, datetime and time after the six members shared with PropertyType, numbered 6, 7
    /// and 8.
    /// </summary>
    public enum ValidationType
    {
        none,
        String,
        Int,
        Double,
        Float,
        Boolean,
        date,
        datetime,
        time
    }

    public enum VisibilityClaimTags
    {
        labelshow,
        detailshow,
        summaryshow,
        assetlistshow,
        assetlistlabelshow,
        /// <summary>
        /// Written with an underscore, so its name text is "read_only".
        /// </summary>
        read_only,
        hidden,
        confirmationshow,
        confirmationlabelshow,
        confirmationspecialshow,
        confirmationspeciallabelshow,
        confirmationhaslink,
        spawnnewassetcopyvalue,
        barcodebuttonshow
    }
}
