namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    /// <summary>
    /// Names and separators of the system functions' internal type names in the application description
    /// (e.g. "LD0_XGGIO1_Monitoring"; the third part is the function's category).
    /// </summary>
    internal static class CommonConstants
    {
        public const string Monitoring = "Monitoring";
        public const string Settings = "Settings";
        public const string Tests = "Tests";
        public const string Dot = ".";
        public const string Underscore = "_";
        public const string DoubleDash = "--";
        public const string AIBIGGIO1 = "AIBIGGIO1";
        public const string BOGGIO1 = "BOGGIO1";
    }
}
