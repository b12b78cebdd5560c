namespace Brimeto.TELMELIX.Data.JobData.IssueReports
{
    /// <summary>
    /// Names of the attributes the issue report looks for in a design object's additional data.
    /// </summary>
    public static class JobFileIssueReportHelper
    {
        public const string STRING_SURFACE_NODE = "SurfaceNode";
        public const string STRING_UTILITY_NODE = "UtilityNode";
    }

    public static class JobFileReportMiscHelper
    {
        public const string stringSurfaceName = "Surface Name";
    }
}
