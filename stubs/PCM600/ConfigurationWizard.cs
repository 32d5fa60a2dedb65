// Stand-in for PCM600's configuration wizard API (DRAVEVIO.PCM.PCMConfigurationWizard): the interface that a
// package's wizard implements, the wizard control interface through which the package drives the host's
// dialog, and the host's dialog PCMConfigurationWizard(nso). The dialog asks the object's type
// (IPCMConfigurationWizardBroker) for the package's wizard, calls SetWizardControl, SetTargetObject and
// GetWizardPages, shows the wizard control that holds the returned pages, and raises Next, Back, Finish
// and Cancel to the package.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.PCMConfigurationWizard
{
    public partial interface IPCMConfigurationWizard
    {
        void SetWizardControl(IPCMConfigurationWizardControl wizardControl);
        void SetTargetObject(IPCMNavigatorStructureObject nso);
        WizardPage[] GetWizardPages();
    }

    /// <summary>The host's wizard window as the package's wizard sees it.</summary>
    public partial interface IPCMConfigurationWizardControl
    {
        event CancelEventHandler NextClick;
        event CancelEventHandler BackClick;
        event EventHandler FinishClick;
        event EventHandler CancelClick;
        string Title { get; set; }
        Image Picture { get; set; }
        Panel TrailerPanel { get; }
        Status ShowBackButton { get; set; }
        Status ShowNextButton { get; set; }
        Status ShowFinishButton { get; set; }
        Status EnableBackButton { get; set; }
        Status EnableNextButton { get; set; }
        Status EnableFinishButton { get; set; }
        Status EnableCancelButton { get; set; }
    }

    /// <summary>The host's wizard dialog for one navigator object.</summary>
    public partial class PCMConfigurationWizard : Form, IPCMConfigurationWizardControl
    {
        public event CancelEventHandler NextClick;
        public event CancelEventHandler BackClick;
        public event EventHandler FinishClick;
        public event EventHandler CancelClick;

        private readonly IPCMNavigatorStructureObject nso;
        private readonly IPCMConfigurationWizard wizard;
        private readonly HelpProvider helpProvider = new HelpProvider();
        private WizardControl wizardControl;
        private Image picture = new Bitmap(64, 32);
        private Status showBack, showNext, showFinish, enableBack, enableNext, enableFinish, enableCancel;

        public PCMConfigurationWizard(IPCMNavigatorStructureObject nso)
        {
            this.nso = nso;
            Text = nso.Caption;
            ClientSize = new Size(455, 418);
            IPCMConfigurationWizardBroker broker = nso.PCMObjectType as IPCMConfigurationWizardBroker;
            if (broker == null)
                throw new InvalidOperationException("The object type of '" + nso.Caption + "' has no configuration wizard.");
            wizard = broker.GetConfigurationWizard();
            wizard.SetWizardControl(this);
            wizard.SetTargetObject(nso);
            HostPages(wizard.GetWizardPages());
        }

        /// <summary>The package's wizard shown in this dialog.</summary>
        public IPCMConfigurationWizard Wizard { get { return wizard; } }

        public WizardControl GetWizardControl() { return wizardControl; }

        /// <summary>Shows the wizard control that holds the pages (or a new one holding them).</summary>
        private void HostPages(WizardPage[] pages)
        {
            Control owner = pages != null && pages.Length > 0 ? pages[0].Parent : null;
            while (owner != null && !(owner is WizardControl)) owner = owner.Parent;
            wizardControl = (WizardControl)owner;
            if (wizardControl == null)
            {
                wizardControl = new WizardControl();
                if (pages != null) wizardControl.WizardPages.AddRange(pages);
            }
            if (wizardControl.Parent != null) wizardControl.Parent.Controls.Remove(wizardControl);
            wizardControl.Dock = DockStyle.Fill;
            Controls.Add(wizardControl);

            wizardControl.NextClick += delegate(object sender, CancelEventArgs e) { if (NextClick != null) NextClick(sender, e); };
            wizardControl.BackClick += delegate(object sender, CancelEventArgs e) { if (BackClick != null) BackClick(sender, e); };
            wizardControl.FinishClick += delegate(object sender, EventArgs e)
            {
                if (FinishClick != null) FinishClick(sender, e);
                DialogResult = DialogResult.OK;
                Close();
            };
            wizardControl.CancelClick += delegate(object sender, EventArgs e)
            {
                if (CancelClick != null) CancelClick(sender, e);
                DialogResult = DialogResult.Cancel;
                Close();
            };
            Title = Title;
            Picture = picture;
            ApplyButtons();
        }

        private void ApplyButtons()
        {
            if (wizardControl == null || wizardControl.IsDisposed) return;
            wizardControl.ShowBackButton = showBack;
            wizardControl.ShowNextButton = showNext;
            wizardControl.ShowFinishButton = showFinish;
            wizardControl.EnableBackButton = enableBack;
            wizardControl.EnableNextButton = enableNext;
            wizardControl.EnableFinishButton = enableFinish;
            wizardControl.EnableCancelButton = enableCancel;
        }

        public string Title
        {
            get { return Text; }
            set
            {
                Text = value;
                if (wizardControl != null && !wizardControl.IsDisposed) wizardControl.Title = value;
            }
        }

        public Image Picture
        {
            get { return picture; }
            set
            {
                picture = value;
                if (wizardControl != null && !wizardControl.IsDisposed) wizardControl.Picture = value;
            }
        }

        public Panel TrailerPanel { get { return wizardControl != null ? wizardControl.TrailerPanel : null; } }

        public Status ShowBackButton { get { return showBack; } set { showBack = value; ApplyButtons(); } }
        public Status ShowNextButton { get { return showNext; } set { showNext = value; ApplyButtons(); } }
        public Status ShowFinishButton { get { return showFinish; } set { showFinish = value; ApplyButtons(); } }
        public Status EnableBackButton { get { return enableBack; } set { enableBack = value; ApplyButtons(); } }
        public Status EnableNextButton { get { return enableNext; } set { enableNext = value; ApplyButtons(); } }
        public Status EnableFinishButton { get { return enableFinish; } set { enableFinish = value; ApplyButtons(); } }
        public Status EnableCancelButton { get { return enableCancel; } set { enableCancel = value; ApplyButtons(); } }

        /// <summary>Points the dialog's F1 help at a topic of the package's help file.</summary>
        public void SetWizardControlHelp(string helpFile, HelpNavigator helpNavigator, string helpKeyword)
        {
            helpProvider.HelpNamespace = helpFile;
            helpProvider.SetHelpNavigator(this, helpNavigator);
            helpProvider.SetHelpKeyword(this, helpKeyword);
            helpProvider.SetShowHelp(this, true);
        }

        public void UnsetWizardControlHelp()
        {
            helpProvider.SetShowHelp(this, false);
        }
    }
}
