/*
 * Verb handlers and helpers of TigerObject that open the separate tools (fault record tool, load
 * profile tool, differential characteristics tool, ACT layout) and report the LD tool's progress.
 */
using System;
using System.Windows.Forms;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;

namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    public partial class TigerObject
    {
        /// <summary>
        /// Keeps the LD tool's progress in the progress fields and shows it on the progress bar.
        /// </summary>
        private void RE_615Object_OnProgressMessage(object sender, string message, int progress)
        {
            currentProgress = progress;
            currentProgressLabelText = message;
            pBar.Value = Math.Max(pBar.Minimum, Math.Min(pBar.Maximum, progress));
            lab.Text = message;
            new PCMToolMessage(progress + "% " + message, Category.Information);
        }

        /// <summary>
        /// Gives parameter access back to the IED after an interrupted fault record read.
        /// </summary>
        private void SetParameterAccess(CommunicationHelper comH, IPCMNavigatorStructureObject iedNso)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Opens the fault record tool for the node.
        /// </summary>
        private void faultVerb_Click(object sender, PCMVerbEventArgs e)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Opens the load profile tool for the node; ObjectDelete and project close close it again.
        /// </summary>
        private void loadProfileRecordsVerb_Click(object sender, PCMVerbEventArgs e)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the differential characteristics (LD) tool file of the node.
        /// </summary>
        private void LDTool_Click(object sender, PCMVerbEventArgs e)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the ACT layout of the node from a file.
        /// </summary>
        private void act_layout_load_Click(object sender, PCMVerbEventArgs e)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the ACT layout of the node to a file.
        /// </summary>
        private void act_layout_save_Click(object sender, PCMVerbEventArgs e)
        {
            throw new NotImplementedException();
        }
    }
}
