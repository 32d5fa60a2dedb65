using System;
using System.Diagnostics;

namespace DRAVEVIO.PCM.COUGAR.CommonFunctions
{
    /// <summary>
    /// Default data server keys and folder name of the object type (the ConnPackConfigV01.xml values replace them on Initialize).
    /// </summary>
    public class Constants
    {
        public const string ICD_TEMPLATE_DATASERVER_KEY = "ICDTemplateDataServer";
        public const string HELP_DATASERVER_KEY = "HelpDataServer";
        public const string TOOL_DATASERVER_KEY = "ToolDataServer";
        public const string PARAMETER_DATASERVER_KEY = "ParameterDataServer";
        public const string DOCUMENTREPOSITORY_DATASERVER_KEY = "DocumentRepositoryDataServer";
        public const string COUGAR_FOLDER = "COUGAR";

        /// <summary>
        /// Timing counters of the parameter and menu reading.
        /// </summary>
        public class CostReductionConstants
        {
            /// <summary>
            /// The current tick count of the high-resolution timer.
            /// </summary>
            public static long GetCurrentCycleCount
            {
                // Returns raw Stopwatch ticks, not milliseconds. Divide a difference of two
                // readings by Stopwatch.Frequency to get seconds. For example, 25,000,000 ticks at
                // a frequency of 10,000,000 is 2.5 s.
                get { return Stopwatch.GetTimestamp(); }
            }
        }
    }
}
