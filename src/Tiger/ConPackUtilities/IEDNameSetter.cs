using System;
using System.Windows.Forms;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities
{
    /// <summary>
    /// Dialog that sets the IED name (SCL technical key) of a node.
    /// </summary>
    public class IEDNameSetter : Form
    {
        private const string KeyProperty = "SCLTechnicalKey";

        private readonly TextBox keyBox = new TextBox();
        private readonly Label messageLabel = new Label();
        private IPCMNavigatorStructureObject nso;
        private TigerObject objectType;

        public IEDNameSetter()
        {
            Text = "Set IED name";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new System.Drawing.Size(320, 160);

            Label keyLabel = new Label { Text = "IED name:", Location = new System.Drawing.Point(10, 12), AutoSize = true };
            keyBox.SetBounds(90, 10, 220, 20);
            messageLabel.SetBounds(10, 40, 300, 80);

            Button okButton = new Button { Text = "OK", Location = new System.Drawing.Point(150, 128) };
            okButton.Click += OkClick;
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(235, 128) };
            AcceptButton = okButton;
            CancelButton = cancelButton;

            Controls.AddRange(new Control[] { keyLabel, keyBox, messageLabel, okButton, cancelButton });
        }

        /// <summary>
        /// Prepares the dialog for the node and shows its current technical key. False when the node
        /// can't be named: it has no technical key, or its object type is not loaded.
        /// The flag is not used (the only caller passes false).
        /// </summary>
        public bool Initialize(IPCMNavigatorStructureObject nso, bool flag)
        {
            this.nso = nso;
            objectType = nso.Kernel.GetObjectTypeDescriptorInstance(nso.PCMObjectType.Name) as TigerObject;
            if (objectType == null || !nso.Dso.HasProperty(KeyProperty))
                return false;
            Text = "Set IED name - " + nso.Caption;
            keyBox.Text = Convert.ToString(nso.Dso.GetPropertyValue(KeyProperty));
            messageLabel.Text = "";
            return true;
        }

        // A key the object type's rules (PropertyChange) reject gives Retry with the reason shown;
        // a key that can't be stored gives Abort; a stored key gives OK.
        private void OkClick(object sender, EventArgs e)
        {
            string oldKey = Convert.ToString(nso.Dso.GetPropertyValue(KeyProperty));
            try
            {
                objectType.PropertyChange(null, KeyProperty, oldKey, keyBox.Text, nso);
            }
            catch (Exception ex)
            {
                messageLabel.Text = ex.Message;
                new PCMToolMessage(ex.Message, Category.Warning);
                DialogResult = DialogResult.Retry;
                return;
            }
            try
            {
                nso.Dso.SetPropertyValue(KeyProperty, keyBox.Text);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                new PCMToolMessage(ex.Message, Category.Error);
                DialogResult = DialogResult.Abort;
            }
        }
    }
}
