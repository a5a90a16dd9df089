// Stand-in for the host framework (not the real host): the configuration wizard window and property metadata.
using System;
using System.Windows.Forms;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.PCMConfigurationWizard
{
    /// <summary>An object type that offers a configuration wizard.</summary>
    public interface IPCMConfigurationWizardBroker
    {
    }

    /// <summary>A configuration wizard component.</summary>
    public interface IPCMConfigurationWizard
    {
    }

    /// <summary>State of a wizard button.</summary>
    public enum Status
    {
        Default
    }

    /// <summary>The wizard window for a node: a panel for the wizard pages and a Finish button.</summary>
    public class PCMConfigurationWizard : Form
    {
        private readonly Panel _wizardPanel = new Panel { Dock = DockStyle.Fill };

        public PCMConfigurationWizard(IPCMNavigatorStructureObject nso)
        {
            Nso = nso;
            Text = "Configuration wizard - " + nso.Caption;
            Button finishButton = new Button { Text = "Finish", Dock = DockStyle.Bottom };
            finishButton.Click += (sender, e) => Finish();
            Controls.Add(_wizardPanel);
            Controls.Add(finishButton);
        }

        public IPCMNavigatorStructureObject Nso { get; }

        public Status EnableNextButton { get; set; }

        public event EventHandler FinishClick;

        public Control GetWizardControl() => _wizardPanel;

        /// <summary>What the Finish button does: raises <see cref="FinishClick"/> and closes the window.</summary>
        public void Finish()
        {
            FinishClick?.Invoke(this, EventArgs.Empty);
            Close();
        }
    }
}

namespace DRAVEVIO.PCM.MetaData
{
    /// <summary>Marks a property whose value the host appends to (instead of replacing) when it merges object types.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PCMPropertyAppendContentAttribute : Attribute
    {
        public PCMPropertyAppendContentAttribute(bool append)
        {
            Append = append;
        }

        public bool Append { get; }
    }
}
