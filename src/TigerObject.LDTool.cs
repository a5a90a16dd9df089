/*
 * Builds the output XML of the differential characteristic tool for one IED. It loads a template
 * and copies setting groups 1 to 6 from the parameter data server's edited parameters. It then
 * opens one communication session with the device to read its fault records. Each record is
 * written into the template's first FaultRecord element, which is cloned once per record and
 * appended under the emptied FaultRecords element. Two characters of the order code choose how
 * many records are read, which parameter names are used and which phase fields are filled. The
 * filled document is saved under the PCM data folder and its path is returned, or null after a
 * failed device write, read or field fill.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Microsoft.Win32;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.Tools.ACTInterfaces;
using DRAVEVIO.PCM.Tools.ICMInterfaces;
using DRAVEVIO.PCM.Tools.LCT;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using SMTCapability = DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using GDECapability = DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;

namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    public partial class TigerObject : GlobalizedObject, IPCMObjectType_v3, IPCMObjectType_v2, IPCMObjectType, IDisposable, IPropertyDescriptorBroker, IPCMStructureHooks, IPCMParameterDispatcherBrokerWithIedNso, IPCMParameterTypeDataBroker, IPCMParameterTypeDataInterfaceVersionBroker, IPCMSignalMonitoringDispatcherBroker, IPCMDRDispatcherBroker, IPCMConfigurationWizardBroker, IPCMParameterForCommunicationBroker, IPCMLanguageMappingBroker, IPCMParameterDispatcherInterfaceVersionBroker, IPCMACTDispatcherBroker, IPCMCDSDispatcherBroker, IPCMCDSTypeDataBroker, IPCMCommunicationMode_v2, ICMTBrokers, ISCLDispatcherBroker, ISCLTypeDataBroker, IPCMTransactionDispatcherBroker, IIEDUMDispatcherBroker, IPCMProjectHooks, ICMBroker, IPCMDocumentViewer, IPCMGetLanguageMappedParameterDataBroker, IPCMMenuForCommunicationBroker, IPCMLocalization_v3, IPCMLocalization_v2, IPCMLocalization, ILCTDispatcherBroker, SMTCapability.IPCMSMTCapabilityBroker, IPCMPaDSMemoryHandling, IPCMCDSMemoryHandling, IPCMEventListDispatcherBroker, GDECapability.IPCMGDECapabilityBroker
    {
        #region LD Tool Methods

        /// <summary>
        /// Returns the full path of the saved _LD.xml file, or null after showing a message box
        /// when a device step fails. A failure while reading the record count is rethrown instead
        /// of returning null. fileLocation is only read and never overwritten. iednso supplies the
        /// order code, the kernel services and the data location. The session is begun once, and
        /// each catch block after that point ends it before leaving.
        /// </summary>
        private String CreateLDToolFile(string fileLocation, IPCMNavigatorStructureObject iednso)
        {
            List<IEditedParameter> ep = new List<IEditedParameter>();
            XmlDocument xmlRED615ToolDoc = new XmlDocument();
            NumberFormatInfo fmtInfo = new NumberFormatInfo();
            fmtInfo.NumberDecimalSeparator = ".";
            fmtInfo.NumberGroupSeparator = ",";
            fmtInfo.NumberDecimalDigits = 3;
            // Scratch value shared by every phase field conversion in the record loop; it is
            // overwritten before each use.
            double actVal = 0.0;

			// Characters at index 17 and index 2 of the order code select the fault record
			// variant. The order code must be a string of at least 18 characters, or Substring
			// throws before the template is even loaded.
			string PhaseDifCH =((string)iednso.Dso.GetPropertyValue("OrderCode")).Substring(17,1);
			string ProductType =((string)iednso.Dso.GetPropertyValue("OrderCode")).Substring(2,1);
            // Each step reports a localized text and a percentage through
            // RE_615Object_OnProgressMessage; the percentages used are 1, 2, 10 to 60, 49, 40 plus
            // a per-record step, 95 and 100.
            RE_615Object_OnProgressMessage(this, resourceManager.GetString("LoadingTargetFile_message"), 1);
            // With no resolver, Load does not fetch external DTDs or entities that the template
            // references.
            xmlRED615ToolDoc.XmlResolver = null;
            // The template is only read here; all changes stay in memory until the save at the
            // end, which goes to a different path.
            xmlRED615ToolDoc.Load(fileLocation);
            // Setting group values come from the edited parameters held by the parameter data
            // server, not from the device, so no session is needed for this part.
            IParameterDataServer paramDataServer = (IParameterDataServer)iednso.Kernel.GetServiceTool("ParameterDataServer");
           
			// Only SettingGroup elements directly under /RED615Tool/SettingGroups are visited;
			// each is matched against the six group names below.
			XmlNodeList xmlNodeListSettingsGroup = xmlRED615ToolDoc.SelectNodes("/RED615Tool/SettingGroups/SettingGroup");
            RE_615Object_OnProgressMessage(this, resourceManager.GetString("GettingSettingGroups_message"), 2);
            foreach (XmlNode settingGroupNode in xmlNodeListSettingsGroup)
            {
                // The Name attribute is compared case-insensitively, so "SETTING GROUP 1" also
                // matches. A group whose name matches none of the six is left as the template has
                // it. The six branches differ only in the _SG_n suffix of the parameter names and
                // in the progress value.
                if (settingGroupNode.Attributes != null && string.Compare(settingGroupNode.Attributes["Name"].Value, "Setting group 1", true) == 0)
                {
                    // Progress values 10 to 60, in steps of ten, mark groups 1 to 6.
                    RE_615Object_OnProgressMessage(this, resourceManager.GetString("GettingSettingGroup_1_message"), 10);
                    foreach (XmlNode xmlNode in settingGroupNode.ChildNodes)
                    {
                        // Each child element name selects one edited parameter. The parameter's
                        // value, turned into text by ToString, replaces the element's content
                        // through InnerXml.
                        switch (xmlNode.Name)
                        {
                            case "HighOperateValue":
                                // HighOperateValue is read from the TR3HPDIF1 node;
                                // LowOperateValue, SlopeSection2 and EndSection2 are read from
                                // TR3LPDIF1.
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3HPDIF1.HiSet.setVal_SG_1" ,true).GetValue()).ToString();
                                break;
                            case "LowOperateValue":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.LoSet.setVal_SG_1", true).GetValue()).ToString();
                                break;
                            // EndSection1 and SlopeSection3 are not written, so they keep whatever
                            // content the template holds.
                            case "EndSection1":
                                //Not supported
                                break;
                            case "SlopeSection2":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.SpeScn2.setMag.f_SG_1", true).GetValue()).ToString();
                                break;
                            case "EndSection2":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.EndScn2.setMag.f_SG_1", true).GetValue()).ToString();
                                break;
                            case "SlopeSection3":
                                //Not supported
                                break;
                            default:
                                // An unknown child name creates an error PCMToolMessage, and the
                                // loop carries on with the next child, leaving that element
                                // unchanged.
                                new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
                                break;
                        }
                    }
                }
                else if (settingGroupNode.Attributes != null && string.Compare(settingGroupNode.Attributes["Name"].Value, "Setting group 2", true) == 0)
                {
                    // Same mapping as group 1, reading the _SG_2 parameters.
                    RE_615Object_OnProgressMessage(this, resourceManager.GetString("GettingSettingGroup_2_message"), 20);
                    foreach (XmlNode xmlNode in settingGroupNode.ChildNodes)
                    {
                        switch (xmlNode.Name)
                        {
                            case "HighOperateValue":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3HPDIF1.HiSet.setVal_SG_2", true).GetValue()).ToString();
                                break;
                            case "LowOperateValue":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.LoSet.setVal_SG_2", true).GetValue()).ToString();
                                break;
                            case "EndSection1":
                                //Not supported
                                break;
                            case "SlopeSection2":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.SpeScn2.setMag.f_SG_2", true).GetValue()).ToString();
                                break;
                            case "EndSection2":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.EndScn2.setMag.f_SG_2", true).GetValue()).ToString();
                                break;
                            case "SlopeSection3":
                                //Not supported
                                break;
                            default:
                                new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
                                break;
                        }
                    }
                }
                else if (settingGroupNode.Attributes != null && string.Compare(settingGroupNode.Attributes["Name"].Value, "Setting group 3", true) == 0)
                {
                    // Same mapping as group 1, reading the _SG_3 parameters.
                    RE_615Object_OnProgressMessage(this, resourceManager.GetString("GettingSettingGroup_3_message"), 30);
                    foreach (XmlNode xmlNode in settingGroupNode.ChildNodes)
                    {
                        switch (xmlNode.Name)
                        {
                            case "HighOperateValue":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3HPDIF1.HiSet.setVal_SG_3", true).GetValue()).ToString();
                                break;
                            case "LowOperateValue":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.LoSet.setVal_SG_3", true).GetValue()).ToString();
                                break;
                            case "EndSection1":
                                //Not supported
                                break;
                            case "SlopeSection2":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.SpeScn2.setMag.f_SG_3", true).GetValue()).ToString();
                                break;
                            case "EndSection2":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.EndScn2.setMag.f_SG_3", true).GetValue()).ToString();
                                break;
                            case "SlopeSection3":
                                //Not supported
                                break;
                            default:
                                new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
                                break;
                        }
                    }
                }
                else if (settingGroupNode.Attributes != null && string.Compare(settingGroupNode.Attributes["Name"].Value, "Setting group 4", true) == 0)
                {
                    // Same mapping as group 1, reading the _SG_4 parameters.
                    RE_615Object_OnProgressMessage(this, resourceManager.GetString("GettingSettingGroup_4_message"), 40);
                    foreach (XmlNode xmlNode in settingGroupNode.ChildNodes)
                    {
                        switch (xmlNode.Name)
                        {
                            case "HighOperateValue":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3HPDIF1.HiSet.setVal_SG_4", true).GetValue()).ToString();
                                break;
                            case "LowOperateValue":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.LoSet.setVal_SG_4", true).GetValue()).ToString();
                                break;
                            case "EndSection1":
                                //Not supported
                                break;
                            case "SlopeSection2":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.SpeScn2.setMag.f_SG_4", true).GetValue()).ToString();
                                break;
                            case "EndSection2":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.EndScn2.setMag.f_SG_4", true).GetValue()).ToString();
                                break;
                            case "SlopeSection3":
                                //Not supported
                                break;
                            default:
                                new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
                                break;
                        }
                    }
                }
                else if (settingGroupNode.Attributes != null && string.Compare(settingGroupNode.Attributes["Name"].Value, "Setting group 5", true) == 0)
                {
                    // Same mapping as group 1, reading the _SG_5 parameters.
                    RE_615Object_OnProgressMessage(this, resourceManager.GetString("GettingSettingGroup_5_message"), 50);
                    foreach (XmlNode xmlNode in settingGroupNode.ChildNodes)
                    {
                        switch (xmlNode.Name)
                        {
                            case "HighOperateValue":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3HPDIF1.HiSet.setVal_SG_5", true).GetValue()).ToString();
                                break;
                            case "LowOperateValue":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.LoSet.setVal_SG_5", true).GetValue()).ToString();
                                break;
                            case "EndSection1":
                                //Not supported
                                break;
                            case "SlopeSection2":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.SpeScn2.setMag.f_SG_5", true).GetValue()).ToString();
                                break;
                            case "EndSection2":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.EndScn2.setMag.f_SG_5", true).GetValue()).ToString();
                                break;
                            case "SlopeSection3":
                                //Not supported
                                break;
                            default:
                                new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
                                break;
                        }
                    }
                }
                else if (settingGroupNode.Attributes != null && string.Compare(settingGroupNode.Attributes["Name"].Value, "Setting group 6", true) == 0)
                {
                    // Same mapping as group 1, reading the _SG_6 parameters.
                    RE_615Object_OnProgressMessage(this, resourceManager.GetString("GettingSettingGroup_6_message"), 60);
                    foreach (XmlNode xmlNode in settingGroupNode.ChildNodes)
                    {
                        switch (xmlNode.Name)
                        {
                            case "HighOperateValue":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3HPDIF1.HiSet.setVal_SG_6", true).GetValue()).ToString();
                                break;
                            case "LowOperateValue":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.LoSet.setVal_SG_6", true).GetValue()).ToString();
                                break;
                            case "EndSection1":
                                //Not supported
                                break;
                            case "SlopeSection2":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.SpeScn2.setMag.f_SG_6", true).GetValue()).ToString();
                                break;
                            case "EndSection2":
                                xmlNode.InnerXml = (paramDataServer.GetEditedParameter(iednso, "LD0.TR3LPDIF1.EndScn2.setMag.f_SG_6", true).GetValue()).ToString();
                                break;
                            case "SlopeSection3":
                                //Not supported
                                break;
                            default:
                                new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
                                break;
                        }
                    }
                }

            }

            #region Handle fault records
            RE_615Object_OnProgressMessage(this, resourceManager.GetString("GettingFaultRecord_message"), 49);
            // The template must contain at least one FaultRecord element; the first one becomes
            // the prototype for every record written.
            XmlNodeList xmlNodeListFaultRecords = xmlRED615ToolDoc.SelectNodes("/RED615Tool/FaultRecords/FaultRecord");
            
            // Parent and prototype are captured before RemoveAll, which clears FaultRecords of its
            // children and attributes. protoNode stays usable as a detached template that is
            // filled and cloned for each record.
            XmlNode parentNode = xmlNodeListFaultRecords[0].ParentNode;
            XmlNode protoNode = xmlNodeListFaultRecords[0];
            parentNode.RemoveAll();

            // Default limit; it is replaced by the device's SelRow.maxVal, or by 4 in the
            // fixed-count branch.
            int MAX_NUMBER_OF_FAULT_RECORD = 32;
            // Stays 0 unless the device reports a count. With a count of 0 the record loop never
            // runs and FaultRecords is saved empty.
            int numberOfFaultRecords = 0;

            CommunicationHelper comH = new CommunicationHelper();

            // One session spans all device reads and writes until the final writes are done.
            comH.BeginSession(iednso);

            try
            {

				// Every order code except product T with character C or B asks the device.
				// OpCnt.stVal is taken as the record count and SelRow.maxVal as its upper limit.
				// For example, 57 and 32 give 32 records.
				if (ProductType.Equals("T")==false || (PhaseDifCH.Equals("C")==false && PhaseDifCH.Equals("B")==false))
				{
                List<string> readParameterNames = new List<string>();
                readParameterNames.Add("LD0.FLTMSTA1.OpCnt.stVal");
                PCMParameterDescription[] readData = null;
                readParameterNames.Add("LD0.FLTMSTA1.SelRow.maxVal");
                // Index 0 is used as OpCnt.stVal and index 1 as SelRow.maxVal, matching the order
                // the two names were added.
                readData = comH.ReadParameter(iednso, readParameterNames, OperatorLevels.ConfigurationDesigner);
                numberOfFaultRecords = Convert.ToInt32(readData[0].Value);
                MAX_NUMBER_OF_FAULT_RECORD = Convert.ToInt32(readData[1].Value);
                if (numberOfFaultRecords > MAX_NUMBER_OF_FAULT_RECORD)
                {
                    numberOfFaultRecords = MAX_NUMBER_OF_FAULT_RECORD;
                }

               }
               else
               {
                   // Product T with character C or B uses a fixed four records, read later from
                   // the numbered instances FLTMSTA1 to FLTMSTA4.
                   MAX_NUMBER_OF_FAULT_RECORD = 4;
                   numberOfFaultRecords = 4;
               }
            }
            catch (Exception e)
            {
                // A failed count read is reported, the session is ended and the exception is
                // passed to the caller, unlike later failures, which return null.
                new PCMToolMessage("Failed to get number of fault records! " + e.Message + " " + e.StackTrace, Category.Error);
                comH.EndSession();
                throw e;
            }

            // lastRecord is the inclusive upper index of the record loop and never exceeds the
            // limit, so with a limit of 32 at most 32 FaultRecord clones are appended.
            int lastRecord = numberOfFaultRecords;

            if (lastRecord > MAX_NUMBER_OF_FAULT_RECORD)
            {
                lastRecord = MAX_NUMBER_OF_FAULT_RECORD;
            }


            List<string> faultRecords;
            PCMParameterDescription[] faultRecordData;

            try
            {
                //Make sure that settings group 1 is active when reading fault records
                faultRecords = new List<string>();
                faultRecords.Add("LD0.LLN0.SGCB.EditSG");
                // Writes 1 to SGCB.EditSG before any record is read. Only an exception from
                // WriteParameter stops the method at this step.
                PCMParameterDescription descr = new PCMParameterDescription("LD0.LLN0.SGCB.EditSG", 1);
                List<PCMParameterDescription> descrList = new List<PCMParameterDescription>();
                descrList.Add(descr);

                bool ok = comH.WriteParameter(iednso, descrList, OperatorLevels.ConfigurationDesigner);
                descrList.Clear();
            }
            catch (Exception ex)
            {
                // On failure the session is ended and the user sees the message; null tells the
                // caller that no file was made.
                comH.EndSession();
                comH = null; //Release
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            // Builds the name list for instance FLTMSTA1. The row-select variant reads this same
            // list in every iteration, while the two other variants rebuild it for each record.
            faultRecords = new List<string>();
            faultRecords.Add("LD0.FLTMSTA" + 1 + ".OpCnt.t");
			
			// Product D with character A reads three values per phase (MaxDif, MaxRst and MinRst
			// for phases 1 to 3). Together with OpCnt.t that is 10 names, so faultRecordData
			// indices 1 to 9 hold the phase values.
			if (ProductType.Equals("D") && PhaseDifCH.Equals("A") )
			{
				
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MaxDifA1.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MaxRstA1.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MinRstA1.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MaxDifA2.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MaxRstA2.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MinRstA2.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MaxDifA3.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MaxRstA3.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MinRstA3.mag.f");
			}
			else
			{
                // All other codes read four values for each of phases A, B and C. Together with
                // OpCnt.t that is 13 names, so the phase values sit at indices 1 to 12.
                faultRecords.Add("LD0.FLTMSTA" + 1 + ".MxDifAClcA.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MxRstAClcA.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".DifAmpsA.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".RstAmpsA.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MxDifAClcB.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MxRstAClcB.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".DifAmpsB.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".RstAmpsB.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MxDifAClcC.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".MxRstAClcC.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".DifAmpsC.mag.f");
				faultRecords.Add("LD0.FLTMSTA" + 1 + ".RstAmpsC.mag.f");
			}

            //Gather fault records (if any)
            for (int i = 1; i < lastRecord + 1; i++)
            {
                // Runs for i = 1 to lastRecord. This step prepares record i, either by naming its
                // own FLTMSTA instance or by selecting row i on FLTMSTA1.
                try
                {
					// D with A: record i is read from instance FLTMSTAi, so the 10 names are
					// rebuilt with i.
					if (ProductType.Equals("D") && PhaseDifCH.Equals("A") )
					{
                        faultRecords.Clear();
				

						faultRecords.Add("LD0.FLTMSTA" + i + ".OpCnt.t");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MaxDifA1.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MaxRstA1.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MinRstA1.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MaxDifA2.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MaxRstA2.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MinRstA2.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MaxDifA3.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MaxRstA3.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MinRstA3.mag.f");
					} 
					else if (ProductType.Equals("T") && (PhaseDifCH.Equals("C")==true || PhaseDifCH.Equals("B")==true))
					{
                        faultRecords.Clear();
				

						faultRecords.Add("LD0.FLTMSTA" + i + ".OpCnt.t");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MxDifAClcA.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MxRstAClcA.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".DifAmpsA.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".RstAmpsA.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MxDifAClcB.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MxRstAClcB.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".DifAmpsB.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".RstAmpsB.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MxDifAClcC.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".MxRstAClcC.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".DifAmpsC.mag.f");
						faultRecords.Add("LD0.FLTMSTA" + i + ".RstAmpsC.mag.f");
					}
					else
					{
                    
                    // Every other code keeps reading FLTMSTA1 and first writes i, as a string, to
                    // its SelRow.Oper.ctlVal. This write comes before the read of the same
                    // iteration.
                    PCMParameterDescription descr = new PCMParameterDescription("LD0.FLTMSTA" + 1 + ".SelRow.Oper.ctlVal", i.ToString());
                        List<PCMParameterDescription> descrList = new List<PCMParameterDescription>();
                        descrList.Add(descr);
                     bool ok = comH.WriteParameter(iednso, descrList, OperatorLevels.ConfigurationDesigner);
                        descrList.Clear();
					}
					
					
                }
                catch (Exception ex)
                {
                    // SetParameterAccess is called while the session is still open; the session is
                    // then ended and null is returned.
                    SetParameterAccess(comH, iednso);
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    comH.EndSession();
                    comH = null; //Release
                    return null;
                }

                faultRecordData = null;

                try
                {
                    // One read per record. Later steps index the returned array by each name's
                    // position in faultRecords.
                    faultRecordData = comH.ReadParameter(iednso, faultRecords, OperatorLevels.ConfigurationDesigner);
                }
                catch (Exception ex)
                {
                    SetParameterAccess(comH, iednso);
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    comH.EndSession();
                    comH = null; //Release
                    return null;
                }


                // Progress is 40 plus i times the integer 50 / limit. A limit of 32 gives a step
                // of 1, so record 5 shows 45; a limit of 4 gives 12, so record 4 shows 88; a limit
                // above 50 gives 0, and progress stays at 40. The loop only runs when the limit is
                // at least 1, so the division is never by zero.
                int progress = 40;

                progress = 50 / MAX_NUMBER_OF_FAULT_RECORD;
                progress = progress * i + 40;

                RE_615Object_OnProgressMessage(this, resourceManager.GetString("GettingFaultRecord_message") + " " + i, progress);

                XmlNode faultRecordNode = null;

                try
                {
                // The prototype's children are filled in place. The clone taken after this loop
                // keeps this record's values, and the next record overwrites the prototype.
                foreach (XmlNode xmlTmpNode in protoNode.ChildNodes)
                {
                    switch (xmlTmpNode.Name)
                    {
                        // Time takes OpCnt.t from index 0. The part before the space is split on
                        // '.' and reordered into year-month-day followed by T. The part after the
                        // space is also split on '.': its first piece is kept, and the second
                        // piece becomes -ab:cd from its first two and remaining characters.
                        // Example: 'DD.MM.YYYY hh:mm:ss.abcd' gives 'YYYY-MM-DDThh:mm:ss-ab:cd'.
                        case "Time":
                            string date = faultRecordData[0].Value.ToString();
                            string[] dateTime = null;
                            string XmlDate = "";
                            try
                            {
                                dateTime = date.Split(' ')[0].Split('.');
                                XmlDate = dateTime[2] + "-" + dateTime[1] + "-" + dateTime[0] + "T";
                                dateTime = date.Split(' ')[1].Split('.');
                                XmlDate = XmlDate + dateTime[0] + "-" + dateTime[1].Substring(0, 2) + ":" + dateTime[1].Substring(2);
                            }
                            catch (Exception ex)
                            {
                                new PCMToolMessage("IED had invalid datetime format in fault record. " + ex.Message, Category.Error);
                                // This catch is reached when there are too few parts, or when the
                                // second time piece is shorter than two characters. An error
                                // message is raised and a fixed fallback value is written, so the
                                // record is still produced.
                                XmlDate = "2008-1-1T00:00:00-00:00"; //Default if error
                            }

                            xmlTmpNode.InnerXml = XmlDate;
                            break;
                        // Duration is never written, so each clone carries the template's Duration
                        // content.
                        case "Duration":
                            break;
                        // Each phase field holds the device value times 100, written with at most
                        // three decimals and a '.' separator. For example, 0.0375 becomes "3.75"
                        // and 1.2 becomes "120".
                        case "PhaseA":

                            foreach (XmlNode xmlNode in xmlTmpNode.ChildNodes)
                            {
								
								// D with A, phase A: MaxDiffCurrent, MaxBiasCurrent and
								// MinBiasCurrent take indices 1, 2 and 3 (MaxDifA1, MaxRstA1,
								// MinRstA1). A DiffCurrent or BiasCurrent child falls to default
								// and keeps its template content.
								if(ProductType.Equals("D") && PhaseDifCH.Equals("A"))
								{
								switch (xmlNode.Name)
                                {
    	   						    case "MaxDiffCurrent":
                                    actVal = Convert.ToDouble(faultRecordData[1].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
						   		    break;
				 				    case "MaxBiasCurrent":
                                    actVal = Convert.ToDouble(faultRecordData[2].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
								    break;
				 				    case "MinBiasCurrent":
                                    actVal = Convert.ToDouble(faultRecordData[3].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
								    break;
								    default:
								    new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
									break;
		   					    }
								}
								else
								{
								// Other codes, phase A: MaxDiffCurrent, MaxBiasCurrent,
								// DiffCurrent and BiasCurrent take indices 1 to 4 (MxDifAClcA,
								// MxRstAClcA, DifAmpsA, RstAmpsA). A MinBiasCurrent child falls to
								// default.
								switch (xmlNode.Name)
                                {
				 				   case "MaxDiffCurrent":
								    actVal = Convert.ToDouble(faultRecordData[1].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
								    break;
				 				   case "MaxBiasCurrent":
								    actVal = Convert.ToDouble(faultRecordData[2].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
								    break;
                                    case "DiffCurrent":
                                    actVal = Convert.ToDouble(faultRecordData[3].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
                                    break;
                                    case "BiasCurrent":
                                    actVal = Convert.ToDouble(faultRecordData[4].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
                                    break;
								    default:
								    new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
								    break;
								    }
								}
                            }

                            break;
                        case "PhaseB":
                            foreach (XmlNode xmlNode in xmlTmpNode.ChildNodes)
                            {
								
								// D with A, phase B: indices 4 to 6 (MaxDifA2, MaxRstA2,
								// MinRstA2).
								if(ProductType.Equals("D") && PhaseDifCH.Equals("A"))
								{		
				     			switch (xmlNode.Name)
            	    			{
                				
								case "MaxDiffCurrent":
					 			actVal = Convert.ToDouble(faultRecordData[4].Value, fmtInfo);
					 			xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
					 			break;
								
								case "MaxBiasCurrent":
					 			actVal = Convert.ToDouble(faultRecordData[5].Value, fmtInfo);
					 			xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
					 			break;
								
								case "MinBiasCurrent":
					 			actVal = Convert.ToDouble(faultRecordData[6].Value, fmtInfo);
					 			xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
					 			break;
								default:
								new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
					 			break;
								}
								}
								else
								{
								// Other codes, phase B: indices 5 to 8 (MxDifAClcB, MxRstAClcB,
								// DifAmpsB, RstAmpsB).
								switch (xmlNode.Name)
                                {
				 				case "MaxDiffCurrent":
								    actVal = Convert.ToDouble(faultRecordData[5].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
								    break;
				 				case "MaxBiasCurrent":
								    actVal = Convert.ToDouble(faultRecordData[6].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
							   	    break;
                                    case "DiffCurrent":
                                    actVal = Convert.ToDouble(faultRecordData[7].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
                                    break;
                                    case "BiasCurrent":
                                    actVal = Convert.ToDouble(faultRecordData[8].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
                                    break;
								    default:
								    new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
								    break;
								    }
								}
                            }

                            break;
                        case "PhaseC":
                            foreach (XmlNode xmlNode in xmlTmpNode.ChildNodes)
                            {
								
								// D with A, phase C: indices 7 to 9, the last three of the 10
								// names.
								if(ProductType.Equals("D") && PhaseDifCH.Equals("A"))
								{
					 			switch (xmlNode.Name)
                                {					 
		 						case "MaxDiffCurrent":
								    actVal = Convert.ToDouble(faultRecordData[7].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
								break;
				 				case "MaxBiasCurrent":
								    actVal = Convert.ToDouble(faultRecordData[8].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
								    break;
				 				case "MinBiasCurrent":
								    actVal = Convert.ToDouble(faultRecordData[9].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
							       	break;
								    default:
								    new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
						   		    break;
		   						}
								}
								else
								{
								// Other codes, phase C: indices 9 to 12, the last four entries of
								// the 13-name list.
								switch (xmlNode.Name)
                                {
				 				case "MaxDiffCurrent":
								    actVal = Convert.ToDouble(faultRecordData[9].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
							   	    break;
				 				case "MaxBiasCurrent":
								    actVal = Convert.ToDouble(faultRecordData[10].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
								    break;
                                    case "DiffCurrent":
                                    actVal = Convert.ToDouble(faultRecordData[11].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
                                    break;
                                    case "BiasCurrent":
                                    actVal = Convert.ToDouble(faultRecordData[12].Value, fmtInfo);
                                    xmlNode.InnerXml = string.Format(fmtInfo, "{0:0.###}", actVal * 100);
                                    break;
								    default:
								    new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
								    break;
								    }
								}
                            }

                            break;
                        default:
                            // Any other prototype child is reported and left untouched in every
                            // clone.
                            new PCMToolMessage("Invalid XML format in setting groups in LD file!", Category.Error);
                            break;
                    }
                }
                }
                catch (Exception ex)
                {
                    // A failed conversion or a missing index while filling fields discards the
                    // whole run: the session is ended and no file is saved.
                    SetParameterAccess(comH, iednso);
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    comH.EndSession();
                    comH = null; //Release
                    return null;
                }

                // Clone copies the prototype together with its children. Appending under the
                // emptied FaultRecords keeps the records in order 1 to lastRecord.
                faultRecordNode = protoNode.Clone();
                parentNode.AppendChild(faultRecordNode);
            }

            try
            {
                // After all records, row 1 is selected again on FLTMSTA1 and CnfEdit is set to 0.
                // These writes run for every product variant, including those whose loop never
                // wrote a row selection.
                PCMParameterDescription descr = new PCMParameterDescription("LD0.FLTMSTA1.SelRow.Oper.ctlVal", 1);
                List<PCMParameterDescription> descrList = new List<PCMParameterDescription>();
                descrList.Add(descr);
                bool ok = comH.WriteParameter(iednso, descrList, OperatorLevels.ConfigurationDesigner);
                descrList.Clear();

                descr = new PCMParameterDescription("LD0.LLN0.SGCB.CnfEdit", 0);
                descrList.Add(descr);

                ok = comH.WriteParameter(iednso, descrList, OperatorLevels.ConfigurationDesigner);
                descrList.Clear();
            }
            catch (Exception ex)
            {
                // A failure in these final writes also returns null, even though all records were
                // already gathered in memory.
                comH.EndSession();
                comH = null; //Release
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            // Normal path: the session ends only after the final writes have succeeded.
            comH.EndSession();
            comH = null; //Release
            #endregion

            RE_615Object_OnProgressMessage(this, resourceManager.GetString("SavingLDFile_message"), 95);

            //Let's store the LD file with the fault records
            string newFileStoragePath = Path.Combine(Path.Combine(iednso.Kernel.PCMDataLocation, "Differential Characteristics Tool"), Path.GetFileNameWithoutExtension(fileLocation) + "_LD.xml");
            // Output goes to the "Differential Characteristics Tool" folder under PCMDataLocation,
            // which is created when missing. The file name is the template's name without its
            // extension plus _LD.xml, so "abc.xml" becomes "abc_LD.xml".
            if (!Directory.Exists(Path.Combine(iednso.Kernel.PCMDataLocation, "Differential Characteristics Tool"))) Directory.CreateDirectory(Path.Combine(iednso.Kernel.PCMDataLocation, "Differential Characteristics Tool"));
            // An earlier output file with the same name is deleted first, so this save replaces
            // it.
            if (File.Exists(newFileStoragePath)) File.Delete(newFileStoragePath);
            // Saves the whole document, including the filled setting groups and the appended fault
            // records.
            xmlRED615ToolDoc.Save(newFileStoragePath);

            RE_615Object_OnProgressMessage(this, resourceManager.GetString("Ready_message"), 100);

            // The caller receives the full path of the new file, never the template's path.
            return newFileStoragePath;
        }

        #endregion
    }
}
