/*
 * Describes a housing type. The slot count, contiguity flag and identity data come from the
 * constructor. The module types and valid slot configurations the housing accepts are added
 * afterwards through AddModuleType and AddHousingConfiguration. Readers receive copies of both
 * lists, and the front and rear images are reloaded from disk on each read.
 */
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using System.Collections;
using System.Drawing;
using System.IO;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
	public class HousingType : IHousingType
	{
		#region Data Members
		private string _frontBitmapPath;
		private string _rearBitmapPath;
		private bool _isContiguos;
		private int _numberOfSlots;
		private int _type;
		private string _description;
		private string _name;
		private IPCMCDSTypeData _disp;
        private Guid _typeOID;
        private string _internalTypeName;
        private bool _isNameEditable;

        #endregion
        #region Data Collections
		/// <summary>
		/// Both lists grow only through the Add methods; duplicates are not checked, so adding the
		/// same entry twice lists it twice.
		/// </summary>
		private List<IHardwareModuleType> _moduleTypes = new List<IHardwareModuleType>();
		private List<ISlotConfigurationDescriptor> _validConfigurations = new List<ISlotConfigurationDescriptor>();

		
		#endregion
		public HousingType(string frontBitmapPath, string rearBitmapPath, bool isContiguos, int numberOfSlots, int type, string description, string name, 
			IPCMCDSTypeData disp, Guid typeOID, string internalTypeName, bool isNameEditable)
		{
			_frontBitmapPath = frontBitmapPath;
			_rearBitmapPath = rearBitmapPath;
			_isContiguos = isContiguos;
			_numberOfSlots = numberOfSlots;
			_type = type;
			_description = description;
			_name = name;
			_disp = disp;
            _typeOID = typeOID;
            _internalTypeName = internalTypeName;
            _isNameEditable = isNameEditable;
        }

		#region IHousingType Members

		/// <summary>
		/// Loads a new Bitmap from disk on each read, so a file that changed after construction is
		/// picked up and each result is a separate object; a null, empty or missing path gives a
		/// blank 40x40 image.
		/// </summary>
		public System.Drawing.Bitmap FrontBitmap
		{
			get
			{
				if ((!string.IsNullOrEmpty(_frontBitmapPath)) && File.Exists(_frontBitmapPath))
				{
					return new Bitmap(_frontBitmapPath);
				}
				return new Bitmap(40, 40);
			}
		}

		public bool IsContiguous
		{
			get
			{
				return _isContiguos;
			}
		}

		public IHardwareModuleType[] ModuleTypes
		{
			get
			{
				return _moduleTypes.ToArray();
			}
		}

		public int NumberOfSlots
		{
			get
			{
				return _numberOfSlots;
			}
		}

		public System.Drawing.Bitmap RearBitmap
		{
			get
			{
				if ((!string.IsNullOrEmpty(_rearBitmapPath)) && File.Exists(_rearBitmapPath))
				{
					return new Bitmap(_rearBitmapPath);
				}
				return new Bitmap(40, 40);
			}
		}

		public int Type
		{
			get
			{
				return _type;
			}
		}

		/// <summary>
		/// Wraps a copy of the configuration list in a non-generic ArrayList; adding to or removing
		/// from it does not change the housing.
		/// </summary>
		public ArrayList ValidHousingConfigurations
		{
			get
			{
				return new ArrayList(_validConfigurations);
			}
		}

		public string Description
		{
			get
			{
				return _description;
			}
		}

		public string Name
		{
			get
			{
				return _name;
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
                return _typeOID;
			}
		}

        #endregion
		public void AddModuleType(IHardwareModuleType hwtype)
		{
			_moduleTypes.Add(hwtype);
		}

		public void AddHousingConfiguration(ISlotConfigurationDescriptor scd)
		{
			_validConfigurations.Add(scd);	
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
}
