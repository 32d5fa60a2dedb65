/*
 * Describes one hardware module type for the CDS dispatcher. The constructor stores fixed
 * identity, slot and version data. The caller then fills the input and output channel lists
 * through AddInputChannel and AddOutputChannel. The channel properties build a new array on every
 * read by filtering those two lists on each channel's DataType, so callers see channels in the
 * order they were added. The binary input and output bitmaps are loaded once at construction,
 * while the analog and goose bitmaps are blank images created on each read.
 */
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using System.Drawing;
using System.IO;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
	public class HardwareModule : IHardwareModuleType
	{
		#region Data Members
		private Guid _hwBlockTypeId;
		private string _hwBlockName;
		private string _hwBitMapFile;
		private string _hwBlockDescription;
		private IPCMCDSTypeData _disp;
		private int _hwBlockType;
		private int _group;
		private int _slotsRequired;
		private int _rearPanelNo;
		private string _version;
		private IFunctionBlockType _funcBlockType;
		private HWModuleGroup _hwModuleGroup;
        private string _variant;
        private string _internalTypeName;
        private bool _isNameEditable;

        private string _binaryInputBitMapPath;
        private string _binaryOutputBitMapPath;
        private Bitmap _biBitmap;
        private Bitmap _boBitmap;
		#endregion
		#region Data Collections
		private List<IFBCreationRule> _creationRules = new List<IFBCreationRule>();
		/// <summary>
		/// The channel lists grow only through the Add methods; the filtering properties read them
		/// and never change them, and no duplicate check is made.
		/// </summary>
		private List<IChannelType> _inputchannels = new List<IChannelType>();
		private List<IChannelType> _outputchannels = new List<IChannelType>();


		#endregion

		/// <summary>
		/// No argument is validated; every value, including null strings and a null function block
		/// type, is kept as given.
		/// </summary>
		public HardwareModule(Guid hwBlockTypeId, string hwBlockName, string hwBitMapFile, string hwBlockDescription, IPCMCDSTypeData disp, int hwBlockType, int group, int slotsRequired, string version, 
            IFunctionBlockType funcBlockType, HWModuleGroup hwModuleGroup, string variant, string internalTypeName, bool isNameEditable, string binaryInputBitmapPath, string binaryOutputBitmapPath)
		{
			_hwBlockTypeId = hwBlockTypeId;
 			_hwBlockName = hwBlockName;
			_hwBitMapFile = hwBitMapFile;
 			_hwBlockDescription = hwBlockDescription;
			_disp = disp;
 			_hwBlockType = hwBlockType;
			// The rear panel number is not a constructor argument; it starts at 1 and changes only
			// through the RearPanelNumber setter.
			_rearPanelNo = 1;
 			_group = group;
			_slotsRequired = slotsRequired;
 			_version = version;
			_hwModuleGroup = hwModuleGroup;
			_variant = variant;
            _internalTypeName = internalTypeName;
            _isNameEditable = isNameEditable;
            _funcBlockType = funcBlockType;
            _binaryInputBitMapPath = binaryInputBitmapPath;
            _binaryOutputBitMapPath = binaryOutputBitmapPath;

            // File.Exists is false for a null, empty or missing path, so any of these gives a
            // blank 40x40 bitmap instead of an exception; a file that exists but is not a readable
            // image still makes the Bitmap constructor throw.
            if (File.Exists(binaryInputBitmapPath))
                _biBitmap = new Bitmap(binaryInputBitmapPath);
            else
                _biBitmap = new Bitmap(40, 40);

            if (File.Exists(binaryOutputBitmapPath))
                _boBitmap = new Bitmap(binaryOutputBitmapPath);
            else
                _boBitmap = new Bitmap(40, 40);
		}
 
		#region IHardwareModuleType Members

		/// <summary>
		/// Returns input channels whose DataType is none of the four binary kinds. Together with
		/// BinaryInputChannelTypeDescriptors it splits the input list, so each input channel
		/// appears in exactly one of the two results. For example, inputs typed [non-binary,
		/// BinaryInDI, non-binary] give two entries here and one there.
		/// </summary>
		public IChannelType[] AnalogInputChannelTypeDescriptors
		{
			get
			{
				List<IChannelType> channelsAI = new List<IChannelType>();
				foreach(IChannelType chan in _inputchannels)
				{
					if (chan.DataType != (int)ChannelDataTypes.BinaryInput && chan.DataType != (int)ChannelDataTypes.BinaryOuput &&
                        chan.DataType != (int)ChannelDataTypes.BinaryInDI &&
						chan.DataType != (int)ChannelDataTypes.BinaryOutDO)
						channelsAI.Add(chan);
				}
				return channelsAI.ToArray();;
			}
		}

		/// <summary>
		/// Output channels are split on the BinaryOuput kind alone: every output channel of any
		/// other kind lands here, and the rest land in BinaryOutputChannelTypeDescriptors.
		/// </summary>
		public IChannelType[] AnalogOutputChannelTypeDescriptors
		{
			get
			{
				List<IChannelType> channelsAO = new List<IChannelType>();
				foreach (IChannelType chan in _outputchannels)
				{
					if (chan.DataType != (int)ChannelDataTypes.BinaryOuput) 
						channelsAO.Add(chan);
				}
				return channelsAO.ToArray();
			}
		}

		/// <summary>
		/// Accepts all four binary kinds, including the output-named ones, provided the channel was
		/// added through AddInputChannel.
		/// </summary>
		public IChannelType[] BinaryInputChannelTypeDescriptors
		{
			get
			{
				List<IChannelType> channelsBI = new List<IChannelType>();
				foreach (IChannelType chan in _inputchannels)
				{
					if (chan.DataType == (int)ChannelDataTypes.BinaryInput || chan.DataType == (int)ChannelDataTypes.BinaryOuput ||
                        chan.DataType == (int)ChannelDataTypes.BinaryInDI ||
                        chan.DataType == (int)ChannelDataTypes.BinaryOutDO)
						channelsBI.Add(chan);
				}
				return channelsBI.ToArray();
			}
		}

		public IChannelType[] BinaryOutputChannelTypeDescriptors
		{
			get
			{
				List<IChannelType> channelsBO = new List<IChannelType>();
				foreach (IChannelType chan in _outputchannels)
				{
					if (chan.DataType == (int)ChannelDataTypes.BinaryOuput) 
						channelsBO.Add(chan);
				}
				return channelsBO.ToArray();
			}
		}

		/// <summary>
		/// Inputs come first, then outputs, each in insertion order; the array is new on each read,
		/// so changing it leaves the module unchanged.
		/// </summary>
		public IChannelType[] ChannelTypeDescriptors
		{
			get
			{
				List<IChannelType> allChannels = new List<IChannelType>();
				allChannels.AddRange(_inputchannels);
				allChannels.AddRange(_outputchannels);
				return allChannels.ToArray();
			}
		}

		/// <summary>
		/// Returns a new blank 40x40 bitmap on every read; nothing is loaded from a file, and each
		/// call hands back a separate object.
		/// </summary>
		public Bitmap HwModuleBitmapAnalogInputs
		{
			get
			{
				return new Bitmap(40, 40);
			}
		}

		public Bitmap HwModuleBitmapAnalogOutputs
		{
			get
			{
				return new Bitmap(40, 40);
			}
		}

		/// <summary>
		/// Returns the same instance that the constructor loaded or the setter stored, not a copy,
		/// so changes made by one caller are seen by all.
		/// </summary>
		public Bitmap HwModuleBitmapBinaryInputs
		{
			get
			{
				return _biBitmap;
			}
            set
            {
                _biBitmap = value;
            }
		}

		public Bitmap HwModuleBitmapBinaryOutputs
		{
			get
			{
				return _boBitmap;
			}
            set
            {
                _boBitmap = value;
            }
		}

		public Bitmap HwModuleBitmapGoose
		{
			get
			{
				return new Bitmap(40, 40);
			}
		}

		public int RearPanelNumber
		{
			get
			{
				return _rearPanelNo;
			}
			set
			{
				_rearPanelNo = value;
			}
		}

		public int Type
		{
			get
			{
				return _hwBlockType;
			}
		}

		public int Group
		{
			get
			{
				return _group;
			}
		}

		public int SlotsRequired
		{
			get
			{
				return _slotsRequired;
			}
		}

		public string Description
		{
			get
			{
				return _hwBlockDescription;
			}
		}

		public string Name
		{
			get
			{
				return _hwBlockName;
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
				return _hwBlockTypeId;
			}
		}
		#endregion

		public void AddCreationRule(CreationRule rule)
		{
			_creationRules.Add(rule);
		}

		public void AddInputChannel(IChannelType chan)
		{
			_inputchannels.Add(chan);
		}

		public void AddOutputChannel(IChannelType chan)
		{
			_outputchannels.Add(chan);
		}

		public string Version
		{
			get
			{
				return _version;
			}
		}


		public IFunctionBlockType FunctionType
		{
			get
			{
				return _funcBlockType;
			}
			set
			{
				_funcBlockType = value;
			}
		}

		/// <summary>
		/// Explicit interface implementation: reading Group through an IHardwareModuleType
		/// reference gives this HWModuleGroup value, while a HardwareModule reference reaches the
		/// int Group property instead.
		/// </summary>
		HWModuleGroup IHardwareModuleType.Group
		{
			get
			{
				return _hwModuleGroup;
			}
		}

		public string VariantName
		{
			get 
			{
				return _variant;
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
	}

}
