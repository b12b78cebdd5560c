namespace Brimeto.TELMELIX.Framework.WorkflowArgs
{
    public class BoolOptionArg
    {
        public bool BoolValue { get; set; }
    }

    /// <summary>
    /// Map visibility options; each is on until a caller turns it off.
    /// </summary>
    public static class MapOptionArgs
    {
        public static readonly BoolOptionArg ShowMeasuredFeature = new BoolOptionArg { BoolValue = true };
        public static readonly BoolOptionArg ShowMeasuredSurface = new BoolOptionArg { BoolValue = true };
        public static readonly BoolOptionArg ShowStakeoutPts = new BoolOptionArg { BoolValue = true };
        public static readonly BoolOptionArg ShowStakeoutFlags = new BoolOptionArg { BoolValue = true };
    }
}
