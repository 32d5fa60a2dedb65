// Stand-in for PCM600's signal matrix (SMT) and graphical display editor (GDE) capability API
// (DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability, ...Tools.GDEInterfaces.GDECapability): the
// capability objects that an object type hands to the host's SMT and GDE tools, the grid and GUI settings they
// give, the brokers through which the object type hands them out, and the GOOSE receive logical device (a module kind).
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces.IEC61850Interfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability
{
    /// <summary>The grids (tabs) of the signal matrix.</summary>
    public enum SMTGridType
    {
        BinaryInput,
        BinaryOutput,
        AnalogInput,
        AnalogOutput,
        Functions,
        GOOSE,
        ExtraGrid
    }

    /// <summary>What the signal matrix shows as the text of a row or column.</summary>
    public enum SMTItemTextToDisplay
    {
        SignalName = 0,
        UserDefinedName = 1,
        SignalNameAndUserDefinedName = 2
    }

    /// <summary>Constants of the host's signal matrix.</summary>
    public partial class SMTMatrixConstants
    {
        public const SMTItemTextToDisplay ApplicationDefaultDisplayMode = SMTItemTextToDisplay.SignalName;
    }

    /// <summary>The settings of one signal matrix grid.</summary>
    public partial interface IPCMSMTGridSettings
    {
        bool AllowConnectionToSelf { get; }
        bool BinaryGrid { get; }
        SMTItemTextToDisplay DisplayMode { get; }
        bool GlueLogicEnabled { get; }
        Guid GridID { get; }
        string GridName { get; }
        int GridOrder { get; }
        SMTGridType GridType { get; }
        int GridVisibility { get; }
        string HelpKeyword { get; }
        bool InverterFunctionalitySupported { get; }
        bool NotifyOnExistingConnection { get; }
        bool ResizeColumns { get; }
        bool ResizeRows { get; }
        List<Type> SourceModuleTypes { get; }
        List<IEC61850DataType> SourceGooseDataTypes { get; }
        bool SourceObjectsAsRows { get; }
        Quantity SourceQuantity { get; }
        List<Type> TargetModuleTypes { get; }
        Quantity TargetQuantity { get; }
    }

    /// <summary>The signal matrix capability of an IED.</summary>
    public partial interface IPCMSMTCapability
    {
        List<IPCMSMTGridSettings> GetSMTGridSettings(IPCMNavigatorStructureObject nso);
    }

    /// <summary>Hands out the signal matrix capability (the object type implements it).</summary>
    public partial interface IPCMSMTCapabilityBroker
    {
        IPCMSMTCapability PCMCapability();
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability
{
    /// <summary>The GUI settings of the graphical display editor for an IED.</summary>
    public partial interface IPCMGDEGUISettings
    {
        int DefaultLineWidth { get; }
        Terminology DefaultSymbolStandard { get; }
        bool? DisableIEDTextFont { get; }
        bool? DisableLinkLineWidth { get; }
        bool? DisablePartialReadWrite { get; }
        bool? DisableSymbolLibraryOption { get; }
        bool? DisableSymbolSize { get; }
        int MaxDisplayPageSupported { get; }
        int[] SupportedLineWidths { get; }
    }

    /// <summary>The graphical display editor capability of an IED.</summary>
    public partial interface IPCMGDECapability
    {
        IPCMGDEGUISettings GetGDEGUISettings(IPCMNavigatorStructureObject nso);
    }

    /// <summary>Hands out the display editor capability (the object type implements it).</summary>
    public partial interface IPCMGDECapabilityBroker
    {
        IPCMGDECapability GetPCMGDECapability();
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData
{
    /// <summary>A GOOSE receive logical device of an IED (a source module kind of the signal matrix).</summary>
    public partial interface IGooseReceiveLogicalDevice : ICDSObject
    {
    }
}
