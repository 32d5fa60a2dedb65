/*
 * Holds the fixed geometry and text limits of one display type, such as character and display
 * sizes, offsets, measurement field lengths, LED count and symbol size, together with its names
 * and a dispatcher back-reference. The two constructors take the same leading arguments; only the
 * second also receives an array of display font types, so objects built with the first return null
 * from DisplayFontTypes. Each property returns one stored value or, for LHMIFontsPath, a constant
 * empty string, and nothing changes after construction.
 */
using System;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    public class DisplayType : PCMInterfaces.CDSInterfaces.TypeData.IDisplayType
    {
        private PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData _disp;
        private Guid _disTypeID;
        private string _disName;
        private string _disDescription;
        private int _disCharacterHeight;
        private int _disCharacterWidth;
        private int _disDisplayHeight;
        private int _disDisplayWidth;
        private int _disDisplayXOffset;
        private int _disDisplayYOffset;
        private int _disMeasCharHeight;
        private int _disMeasCharWidth;
        private int _disMeasMaxChars;
        private int _disMeasNameMaxChars;
        private int _disMeasUnitMaxChars;
        private int _disMeasValueMaxChars;
        private int _disNoOfLEDs;
        private int _disSymbolSize;
        private int _disTextMaxChars;
        private int _disType;
        private string _internalTypeName;
        private bool _isNameEditable;
        /// <summary>
        /// Left null by the first constructor; only the second assigns it.
        /// </summary>
        private PCMInterfaces.CDSInterfaces.TypeData.IDisplayFontType[] _displayFontTypes;

        /// <summary>
        /// Takes twenty-two positional values, sixteen of them ints, and checks none. Because the
        /// ints share a type, arguments in the wrong order compile and silently land in the wrong
        /// properties; for example, swapping disDisplayHeight and disDisplayWidth swaps
        /// DisplayHeight and DisplayWidth.
        /// </summary>
        public DisplayType(PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData disp, Guid disTypeID, string disName, string disDescription,
            int disCharacterHeight, int disCharacterWidth, int disDisplayHeight, int disDisplayWidth, int disDisplayXOffset, int disDisplayYOffset,
            int disMeasCharHeight, int disMeasCharWidth, int disMeasMaxChars, int disMeasNameMaxChars, int disMeasUnitMaxChars, int disMeasValueMaxChars,
            int disNoOfLEDs, int disSymbolSize, int disTextMaxChars, int disType, string internalTypeName, bool isNameEditable)
        {
            _disp = disp;
            _disTypeID = disTypeID;
            _disName = disName;
            _disDescription = disDescription;
            _disCharacterHeight = disCharacterHeight;
            _disCharacterWidth = disCharacterWidth;
            _disDisplayHeight = disDisplayHeight;
            _disDisplayWidth = disDisplayWidth;
            _disDisplayXOffset = disDisplayXOffset;
            _disDisplayYOffset = disDisplayYOffset;
            _disMeasCharHeight = disMeasCharHeight;
            _disMeasCharWidth = disMeasCharWidth;
            _disMeasMaxChars = disMeasMaxChars;
            _disMeasNameMaxChars = disMeasNameMaxChars;
            _disMeasUnitMaxChars = disMeasUnitMaxChars;
            _disMeasValueMaxChars = disMeasValueMaxChars;
            _disNoOfLEDs = disNoOfLEDs;
            _disSymbolSize = disSymbolSize;
            _disTextMaxChars = disTextMaxChars;
            _disType = disType;
            _internalTypeName = internalTypeName;
            _isNameEditable = isNameEditable;
        }

        /// <summary>
        /// Repeats every assignment of the first constructor instead of chaining to it, then also
        /// stores displayFontTypes. A field added to the class has to be assigned in both bodies
        /// for both construction paths to set it. The array is kept by reference, not copied.
        /// </summary>
        public DisplayType(PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData disp, Guid disTypeID, string disName, string disDescription,
            int disCharacterHeight, int disCharacterWidth, int disDisplayHeight, int disDisplayWidth, int disDisplayXOffset, int disDisplayYOffset,
            int disMeasCharHeight, int disMeasCharWidth, int disMeasMaxChars, int disMeasNameMaxChars, int disMeasUnitMaxChars, int disMeasValueMaxChars,
            int disNoOfLEDs, int disSymbolSize, int disTextMaxChars, int disType, string internalTypeName, bool isNameEditable, PCMInterfaces.CDSInterfaces.TypeData.IDisplayFontType[] displayFontTypes)
        {
            _disp = disp;
            _disTypeID = disTypeID;
            _disName = disName;
            _disDescription = disDescription;
            _disCharacterHeight = disCharacterHeight;
            _disCharacterWidth = disCharacterWidth;
            _disDisplayHeight = disDisplayHeight;
            _disDisplayWidth = disDisplayWidth;
            _disDisplayXOffset = disDisplayXOffset;
            _disDisplayYOffset = disDisplayYOffset;
            _disMeasCharHeight = disMeasCharHeight;
            _disMeasCharWidth = disMeasCharWidth;
            _disMeasMaxChars = disMeasMaxChars;
            _disMeasNameMaxChars = disMeasNameMaxChars;
            _disMeasUnitMaxChars = disMeasUnitMaxChars;
            _disMeasValueMaxChars = disMeasValueMaxChars;
            _disNoOfLEDs = disNoOfLEDs;
            _disSymbolSize = disSymbolSize;
            _disTextMaxChars = disTextMaxChars;
            _disType = disType;
            _internalTypeName = internalTypeName;
            _isNameEditable = isNameEditable;
            _displayFontTypes = displayFontTypes;
        }

        #region IDisplayType Members

        /// <summary>
        /// The getters below each return the matching constructor argument unchanged; no unit
        /// conversion or range check is applied, so zero or negative sizes pass through as given.
        /// </summary>
        public int CharacterHeight
        {
            get { return _disCharacterHeight; }
        }

        public int CharacterWidth
        {
            get { return _disCharacterWidth; }
        }

        public int DisplayHeight
        {
            get { return _disDisplayHeight; }
        }

        public int DisplayWidth
        {
            get { return _disDisplayWidth; }
        }

        public int DisplayXOffset
        {
            get { return _disDisplayXOffset;  }
        }

        public int DisplayYOffset
        {
            get { return _disDisplayYOffset; }
        }

        public int MeasCharHeight
        {
            get { return _disMeasCharHeight; }
        }

        public int MeasCharWidth
        {
            get { return _disMeasCharWidth; }
        }

        public int MeasMaxChars
        {
            get { return _disMeasMaxChars; }
        }

        public int MeasNameMaxChars
        {
            get { return _disMeasNameMaxChars; }
        }

        public int MeasUnitMaxChars
        {
            get { return _disMeasUnitMaxChars; }
        }

        public int MeasValueMaxChars
        {
            get { return _disMeasValueMaxChars; }
        }

        public int NoOfLEDs
        {
            get { return _disNoOfLEDs; }
        }

        public int SymbolSize
        {
            get { return _disSymbolSize; }
        }

        public int TextMaxChars
        {
            get { return _disTextMaxChars; }
        }

        public int Type
        {
            get { return _disType; }
        }

        #endregion

        #region ICDSTypeDescriptor Members

        public string Description
        {
            get { return _disDescription; }
        }

        public string Name
        {
            get { return _disName; }
        }

        public PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData TypeData
        {
            get { return _disp; }
        }

        public Guid TypeObjectId
        {
            get { return _disTypeID; }
        }

        #endregion

        #region CDSVersion 3 Implementation
        
        /// <summary>
        /// Null when the first constructor was used, so callers iterating it must handle that case.
        /// </summary>
        public PCMInterfaces.CDSInterfaces.TypeData.IDisplayFontType[] DisplayFontTypes
        {
            get {return _displayFontTypes; }
        }

        /// <summary>
        /// Always an empty string, whatever the constructor received; no font path is stored in
        /// this class.
        /// </summary>
        public string LHMIFontsPath
        {
            get {return ""; }
        }

        #endregion

        #region ICDSTypeDescriptor Implementation

        /// <summary>
        /// Returns internalTypeName as passed, which is independent of Name, which comes from
        /// disName.
        /// </summary>
        public string InternalTypeName
        {
            get { return this._internalTypeName; }
        }
        #endregion
        #region IHWChannelType Implementation
        public bool IsNameEditable
        {
            get { return _isNameEditable; }
        }
        #endregion
    }
}
