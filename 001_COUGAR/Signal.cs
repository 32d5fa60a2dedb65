/*
 * Describes one signal type as a fixed set of values. The constructor copies each argument into a
 * private field, and the read-only properties hand those values back unchanged. The one computed
 * property is Allowed61850InputDataTypes. It converts the stored integer data-type codes into IEC
 * 61850 data types each time it is read. Signal_v3 passes the shared values to Signal's
 * constructor and adds a user-defined name reference and a grid visibility value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.IEC61850Interfaces;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    /// <summary>
    /// No setters exist, so every value is fixed once the constructor returns.
    /// </summary>
    public class Signal : ISignalType
    {
        private Guid _typeId;
        private string _name;
        private string _description;
        private int _dataType;
        private int _displayOrder;
        private string _formatCaption;
        private int _type;
        private int _unitType;
        /// <summary>
        /// Returned as TypeData, the type data this signal was created with.
        /// </summary>
        private IPCMCDSTypeData _disp;
        private string _defaultValue;
        private bool _isConnectionMandatory;
        /// <summary>
        /// Holds the caller's array by reference, so later changes to that array show up in both
        /// AllowedInputDataTypes and Allowed61850InputDataTypes.
        /// </summary>
        private int[] _allowedDataTypes;
        private Direction _dir;
        private string _internalTypeName;
        private bool _isNameEditable;
        private Quantity _quantity;
        private PCMDataVisibility _pcmDataVisibility;

        /// <summary>
        /// Most arguments go into the field of the same name; pcmDataVisibility is what the
        /// Visibility property returns.
        /// </summary>
        public Signal(Guid typeId, string name, string description, int dataType, int displayOrder, string formatCaption, 
            int type, int unitType, int visibility, IPCMCDSTypeData disp, string defaultValue,
            bool isConnectionMandatory, int[] allowedDataTypes, Direction dir,
            Quantity quantity, PCMDataVisibility pcmDataVisibility, string internalTypeName, bool isNameEditable)
        {
            _typeId = typeId;
            _name = name;
            _description = description;
            _dataType = dataType;
            _displayOrder = displayOrder;
            _formatCaption = formatCaption;
            _type = type;
            _unitType = unitType;
            _disp = disp;
            _defaultValue = defaultValue;
            _isConnectionMandatory = isConnectionMandatory;
            _allowedDataTypes = allowedDataTypes;
            _dir = dir;
            _pcmDataVisibility = pcmDataVisibility;
            _quantity = quantity;
            _internalTypeName = internalTypeName;
            _isNameEditable = isNameEditable;
        }

        #region ISignalType Members

        public int[] AllowedInputDataTypes
        {
            get { return _allowedDataTypes; }
        }

        public int DataType
        {
            get { return _dataType; }
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
        }

        public int DisplayOrder
        {
            get { return _displayOrder; }
        }

        public string FormatCaption
        {
            get { return _formatCaption; }
        }

        public bool IsConnectionMandatory
        {
            get { return _isConnectionMandatory; }
        }

        public int Type
        {
            get { return _type; }
        }

        public int UnitType
        {
            get { return _unitType; }
        }

        /// <summary>
        /// Reports false no matter what the constructor was given.
        /// </summary>
        public bool IsForceable
        {
            get { return false; }
        }

        #endregion

        #region ICDSTypeDescriptor Members

        public string Description
        {
            get { return _description; }
        }

        public string Name
        {
            get { return _name; }
        }

        public IPCMCDSTypeData TypeData
        {
            get { return _disp; }
        }

        public Guid TypeObjectId
        {
            get { return _typeId; }
        }

        #endregion

        /// <summary>
        /// Translates each stored code, in order, into one IEC 61850 type, so the result is as long
        /// as _allowedDataTypes. For example, codes for Boolean, FloatQualityTimestamp and
        /// MultiEnum give BOOLEAN, FLOAT_32 and INT64.
        /// </summary>
        public IEC61850DataType[] Allowed61850InputDataTypes
        {
            get
            {
                // A new list is built on every read, so callers never share a result.
                List<IEC61850DataType> returnTypesList = new List<IEC61850DataType>();
                // A null _allowedDataTypes makes this loop throw a NullReferenceException.
                foreach (int type in _allowedDataTypes)
                {
                    switch (type)
                    {
                        case (int)CDSDataType.Boolean:
                            returnTypesList.Add(IEC61850DataType.BOOLEAN);
                            break;
                        case (int)CDSDataType.Float:
                            returnTypesList.Add(IEC61850DataType.FLOAT_32);
                            break;
                        // This maps to the same FLOAT_32 as plain Float, so an input holding both
                        // codes yields FLOAT_32 twice.
                        case (int)CDSDataType.FloatQualityTimestamp:
                            returnTypesList.Add(IEC61850DataType.FLOAT_32);
                            break;
                        case (int)CDSDataType.Integer:
                            returnTypesList.Add(IEC61850DataType.INT32);
                            break;
                        case (int)CDSDataType.MvSimple:
                            returnTypesList.Add(IEC61850DataType.MV);
                            break;
                        case (int)CDSDataType.CmvSimple:
                            returnTypesList.Add(IEC61850DataType.CMV);
                            break;
                        case (int)CDSDataType.CtSimple:
                            returnTypesList.Add(IEC61850DataType.CT);
                            break;
                        case (int)CDSDataType.VtSimple:
                            returnTypesList.Add(IEC61850DataType.VT);
                            break;
                        case (int)CDSDataType.MultiEnum:
                            returnTypesList.Add(IEC61850DataType.INT64);
                            break;
                        // A code with no case here still adds an entry, UNSPECIFIED, instead of
                        // being dropped, which keeps positions aligned with the input codes.
                        default:
                            returnTypesList.Add(IEC61850DataType.UNSPECIFIED);
                            break;
                    }
                }
                return returnTypesList.ToArray();
            }
        }
        public Direction Direction
        {
            get { return _dir; }
        }
        public Quantity Quantity
        {
            get { return _quantity; }
        }
        public PCMDataVisibility Visibility
        {
            get { return _pcmDataVisibility; }
        }
        public string InternalTypeName
        {
            get { return _internalTypeName; }
        }
        public bool IsNameEditable
        {
            get { return _isNameEditable; }
        }
    }

    /// <summary>
    /// V3 version of signal type. Needed to distinguish between CDS v2.2 and v3.0 versions.
    /// </summary>
    public class Signal_v3 : Signal, ISignalType_v3
    {
        /// <summary>
        /// These two values exist only on the v3 type and are stored alongside everything the base
        /// class holds.
        /// </summary>
        private Guid _userDefinedNameRef;
        private int _gridVisibility;

        /// <summary>
        /// Passes the eighteen shared arguments through to Signal unchanged, then stores the two
        /// v3-only values.
        /// </summary>
        public Signal_v3(Guid typeId, string name, string description, int dataType, int displayOrder, string formatCaption,
            int type, int unitType, int visibility, IPCMCDSTypeData disp, string defaultValue,
            bool isConnectionMandatory, int[] allowedDataTypes, Direction dir,
            Quantity quantity, PCMDataVisibility pcmDataVisibility, string internalTypeName, bool isNameEditable, Guid userDefinedNameRef, int gridVisibility)
            : base(typeId, name, description, dataType, displayOrder, formatCaption, type, unitType, visibility, disp, defaultValue, isConnectionMandatory,
            allowedDataTypes, dir, quantity, pcmDataVisibility, internalTypeName, isNameEditable)
        {
            _userDefinedNameRef = userDefinedNameRef;
            _gridVisibility = gridVisibility;
        }

        #region ISignalType_v3 Members

        public Guid UserDefinedNameRef
        {
            get { return _userDefinedNameRef; }
        }

        public int GridVisibility
        {
            get { return _gridVisibility; }
        }

        #endregion
    }
}
