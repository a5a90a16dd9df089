/*
 * Verb handlers and helpers of TigerObject that open the separate tools (fault record tool, load
 * profile tool, differential characteristics tool, ACT layout) and report the LD tool's progress,
 * and the parameter reader of IEDs with guidPairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;

namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    public partial class TigerObject
    {
        // Property of the IED node that keeps the loaded ACT layout (the layout file's bytes).
        private const string ACTLayoutProperty = "ACTLayout";

        /// <summary>
        /// Keeps the LD tool's progress in the progress fields and shows it in the progress window.
        /// </summary>
        private void RE_615Object_OnProgressMessage(object sender, string message, int progress)
        {
            currentProgress = progress;
            currentProgressLabelText = message;
            pBar.Value = Math.Max(pBar.Minimum, Math.Min(pBar.Maximum, progress));
            progressLabel.Text = message;
            progressForm.Refresh();
            new PCMToolMessage(progress + "% " + message, Category.Information);
        }

        /// <summary>
        /// Gives the IED back the state a finished LD file leaves it in: fault record row 1 selected,
        /// configuration edit off. A failure is reported, not thrown, so that the caller can disconnect.
        /// </summary>
        private void SetParameterAccess(CommunicationHelper comH, IPCMNavigatorStructureObject iedNso)
        {
            try
            {
                comH.WriteParameter(iedNso, new List<PCMParameterDescription> { new PCMParameterDescription("LD0.FLTMSTA1.SelRow.Oper.ctlVal", 1) }, OperatorLevels.ConfigurationDesigner);
                comH.WriteParameter(iedNso, new List<PCMParameterDescription> { new PCMParameterDescription("LD0.LLN0.SGCB.CnfEdit", 0) }, OperatorLevels.ConfigurationDesigner);
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Could not restore parameter access of " + iedNso.Caption + ": " + ex.Message, Category.Warning);
            }
        }

        /// <summary>
        /// Opens the fault record tool for the node.
        /// </summary>
        private void faultVerb_Click(object sender, PCMVerbEventArgs e)
        {
            fault = new DRAVEVIO.FI.FaultRecordTool.faultForm1(e.Nso);
            fault.Show();
        }

        /// <summary>
        /// Opens the load profile tool for the node; ObjectDelete and project close close it again.
        /// </summary>
        private void loadProfileRecordsVerb_Click(object sender, PCMVerbEventArgs e)
        {
            _loadProfileTool = new DRAVEVIO.FI.LoadProfileTool.LPRMain(e.Nso);
            _loadProfileTool.Show();
        }

        /// <summary>
        /// Writes the differential characteristics (LD) tool file of the node: with the IED online, the chosen
        /// LD tool file is filled by CreateLDToolFile while a progress window shows its steps.
        /// </summary>
        private void LDTool_Click(object sender, PCMVerbEventArgs e)
        {
            if (commHelp.IsDeviceOnline(e.Nso) != true)
            {
                MessageBox.Show(string.Format(resourceManager.GetString("IEDIsOffline_message"), e.Nso.Caption), resourceManager.GetString("IEDIsOffline_caption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = resourceManager.GetString("LDTool");
            dlg.Filter = "LD tool files (*.xml)|*.xml|All files (*.*)|*.*";
            dlg.InitialDirectory = ldToolDefaultFileLocation;
            if (dlg.ShowDialog() != DialogResult.OK)
                return;
            ldToolDefaultFileLocation = Path.GetDirectoryName(dlg.FileName);

            if (!progressForm.Controls.Contains(pBar))
            {
                progressLabel.Dock = DockStyle.Top;
                pBar.Dock = DockStyle.Bottom;
                progressForm.Controls.Add(progressLabel);
                progressForm.Controls.Add(pBar);
                progressForm.ControlBox = false;
                progressForm.Size = new System.Drawing.Size(400, 100);
            }
            progressForm.Text = resourceManager.GetString("ReadParameters_caption");
            progressLabel.Text = resourceManager.GetString("ReadParameters_message");
            pBar.Value = 0;
            ldStartReady = false;
            saveLocation = null;
            if (pBarVisibility)
                progressForm.Show();
            try
            {
                saveLocation = CreateLDToolFile(dlg.FileName, e.Nso);
            }
            catch (Exception ex)
            {
                progressForm.Hide();
                MessageBox.Show(ex.Message, resourceManager.GetString("FileCreationFailed_caption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            progressForm.Hide();

            if (saveLocation == null)
            {
                MessageBox.Show(resourceManager.GetString("OpenToolFailed_message"), resourceManager.GetString("FileCreationFailed_caption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            ldStartReady = true;
            new PCMToolMessage("LD file of " + e.Nso.Caption + ": " + saveLocation, Category.Information);
        }

        /// <summary>
        /// Loads the ACT layout of the node from a chosen file and keeps it with the IED.
        /// </summary>
        private void act_layout_load_Click(object sender, PCMVerbEventArgs e)
        {
            if (!CheckACTAvailabilityInTools())
            {
                new PCMToolMessage("ACT is not among the tools of " + e.Nso.Caption + ".", Category.Warning);
                return;
            }
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Load ACT layout";
            dlg.Filter = "ACT layout files (*.xml)|*.xml|All files (*.*)|*.*";
            if (dlg.ShowDialog() == DialogResult.OK)
                e.Nso.Dso.SetPropertyValue(ACTLayoutProperty, File.ReadAllBytes(dlg.FileName));
        }

        /// <summary>
        /// Saves the ACT layout kept with the IED to a chosen file.
        /// </summary>
        private void act_layout_save_Click(object sender, PCMVerbEventArgs e)
        {
            if (!CheckACTAvailabilityInTools())
            {
                new PCMToolMessage("ACT is not among the tools of " + e.Nso.Caption + ".", Category.Warning);
                return;
            }
            byte[] layout = e.Nso.Dso.GetPropertyValue(ACTLayoutProperty) as byte[];
            if (layout == null)
            {
                new PCMToolMessage("No ACT layout loaded for " + e.Nso.Caption + ".", Category.Warning);
                return;
            }
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save ACT layout";
            dlg.Filter = "ACT layout files (*.xml)|*.xml|All files (*.*)|*.*";
            if (dlg.ShowDialog() == DialogResult.OK)
                File.WriteAllBytes(dlg.FileName, layout);
        }

        /// <summary>
        /// The parameters of a node of an IED with guidPairs, as oldGetParameters reads them, kept in
        /// collectedParameters under the IED's guid and the node's FunctionID, where GetMenuUsingGuid
        /// looks for them.
        /// </summary>
        public IParameterTypeData[] GetParametersUsingGuid(IPCMNavigatorStructureObject nso)
        {
            Guid iedGuid = GetParentIEDNso(nso).GuidValue;
            string functionID = nso.Dso.HasProperty("FunctionID") ? (string)nso.Dso.GetPropertyValue("FunctionID") : "";
            if (collectedParameters.ContainsKey(iedGuid) && collectedParameters[iedGuid].ContainsKey(functionID))
                return collectedParameters[iedGuid][functionID].ToArray();

            IParameterTypeData[] parameters = oldGetParameters(nso);
            if (parameters == null)
                return null;
            if (!collectedParameters.ContainsKey(iedGuid))
                collectedParameters.Add(iedGuid, new Dictionary<string, List<IParameterTypeData>>());
            collectedParameters[iedGuid][functionID] = new List<IParameterTypeData>(parameters);
            return parameters;
        }
    }
}
