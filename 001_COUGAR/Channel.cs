/*
 * Carries the fixed description of one hardware channel type: the constructor copies sixteen
 * values into private fields, and every property except IsForceable returns one of them unchanged,
 * with no setters, so the fields do not change after construction. The type-data dispatcher passed
 * in is kept as a back-reference and exposed through TypeData. IsForceable is the only property
 * that does not come from the constructor; it is a constant.
 */
using System;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    public class Channel : PCMInterfaces.CDSInterfaces.TypeData.IChannelType_v2
    {
        private Guid _typeId;
        private string _name;
        private string _description;
        private PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData _disp;
        private int _hwChannelNr;
        private int _connectionType;
        private int _transformerType;
        private int _type;
        private int _dataType;
        private int _unitType;
        /// <summary>
        /// The caller's own array reference is stored, not a copy, so later changes the caller
        /// makes to it show through AllowedInputDataTypes.
        /// </summary>
        private int[] _allowedDataTypes;
        private PCMInterfaces.CDSInterfaces.TypeData.Direction _dir;
        /// <summary>
        /// This default is always replaced, since the only constructor assigns the quantity
        /// argument.
        /// </summary>
        private PCMInterfaces.CDSInterfaces.TypeData.Quantity _quantity = PCMInterfaces.CDSInterfaces.TypeData.Quantity.Undefined;
        private string _internalTypeName;
        private bool _isNameEditable;
        private int symbolId;

        /// <summary>
        /// No argument is checked; nulls and any integer values are stored as given. Many
        /// parameters are positional ints, so swapping two of them gives a channel with wrong
        /// values and no error.
        /// </summary>
        public Channel(Guid typeId, string name, string description, PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData disp,
            int hwChannelNr, int connectionType, int transformerType, int type, int dataType, int unitType,
            int[] allowedDataTypes, PCMInterfaces.CDSInterfaces.TypeData.Direction dir, 
            PCMInterfaces.CDSInterfaces.TypeData.Quantity quantity, string internalTypeName, bool isNameEditable, int symbolId)
        {
            _typeId = typeId;
            _name = name;
            _description = description;
            _disp = disp;
            _hwChannelNr = hwChannelNr;
            _connectionType = connectionType;
            _transformerType = transformerType;
            _type = type;
            _dataType = dataType;
            _unitType = unitType;
            _allowedDataTypes = allowedDataTypes;
            _dir = dir;
            _quantity = quantity;
            _internalTypeName = internalTypeName;
            _isNameEditable = isNameEditable;
            this.symbolId = symbolId;
        }

        #region "IChannelType Members"

        public int ConnectionType
        {
            get { return _connectionType; }
        }

        public int HwChannelNr
        {
            get { return _hwChannelNr; }
        }

        public int TransformerType
        {
            get { return _transformerType; }
        }

        public int Type
        {
            get { return _type; }
        }

        #endregion

        #region "ICDSTypeDescriptor Members"

        public string Description
        {
            get { return _description; }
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
            get { return _typeId; }
        }

        #endregion

        #region IChannelType_v2 Members

        /// <summary>
        /// Constant false for every channel, independent of any constructor argument.
        /// </summary>
        public bool IsForceable
        {
            get { return false; }
        }

        #endregion

        #region SignalType Implementation
        /// <summary>
        /// Returns the same array instance each time, so a caller that writes into it changes this
        /// channel's data.
        /// </summary>
        public int[] AllowedInputDataTypes
        {
            get { return _allowedDataTypes; }
        }

        public int DataType
        {
            get { return _dataType; }
        }

        
        public PCMInterfaces.CDSInterfaces.TypeData.Direction Direction
        {
            get { return _dir; }
        }

        public PCMInterfaces.CDSInterfaces.TypeData.Quantity Quantity
        {
            get { return _quantity;  }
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
        #region CDSVersion 3 Implementation
        /// <summary>
        /// Returns the last constructor argument, symbolId, unchanged.
        /// </summary>
        public int SymbolType
        {
            get { return symbolId; }
        }
        #endregion
    }
}
