/*
 * Holds the fixed description of one display font: the constructor stores file name, ids, names, a
 * dispatcher back-reference and the font kind, and each property returns one stored value. It
 * exposes two Type members, a public int and an explicit interface member returning the font-type
 * enum, so which value a caller gets depends on the static type of its reference.
 */
using System;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    public class DisplayFontType : DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IDisplayFontType
    {
        private string _fileName;
        private int _fontID;
        private int _fontType;
        private string _desc;
        private string _name;
        private PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData _disp;
        private Guid _oId;
        private PCMInterfaces.CDSInterfaces.TypeData.LHMIFontType _lhmiFontType;
        private string _internalTypeName;
        private bool _isNameEditable;

        public DisplayFontType(string fileName, int fontId, int fontType, string desc, string name,
            PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData disp, Guid oId, PCMInterfaces.CDSInterfaces.TypeData.LHMIFontType lhmiFontType,
            string internalTypeName, bool isNameEditable)
        {
            _fileName = fileName;
            _fontID = fontId;
            _fontType = fontType;
            _desc = desc;
            _name = name;
            _disp = disp;
            _oId = oId;
            _lhmiFontType = lhmiFontType;
            _internalTypeName = internalTypeName;
            _isNameEditable = isNameEditable;
        }

        #region IDisplayFontType Members

        public string FileName
        {
            get { return _fileName; }
        }

        public int FontID
        {
            get { return _fontID;   }
        }

        /// <summary>
        /// Returns the int fontType argument; this is the member reached through a DisplayFontType
        /// reference.
        /// </summary>
        public int Type
        {
            get { return _fontType; }
        }
        #endregion

        #region ICDSTypeDescriptor Members

        public string Description
        {
            get { return _desc; }
        }

        public string Name
        {
            get { return _name; }
        }

        public PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData TypeData
        {
            get { return _disp; }
        }

        public Guid TypeObjectId
        {
            get { return _oId; }
        }

        #endregion

        #region CDSVersion 3 Implementation

        /// <summary>
        /// Explicit implementation: reached only through an IDisplayFontType reference, where it
        /// returns the lhmiFontType enum and not the int above. For example, font.Type on a
        /// DisplayFontType gives the int, while ((IDisplayFontType)font).Type gives the enum.
        /// </summary>
        PCMInterfaces.CDSInterfaces.TypeData.LHMIFontType PCMInterfaces.CDSInterfaces.TypeData.IDisplayFontType.Type
        {
            get { return _lhmiFontType; }
        }
        #endregion

        #region ICDSTypeDescriptor Implementation

        public string InternalTypeName
        {
            get { return _internalTypeName; }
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
