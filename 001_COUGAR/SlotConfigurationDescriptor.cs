/*
 * Describes where a hardware module may sit in a slot configuration, as fixed values set once. The
 * constructor copies its nine arguments into private fields, and the properties return them.
 * Description and IsNameEditable do not read any stored value; they return an empty string and
 * false.
 */
using System;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    public class SlotConfigurationDescriptor : ISlotConfigurationDescriptor
    {
        private bool _hasFixedPosition;
        private int _hwModuleGroup;
        private int _hwModuleType;
        private bool _isOptional;
        private int _position;
        private IPCMCDSTypeData _disp;
        private Guid _typeId;
        private string _name;
        private string _internalTypeName;

        /// <summary>
        /// The TypeId argument becomes TypeObjectId and disp becomes TypeData; the rest map to
        /// properties of matching names.
        /// </summary>
        public SlotConfigurationDescriptor(bool hasFixedPosition, int hwModuleGroup, int hwModuleType,
            bool isOptional, int position, IPCMCDSTypeData disp, Guid TypeId, string name, string internalTypeName)
        {
            _hasFixedPosition = hasFixedPosition;
            _hwModuleGroup = hwModuleGroup;
            _hwModuleType = hwModuleType;
            _isOptional = isOptional;
            _position = position;
            _disp = disp;
            _typeId = TypeId;
            _name = name;
            _internalTypeName = internalTypeName;
        }

        #region ISlotConfigurationDescriptor Members

        public bool HasFixedPosition
        {
            get { return _hasFixedPosition; }
        }

        public int HwModuleGroup
        {
            get { return _hwModuleGroup; }
        }

        public int HwModuleType
        {
            get { return _hwModuleType; }
        }

        public bool IsOptional
        {
            get { return _isOptional; }
        }

        public int Position
        {
            get { return _position; }
        }

        #endregion

        #region ICDSTypeDescriptor Members

        /// <summary>
        /// Returns an empty string whatever was passed in, because the constructor takes no
        /// description.
        /// </summary>
        public string Description
        {
            get { return ""; }
        }
              

        public string InternalTypeName
        {
            get { return _internalTypeName; }
        }

        /// <summary>
        /// Fixed to false, so a slot's name is never reported as editable.
        /// </summary>
        public bool IsNameEditable
        {
            get { return false; }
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
    }
}
