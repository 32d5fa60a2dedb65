namespace DRAVEVIO.PCM.COUGAR.Utilities
{
    /// <summary>
    /// this class consists of constants to be used in REF601
    /// </summary>
    public static class REF601Constants
    {
        public const string CONNPACK_CONFIG_FILENAME = "ConnPackConfigV01.xml";
        public const string CONNPACK_IED_DIRECTORY = "IEDs";
        /// <summary>
        /// XPath expressions: the leading // selects matching elements at any depth in the
        /// configuration document.
        /// </summary>
        public const string CONNPACK_FACTORY_QUERY = "//SupportedIEDs";
        public const string CONNPACK_FACTORY_QUERY_ROOT = "//Family";
        public const string CONNPACK_REGISTRY_KEY = @"SOFTWARE\DRAVEVIO\Products\SA Connectivity Packages";
    }
}
