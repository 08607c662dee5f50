using System;
using System.Diagnostics;

namespace Toolkit.ExceptionManagement
{
    /// <summary>
    /// Publishes caught exceptions through System.Diagnostics.Trace
    /// </summary>
    public static class ExceptionManager
    {
        /// <summary>
        /// Writes the exception as an error
        /// </summary>
        /// <param name="exception">The exception caught</param>
        public static void Publish(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }
    }
}
