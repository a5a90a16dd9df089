/*
 * Two verb handlers on the device object act as diagnostic tools. The first reports the
 * accumulated timing fields rescaled, with the loop counters, as tool messages. It then
 * initializes the node's type data and, if the user agrees, walks housings, hardware modules,
 * channels, function blocks and signals into text sections. Along the way it checks every type
 * identifier against one shared dictionary to find collisions. The result opens in a modal window
 * with the device bitmap and one module's input and output bitmaps. The second asks whether to
 * read a fixed file from the device or write a chosen local file to it, and reports the boolean
 * result of the CommunicationHelper call.
 */
namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    using DRAVEVIO.PCM.PCMInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
    using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
    using DRAVEVIO.PCM.Utility.Exceptions;
    using DRAVEVIO.PCM.Utility.Logging;
    using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    using System.Drawing;

    using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS;

    public partial class TigerObject : GlobalizedObject,
                                DRAVEVIO.PCM.ObjectTypes.FI.Tiger.IPropertyDescriptorBroker
                                , DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType_v3
                                , DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType_v2
                                , DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType
                                , DRAVEVIO.PCM.PCMInterfaces.IPCMStructureHooks
                                , IDisposable
                                , DRAVEVIO.PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherBrokerWithIedNso
                                , DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IPCMParameterTypeDataBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IPCMParameterTypeDataInterfaceVersionBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMSignalMonitoringDispatcherBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker
                                , DRAVEVIO.PCM.PCMConfigurationWizard.IPCMConfigurationWizardBroker
                                , DRAVEVIO.PCM.ObjectTypes.IPCMParameterForCommunicationBroker
                                , DRAVEVIO.PCM.ObjectTypes.IPCMLanguageMappingBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherInterfaceVersionBroker
                                , DRAVEVIO.PCM.Tools.ACTInterfaces.IPCMACTDispatcherBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSDispatcherBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeDataBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Communication.IPCMCommunicationMode_v2
                                , DRAVEVIO.PCM.Tools.LCT.ILCTDispatcherBroker
                                , DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces.ICMTBrokers
                                , DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLDispatcherBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLTypeDataBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Tools.CRW.IPCMTransactionDispatcherBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM.IIEDUMDispatcherBroker
                                , DRAVEVIO.PCM.PCMInterfaces.IPCMProjectHooks
                                , DRAVEVIO.PCM.Tools.ICMInterfaces.ICMBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Tools.IPCMDocumentViewer
                                , DRAVEVIO.PCM.ObjectTypes.IPCMGetLanguageMappedParameterDataBroker
                                , DRAVEVIO.PCM.ObjectTypes.IPCMMenuForCommunicationBroker
                                , DRAVEVIO.PCM.PCMInterfaces.IPCMLocalization_v3
                                , DRAVEVIO.PCM.PCMInterfaces.IPCMLocalization_v2
                                , DRAVEVIO.PCM.PCMInterfaces.IPCMLocalization
                                , DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability.IPCMSMTCapabilityBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling.IPCMPaDSMemoryHandling
                                , DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMEventListDispatcherBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability.IPCMGDECapabilityBroker
                                , DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling.IPCMCDSMemoryHandling
    {
        #region ErrorCheckToolbenches
        // Reports figures gathered earlier, then initializes type data for the clicked node and
        // lists its content; exceptions inside the try block end in a single failure message box
        // instead of propagating.
        private void getProps_Click(object sender, PCMVerbEventArgs e)
        {
            // The timing fields hold ticks and are printed divided by the ticks per millisecond so
            // the printed values match the ms label, e.g. a field holding 25,000,000 prints 2500;
            // the fields themselves keep accumulating ticks.
            // The server is looked up by service name and cast directly, so a service of another
            // type throws InvalidCastException here, before the try block starts.
            IPCMConfigurationDataServer cds = (IPCMConfigurationDataServer)e.Nso.Kernel.GetServiceTool("ConfigurationDataServer");
            cds.CDSResyncControlsEvent += new CDSResyncControlsEventHandler(cds_CDSResyncControlsEvent);

            // Only this header message carries the object name and node caption; the following
            // messages pass just text and category.
            new PCMToolMessage("Times used on this PCM session for this object for collecting parameter typedata:", Category.Information, Name, e.Nso.Caption);
            new PCMToolMessage("File access took: " + (fileReadTime / TimeSpan.TicksPerMillisecond) + "ms.", Category.Information);
            new PCMToolMessage("Extra menu bulding took: " + (extraMenuBuilding / TimeSpan.TicksPerMillisecond) + "ms.", Category.Information);
            new PCMToolMessage("Parameter type data reading took: " + (parameterTypeDataReading / TimeSpan.TicksPerMillisecond) + "ms.", Category.Information);
            new PCMToolMessage("Menu type data reading took: " + (menuTypeDataReading / TimeSpan.TicksPerMillisecond) + "ms.", Category.Information);
            new PCMToolMessage("Parameter reader reading took: " + (parameterReaderReading / TimeSpan.TicksPerMillisecond) + "ms.", Category.Information);
            new PCMToolMessage("Menu builder took: " + (menubuilder / TimeSpan.TicksPerMillisecond) + "ms.", Category.Information);
            // Loop counters are printed unscaled, unlike the timing fields above.
            new PCMToolMessage("Parameter outer loop: " + parameterLooperCount + " Parameter inner loop: " + parameterInnerLooperCount, Category.Information);
            new PCMToolMessage("Menu outer loop: " + menuLooperCount + " Menu inner loop: " + menuInnerLooperCount, Category.Information);
            // Obtained outside the try, so a failure while getting the descriptor is not caught by
            // the handler at the end.
            IPCMCDSTypeData iedTypeDescriptor = GetCDSTypeData(e.Nso);
            try
            {
                // Initialization runs before the question is asked, so the data is ready whichever
                // answer is given.
                iedTypeDescriptor.InitializeTypeData(e.Nso);
                DialogResult dr = MessageBox.Show("Want to see the results?", "Got data!", MessageBoxButtons.YesNo);
                // Maps each identifier string to a label naming the first item that used it; a
                // later item with the same identifier appends a line to dataCheck instead, since
                // Add would throw on a duplicate key. One dictionary spans modules, channels,
                // function blocks and signals, so a collision across kinds is reported too.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // Overwritten by every module that has both bitmaps, so after the loop they hold
                // the last such pair, or stay null if no module had both.
                Bitmap binaryInputsBitmap = null;
                Bitmap binaryOutputsBitmap = null;
                if (dr == DialogResult.Yes)
                {
                    // Each section is built by string concatenation and all are joined into one
                    // text when the window is filled.
                    string housings = "TypeData incluided following housings:\n";
                    string hwmodules = "Typedata included following HW modules:\n";
                    string fbs = "Typedata included following Application functions:\n";
                    string sysfbs = "Typedata included following System functions:\n";
                    // The header has no trailing newline because every collision line starts with
                    // its own, so with no collisions the header stands alone.
                    string dataCheck = "Following guids collided:";
                    // Housings are listed with their module types and valid slot configurations;
                    // modules here are not entered into the duplicate check.
                    foreach (IHousingType ht in iedTypeDescriptor.HousingTypes.Values)
                    {
                        housings += "Name: " + ht.Name + ", Desc: " + ht.Description + ", NumberOfSLots: " + ht.NumberOfSlots + "\n";
                        housings += "\tModuleTypes:\n";
                        foreach (IHardwareModuleType mt in ht.ModuleTypes)
                        {
                            // A null FunctionType is printed as "null"; any other exception
                            // while describing a module is swallowed, and that module contributes
                            // no line.
                            try
                            {
                                string fbName = "null";
                                if (mt.FunctionType != null)
                                    fbName = mt.FunctionType.Name;
                                // Both bitmaps must be present; a module with only one of them is
                                // reported as null.
                                if (mt.HwModuleBitmapBinaryInputs != null && mt.HwModuleBitmapBinaryOutputs != null)
                                {
                                    housings += "\tName: " + mt.Name + ", Desc: " + mt.Description + ", FunctionType: " + fbName + ", VariantName: " + mt.VariantName + ", Type: " + mt.Type + ", BIPath: found something\n";
                                    binaryInputsBitmap = mt.HwModuleBitmapBinaryInputs;
                                    binaryOutputsBitmap = mt.HwModuleBitmapBinaryOutputs;
                                }
                                else
                                    housings += "\tName: " + mt.Name + ", Desc: " + mt.Description + ", FunctionType: " + fbName + ", VariantName: " + mt.VariantName + ", Type: " + mt.Type + ", BIPath: null\n";
                            }
                            catch { }
                        }
                        // Each slot configuration is printed as module type and position under its
                        // housing.
                        housings += "\tValidHousingConfigurations:\n";
                        foreach (ISlotConfigurationDescriptor scd in ht.ValidHousingConfigurations)
                            housings += "\tHWModuleType: " + scd.HwModuleType + ", Position: " + scd.Position + "\n";
                    }
                    // Modules are enumerated as objects and cast; as in the housing loop, a null
                    // FunctionType is printed as "null" instead of failing.
                    foreach (object hardwareModuleTypesData in iedTypeDescriptor.HardwareModuleTypes.Values)
                    {
                        IHardwareModuleType data = (IHardwareModuleType)hardwareModuleTypesData;
                        string fbName = "null";
                        if (data.FunctionType != null)
                            fbName = data.FunctionType.Name;
                        hwmodules += "Name: " + data.Name + ", Desc: " + data.Description + ", InternalTypeName: " + data.InternalTypeName + ", FunctionType: " + fbName + ", VariantName: " + data.VariantName + ", Type: " + data.Type + "\n";
                        hwmodules += "\tBinaryInput Channels:\n";

                        // The module's identifier is registered before its channels, so a channel
                        // reusing it reads "Same guids in HWChannel X and HWModule Y".
                        if (dict.ContainsKey(data.TypeObjectId.ToString()))
                            dataCheck += "\nSame guids in HWModule " + data.InternalTypeName + " and " + dict[data.TypeObjectId.ToString()];
                        else
                            dict.Add(data.TypeObjectId.ToString(), "HWModule " + data.InternalTypeName);
                        // Binary input channels are listed and checked for identifier collisions
                        // the same way as the output channels below.
                        foreach (IChannelType chType in data.BinaryInputChannelTypeDescriptors)
                        {
                            hwmodules += "\tChannel name: " + chType.Name + ", Desc: " + chType.Description + ", InternalTypeName: " + chType.InternalTypeName + ", Direction: " + chType.Direction.ToString() + "\n";
                            if (dict.ContainsKey(chType.TypeObjectId.ToString()))
                                dataCheck += "\nSame guids in HWChannel " + chType.InternalTypeName + " and " + dict[chType.TypeObjectId.ToString()];
                            else
                                dict.Add(chType.TypeObjectId.ToString(), "HWChannel " + chType.InternalTypeName);
                        }
                        hwmodules += "\tBinaryOutput Channels:\n";
                        // Binary output channels share the same dictionary as inputs, so an input
                        // and an output with one identifier collide.
                        foreach (IChannelType chType in data.BinaryOutputChannelTypeDescriptors)
                        {
                            hwmodules += "\tChannel name: " + chType.Name + ", Desc: " + chType.Description + ", InternalTypeName: " + chType.InternalTypeName + ", Direction: " + chType.Direction.ToString() + "\n";
                            if (dict.ContainsKey(chType.TypeObjectId.ToString()))
                                dataCheck += "\nSame guids in HWChannel " + chType.InternalTypeName + " and " + dict[chType.TypeObjectId.ToString()];
                            else
                                dict.Add(chType.TypeObjectId.ToString(), "HWChannel " + chType.InternalTypeName);
                        }

                    }
                    // A function block's identifier is registered before its signals;
                    // IsSystemFunction picks which section the block and its signals go to.
                    foreach (IFunctionBlockType fb in iedTypeDescriptor.FunctionBlockTypes.Values)
                    {
                        if (dict.ContainsKey(fb.TypeObjectId.ToString()))
                            dataCheck += "\nSame guids in FunctionType " + fb.InternalTypeName + " and " + dict[fb.TypeObjectId.ToString()];
                        else
                            dict.Add(fb.TypeObjectId.ToString(), "FunctionType " + fb.InternalTypeName);
                        if (fb.IsSystemFunction)
                        {
                            sysfbs += "Name: " + fb.Name + ", Desc: " + fb.Description + ", InternalTypeName: " + fb.InternalTypeName + ", Visibility: " + fb.Visibility + ", StructurePath: " + fb.StructurePath + ", Category: " + fb.CategoryName + ", Rev: " + fb.Version + ", Id: " + fb.TypeObjectId + "\n";
                            // Each signal of a system function is printed with its direction,
                            // visibility and quantity, then checked for collisions.
                            foreach (ISignalType signalType in fb.SignalTypeDescriptors)
                            {
                                sysfbs += "\tSignal name: " + signalType.Name + ", Desc: " + signalType.Description + ", InternalTypeName: " + signalType.InternalTypeName + ", Direction: " + signalType.Direction.ToString() + ", Visibility: " + signalType.Visibility + ", Quantity: " + signalType.Quantity + ", Id: " + signalType.TypeObjectId + "\n";
                                if (dict.ContainsKey(signalType.TypeObjectId.ToString()))
                                    dataCheck += "\nSame guids in Signal " + signalType.InternalTypeName + " and " + dict[signalType.TypeObjectId.ToString()];
                                else
                                    dict.Add(signalType.TypeObjectId.ToString(), "Signal " + signalType.InternalTypeName);
                            }
                        }
                        else
                        {
                            fbs += "Name: " + fb.Name + ", Desc: " + fb.Description + ", InternalTypeName: " + fb.InternalTypeName + ", Visibility: " + fb.Visibility + ", StructurePath: " + fb.StructurePath + ", Category: " + fb.CategoryName + ", Rev: " + fb.Version + ", Id: " + fb.TypeObjectId + "\n";
                            // Signals of application functions get the same listing and collision
                            // check as those of system functions.
                            foreach (ISignalType signalType in fb.SignalTypeDescriptors)
                            {
                                fbs += "\tSignal name: " + signalType.Name + ", Desc: " + signalType.Description + ", InternalTypeName: " + signalType.InternalTypeName + ", Direction: " + signalType.Direction.ToString() + ", Visibility: " + signalType.Visibility + ", Quantity: " + signalType.Quantity + ", Id: " + signalType.TypeObjectId + "\n";
                                if (dict.ContainsKey(signalType.TypeObjectId.ToString()))
                                    dataCheck += "\nSame guids in Signal " + signalType.InternalTypeName + " and " + dict[signalType.TypeObjectId.ToString()];
                                else
                                    dict.Add(signalType.TypeObjectId.ToString(), "Signal " + signalType.InternalTypeName);
                            }
                        }
                    }
                    // missingLocalizations is a field that is appended to, not reset, so this
                    // header and the names below are added again on every run.
                    missingLocalizations += "\n\nMissing FB descs:\n";
                    // Selects frame 2.4 or later: version 3.0 passes the first test, 2.4 passes
                    // the second, and 2.3 falls to the else branch.
                    if (e.Nso.Kernel.PCMFrameVersion.Major > 2 || (e.Nso.Kernel.PCMFrameVersion.Major >= 2 && e.Nso.Kernel.PCMFrameVersion.Minor >= 4))
                    {//PCM2_4
                        // The descriptor is cast to the dispatcher type for the selected frame; a
                        // descriptor of another type throws InvalidCastException, which the outer
                        // catch turns into the failure message.
                        foreach (string fbType in ((CDSTypeDataDispatcher_v3)iedTypeDescriptor).missingFBDescs)
                            missingLocalizations += fbType + "\n";
                    }
                    else
                    {//PCM2_3
                        // The older dispatcher type exposes the same missingFBDescs list.
                        foreach (string fbType in ((CDSTypeDataDispatcher)iedTypeDescriptor).missingFBDescs)
                            missingLocalizations += fbType + "\n";
                    }

                    // A plain form is built in code: one text box filling the client area and
                    // three image boxes stacked at the top.
                    Form showList = new Form();
                    RichTextBox list = new RichTextBox();
                    PictureBox pb1 = new PictureBox();
                    PictureBox pb2 = new PictureBox();
                    PictureBox pb3 = new PictureBox();
                    // The first image box shows the device bitmap; the other two show the module
                    // bitmaps picked up in the housing loop and stay empty if none was found.
                    pb1.Image = iedTypeDescriptor.IEDTypeDescriptor.IedBitmap;
                    pb2.Image = binaryInputsBitmap;
                    pb3.Image = binaryOutputsBitmap;
                    list.ScrollBars = RichTextBoxScrollBars.Both;
                    // Sections appear in a fixed order: housings, modules, application functions,
                    // system functions, collisions and missing descriptions.
                    list.AppendText("Type data getting results: \n" + housings + "\n" + hwmodules + "\n" + fbs + "\n" + sysfbs + "\n" + dataCheck + missingLocalizations);
                    list.Dock = DockStyle.Fill;
                    pb1.Dock = DockStyle.Top;
                    pb2.Dock = DockStyle.Top;
                    pb3.Dock = DockStyle.Top;
                    // The text box is added first; because Windows Forms lays out docking in
                    // reverse z-order, it fills the space left after the three top-docked image
                    // boxes.
                    showList.Controls.Add(list);
                    showList.Controls.Add(pb1);
                    showList.Controls.Add(pb2);
                    showList.Controls.Add(pb3);
                    // ShowDialog blocks until the window is closed, after which the window is
                    // disposed and the handler ends.
                    showList.ShowDialog();
                    showList.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; the stack trace is not reported.
                MessageBox.Show("Getting CDS typedata failed.\n" + ex.Message);
            }

        }
        #endregion

        #region FTPTest
        // Offers a download or an upload through CommunicationHelper, picking the local file with
        // the same dialog in both cases.
        private void ftpTest_Click(object sender, PCMVerbEventArgs e)
        {
            DialogResult which = DialogResult.Cancel;
            // The dialog is opened only after a Yes or No answer, and only its chosen path is
            // used.
            OpenFileDialog fileDialog = new OpenFileDialog();

            fileDialog.Title = "Local File.";
            // No Filter is set, so FilterIndex has nothing to select and all files are offered.
            fileDialog.FilterIndex = 0;

            CommunicationHelper helper = new CommunicationHelper();

            // Button3 is the default, so pressing Enter cancels; only Yes and No lead to a
            // transfer.
            which = MessageBox.Show("This is a test for FTP client implementation." +
                              "\n\nYes-button will try to Download RET620.xml from IED to chosen location." +
                              "\n\nNo-button will try to upload chosen file to htdocs directory in target." +
                              "\n\nCancel-button will... doh, cancel of course.", "FTP Client Test", MessageBoxButtons.YesNoCancel,
                              MessageBoxIcon.Hand, MessageBoxDefaultButton.Button3);

            if (which == DialogResult.Yes)
            {
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    bool read = false;
                    // Only the directory of the chosen file is used: picking D:\tmp\a.txt saves
                    // the device file as D:\tmp\RET620.xml. The user name and read password are
                    // passed as fixed strings.
                    read = helper.ReadFileFromIED(e.Nso, Path.Combine(Path.GetDirectoryName(fileDialog.FileName),"RET620.xml"), "<ftp-user>", "<ftp-read-password>", false);
                    // The helper's boolean alone decides which message is shown.
                    if (read)
                        MessageBox.Show("File was read succesfully :)", "Read succeeded");
                    else
                        MessageBox.Show("Read failed :(", "Read Failed");
                }
                // Returns whether or not the dialog was confirmed.
                return;
            }
            else if (which == DialogResult.No)
            {
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    bool written = false;
                    // The target path joins C:\htdocs with the chosen file's name: picking
                    // D:\tmp\a.txt writes it to C:\htdocs\a.txt. The write uses the write password
                    // string.
                    written = helper.WriteFileToIED(e.Nso, Path.Combine(@"C:\htdocs",Path.GetFileName(fileDialog.FileName)), fileDialog.FileName, "<ftp-user>", "<ftp-write-password>", true);
                    if (written)
                        MessageBox.Show("File was Written succesfully :)", "Write succeeded");
                    else
                        MessageBox.Show("Write failed :(", "Read Failed");
                }
                // Returns after the upload attempt or a dismissed dialog; the Cancel answer
                // returns without opening the dialog.
                return;
            }
            else
                return;
        }
        #endregion
    }
}
