using System.Diagnostics;

namespace Brimeto.TELMELIX.Framework.Data
{
    public interface IApplicationLogger
    {
        void Log(LoggingLevels level, string message);
    }

    public static class Logs
    {
        /// <summary>
        /// A logger that writes each line through Trace, headed by the level and the owner's type name.
        /// </summary>
        public static IApplicationLogger GetApplicationLogger(object owner)
        {
            return new TraceLogger(owner.GetType().Name);
        }

        private class TraceLogger : IApplicationLogger
        {
            private readonly string ownerName;

            public TraceLogger(string ownerName)
            {
                this.ownerName = ownerName;
            }

            public void Log(LoggingLevels level, string message)
            {
                Trace.WriteLine(ownerName + ": " + message, level.ToString());
            }
        }
    }
}
