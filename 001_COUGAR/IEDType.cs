/*
 * Holds the fixed description of one IED type. Identity, numeric type, name, description and type
 * data are stored as passed, and the image is loaded once when the object is built.
 */
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using System;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using System.Drawing;
using System.IO;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
	public class IEDType : IIEDType
	{
		#region Data Members
		private Guid _typeId;
		private int _type;
		private string _name;
		private string _description;
		private IPCMCDSTypeData _disp;
		private string _iedBitmapPath;
        private string _internalTypeName;
        #endregion
        #region Data Collections
        private Bitmap _bitmap;
        private bool _isNameEditable;
        #endregion

        public IEDType(Guid typeId, int type, string name, string description, IPCMCDSTypeData disp, string iedBitmapPath, string internalTypeName, bool isNameEditable)
		{
			_typeId = typeId;
			_type = type;
			_name = name;
			_description = description;
			_disp = disp;
			_iedBitmapPath = iedBitmapPath;
            _internalTypeName = internalTypeName;
            _isNameEditable = isNameEditable;
            // File.Exists is false for a null, empty or missing path. In that case a 1x1
            // placeholder is used, unlike the 40x40 blanks the module and housing types fall back
            // to. IedBitmap returns this same instance on every read.
            _bitmap = File.Exists(iedBitmapPath) ? new Bitmap(iedBitmapPath) : new Bitmap(1, 1);
		}

		#region IIEDType Members

		public Bitmap IedBitmap
		{
			get
			{
				return _bitmap;

			}
		}

		public int Type
		{
			get
			{
				return _type;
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
				return _typeId;

			}
		}

		#endregion

        #region ICDSTypeDescriptor Members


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
