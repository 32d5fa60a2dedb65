using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    /// <summary>
    /// Lets the user choose the application design of an IED whose order code is not known (offline, no wizard run):
    /// one entry a design version found under the description file directory, in each IED variant.
    /// GetSelectedApplicationDesign returns "version,variant".
    /// </summary>
    public class AppDesignSelection : Form
    {
        /// <summary>
        /// Each design version directory yields one entry per variant, in this order, so the
        /// entries of one version are adjacent and IEC comes first.
        /// </summary>
        private static readonly string[] variants = new string[] { "IEC", "CEI" };
        private ListBox designList = new ListBox();
        private Button okButton = new Button();
        private string selectedApplicationDesign = string.Empty;

        public AppDesignSelection(IPCMNavigatorStructureObject nso)
        {
            Text = nso.Caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            designList.Dock = DockStyle.Fill;
            okButton.Text = "OK";
            okButton.Dock = DockStyle.Bottom;
            okButton.DialogResult = DialogResult.OK;
            AcceptButton = okButton;
            Controls.Add(designList);
            Controls.Add(okButton);

            string descriptionDirectory = ConPackUtilities.GetDescriptionFileDirectory(nso);
            if (Directory.Exists(descriptionDirectory))
            {
                // Subdirectory names are the versions. A missing directory leaves the list empty,
                // and the result stays an empty string.
                List<string> versions = new List<string>(Directory.GetDirectories(descriptionDirectory));
                // Sorted by full path string, and the last version in this order becomes the
                // default. Character order puts "10" before "9".
                versions.Sort();
                foreach (string version in versions)
                    foreach (string variant in variants)
                        designList.Items.Add(Path.GetFileName(version) + "," + variant);
            }
            if (designList.Items.Count > 0)
            {
                // Selects the first entry of the last version. For example, 3 versions give 6
                // entries, and index 6 - 2 = 4 is the last version with IEC.
                designList.SelectedIndex = designList.Items.Count - variants.Length;
                selectedApplicationDesign = designList.SelectedItem.ToString();
            }
            // Clearing the selection keeps the previous choice rather than resetting it to empty.
            designList.SelectedIndexChanged += delegate(object sender, EventArgs e)
            {
                if (designList.SelectedItem != null)
                    selectedApplicationDesign = designList.SelectedItem.ToString();
            };
        }

        /// <summary>The chosen design as "version,variant" (the newest version in the IEC variant unless the user chose another).</summary>
        public string GetSelectedApplicationDesign()
        {
            return selectedApplicationDesign;
        }
    }
}
