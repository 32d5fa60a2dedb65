/*
 * Extends the function block type with ANSI and IEC names; everything else, including the signal
 * queries, comes unchanged from FunctionBlockType.
 */
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using System;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes
{
	public class FunctionBlockType_v2 : FunctionBlockType, IFunctionBlockType_v2
	{
		private string _ansiName;
		private string _iecName;

		public FunctionBlockType_v2()
		{
		}

        /// <summary>
        /// Runs the base parameterless constructor first, then assigns the protected base fields
        /// itself instead of calling the base field-setting constructor. A field added to that
        /// constructor must therefore also be set here, or it keeps its initializer.
        /// </summary>
        public FunctionBlockType_v2(Guid funcOID, string fnBlockName, string fnBlockDescription, IPCMCDSTypeData disp, string fnBlockCategory, int fnBlockMaxNoOfInstances, int fnBlockType, string fbVersion,
            bool isSystemFunc, DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.LogicType logicType, string structurePath, DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.PCMDataVisibility vis,
            string internalTypeName, bool isNameEditable, string ansiName, string iecName)
		{
			_fnBlockName = fnBlockName;
			_fnBlockDescription = fnBlockDescription;
			_disp = disp;
			_fnBlockMaxNoOfInstances = fnBlockMaxNoOfInstances;
			_fnBlockType = fnBlockType;
			_fbVersion = fbVersion;
			_funcOID = funcOID;
			_fnBlockCategory = fnBlockCategory;
			_isSystemFunc = isSystemFunc;
            _logicType = logicType;
            _structurePath = structurePath;
            _visibility = vis;
            _internalTypeName = internalTypeName;
            _isNameEditable = isNameEditable;
			_ansiName = ansiName;
			_iecName = iecName;
        }

		#region IFunctionBlockType_v2 Members

		public string ANSIName
		{
			get
			{
				return _ansiName;
			}
		}

		public string IECName
		{
			get
			{
				return _iecName;
			}
		}

		#endregion
	}
}
