/*
 * Verb and event handlers of the Tiger IED object type. They open the SCL technical key dialog and
 * the configuration wizard and tie the wizard's finish and close events to keeping or deleting the
 * new node. They copy edited parameter values onto their source signals and resynchronize
 * functions after ACT changes. They import new type data into the description files and the
 * ParameterBase structure, and read or write the local display configuration. The wizard handlers
 * share configWizard, activeWizNso and _isFinishClick. pds_OpenProjectPostEvent adds the data
 * server subscriptions that pds_CloseProjectPostEvent removes again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;
using System.Globalization;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.Tools.ACTInterfaces;
using DRAVEVIO.PCM.Tools.LCT;
using DRAVEVIO.PCM.Tools.ICMInterfaces;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM;

namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    public partial class TigerObject : GlobalizedObject,
                               Tiger.IPropertyDescriptorBroker,
                               IPCMObjectType_v3, IPCMObjectType_v2, IPCMObjectType,
                               IPCMStructureHooks, IDisposable,
                               IPCMParameterDispatcherBrokerWithIedNso,
                               IPCMParameterTypeDataBroker,
                               IPCMParameterTypeDataInterfaceVersionBroker,
                               IPCMSignalMonitoringDispatcherBroker,
                               IPCMDRDispatcherBroker,
                               IPCMConfigurationWizardBroker,
                               IPCMParameterForCommunicationBroker,
                               IPCMLanguageMappingBroker,
                               IPCMParameterDispatcherInterfaceVersionBroker, IPCMACTDispatcherBroker,
                               IPCMCDSDispatcherBroker,
                               IPCMCDSTypeDataBroker,
                               IPCMCommunicationMode_v2,
                               ILCTDispatcherBroker,
                               ICMTBrokers,
                               ISCLDispatcherBroker,
                               ISCLTypeDataBroker,
                               IPCMTransactionDispatcherBroker, IIEDUMDispatcherBroker,
                               IPCMProjectHooks,
                               ICMBroker,
                               IPCMDocumentViewer,
                               IPCMGetLanguageMappedParameterDataBroker,
                               IPCMMenuForCommunicationBroker,
                               IPCMLocalization_v3, IPCMLocalization_v2, IPCMLocalization,
                               IPCMSMTCapabilityBroker,
                               IPCMPaDSMemoryHandling, 
                               IPCMEventListDispatcherBroker,
                               IPCMGDECapabilityBroker,
                               IPCMCDSMemoryHandling
    {
        #region VERBS
        // Shows the IED name setter for the node until it returns something other than Retry;
        // nothing is shown if Initialize returns false.
        private void setSCLTechnicalKey_Click(object sender, PCMVerbEventArgs e)
        {
            bool initialized = false;
            DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.IEDNameSetter iedNameSetter = new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.IEDNameSetter();
            initialized = iedNameSetter.Initialize(e.Nso, false);
            if (initialized)
            {
                iedNameSetter.StartPosition = FormStartPosition.CenterParent;
                DialogResult result = DialogResult.OK;
                // Abort reports failure and OK reports success; any other result, such as Cancel,
                // ends the loop without a message.
                do
                {
                    result = iedNameSetter.ShowDialog();
                    if (result == DialogResult.Abort)
                        System.Windows.Forms.MessageBox.Show(resourceManager.GetString("setTechnicalKeyFailed"));
                    if (result == DialogResult.OK)
                        System.Windows.Forms.MessageBox.Show(resourceManager.GetString("setTechnicalKeySucceeded"));
                }
                while (result == DialogResult.Retry);
            }        
        }

        // When an SCL object of this object type is resynchronized, removes its UsedLogicalSignals
        // property from the SCLTypeDataTable table.
        private void cds_CDSResyncControlsEvent(IPCMTool originatorTool, Guid rootObjectId)
        {
            IPCMNavigatorStructureObject nso = null;            
            List<IPCMNavigatorStructureObject> nsos = new List<IPCMNavigatorStructureObject>();            
            string strSCLTypeDataTable = "SCLTypeDataTable";
            string strSCLLogicalSignal = "UsedLogicalSignals";
            nso = this.kernel.Navigator.GetStructure(DataStructureType.SCLDataStructure).GetObject(rootObjectId);
            // The node found under rootObjectId in the SCL structure is used directly, so
            // rootObjectId has to name an object in that structure.
            if (nso.PCMObjectType.Name == this.Name)
            {
                // The property is deleted only when both the table and the property in it exist.
                if ((nso.Dso.HasPropertyTable(strSCLTypeDataTable)) && (nso.Dso.HasProperty(strSCLLogicalSignal, strSCLTypeDataTable)))
                    nso.Dso.DeletePropertySpec(strSCLLogicalSignal, strSCLTypeDataTable);
            }
        }

        // Fills the CDS of the node with the listed instances through
        // PopulateCDSWithPreConfiguration, for the RET620A type, after the user confirms.
        private void addHWModules_Click(object sender, PCMVerbEventArgs e)
        {
            DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities ConpackUtils = new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities();
            // Names with an LD0 prefix give the logical device; the rest are given as bare logical
            // node names.
            List<string> requestedInstances = new List<string>();
            requestedInstances.Add("LD0.XGGIO120");
            requestedInstances.Add("LD0.LEDGGIO1");
            requestedInstances.Add("LD0.XGGIO100");
            requestedInstances.Add("LD0.XGGIO110");
            requestedInstances.Add("LD0.XGGIO130");
            requestedInstances.Add("LD0.LLN0");
            requestedInstances.Add("CSWI1");
            requestedInstances.Add("XCBR1");
            requestedInstances.Add("LPHD1");
            requestedInstances.Add("IHMI1");
            requestedInstances.Add("GSAL1");
            requestedInstances.Add("RMSTA1");
            requestedInstances.Add("RMSTA2");
            requestedInstances.Add("RMSTA3");
            requestedInstances.Add("RMSTA4");
            requestedInstances.Add("ILTCTR1");
            requestedInstances.Add("RESTCTR1");
            requestedInstances.Add("RESTVTR1");
            if (MessageBox.Show("Clicking OK will create HW modules to CDS.\nOnly for development purposes.", "Create HW modules", MessageBoxButtons.OK) == DialogResult.OK)
            {
                if (ConpackUtils.PopulateCDSWithPreConfiguration(e.Nso, requestedInstances, "RET620A", null, null, true, true))
                    MessageBox.Show("Success :)");
                else
                    MessageBox.Show("Failure :(");
            }
        }
        #endregion

        #region CONFIGURATION WIZARD STUFF
        // Builds the configuration wizard for the node and shows it modally without blocking this
        // verb handler. Finish keeps the node; closing it any other way deletes the node in
        // configWizard_FormClosed.
        public void wizard_Click(object sender, PCMVerbEventArgs e)
        {
            configWizard = new DRAVEVIO.PCM.PCMConfigurationWizard.PCMConfigurationWizard(e.Nso);
            configWizard.EnableNextButton = Status.Default;
            configWizard.MinimizeBox = false;
            configWizard.MaximizeBox = false;
            // Centres the wizard horizontally and puts its top at a quarter of the working area
            // height less a quarter of its own height; e.g. a 1920x1040 area and a 600x400 wizard
            // give x = 960 - 300 = 660 and y = 260 - 100 = 160.
            System.Drawing.Point p = new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Width / 2 - configWizard.Size.Width / 2,
                                                               Screen.PrimaryScreen.WorkingArea.Height / 4 - configWizard.Size.Height / 4);
            configWizard.Location = p;
            // Manual start position is needed, or the form ignores the Location set above.
            configWizard.StartPosition = FormStartPosition.Manual;
            configWizard.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            // Reading Handle creates the window handle, which the BeginInvoke call below requires.
            IntPtr wizardHandle = configWizard.Handle;
            new PCMToolMessage("Got wizard window handle: " + wizardHandle.ToString(), Category.Debug);
            // activeWizNso stays set while the wizard is open, so that the close handler knows
            // which node to delete.
            this.activeWizNso = e.Nso;
            configWizard.FinishClick += new EventHandler(configWizard_FinishClick);
            configWizard.FormClosed += new FormClosedEventHandler(configWizard_FormClosed);

            // Writes IEDType back with its own current value before the wizard is shown; the
            // stored value does not change.
            if (this.activeWizNso.Dso.HasProperty("IEDType"))
                this.activeWizNso.Dso.SetPropertyValue("IEDType", this.activeWizNso.Dso.GetPropertyValue("IEDType"));

            // BeginInvoke queues ShowDialog on the wizard's message loop, so this handler returns
            // before the modal dialog runs.
            this.configWizard.BeginInvoke(new InvokeDelegate(this.configWizard.ShowDialog));
            
        }

        // transfer the member value to _isFinishClick for later use
        private void configWizard_FinishClick(object sender, EventArgs e)
        {
            // Disposing first also takes configWizard_FormClosed off the wizard, so closing the
            // finished wizard does not delete the node. Clearing activeWizNso makes that handler's
            // guard skip the deletion as well.
            DisposeConfigWizardObject();
            _isFinishClick = true;

            activeWizNso = null;
        }

        // dispose the configWizard object
        private void DisposeConfigWizardObject()
        {
            // Safe to call twice: after the first call configWizard is null and nothing is done.
            if (configWizard != null)
            {
                // Removing a newly created delegate works because delegates to the same method on
                // the same target compare equal.
                configWizard.FinishClick -= new EventHandler(configWizard_FinishClick);
                configWizard.FormClosed -= configWizard_FormClosed;
                if (configWizard.GetWizardControl() != null)
                {
                    configWizard.GetWizardControl().Dispose();
                }
                configWizard = null;
            }
        }

        // Deletes the node of a wizard that closed without Finish, in PCM600 only and not in debug
        // mode. It removes the node's ParameterBase object, if there is one, and the node in the
        // active structure.
        private void configWizard_FormClosed(object sender, FormClosedEventArgs e)
        {
            IPCMNavigatorStructure navStructureParamBase = null;
            try
            {
                // The product ID is compared case-insensitively, so "pcm600" matches too.
                if ((activeWizNso != null) && (string.Compare(kernel.ProductID, "PCM600", true, CultureInfo.InvariantCulture) == 0))
                {
                    if (!activeWizNso.Kernel.DebugModeEnabled)
                    {
                        navStructureParamBase = kernel.Navigator.GetStructure(DataStructureType.ParameterBase);
                        if (navStructureParamBase.GetObject(activeWizNso.Dso) != null)
                        {
                            navStructureParamBase.DeleteObject(navStructureParamBase.GetObject(activeWizNso.Dso));
                        }
                        activeWizNso.Kernel.Navigator.ActiveStructure.DeleteObject(activeWizNso);
                    }
                }
            }
            catch
            {
                // Any failure while deleting is logged as an error and not rethrown; the finally
                // block still releases the wizard.
                new PCMToolMessage(resourceManager.GetString("canNotDeleteObject"), Category.Error);
            }
            finally
            {
                // Runs on every path, so the wizard's handlers are removed and activeWizNso is
                // cleared even when the deletion failed.
                DisposeConfigWizardObject();
                activeWizNso = null;
                _isFinishClick = true;
            }
        }

        // Releases the wizard and, outside debug mode, deletes the node from the active structure.
        // activeWizNso is cleared only in that branch.
        private void configWizard_CancelClick(object sender, EventArgs e)
        {
            DisposeConfigWizardObject();
            
            if (!activeWizNso.Kernel.DebugModeEnabled)
            {
                // delete navigator object
                activeWizNso.Kernel.Navigator.ActiveStructure.DeleteObject(activeWizNso);
                activeWizNso = null;
            }
        }
        #endregion

        #region UPDATE TOOL
        // Opens the update tool for the node; no reference to it is kept here.
        private void updateVerb_Click(object sender, PCMVerbEventArgs e)
        {
            new DRAVEVIO.FI.Tiger.UpdateTool.UpdateTool(e.Nso);
            
        } 
        #endregion

        #region LOAD PROFILE TOOL
        // On project close, removes the subscriptions made when the project was open and closes
        // the load profile tool if one was opened.
        private void pds_CloseProjectPostEvent(object sender, DRAVEVIO.PCM.Data.Events.ProjectClosedPostEventArgs e)
        {
            IPCMConfigurationDataServer locCdsTool = null;
            IParameterDataServer locPaDS = null;
            
            // Each service is looked up by name; a service that is not found is skipped.
            locCdsTool = kernel.GetServiceTool("ConfigurationDataServer") as IPCMConfigurationDataServer;
            if (locCdsTool != null)
            {
                locCdsTool.CDSResyncControlsEvent -= new CDSResyncControlsEventHandler(this.Tiger_CDSResyncControlsEvent);
                locCdsTool.CDSResyncControlsEvent -= new CDSResyncControlsEventHandler(this.cds_CDSResyncControlsEvent);
            }
            locPaDS = kernel.GetServiceTool("ParameterDataServer") as IParameterDataServer;
            if (locPaDS != null)
            {
                locPaDS.editedParameterChanged -= new EditedParameterEventHandler(paDS_editedParameterChanged);
            }
            if (this._loadProfileTool != null)
            {
                this._loadProfileTool.Close();
            }
        }

        // On project open, subscribes to CDS control resyncs and to edited parameter changes of
        // the ParameterDataServer.
        private void pds_OpenProjectPostEvent(DRAVEVIO.PCM.Data.Events.ProjectOpenedPostEventArgs e)
        {
            IPCMConfigurationDataServer locCdsTool = null;
            IParameterDataServer locPaDS = null;

            // subscribe to cds controls event 
            locCdsTool = kernel.GetServiceTool("ConfigurationDataServer") as IPCMConfigurationDataServer;
            if (locCdsTool != null)
            {
                locCdsTool.CDSResyncControlsEvent += new CDSResyncControlsEventHandler(this.Tiger_CDSResyncControlsEvent);

            }
            locPaDS = kernel.GetServiceTool("ParameterDataServer") as IParameterDataServer;
            if (locPaDS != null)
            {
                locPaDS.editedParameterChanged += new EditedParameterEventHandler(paDS_editedParameterChanged);
            }
        }

        // Copies a newly edited parameter value to every source signal that
        // GetSourceSignalsListFromPDS maps to the parameter's native name. Each signal is written
        // on the nearest ancestor of the node that has it.
        private void paDS_editedParameterChanged(string nativeName, IPCMNavigatorStructureObject nso, object oldValue, object newValue, string userName, string computerName)
        {
            IPCMNavigatorStructureObject iedNso = null;
            IParameterDataServer locPaDS = null;
            IEditedParameter param = null;
            Dictionary<string, List<string>> sourceSignalsList = new Dictionary<string, List<string>>();
            ConPackUtilities locCpu = null;
            try
            {
                iedNso = GetParentIEDNso(nso);
                // Nodes outside an IED, a missing data server and an empty or null signal map all
                // end the handler without writing.
                if (iedNso == null) return;
                locPaDS = iedNso.Kernel.GetServiceTool("ParameterDataServer") as IParameterDataServer;
                if (locPaDS == null) return;
                locCpu = new ConPackUtilities();
                sourceSignalsList = locCpu.GetSourceSignalsListFromPDS(iedNso);
                if ((sourceSignalsList == null) || (sourceSignalsList.Count == 0))
                {
                    return;
                }
                if (sourceSignalsList.ContainsKey(nativeName))
                {
                    // The handler is off the event while it writes the source signals and is added
                    // back after the loop.
                    locPaDS.editedParameterChanged -= new EditedParameterEventHandler(paDS_editedParameterChanged);
                    foreach (string sourceSignal in sourceSignalsList[nativeName])
                    {
                        param = null;
                        // iedNso is reused here as the walking node. It starts at the edited
                        // node's parent and climbs until the signal is found, the data structure
                        // root is reached or a CRW600MObject is reached. E.g. for a node under LD0
                        // under an IED it tries LD0, then the IED, and so on upward.
                        iedNso = nso.GetParent();
                        while ((param == null) && (iedNso.Dso.DataStructureObjectType != DataStructureObjectType.DataStructureRoot) && (iedNso.Dso.DataStructureObjectType != DataStructureObjectType.CRW600MObject))
                        {
                            param = locPaDS.GetEditedParameter(iedNso, sourceSignal, true); 
                            if (param == null)
                                iedNso = iedNso.GetParent();
                        }
                        // A source signal found on no ancestor is skipped without a message.
                        if (param != null)
                        {
                            param.SetValue(newValue);
                        }
                    }
                    locPaDS.editedParameterChanged += new EditedParameterEventHandler(paDS_editedParameterChanged);
                }
            }
            catch
            {
                // Remove-then-add leaves exactly one subscription, whether the failure came before
                // or after the handler was taken off the event.
                if (locPaDS != null)
                {
                    locPaDS.editedParameterChanged -= new EditedParameterEventHandler(paDS_editedParameterChanged);
                    locPaDS.editedParameterChanged += new EditedParameterEventHandler(paDS_editedParameterChanged);
                }
                new PCMToolMessage("Error occured while setting the source signal \"" + nativeName + "\"", Category.Error);
            }
        }

        #endregion

        #region CDSDispatcher
        // After a CDS resync started by a tool whose name contains "ACT" (case-sensitive),
        // synchronizes the functions of the resynced IED if it is of this object type.
        private void Tiger_CDSResyncControlsEvent(IPCMTool originatorTool, System.Guid rootObjectId)
        {
            bool resync = false;
            IPCMNavigatorStructureObject iedNso = null;
            bool isTargetIED = false;
            try
            {
                if ((originatorTool != null) && (originatorTool.Name.Contains("ACT")))
                {
                    IPCMNavigatorStructure localNavigatorStructure = this.kernel.Navigator.GetStructure(DataStructureType.SCLDataStructure);
                    if (localNavigatorStructure != null)
                    {
                        iedNso = localNavigatorStructure.GetObject(rootObjectId);
                    }
                    if (iedNso != null)
                    {
                        if (iedNso.Dso != null && (iedNso.Dso.HasProperty("IEDType")))
                        {
                            object iedType = iedNso.Dso.GetPropertyValue("IEDType");
                            // IEDType matches when it equals one of the names of the descriptor's
                            // type enum, ignoring case; e.g. "ret620" matches a name "RET620".
                            foreach (string type in Enum.GetNames(this.GetDescriptor().GetTypeEnum()))
                            {
                                if (type.ToUpperInvariant().Equals(iedType.ToString().ToUpperInvariant()))
                                {
                                    isTargetIED = true;
                                    break;
                                }
                            }
                            if (isTargetIED)
                            {
                                ConPackUtilities cpu = new ConPackUtilities();
                                resync = cpu.SynchronizeFunctions(iedNso);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged, the general text as an error and the exception text at debug
                // level, and not rethrown to the CDS.
                new PCMToolMessage("Error occured while updating plant structure", Category.Error);
                new PCMToolMessage(e.Message, Category.Debug);
            }
        }
        #endregion

        #region PST
        // Replaces the type data of the node with a chosen XML file. It copies the file as the
        // node's AD and device files, sets their paths and puts the node in ParameterBase under a
        // subnetwork. It also sets product codes and IEDVersion and can create IO instances.
        private void typeDataImporter_Click(object sender, PCMVerbEventArgs e)
        {
            DialogResult result = DialogResult.Cancel;
            string newADpath = "";
            ConPackUtilities cpu = new ConPackUtilities();

            result = MessageBox.Show("Please give the new type data xml file.", "Insert new type data", System.Windows.Forms.MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            if (result == DialogResult.OK)
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.CheckFileExists = true;
                ofd.CheckPathExists = true;
                ofd.Title = "New Type Data";
                ofd.Filter = "Tiger type data files (*.xml)|*.xml";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // If the file dialog is cancelled, newADpath stays empty; File.Exists then
                    // returns false and the invalid file message is shown.
                    newADpath = ofd.FileName;
                }
            }
            else
                return;
            if (!File.Exists(newADpath))
            {
                MessageBox.Show("Invalid file :(");
                return;
            }

            string outPath = "";
            string connpackVersion = CONNPACK_CURRENT_VERSION;

            // ConPack revisions map to folder versions: "1.3" becomes "1.2", "2.1" and "2.5"
            // become "2.0", case-insensitively.
            connpackVersion = propertyHandler.ConPackRevision;
            if (string.Compare(connpackVersion, "1.3", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                connpackVersion = "1.2";

            try
            {
                if (string.Compare(connpackVersion, "2.1", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    connpackVersion = "2.0";
                if (string.Compare(connpackVersion, "2.5", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    connpackVersion = "2.0";
                // The order code version info, when it can be read, overrides the mapped revision;
                // if reading it throws, the mapped revision is kept.
                DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.OrderCodeVersionInfo orderCodeVersionInfo = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(e.Nso);
                connpackVersion = orderCodeVersionInfo.ConPack_Version;
            }
            catch
            {
                //do not break the process if there is no order code version info available
            }

            // Copies go to <description dir>/<version>/<node guid>_<substation caption>_newAD.xml.
            // E.g. version "2.0" and substation "S1" give 2.0/<guid>_S1_newAD.xml. Existing copies
            // are overwritten.
            outPath = System.IO.Path.Combine(System.IO.Path.Combine(GetDescriptionFileDirectory(e.Nso), connpackVersion), e.Nso.GuidValue.ToString() + "_" + ConPackUtilities.GetParentNso(e.Nso, DataStructureObjectType.IEC61850SubStation).Caption + "_newAD.xml");
            File.Copy(newADpath, outPath, true);
            ConPackUtilities.SetADFilePath(e.Nso, outPath);
            // A second copy with the same name goes straight into the description directory; only
            // the versioned copy is registered as the AD file.
            outPath = System.IO.Path.Combine(GetDescriptionFileDirectory(e.Nso), e.Nso.GuidValue.ToString() + "_" + ConPackUtilities.GetParentNso(e.Nso, DataStructureObjectType.IEC61850SubStation).Caption + "_newAD.xml");
            File.Copy(newADpath, outPath, true);

            // The same source file is also copied as the device file, again into both directories,
            // and the versioned copy is registered.
            outPath = System.IO.Path.Combine(System.IO.Path.Combine(GetDescriptionFileDirectory(e.Nso), connpackVersion), e.Nso.GuidValue.ToString() + "_" + ConPackUtilities.GetParentNso(e.Nso, DataStructureObjectType.IEC61850SubStation).Caption + "_newDevice.xml");
            File.Copy(newADpath, outPath, true);
            ConPackUtilities.SetDeviceFilePath(e.Nso, outPath);
            outPath = System.IO.Path.Combine(GetDescriptionFileDirectory(e.Nso), e.Nso.GuidValue.ToString() + "_" + ConPackUtilities.GetParentNso(e.Nso, DataStructureObjectType.IEC61850SubStation).Caption + "_newDevice.xml");
            File.Copy(newADpath, outPath, true);

            IPCMNavigatorStructure paBase = e.Nso.Kernel.Navigator.GetStructure(DataStructureType.ParameterBase);
            IPCMNavigatorStructure cdsBase = e.Nso.Kernel.Navigator.GetStructure(DataStructureType.SCLDataStructure);
            // Builds or reuses the chain root, computer node, OPC server and subnetwork in
            // ParameterBase. At the first two levels the first existing child is taken, whatever
            // its type.
            IPCMNavigatorStructureObject rootNso = paBase.GetRoot();
            IPCMNavigatorStructureObject puNso = null;
            IPCMNavigatorStructureObject puIO = null;
            IPCMNavigatorStructureObject subNetwork = null;
            if ((rootNso.GetAllNodesOnObject() != null) && (rootNso.GetAllNodesOnObject().Length > 0))
            {
                puNso = rootNso.GetAllNodesOnObject()[0];
            }
            else
            {
                puNso = paBase.CreateObject(rootNso, "PCM Computer Node");
            }
            if ((puNso.GetAllNodesOnObject() != null) && (puNso.GetAllNodesOnObject().Length > 0))
            {
                puIO = puNso.GetAllNodesOnObject()[0];
            }
            else
            {
                puIO = paBase.CreateObject(puNso, "IEC61850 OPC Server");
            }
            // Under the server, the first child of type IEC61850SubNetwork is used; if there is
            // none, or the server has no children, a subnetwork is created.
            if ((puIO.GetAllNodesOnObject() != null) && (puIO.GetAllNodesOnObject().Length > 0))
            {
                foreach (IPCMNavigatorStructureObject temp in puIO.GetAllNodesOnObject())
                {
                    if (temp.Dso.DataStructureObjectType == DataStructureObjectType.IEC61850SubNetwork)
                    {
                        subNetwork = temp;
                        break;
                    }
                }
                if (subNetwork == null)
                {
                    subNetwork = paBase.CreateObject(puIO, "IEC61850 Subnetwork");
                }
            }
            else if (subNetwork == null)
            {
                subNetwork = paBase.CreateObject(puIO, "IEC61850 Subnetwork");                
            }
            // The node is inserted under the subnetwork found or created above.
            paBase.InsertObject(e.Nso, subNetwork);
            // ProductTypeCode and OrderCode get fixed values, and the version info below is read
            // for the node after these are set.
            e.Nso.Dso.SetPropertyValue("ProductTypeCode", "XXX");
            e.Nso.Dso.SetPropertyValue("OrderCode", "XXXXXXXXXXXXXXXXXB");
            // update IEDVersion when changing type data
            DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.OrderCodeVersionInfo locOrderCodeVersioninfo = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(e.Nso, "B");
            if (locOrderCodeVersioninfo != null)
            {
                // IEDVersion is created as a string property first when the node lacks it, and set
                // only when version info is returned.
                if (!e.Nso.Dso.HasProperty("IEDVersion"))
                    e.Nso.Dso.CreatePropertySpec(new PropertySpec("IEDVersion", typeof(string)));
                e.Nso.Dso.SetPropertyValue("IEDVersion", locOrderCodeVersioninfo.IED_Version);
            }

            // ask to create some instances (to make hardware work like usable)			
            result = MessageBox.Show("New typedata is set.\nWant to create some instances of IO?",
                                        "Create HW Modules",
                                        System.Windows.Forms.MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Asterisk);
            if (result == DialogResult.Yes)
            {
                // The four LD0 instances are created for the RET620A type, and StoreCDS writes
                // them to the CDS; any failure is shown with its message.
                List<string> requestedInstances = new List<string>();
                requestedInstances.Add("LD0.XGGIO120");
                requestedInstances.Add("LD0.LEDGGIO1");
                requestedInstances.Add("LD0.XGGIO100");
                requestedInstances.Add("LD0.XGGIO110");
                try
                {
                    cpu.CreateHWModules(e.Nso, requestedInstances, "RET620A");
                    // to store the changes
                    cpu.StoreCDS(e.Nso);
                    MessageBox.Show("Success :)");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failure :(\n" + ex.Message);
                }
            }
        }
        #endregion

        // Reads the local display configuration into the node's LHMI display from a file. The file
        // is the node's AD file, or a chosen .gz file that is decompressed first; satellite SLD
        // files are added when the IED is online.
        private void gde_read_debugger_Click(object sender, PCMVerbEventArgs e)
        {
            List<string> satellites = new List<string>();
            DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.CommunicationHelper comHelper = new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.CommunicationHelper();
            string userName = "ADMINISTRATOR";
            string pass = "<password>";

            try
            {
                ConPackUtilities cpu = new ConPackUtilities();
                IPCMConfigurationDataServer cdsTool = (IPCMConfigurationDataServer)e.Nso.Kernel.GetServiceTool("ConfigurationDataServer");
                IIED iedObject = cdsTool.GetRootIEDObject(e.Nso);
                // Without a chosen file, the AD file path of the node is the input.
                string fullFileName = ConPackUtilities.GetADFilePath(e.Nso);

                OpenFileDialog dlg = new OpenFileDialog();
                dlg.InitialDirectory = "C:\\PCMDataBases\\FIConPackImportedCID";
                dlg.Title = "Open RET620A relay file to write SLD to";
                dlg.Filter = "gz files (*.gz)|*.gz|All files (*.*)|*.*";
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    fullFileName = dlg.FileName;
                    string newFileName;
                    // When decompression fails, a warning is shown and the compressed file's name
                    // is still passed on.
                    bool fileUncompressed = ConPackUtilities.GZipDecompress(fullFileName, out newFileName);
                    if (fileUncompressed)
                    {
                        fullFileName = newFileName;
                    }
                    else
                    {
                        MessageBox.Show("Can't unzip file: " + dlg.FileName + ".", "Invalid .gz file", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    }
                }

                // IsDeviceOnline returns a nullable bool; only true reads the satellites, while
                // false or null leaves the list empty.
                bool? isDeviceOnline = comHelper.IsDeviceOnline(e.Nso);
                if (isDeviceOnline == true)
                    satellites = cpu.ReadSatelliteSldFiles(e.Nso, ref comHelper, userName, pass);

                // Any exception from the steps above is shown in a message box and not rethrown.
                cpu.ReadDisplayConfigurationFromFile(e.Nso, iedObject.LHMIDisplay, iedObject, fullFileName, true, satellites);
                cpu = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // Writes the LHMI display configuration of the node's root IED object to the IED; any
        // exception is shown in a message box.
        private void gde_write_debugger_Click(object sender, PCMVerbEventArgs e)
        {
            try
            {
                ConPackUtilities cpu = new ConPackUtilities();
                IPCMConfigurationDataServer cdsTool = (IPCMConfigurationDataServer)e.Nso.Kernel.GetServiceTool("ConfigurationDataServer");
                IIED iedObject = cdsTool.GetRootIEDObject(e.Nso);
                cpu.DoWriteDisplayConfigurationToIED(e.Nso, iedObject.LHMIDisplay, iedObject, true);
                cpu = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
