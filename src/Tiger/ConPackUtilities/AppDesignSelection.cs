using System.IO;
using System.Windows.Forms;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities
{
    /// <summary>
    /// Lets the user pick the application design version folder for a node without order-code version information.
    /// </summary>
    public class AppDesignSelection : Form
    {
        private readonly ListBox designList = new ListBox();

        public AppDesignSelection(IPCMNavigatorStructureObject nso)
        {
            Text = "Application design: " + nso.Caption;
            string designsDirectory = ConPackUtilities.GetApplicationDesignsDirectory();
            if (Directory.Exists(designsDirectory))
            {
                // An application design folder holds the complete AD file the callers then read.
                foreach (string folder in Directory.GetDirectories(designsDirectory))
                    if (File.Exists(Path.Combine(folder, "pc00_complete.xml")))
                        designList.Items.Add(Path.GetFileName(folder));
            }
            if (designList.Items.Count > 0)
                designList.SelectedIndex = 0;
            designList.Dock = DockStyle.Fill;

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.Dock = DockStyle.Bottom;
            AcceptButton = okButton;

            Controls.Add(designList);
            Controls.Add(okButton);
        }

        /// <summary>
        /// The chosen version folder name, e.g. "4.0"; empty when the dialog was not confirmed.
        /// </summary>
        public string GetSelectedApplicationDesign()
        {
            if (DialogResult != DialogResult.OK || designList.SelectedItem == null)
                return "";
            return (string)designList.SelectedItem;
        }
    }
}
