using System.Diagnostics;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// This class defines the tracing methods and data used by this assembly.
    /// 
    /// WARNING: This is a code generated file.
    /// Do not modify this file. The contents of this file 
    /// will be replaced if the file is regenerated.
    /// </summary>
    /// <remarks>
    /// WARNING: This is a code generated file.
    /// Do not modify this file. The contents of this file 
    /// will be replaced if the file is regenerated.
    ///
    /// To turn on tracing:
    ///    Modify the level field below.
    ///          
    /// This code is not subject to the Internal Engineering Guidelines.
    /// </remarks>
    internal class ts
    {
        internal static bool TraceError
        {
            get { return traceError; }
        }

        internal static bool TraceWarning
        {
            get { return traceWarning; }
        }

        internal static bool TraceInfo
        {
            get { return traceInfo; }
        }

        internal static bool TraceVerbose
        {
            get { return traceVerbose; }
        }

        //
        // Helper Tracing Methods
        //
		
        internal static bool TraceEnterFinish
        {
            // Enter and Finish tracing follows the info level, so it is also on at the verbose
            // level.
            get { return traceInfo; }
        }

        /// <summary>
        /// Returns before building the message when info tracing is off.
        /// </summary>
        internal static void Enter(string additionalInfo, string category)
        {
            if (!TraceEnterFinish)
                return;
            Trace.WriteLine("Enter " + additionalInfo, category);
        }

        internal static void Finish(string additionalInfo, string category)
        {
            if (!TraceEnterFinish)
                return;
            Trace.WriteLine("Finish " + additionalInfo, category);
        }

        private const string TraceSwitchName = "QuantAppCmd";

        private static TraceSwitch traceSwitch = new TraceSwitch(
            TraceSwitchName,
            "QuantAppCmd trace switch");

        /// <summary>
        /// Each level is read once from the QuantAppCmd switch when the type initializes. Later
        /// changes to the switch are not seen until the process restarts.
        /// </summary>
        private static bool traceError = traceSwitch.TraceError;
        private static bool traceWarning = traceSwitch.TraceWarning;
        private static bool traceInfo = traceSwitch.TraceInfo;
        private static bool traceVerbose = traceSwitch.TraceVerbose;
    }
}
