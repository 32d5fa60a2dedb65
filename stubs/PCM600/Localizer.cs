// Stand-in for PCM600's user management and localizer tools (DRAVEVIO.PCM.PCMInterfaces.IPCMUserManagement,
// PCMCultureInfo, Terminology, and DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer.IIEDConfigurationLocalization):
// the tool descriptors "UMS" and "Localizer" that tell the package the user's culture and the culture and
// terminology (ANSI / IEC) chosen for an IED's configuration. Plain classes keeping what is set.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DRAVEVIO.PCM.PCMInterfaces
{
    /// <summary>Terminology of an IED configuration.</summary>
    public enum Terminology
    {
        IEC = 0,
        ANSI,
        IEC61850
    }

    /// <summary>A culture together with its terminology.</summary>
    public partial class PCMCultureInfo
    {
        private readonly Terminology terminology;
        private readonly CultureInfo culture;

        public PCMCultureInfo(Terminology terminology, CultureInfo culture)
        {
            this.terminology = terminology;
            this.culture = culture;
        }

        public Terminology Terminology { get { return terminology; } }
        public CultureInfo Culture { get { return culture; } }
    }

    /// <summary>The user management tool ("UMS").</summary>
    public partial interface IPCMUserManagement
    {
        CultureInfo GetCurrentCulture();
        bool ShowWizards { get; }
    }

    public partial class PCMUserManagement : IPCMUserManagement
    {
        private CultureInfo currentCulture = CultureInfo.GetCultureInfo("en-US");
        private bool showWizards = true;

        public CultureInfo CurrentCulture { get { return currentCulture; } set { currentCulture = value; } }
        public CultureInfo GetCurrentCulture() { return currentCulture; }
        public bool ShowWizards { get { return showWizards; } set { showWizards = value; } }
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer
{
    /// <summary>The localizer tool ("Localizer"): the culture chosen for an IED's configuration.</summary>
    public partial interface IIEDConfigurationLocalization
    {
        PCMCultureInfo GetCurrentIEDConfigurationCulture(IPCMNavigatorStructureObject iedNso);
    }

    public partial class IEDConfigurationLocalization : IIEDConfigurationLocalization
    {
        private readonly Dictionary<Guid, PCMCultureInfo> cultures = new Dictionary<Guid, PCMCultureInfo>();
        private PCMCultureInfo defaultCulture = new PCMCultureInfo(Terminology.IEC, CultureInfo.GetCultureInfo("en-US"));

        public PCMCultureInfo DefaultCulture { get { return defaultCulture; } set { defaultCulture = value; } }
        public void SetIEDConfigurationCulture(IPCMNavigatorStructureObject iedNso, PCMCultureInfo culture) { cultures[iedNso.GuidValue] = culture; }

        public PCMCultureInfo GetCurrentIEDConfigurationCulture(IPCMNavigatorStructureObject iedNso)
        {
            PCMCultureInfo c;
            return iedNso != null && cultures.TryGetValue(iedNso.GuidValue, out c) ? c : defaultCulture;
        }
    }
}
