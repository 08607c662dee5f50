using System.Diagnostics;

namespace Torrimex.Navsuite.Logging
{
    /// <summary>
    /// Writes log messages through System.Diagnostics.Trace
    /// </summary>
    public class TraceLogFilter
    {
        private static readonly TraceLogFilter _Default = new TraceLogFilter();

        /// <summary>
        /// The shared instance
        /// </summary>
        public static TraceLogFilter Default
        {
            get
            {
                return _Default;
            }
        }

        /// <summary>
        /// Writes a message with the level's name as its category
        /// </summary>
        /// <param name="level">Level of the message</param>
        /// <param name="message">Text to write</param>
        public void WriteLine(TraceLevel level, string message)
        {
            Trace.WriteLine(message, level.ToString());
        }
    }
}
