/*
 * Describes one function block type. Identity, category, instance limit, version, logic type,
 * structure path and visibility come from the constructor, while signals and creation rules are
 * appended afterwards through AddSignal and AddCreationRule. The signal queries filter the single
 * signal list on each signal's Direction and return new arrays, keeping list order and leaving the
 * list itself unchanged. The fields are protected so that FunctionBlockType_v2 can fill them
 * directly.
 */
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes
{
	public class FunctionBlockType : IFunctionBlockType
	{
		protected string _fnBlockCategory;
		protected string _fnBlockName;
		protected string _fnBlockDescription;
		protected IPCMCDSTypeData _disp;
		protected int _fnBlockMaxNoOfInstances;
		protected int _fnBlockType;
		protected string _fbVersion;
		protected Guid _funcOID;
		protected bool _isSystemFunc;

		/// <summary>
		/// Both lists are shared with the subclass and grow only through the Add methods; no
		/// duplicate check is made.
		/// </summary>
		protected List<IFBCreationRule> _creationRules = new List<IFBCreationRule>();
        protected List<ISignalType> _signals = new List<ISignalType>();
        protected LogicType _logicType = LogicType.NotSupported;
        protected string _structurePath = "";
        protected PCMDataVisibility _visibility = PCMDataVisibility.AllCategogories;
        protected string _internalTypeName;
        protected bool _isNameEditable;    
		
		/// <summary>
		/// Leaves every field at its initializer: empty lists, LogicType.NotSupported, an empty
		/// structure path, AllCategogories visibility, and null strings and type data.
		/// </summary>
		public FunctionBlockType()
		{
		}

        public FunctionBlockType(Guid funcOID, string fnBlockName, string fnBlockDescription, IPCMCDSTypeData disp, string fnBlockCategory, int fnBlockMaxNoOfInstances, int fnBlockType, string fbVersion, 
            bool isSystemFunc, DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.LogicType logicType, string structurePath, DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.PCMDataVisibility vis,
            string internalTypeName, bool isNameEditable)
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
		}

		#region IFunctionBlockType Members

		public string CategoryName
		{
			get
			{
				return _fnBlockCategory;
			}
		}

		public double ExecTimeAvgMs
		{
			get
			{
				// hard coded for the time
				return 1000.0;
			}
		}

		public double ExecTimeMaxMs
		{
			get
			{
				// hard coded for the time
				return 1000.0;
			}
		}

		public double ExecTimeMinMs
		{
			get
			{
				// hard coded for the time
				return 1000.0;
			}
		}

		public IFBCreationRule[] GetCreationRules()
		{
			return _creationRules.ToArray();
		}

		/// <summary>
		/// Matches Direction.Input exactly, so signals marked Either are left out here, although
		/// GetSignalTypeDescriptors(Direction.Input) includes them.
		/// </summary>
		public ISignalType[] GetInputSignalTypeDescriptors()
		{
			List<ISignalType> signalsIn = new List<ISignalType>();
			foreach (ISignalType sig in _signals)
			{
				if (sig.Direction == Direction.Input) signalsIn.Add(sig);
			}
			return signalsIn.ToArray();
		}

		public ISignalType[] GetOutputSignalTypeDescriptors()
		{
			List<ISignalType> signalsOut = new List<ISignalType>();
			foreach (ISignalType sig in _signals)
			{
				if (sig.Direction == Direction.Output) signalsOut.Add(sig);
			}
			return signalsOut.ToArray();
		}

		public int MaxNumberOfInstances
		{
			get
			{
				return _fnBlockMaxNoOfInstances;
			}
		}

		public ISignalType[] SignalTypeDescriptors
		{
			get
			{
				return _signals.ToArray();
			}
		}

		public int Type
		{
			get
			{
				return _fnBlockType;
			}
		}

		public string Version
		{
			get
			{
				return _fbVersion;
			}
		}

		#endregion

		#region ICDSTypeDescriptor Members

		public string Description
		{
			get
			{
				return _fnBlockDescription;
			}
		}

		/// <summary>
		/// Name is the only identity value here with a setter; TypeObjectId, Type and Version stay
		/// as constructed.
		/// </summary>
		public string Name
		{
			get
			{
				return _fnBlockName;
			}
            set
            {
                _fnBlockName = value;
            }
		}

		public IPCMCDSTypeData TypeData
		{
			get
			{
				return _disp;
			}
		}

		public Guid TypeObjectId
		{
			get
			{
				return _funcOID;
			}
		}

		#endregion

		/// <summary>
		/// Takes the concrete CreationRule from the CDSDispatcher namespace rather than any
		/// IFBCreationRule; GetCreationRules returns the rules as a new array in the order they
		/// were added.
		/// </summary>
		public void AddCreationRule(DRAVEVIO.PCM.COUGAR.CDSDispatcher.CreationRule rule)
		{
            _creationRules.Add(rule);
		}

		public void AddSignal(ISignalType sig)
		{
            _signals.Add(sig);
		}

        #region IFunctionBlockType Members


        /// <summary>
        /// Always false; this type keeps no parameter data.
        /// </summary>
        public bool HasParameters
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Either returns every signal. For Input or Output, &amp;&amp; binds tighter than ||, so
        /// each test reads as: the request matches this signal's direction, or the signal is
        /// Either. A signal marked Either passes the first test, and continue stops it from being
        /// added twice. For example, signals [Input, Output, Either] asked for Output give [Output,
        /// Either].
        /// </summary>
        public ISignalType[] GetSignalTypeDescriptors(Direction direction)
        {
            List<ISignalType> ret = new List<ISignalType>();

            if (direction == Direction.Either)
            {
                return _signals.ToArray();
            }
            else
            {
                foreach (ISignalType sig in _signals)
                {
                    if ((direction == Direction.Input) && (sig.Direction == Direction.Input) || sig.Direction == Direction.Either)
                    {
                        ret.Add(sig);
                        continue;
                    }
                    if ((direction == Direction.Output) && (sig.Direction == Direction.Output) || sig.Direction == Direction.Either)
                    {
                        ret.Add(sig);
                        continue;
                    }
                }
                return ret.ToArray();
            }
        }

        #region IFunctionBlockType Members


        public bool IsSystemFunction
        {
            get
            {
                return _isSystemFunc;
            }
            set
            {
                _isSystemFunc = value;
            }
        }

        public LogicType LogicType
        {
            get
            {
                return _logicType;
            }
        }

        public string StructurePath
        {
            get
            {
                return _structurePath;
            }
            set
            {
                _structurePath = value;
            }
        }

        public PCMDataVisibility Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                _visibility = value;
            }
        }

        public string InternalTypeName
        {
            get
            {
                return _internalTypeName;
            }
        }

        public bool IsNameEditable
        {
            get { return _isNameEditable; }
        }

        #endregion
    }
}
