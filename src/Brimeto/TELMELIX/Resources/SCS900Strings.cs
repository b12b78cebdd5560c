/*
 * Holds fixed-text labels and values for the issue report's texts, plus a helper that joins a
 * label and a value. Each field is built once, when the class is first initialized.
 */
using Brimeto.Notelib;

namespace Brimeto.TELMELIX.Resources
{
    /// <summary>
    /// The labels and values the issue report builds its texts from.
    /// </summary>
    public static class SCS900Strings
    {
        /// <summary>
        /// Each label wraps one fixed English text through NLSmartString.FromFixedText.
        /// </summary>
        public static readonly NLSmartString Lbl_UtilityNetwork = NLSmartString.FromFixedText("Utility Network");
        public static readonly NLSmartString Lbl_UtilityRun = NLSmartString.FromFixedText("Utility Run");
        public static readonly NLSmartString Lbl_UtilityStructure = NLSmartString.FromFixedText("Utility Structure");
        public static readonly NLSmartString Lbl_UtilityStructureType = NLSmartString.FromFixedText("Utility Structure Type");
        public static readonly NLSmartString Lbl_Notes = NLSmartString.FromFixedText("Notes");
        public static readonly NLSmartString Lbl_Station = NLSmartString.FromFixedText("Station");
        public static readonly NLSmartString Lbl_Results = NLSmartString.FromFixedText("Results");
        public static readonly NLSmartString Lbl_Inspection = NLSmartString.FromFixedText("Inspection");
        public static readonly NLSmartString Lbl_ReinspectionStatus = NLSmartString.FromFixedText("Reinspection Status");
        public static readonly NLSmartString Lbl_InspectionIssueSubject = NLSmartString.FromFixedText("Inspection Issue Subject");
        public static readonly NLSmartString Lbl_GeneralIssueName = NLSmartString.FromFixedText("General Issue Name");
        /// <summary>
        /// Result values that the report places after a label.
        /// </summary>
        public static readonly NLSmartString Value_Failed = NLSmartString.FromFixedText("Failed");
        public static readonly NLSmartString Value_Passed = NLSmartString.FromFixedText("Passed");

        /// <summary>
        /// Placed between a label and its value.
        /// </summary>
        public const string ValueLabelSeparator = ": ";

        public static NLSmartString ValueLabelWithValueFormat(NLSmartString label, NLSmartString value)
        {
            // Joins the two ToString texts with ": ", so a label whose text is "Results" and a
            // value whose text is "Failed" give "Results: Failed".
            return NLSmartString.FromFixedText(label.ToString() + ValueLabelSeparator + value.ToString());
        }
    }
}
