/*
 * Holds the graphical display editor GUI settings for an IED as a mutable property bag behind
 * IPCMGDEGUISettings. The interface exposes only getters, so the setters are reachable only
 * through the concrete GDESettings type. Whoever creates the object fills it in, and consumers
 * read it back unchanged.
 */
namespace DRAVEVIO.PCM.COUGAR.SMTCapabilityDispatcher
{
    using PCMInterfaces;
    using PCMInterfaces.Tools.GDEInterfaces.GDECapability;

    /// <summary>
    /// Each property reads and writes its own backing field with no validation, so out-of-range or
    /// inconsistent values are passed through as given.
    /// </summary>
    internal class GDESettings : IPCMGDEGUISettings
    {

        #region Variables

        /// <summary>
        /// Stays 0 until set, so a reader cannot tell an unset width from an explicit zero.
        /// </summary>
        private int _DefaultLineWidth;
        private Terminology _DefaultSymbolStandard;
        /// <summary>
        /// The Disable flags are nullable, so null (not specified) is kept distinct from an
        /// explicit false.
        /// </summary>
        private bool? _DisableIEDTextFont;
        private bool? _DisableLinkLineWidth;
        private bool? _DisablePartialReadWrite;
        private bool? _DisableSymbolLibraryOption;
        private bool? _DisableSymbolSize;
        private int _MaxDisplayPageSupported;
        /// <summary>
        /// Stays null until set; the getter returns this same array, so a caller changing its
        /// elements changes what later readers see.
        /// </summary>
        private int[] _SupportedLineWidths;

        #endregion

        #region Accessors

        public int DefaultLineWidth
        {
            get { return _DefaultLineWidth; }
            set { _DefaultLineWidth = value; }
        }

        public Terminology DefaultSymbolStandard
        {
            get { return _DefaultSymbolStandard; }
            set { _DefaultSymbolStandard = value; }
        }

        public bool? DisableIEDTextFont
        {
            get { return _DisableIEDTextFont; }
            set { _DisableIEDTextFont = value; }
        }

        public bool? DisableLinkLineWidth
        {
            get { return _DisableLinkLineWidth; }
            set { _DisableLinkLineWidth = value; }
        }

        public bool? DisablePartialReadWrite
        {
            get { return _DisablePartialReadWrite; }
            set { _DisablePartialReadWrite = value; }
        }

        public bool? DisableSymbolLibraryOption
        {
            get { return _DisableSymbolLibraryOption; }
            set { _DisableSymbolLibraryOption = value; }
        }

        public bool? DisableSymbolSize
        {
            get { return _DisableSymbolSize; }
            set { _DisableSymbolSize = value; }
        }

        public int MaxDisplayPageSupported
        {
            get { return _MaxDisplayPageSupported; }
            set { _MaxDisplayPageSupported = value; }
        }

        public int[] SupportedLineWidths
        {
            get { return _SupportedLineWidths; }
            set { _SupportedLineWidths = value; }
        }

        #endregion

    }
}
