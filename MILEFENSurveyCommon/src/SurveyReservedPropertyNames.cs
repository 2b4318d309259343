/*
 * Property names reserved for signature data.
 */
namespace MILEFEN.Survey.Common
{
    public static class SurveyReservedPropertyNames
    {
        /// <summary>
        /// These are assignable static fields, so a new value is seen by every reader in the
        /// process.
        /// </summary>
        public static string SignatureName = "signatureName";
        public static string SignatureId = "signatureId";
    }
}
