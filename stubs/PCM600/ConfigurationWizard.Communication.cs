// Stand-in for PCM600's communication configuration wizard (DRAVEVIO.PCM.Communication.CommunicationConfigWizard):
// the host's own wizard for an object's communication settings, which a package's wizard may hold beside its
// own. It keeps the object and the wizard window handed to it; its pages are those of its wizard control.
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Forms;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.Communication
{
    public partial class CommunicationConfigWizard : WizardDialog, IPCMConfigurationWizard
    {
        private IPCMNavigatorStructureObject nso;
        private IPCMConfigurationWizardControl parentWizard;

        public void SetWizardControl(IPCMConfigurationWizardControl wizardControl) { parentWizard = wizardControl; }

        public void SetTargetObject(IPCMNavigatorStructureObject nso) { this.nso = nso; }

        public WizardPage[] GetWizardPages()
        {
            WizardPage[] pages = new WizardPage[WizardControl.WizardPages.Count];
            for (int i = 0; i < pages.Length; i++) pages[i] = WizardControl.WizardPages[i];
            return pages;
        }
    }
}
