using System;
using System.Diagnostics;

namespace DalleRex.CommonLib
{
    /// <summary>
    /// The application's log; entries go to the trace listeners.
    /// </summary>
    public class ApplicationLog
    {
        private static readonly ApplicationLog m_objInstance = new ApplicationLog();

        private ApplicationLog()
        {
        }

        public static ApplicationLog Instance
        {
            get { return m_objInstance; }
        }

        /// <summary>
        /// Records an exception as an error.
        /// </summary>
        public void Error(Exception a_objException)
        {
            Trace.TraceError(a_objException.ToString());
        }
    }
}
