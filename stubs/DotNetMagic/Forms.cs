// Stand-in for the Crownwood DotNetMagic wizard dialog (Crownwood.DotNetMagic.Forms.WizardDialog): a plain
// Windows Forms Form that owns a WizardControl filling it. Finish closes it with OK, Cancel with Cancel,
// while the wizard control is still its own.
using System;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;

namespace Crownwood.DotNetMagic.Forms
{
    public partial class WizardDialog : Form
    {
        /// <summary>The dialog's wizard control (created before a derived class initializes its components).</summary>
        public WizardControl wizardControl;

        public WizardDialog()
        {
            wizardControl = new WizardControl();
            wizardControl.Dock = DockStyle.Fill;
            wizardControl.FinishClick += delegate { CloseWith(DialogResult.OK); };
            wizardControl.CancelClick += delegate { CloseWith(DialogResult.Cancel); };
            Controls.Add(wizardControl);
        }

        public WizardControl WizardControl { get { return wizardControl; } }

        /// <summary>Closes the dialog, unless its wizard control has been handed to another window.</summary>
        private void CloseWith(DialogResult result)
        {
            if (wizardControl == null || wizardControl.Parent != this) return;
            DialogResult = result;
            Close();
        }
    }
}
