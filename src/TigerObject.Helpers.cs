/*
 * Part of the tiger object type class. It finds the description and ConPack folders from assembly
 * locations, and it walks the navigator tree upward to find the owning IED node and its protocol
 * name. Setting-group menus are built in two steps: GetSettingGroupParameterNames reads the cached
 * parameters of an IED and records in nsosWithSGs which nodes have setting groups, then
 * AddChildSGMenus copies the menu tree and gives each matching entry one copy per group.
 * FixMultipleMenus and RecursiveMenuFixer merge duplicate menus in an XML form of a menu tree,
 * collecting every change first and applying it afterwards, so no node list is changed while it is
 * being enumerated. A one-time cleanup, gated by a marker file, deletes files from older subtype
 * folders, and two verb handlers start a preconfiguration import.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Reflection;
using System.Resources;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.DirectoryServices;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Net.NetworkInformation;


using PCM = DRAVEVIO.PCM;
using PI = DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using PCMToolMessage = DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage;
using Category = DRAVEVIO.PCM.Utility.Logging.Category;

using ACT = DRAVEVIO.PCM.Tools.ACTInterfaces;
using PST = DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using SMT = DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces;
using TransactionDispatcterTigerInterfaces = DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using ICM = DRAVEVIO.PCM.Tools.ICMInterfaces;
using IEDUM = DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM;
using MON = DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DR = DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using GDE = DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces;

using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;


namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    /// <summary>
    /// Tiger object type
    /// </summary>
    /// \addtogroup TigerObjectTypeClass TigerObjectType class documentation
    /// @{

    /// <summary>
    /// The class responsible for running the Tiger Object.
    /// </summary>
    /// \xrefitem uml "UML" "UML Diagram"
    public partial class TigerObject : GlobalizedObject, PCM.ObjectTypes.FI.Tiger.IPropertyDescriptorBroker, PCM.PCMInterfaces.IPCMObjectType_v3, PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherBrokerWithIedNso,
        PCM.PCMInterfaces.Data.ParameterDataServer.IPCMParameterTypeDataBroker,
        PCM.PCMInterfaces.Data.ParameterDataServer.IPCMParameterTypeDataInterfaceVersionBroker, PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMSignalMonitoringDispatcherBroker, PCM.PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker,
        PCM.PCMConfigurationWizard.IPCMConfigurationWizardBroker, PCM.ObjectTypes.IPCMParameterForCommunicationBroker, PCM.ObjectTypes.IPCMLanguageMappingBroker,
        PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherInterfaceVersionBroker, PCM.Tools.ACTInterfaces.IPCMACTDispatcherBroker, PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSDispatcherBroker,
        PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeDataBroker, PCM.PCMInterfaces.Communication.IPCMCommunicationMode_v2,
        PCM.Tools.LCT.ILCTDispatcherBroker, PCM.PCMInterfaces.CMTInterfaces.ICMTBrokers, PCM.PCMInterfaces.Connectivity.ISCLDispatcherBroker, PCM.PCMInterfaces.Connectivity.ISCLTypeDataBroker,
        PCM.PCMInterfaces.Tools.CRW.IPCMTransactionDispatcherBroker, PCM.PCMInterfaces.Tools.IEDUM.IIEDUMDispatcherBroker, IPCMProjectHooks,
        PCM.Tools.ICMInterfaces.ICMBroker, PCM.PCMInterfaces.Tools.IPCMDocumentViewer,
        PCM.ObjectTypes.IPCMGetLanguageMappedParameterDataBroker, PCM.ObjectTypes.IPCMMenuForCommunicationBroker, PCM.PCMInterfaces.IPCMLocalization_v3,
        PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability.IPCMSMTCapabilityBroker, PCM.PCMInterfaces.Connectivity.MemoryHandling.IPCMPaDSMemoryHandling, PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMEventListDispatcherBroker,
        PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability.IPCMGDECapabilityBroker, PCM.PCMInterfaces.Connectivity.MemoryHandling.IPCMCDSMemoryHandling
    {
        #region Properties
        /// <summary>
        /// Property for Device Type
        /// </summary>
        [GlobalizedPropertyAttribute("PrLbl_IEDType", Table = "Dyn_TigerObject.resx")]
        [LocalizableCategoryAttribute("CaLbl_Hardware")]
        [Browsable(false)]
        public string IEDType
        {
            // Reads the field _tigerType directly; Browsable(false) hides the property from the
            // property grid.
            get { return this._tigerType; }
            // Stores the value as given, null or empty included, with no checks.
            set { this._tigerType = value; }
        }

        /// <summary>
        /// Property for Revision
        /// </summary>
        [GlobalizedPropertyAttribute("PrLbl_Revision", Table = "Dyn_TigerObject.resx")]
        [LocalizableCategoryAttribute("CaLbl_Hardware")]
        [Browsable(false)]
        public string RevisionTiger
        {
            // Plain pass-through to _revisionTiger, hidden from the grid like IEDType.
            get { return this._revisionTiger; }
            set { this._revisionTiger = value; }
        }

        /// <summary>
        /// Property for Order Code
        /// </summary>
        [GlobalizedPropertyAttribute("PrLbl_OrderCode", Table = "Dyn_TigerObject.resx")]
        [LocalizableCategoryAttribute("CaLbl_OrderCode")]
        [ReadOnly(true)]
        public string OrderCode
        {
            // Backed by orderCodeTiger; ReadOnly(true) only blocks editing in the grid, and code
            // can still assign through this setter.
            get { return orderCodeTiger; }
            set { orderCodeTiger = value; }
        }

        /// <summary>
        /// Property for Product Type Code
        /// </summary>
        [GlobalizedPropertyAttribute("PrLbl_ProductTypeCode", Table = "Dyn_TigerObject.resx")]
        [LocalizableCategoryAttribute("CaLbl_OrderCode")]
        [ReadOnly(true)]
        [Browsable(false)]
        public string ProductTypeCode
        {
            // Pass-through to productTypeCodeTiger; the property is both hidden and read-only in
            // the grid.
            get { return productTypeCodeTiger; }
            set { productTypeCodeTiger = value; }
        }
        
        /// <summary>
        /// Property for ConPack revision
        /// </summary>
        [Browsable(false)]
        public string ConPackRevision
        {
            // Has no setter; the value is whatever connpackVersion holds when read.
            get { return connpackVersion; }
        }

        /// <summary>
        /// Property for ConPack build
        /// </summary>
        [Browsable(false)]
        public string ConPackBuild
        {
            // Has no setter; the value is whatever connpackBuild holds when read.
            get { return connpackBuild; }
        }

        #endregion Properties

        /// <summary>
        /// This method made to set the BrowsableAttribute to no or yes dynamically
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="yes"></param>
        private static void SetBrowsableAttribute(PCM.Data.PropertySpec ps, bool yes)
        {
            // Overwrites only the first BrowsableAttribute in the array and then returns at once.
            // If the spec carries no BrowsableAttribute, the array is left unchanged, so this
            // method cannot add one.
            for (int i = 0; i < ps.Attributes.Length; ++i)
                if (ps.Attributes[i] is System.ComponentModel.BrowsableAttribute)
                { ps.Attributes[i] = yes ? BrowsableAttribute.Yes : BrowsableAttribute.No; return; }
        }

        /// <summary>
        /// This method is use for check if dispatcher ACTMain is available
        /// </summary>
        /// <returns>True if dispatcher exists otherwise false</returns>
        private bool CheckACTAvailabilityInTools()
        {
            // Name of the dispatcher looked for among this object's tools.
            string actDispatcher = "ACTMain";
            // A null tool list counts as "not available" and does not raise an error.
            if (ObjectTools != null)
            {
                foreach (var tool in ObjectTools)
                {
                    // The match ignores case, so any casing of the name counts as present.
                    if (tool.Equals(actDispatcher, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This method is use for getting the current IED sub type description file directory
        /// </summary>
        /// <param name="nso">Current selected nso</param>
        /// <returns>Description file directory</returns>
        private string GetDescriptionFileDirectory(PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            string dfDirectory = "";
            string descriptionFilesDirectory = "";
            try
            {
                // Finds the assembly that implements the descriptor for the parent IED's object
                // type. If GetParentIEDNso returns null, the null reference throws here and the
                // catch below turns it into an empty result.
                dfDirectory = nso.Kernel.GetObjectTypeDescriptorInstance(GetParentIEDNso(nso).PCMObjectType.Name).GetType().Assembly.Location.ToString();
                // Goes from the assembly file to the folder two levels above its own folder. For
                // C:\A\B\C\ot.dll, GetParent gives C:\A\B\C and the two Parent steps give C:\A.
                dfDirectory = Directory.GetParent(dfDirectory).Parent.Parent.FullName;
                // In that example the result is C:\A joined with APPLICATION_DESIGNS_PATH.
                descriptionFilesDirectory = Path.Combine(dfDirectory, TigerObject.APPLICATION_DESIGNS_PATH);
            }
            catch { }
            // Any failure leaves this as an empty string, so callers must check for empty. This
            // includes a folder too near the drive root for two Parent steps.
            return descriptionFilesDirectory;
        }

        /// <summary>
        /// This method is use for getting the current DRAVEVIO tiger object type description file directory
        /// </summary>
        /// <returns>Description file directory</returns>
        private string GetThisDescriptionFileDirectory()
        {
            string dfDirectory = "";
            string descriptionFilesDirectory = "";
            try
            {
                // Same lookup as GetDescriptionFileDirectory, but it starts from this class's own
                // assembly. It therefore needs no navigator node and does not depend on which IED
                // is selected.
                dfDirectory = this.GetType().Assembly.Location.ToString();
                dfDirectory = Directory.GetParent(dfDirectory).Parent.Parent.FullName;
                descriptionFilesDirectory = Path.Combine(dfDirectory, TigerObject.APPLICATION_DESIGNS_PATH);
            }
            catch { }
            // Empty on any failure, as in the node-based variant.
            return descriptionFilesDirectory;
        }

        /// <summary>
        /// This method is use for getting the IED nso
        /// </summary>
        /// <param name="selectedNso">Current selected nso</param>
        /// <returns>Current selected IED nso</returns>
        private PCM.PCMInterfaces.IPCMNavigatorStructureObject GetParentIEDNso(PCM.PCMInterfaces.IPCMNavigatorStructureObject selectedNso)
        {
            // The walk starts at the given node itself, so an IED node passed in is returned
            // unchanged.
            IPCMNavigatorStructureObject iedNso = selectedNso;
            try
            {
                // Climbs one parent at a time until it reaches a node of type IedNso.
                while (!(iedNso.Dso.DataStructureObjectType == PCM.Data.EnumTypes.DataStructureObjectType.IedNso))
                {
                    iedNso = iedNso.GetParent();
                    // Reaching the top (a null parent) or the IED system node means the start node
                    // was not below any IED, so null is returned.
                    if (iedNso == null || iedNso.Dso.DataStructureObjectType == PCM.Data.EnumTypes.DataStructureObjectType.IedSystemNso)
                    {
                        iedNso = null;
                        break;
                    }
                }
            }
            catch { iedNso = null; }
            // Null when no IED was found, or when any access threw, for example because
            // selectedNso was null.
            return iedNso;
        }

        /// <summary>
        /// This method is use for getting Protocol
        /// </summary>
        /// <param name="nso">Current selected nso</param>
        /// <returns>Protocol</returns>
        private string GetProtocol(PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            IPCMNavigatorStructureObject iedNso = null;
            // Stays empty if no node on the path carries a ProtocolName property.
            string ProtocolName = "";
            // The protocol is read from nodes of the IEC61850SA structure. When another structure
            // is active, the node is first mapped into that structure.
            if (!nso.Kernel.Navigator.ActiveStructure.Equals(PCM.Data.EnumTypes.DataStructureType.IEC61850SA))
            {
                // Searches all navigator structures for the IEC61850SA one; if there is none,
                // structure stays null.
                IPCMNavigatorStructure[] structures = nso.Kernel.Navigator.GetStructures();
                IPCMNavigatorStructure structure = null;
                foreach (IPCMNavigatorStructure st in structures)
                {
                    if (st.StructureType.Equals(PCM.Data.EnumTypes.DataStructureType.IEC61850SA))
                    { structure = st; break; }
                }
                try
                {
                    // Returns the default "IEC61850" without walking the tree in two cases. One is
                    // when the data object is not part of the IEC61850SA structure. The other is
                    // when any step throws, including a null structure left by the search above.
                    if (((PCM.Data.DataStructureObject)nso.Dso).DataStructureTypeCollection.Contains(PCM.Data.EnumTypes.DataStructureType.IEC61850SA))
                    { iedNso = structure.GetObject(nso.Dso); }
                    else return "IEC61850";
                }
                catch { return "IEC61850"; }
            }
            else iedNso = nso;
            //' DESIGN NOTE The IED is the NSO of data structure type IEC 61850SA which has properties ProtocolName etc
            while (iedNso != null)
            {
                // Stops at the IED system node, so ProtocolName values above the IED level are
                // never read; the result is then empty.
                if (iedNso.Dso.DataStructureObjectType.Equals(PCM.Data.EnumTypes.DataStructureObjectType.IedSystemNso))
                {
                    break;
                }
                else if (iedNso.Dso.HasProperty("ProtocolName"))
                {
                    // The first node on the upward path that has the property wins, and that
                    // includes the start node itself. Its value is cast directly to string.
                    ProtocolName = (string)iedNso.Dso.GetPropertyValue("ProtocolName");
                    break;
                }
                else
                {
                    // This node lacks the property, so move to the parent. A null parent ends the
                    // loop with an empty result.
                    iedNso = iedNso.GetParent();
                }
            }

            // The result is the name that was found, an empty string, or the IEC61850 default from
            // the early returns.
            return ProtocolName;
        }

        /// <summary>
        /// This method is use for getting the AppData ConPack root directory
        /// </summary>
        /// <returns>ConPack root directory</returns>
        private string GetConPackRootDirectory()
        {
            string conPackRootDirectory = "";
            // Starts from the folder that holds this assembly.
            conPackRootDirectory = System.IO.Path.GetDirectoryName(this.GetType().Assembly.Location);
            // The literal folder name is compared ignoring case. If the assembly folder's parent
            // has that name, the root becomes the grandparent of the assembly folder: for
            // R\Frame\Bin\x.dll, with Frame being that name, the result is R. Otherwise the
            // assembly folder itself is returned.
            if (String.Compare(Directory.GetParent(conPackRootDirectory).Name, "PCMFrame", StringComparison.InvariantCultureIgnoreCase) == 0) conPackRootDirectory = Directory.GetParent(conPackRootDirectory).Parent.FullName;
            return conPackRootDirectory;
        }

        /// <summary>
        /// Method for getting SettingsGroup parameter names for the wanted parameter
        /// </summary>
        /// <param name="funcID">WANTED parameter Function identifier</param>
        /// <param name="revID">revision identifier</param>
        /// <param name="nso">WANTED parameter nso</param>
        /// <param name="IEDNsoGuid">Guid of the nso</param>
        /// <returns></returns>
        private List<string> GetSettingGroupParameterNames(string funcID, string revID, PCM.PCMInterfaces.IPCMNavigatorStructureObject nso, Guid IEDNsoGuid)
        {
            // Gets one prefix for each active-setting parameter; duplicates are kept, since every
            // matching parameter adds an entry.
            List<string> SettingGroupParameterNames = new List<string>();
            // Declared outside the try so the log messages after the catch can name the function
            // ID.
            string currentFunctionID = "";
            #region nsosWithSGs initialization
            try
            {
                // nsosWithSGs maps an IED guid to a map of node guids. Each node is flagged true
                // once it is known to have setting-group parameters.
                if (!nsosWithSGs.ContainsKey(IEDNsoGuid))
                    nsosWithSGs.Add(IEDNsoGuid, new Dictionary<Guid, bool>());

                if (!nsosWithSGs[IEDNsoGuid].ContainsKey(nso.GuidValue))
                {
                    // The node is registered as false before any parameters are read, so nodes
                    // without setting groups are still recorded.
                    nsosWithSGs[IEDNsoGuid].Add(nso.GuidValue, false);
                }
            }
            catch { }
            #endregion
            try
            {
                currentFunctionID = funcID;

                // For the product ID in the literal, nothing is collected. The block is skipped,
                // and the method falls through to the error log and returns an empty list.
                if (String.Compare(nso.Kernel.ProductID, "COM600", StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    // collectedParameters is a cache keyed first by IED guid and then by function
                    // ID. GetParameters is called only when either key is missing.
                    if (!collectedParameters.ContainsKey(IEDNsoGuid) || !collectedParameters[IEDNsoGuid].ContainsKey(currentFunctionID))
                    {
                        GetParameters(nso);
                    }
                    // Checked again after GetParameters, because the call may still leave no entry
                    // for this function. That case takes the else branch.
                    if (collectedParameters.ContainsKey(IEDNsoGuid) && collectedParameters[IEDNsoGuid].ContainsKey(currentFunctionID))
                    {
                        string settingsGroupName = "";
                        foreach (IParameterTypeData parameter in collectedParameters[IEDNsoGuid][currentFunctionID])
                        {
                            // Only parameters whose Category is ACTIVE_SETTING count as
                            // setting-group parameters. The cast to IParameterTypeData_v11 throws
                            // for items that do not implement it, which ends the loop through the
                            // outer catch.
                            if (((IParameterTypeData_v11)(parameter)).Category == ParameterFunction.ACTIVE_SETTING)
                            {
                                settingsGroupName = "";
                                settingsGroupName = parameter.NativeName;
                                // The two LastIndexOf cuts strip the last two underscore-separated
                                // parts: a native name A_B_C becomes A_B and then A. A name with
                                // fewer than two underscores makes Substring throw. The outer
                                // catch then logs it, and the names gathered so far are returned.
                                settingsGroupName = settingsGroupName.Substring(0, settingsGroupName.LastIndexOf("_"));
                                settingsGroupName = settingsGroupName.Substring(0, settingsGroupName.LastIndexOf("_"));
                                SettingGroupParameterNames.Add(settingsGroupName);
                                #region nsosWithSGs Update
                                try
                                {
                                    // Repeats the initialization in case the first block failed.
                                    // The node is now marked true, because at least one
                                    // active-setting parameter was found for it.
                                    if (!nsosWithSGs.ContainsKey(IEDNsoGuid))
                                        nsosWithSGs.Add(IEDNsoGuid, new Dictionary<Guid, bool>());

                                    if (!nsosWithSGs[IEDNsoGuid].ContainsKey(nso.GuidValue))
                                    {
                                        nsosWithSGs[IEDNsoGuid].Add(nso.GuidValue, true);
                                    }
                                    else
                                        nsosWithSGs[IEDNsoGuid][nso.GuidValue] = true;
                                }
                                catch { }
                                #endregion
                            }
                        }
                        // Normal exit: the list is returned without reaching the error messages
                        // below.
                        return SettingGroupParameterNames;
                    }
                    else
                    {
                        // Logs an error and then throws so that control moves to the catch below;
                        // the caller never sees this exception.
                        new PCMToolMessage("Could not find parameters for wanted nso: " + nso.Caption + " with FunctionID: " + currentFunctionID, PCM.Utility.Logging.Category.Error);
                        throw new Exception("Could not find parameters for wanted nso: " + nso.Caption);
                    }
                }
            }
            catch
            {
                // Any exception in the block is reduced to a debug message with a localized text,
                // including the one thrown deliberately above.
                new PCMToolMessage(resourceManager.GetString("invalidProperties"), PCM.Utility.Logging.Category.Debug);
            }
            // Reached on every path except the normal return, including the product-ID skip. An
            // error is therefore always logged before an empty or partial list is returned.
            new PCMToolMessage("Could not find parameters for wanted nso: " + nso.Caption + " with FunctionID: " + currentFunctionID, PCM.Utility.Logging.Category.Error);
            return SettingGroupParameterNames;
        }

        /// <summary>
        /// Method for setting submenus for the SettingGroup menu
        /// </summary>
        /// <param name="menu">Current parameter menu</param>
        /// <param name="nso">Current nso</param>
        /// <param name="funcID">Current FunctionID</param>
        /// <param name="revID">Current RevisionID</param>
        /// <param name="IEDNsoGuid">Guid of the nso</param>
        /// <returns>Parameter menu with submenus</returns>
        private IParameterMenu AddSettingGroupParameterMenus(IParameterMenu menu, PCM.PCMInterfaces.IPCMNavigatorStructureObject nso, string funcID, string revID, Guid IEDNsoGuid)
        {
            // The names form the set of linked parameters to split per group. With an empty list,
            // AddChildSGMenus returns a copy of the tree that has no group menus.
            List<string> SettingGroupParameterNames = GetSettingGroupParameterNames(funcID, revID, nso, IEDNsoGuid);
            // The number of groups is read from the node and sets how many copies each
            // setting-group entry gets.
            int numberOfSettingsGroups = GetNumberOfSettingGroups(nso);
            // The caller gets the rebuilt tree in place of the given menu.
            return AddChildSGMenus(menu, SettingGroupParameterNames, numberOfSettingsGroups);
        }

        /// <summary>
        /// Method for adding sub menus to current SG menu
        /// </summary>
        /// <param name="menu">Current parameter menu</param>
        /// <param name="sgNames">SettingGroup parameter names</param>
        /// <param name="numberOfSettingsGroups">Number of Setting Groups</param>
        /// <returns>Ne wparameter menu tree</returns>
        private IParameterMenu AddChildSGMenus(IParameterMenu menu, List<string> sgNames, int numberOfSettingsGroups)
        {
            List<PST.ParameterMenu> childMenus = new List<PST.ParameterMenu>();
            // newMenu copies the given menu's name, caption, linked parameter and parent, and
            // receives the rebuilt children.
            PST.ParameterMenu newMenu = new PST.ParameterMenu(menu.Name);
            newMenu.Caption = menu.Caption;
            newMenu.LinkedParameter = menu.LinkedParameter;
            newMenu.Parent = menu.Parent;
            // SGMenu has the same header but only collects the per-group menus, which are added to
            // newMenu at the end.
            PST.ParameterMenu SGMenu = new PST.ParameterMenu(menu.Name);
            SGMenu.Caption = newMenu.Caption;
            SGMenu.LinkedParameter = newMenu.LinkedParameter;
            SGMenu.Parent = newMenu.Parent;
            foreach (IParameterMenu childMenu in menu.Menus)
            {
                // A child whose linked parameter is in sgNames is replaced by one copy per setting
                // group and is not kept itself.
                if (childMenu.LinkedParameter != null && sgNames.Contains(childMenu.LinkedParameter))
                {
                    // Groups are numbered from 1 to numberOfSettingsGroups. With a count of zero
                    // or less, no copies are made and the entry is left out.
                    for (int i = 1; i < numberOfSettingsGroups + 1; i++)
                    {
                        // For a child named N linked to X, with two groups, this yields N_1 linked
                        // to X_SG_1 and N_2 linked to X_SG_2.
                        PST.ParameterMenu groupEntryMenu = new PST.ParameterMenu(childMenu.Name + "_" + i);
                        groupEntryMenu.Caption = childMenu.Caption;
                        groupEntryMenu.LinkedParameter = childMenu.LinkedParameter + "_SG_" + i;
                        groupEntryMenu.Parent = childMenu.Parent;
                        bool sg_Set = false;
                        // Looks for an existing group menu whose caption is the localized group
                        // label plus the number, compared ignoring case. All entries of the same
                        // group number therefore share one menu.
                        foreach (IParameterMenu sg in SGMenu.Menus)
                        {
                            if (String.Compare(sg.Caption, resourceManager.GetString("settingGroup") + " " + i, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                ((PST.ParameterMenu)sg).addMenu(groupEntryMenu);
                                sg_Set = true;
                                break;
                            }
                        }
                        // This is the first entry for this group number. A group menu is created
                        // with that caption and no linked parameter, then added to the collector.
                        if (!sg_Set)
                        {
                            PST.ParameterMenu groupMenu = new PST.ParameterMenu(resourceManager.GetString("settingGroup") + " " + i);
                            groupMenu.Caption = resourceManager.GetString("settingGroup") + " " + i;
                            groupMenu.LinkedParameter = null;
                            groupMenu.Parent = SGMenu.Parent;
                            groupMenu.addMenu(groupEntryMenu);
                            SGMenu.addMenu(groupMenu);
                        }
                    }
                }
                // no linked
                else if (childMenu.LinkedParameter != null)
                {
                    // A linked parameter that is not a setting-group name is reused as it is, not
                    // copied.
                    newMenu.addMenu(childMenu);
                }
                // submenu
                else if (childMenu.LinkedParameter == null)
                {
                    // A child with no linked parameter is a submenu and is rebuilt recursively.
                    // Setting-group entries are split at any depth, and each depth gets its own
                    // group menus.
                    newMenu.addMenu(AddChildSGMenus(childMenu, sgNames, numberOfSettingsGroups));
                }
            }
            // Group menus are appended after all other children, in the order their group numbers
            // were first created.
            foreach (IParameterMenu sgmenu in SGMenu.Menus)
            {
                newMenu.addMenu(sgmenu);
            }
            return newMenu;
        }

        /// <summary>
        /// This method will fix multiple menus with same linked parameter at the same menu tree
        /// </summary>
        /// <param name="xmlDocument">Current xml generated from Menu tree</param>
        private void FixMultipleMenus(ref System.Xml.XmlDocument xmlDocument)
        {
            // Changes are collected first and applied after the walk, because removing or
            // appending nodes during enumeration of a ChildNodes list would disturb the
            // enumeration. This map holds, per parent node, the duplicate menus to remove.
            Dictionary<XmlNode, List<XmlNode>> menusToBeRemoved = new Dictionary<XmlNode, List<XmlNode>>();
            // Maps each kept menu to the child nodes taken from its duplicates.
            Dictionary<XmlNode, List<XmlNode>> menusToBeMovedUp = new Dictionary<XmlNode, List<XmlNode>>();
            List<XmlNode> movedNodes = new List<XmlNode>();
            // Only the third level is examined here: the document, then its children, then their
            // children. Deeper levels are left to RecursiveMenuFixer.
            foreach (XmlNode node in xmlDocument.ChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    foreach (XmlNode childNodeOfChildNode in childNode.ChildNodes)
                    {
                        // A Menu element at this level is compared with its sibling Menu elements.
                        if (String.Compare(childNodeOfChildNode.LocalName, "Menu", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            foreach (XmlNode multipleMenu in childNodeOfChildNode.ParentNode.ChildNodes)
                            {
                                // A menu already queued for removal takes no children, so the
                                // kept menu and its children stay in place.
                                if (multipleMenu != childNodeOfChildNode && !movedNodes.Contains(childNodeOfChildNode) && String.Compare(multipleMenu.LocalName, "Menu", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    // Two menus are duplicates when both their id and their name
                                    // attribute values match exactly, with case mattering. A Menu
                                    // missing either attribute makes the lookup throw.
                                    if (multipleMenu.Attributes["id"].Value == childNodeOfChildNode.Attributes["id"].Value && multipleMenu.Attributes["name"].Value == childNodeOfChildNode.Attributes["name"].Value)
                                    {
                                        foreach (XmlNode multiMenuNode in multipleMenu.ChildNodes)
                                        {
                                            // Every child of the duplicate is queued to move into
                                            // the current menu.
                                            if (menusToBeMovedUp.ContainsKey(childNodeOfChildNode))
                                                menusToBeMovedUp[childNodeOfChildNode].Add(multiMenuNode);
                                            else
                                            {
                                                menusToBeMovedUp.Add(childNodeOfChildNode, new List<XmlNode>());
                                                menusToBeMovedUp[childNodeOfChildNode].Add(multiMenuNode);
                                            }
                                        }
                                        // A sibling that already receives children is not removed.
                                        // Of a matching pair, the one visited first is kept and
                                        // the later one is queued for removal.
                                        if (!menusToBeMovedUp.ContainsKey(multipleMenu))
                                        {
                                            movedNodes.Add(multipleMenu);
                                            if (menusToBeRemoved.ContainsKey(childNodeOfChildNode.ParentNode))
                                                menusToBeRemoved[childNodeOfChildNode.ParentNode].Add(multipleMenu);
                                            else
                                            {
                                                menusToBeRemoved.Add(childNodeOfChildNode.ParentNode, new List<XmlNode>());
                                                menusToBeRemoved[childNodeOfChildNode.ParentNode].Add(multipleMenu);
                                            }
                                        }
                                    }
                                }

                                // Nested menus are passed to RecursiveMenuFixer, which merges
                                // duplicates at the lower levels with the same scheme.
                                if (childNodeOfChildNode.HasChildNodes)
                                {
                                    RecursiveMenuFixer(childNodeOfChildNode);
                                }
                            }

                        }
                    }
                }
            }
            // Duplicates are detached before any children are appended.
            foreach (XmlNode parNode in menusToBeRemoved.Keys)
            {
                foreach (XmlNode chiNode in menusToBeRemoved[parNode])
                {
                    parNode.RemoveChild(chiNode);
                }
            }

            foreach (XmlNode parNode in menusToBeMovedUp.Keys)
            {
                foreach (XmlNode chiNode in menusToBeMovedUp[parNode])
                {
                    // AppendChild on a node that is already in the document moves it. Each queued
                    // child leaves its old parent and ends up under the kept menu, after that
                    // menu's existing children.
                    parNode.AppendChild(chiNode);
                }
            }

            // The list is reused by the second part to track the nodes to detach.
            movedNodes.Clear();

            #region Part 2 (Adding extra menu layer to "FUNCTION" objects if there's more than 1 childnode

            List<XmlNode> nodesToBeMoved = new List<XmlNode>();
            string xmlNodeID = "";
            string xmlNodeName = "";
            XmlNode defMenuNode = null;
            try
            {
                // Second part: the search covers each commonSA:Object element whose type attribute
                // is FUNCTION, ignoring case. The first Menu there with more than one child gets
                // its children wrapped in a new Menu named after the object's Node element. Any
                // exception in this part is logged as an error, and the document keeps the changes
                // already made.
                foreach (XmlNode node in xmlDocument.ChildNodes)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        // Adding only to FUNCTION objects
                        if (childNode.Prefix.Equals("commonSA") && childNode.LocalName.Equals("Object") && childNode.NodeType != XmlNodeType.EndElement && String.Compare(childNode.Attributes["type"].Value, "FUNCTION", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            foreach (XmlNode childNodeOfChildNode in childNode.ChildNodes)
                            {
                                if (String.Compare(childNodeOfChildNode.LocalName, "Node", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    // The id and name of the Node element become the wrapper's id
                                    // and name; they are the last values seen before the Menu is
                                    // found.
                                    xmlNodeID = childNodeOfChildNode.Attributes["id"].Value;
                                    xmlNodeName = childNodeOfChildNode.Attributes["name"].Value;
                                }
                                // When default menu node found, find child nodes
                                if (String.Compare(childNodeOfChildNode.LocalName, "Menu", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    // A menu with a single child is left alone. With two or more
                                    // children, this menu is chosen and the search in this object
                                    // stops.
                                    if (childNodeOfChildNode.HasChildNodes && childNodeOfChildNode.ChildNodes.Count > 1)
                                    {
                                        defMenuNode = childNodeOfChildNode;
                                        // Copy reference of each child node to List before removing child nodes
                                        foreach (XmlNode menuChildNode in childNodeOfChildNode.ChildNodes)
                                        {
                                            // References are copied into lists before any removal,
                                            // because the ChildNodes list changes as nodes are
                                            // detached.
                                            nodesToBeMoved.Add(menuChildNode);
                                            movedNodes.Add(menuChildNode);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Nothing changes unless a menu was chosen and the Node id and name are both
                // non-empty.
                if (defMenuNode != null && !String.IsNullOrEmpty(xmlNodeID) && !String.IsNullOrEmpty(xmlNodeName))
                {
                    // Remove original menu child nodes
                    foreach (XmlNode movedNode in movedNodes)
                    {
                        // Detaching first leaves the chosen menu empty before the wrapper is
                        // added.
                        movedNode.ParentNode.RemoveChild(movedNode);
                    }

                    // Create new menu node
                    XmlElement extraMenuNode = xmlDocument.CreateElement(defMenuNode.Prefix, "Menu", defMenuNode.NamespaceURI);
                    // The wrapper takes the chosen menu's prefix and namespace, so it matches the
                    // other Menu elements.
                    XmlAttribute extraIdNode = xmlDocument.CreateAttribute("id"); extraIdNode.Value = xmlNodeID;
                    XmlAttribute extraNameNode = xmlDocument.CreateAttribute("name"); extraNameNode.Value = xmlNodeName;
                    extraMenuNode.Attributes.Append(extraIdNode); extraMenuNode.Attributes.Append(extraNameNode);

                    // Copy child nodes under new extra node
                    foreach (XmlNode nodeToBeMoved in nodesToBeMoved)
                    {
                        // Children keep their order: a menu holding A and B becomes Menu >
                        // Menu(id, name) > A, B.
                        extraMenuNode.AppendChild(nodeToBeMoved);
                    }

                    defMenuNode.AppendChild(extraMenuNode);
                }
            }
            catch (Exception ex) { new PCMToolMessage("Adding extra menu layer failed! " + ex.Message, PCM.Utility.Logging.Category.Error); }

            #endregion
        }

        /// <summary>
        /// Recursive step for checking and fixing menu duplicates
        /// </summary>
        /// <param name="newParentNode">Current parent node</param>
        private void RecursiveMenuFixer(XmlNode newParentNode)
        {
            // Uses the same two-phase scheme as FixMultipleMenus, for the children of one parent
            // node: duplicates are found first, then removed, then their children are moved.
            Dictionary<XmlNode, List<XmlNode>> menusToBeRemoved = new Dictionary<XmlNode, List<XmlNode>>();
            Dictionary<XmlNode, List<XmlNode>> menusToBeMovedUp = new Dictionary<XmlNode, List<XmlNode>>();
            List<XmlNode> movedNodes = new List<XmlNode>();
            foreach (XmlNode childNode in newParentNode.ChildNodes)
            {
                if (String.Compare(childNode.LocalName, "Menu", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    foreach (XmlNode multipleMenu in newParentNode.ChildNodes)
                    {
                        // Siblings already queued for removal are skipped, so a duplicate is not
                        // compared again as if it were still present, and a menu queued for
                        // removal does not claim the kept menu's children.
                        if (multipleMenu != childNode && !movedNodes.Contains(multipleMenu) && !movedNodes.Contains(childNode) && String.Compare(multipleMenu.LocalName, "Menu", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Duplicates need matching id and name values, exactly as in
                            // FixMultipleMenus.
                            if (multipleMenu.Attributes["id"].Value == childNode.Attributes["id"].Value && multipleMenu.Attributes["name"].Value == childNode.Attributes["name"].Value)
                            {
                                foreach (XmlNode multiMenuNode in multipleMenu.ChildNodes)
                                {
                                    if (menusToBeMovedUp.ContainsKey(childNode))
                                        menusToBeMovedUp[childNode].Add(multiMenuNode);
                                    else
                                    {
                                        menusToBeMovedUp.Add(childNode, new List<XmlNode>());
                                        menusToBeMovedUp[childNode].Add(multiMenuNode);
                                    }
                                }
                                // A menu that already receives children is not removed, so the
                                // first of a matching pair is kept.
                                if (!menusToBeMovedUp.ContainsKey(multipleMenu))
                                {
                                    movedNodes.Add(multipleMenu);
                                    if (menusToBeRemoved.ContainsKey(newParentNode))
                                        menusToBeRemoved[newParentNode].Add(multipleMenu);
                                    else
                                    {
                                        menusToBeRemoved.Add(newParentNode, new List<XmlNode>());
                                        menusToBeRemoved[newParentNode].Add(multipleMenu);
                                    }
                                }
                            }
                        }
                    }
                }
                // Recursion goes into the children of each child, each treated as the next parent.
                // A child already queued for removal is not descended into.
                if (childNode.HasChildNodes && !movedNodes.Contains(childNode))
                {
                    foreach (XmlNode childOfChildNode in childNode.ChildNodes)
                    {
                        RecursiveMenuFixer(childOfChildNode);
                    }
                }
            }
            foreach (XmlNode parNode in menusToBeRemoved.Keys)
            {
                foreach (XmlNode chiNode in menusToBeRemoved[parNode])
                {
                    // Detaches the queued duplicates from this parent before their children are
                    // moved.
                    parNode.RemoveChild(chiNode);
                }
            }

            foreach (XmlNode parNode in menusToBeMovedUp.Keys)
            {
                // A kept menu that was itself queued for removal gets no children, so nothing is
                // appended to a detached node.
                if (!movedNodes.Contains(parNode))
                {
                    foreach (XmlNode chiNode in menusToBeMovedUp[parNode])
                    {
                        parNode.AppendChild(chiNode);
                    }
                }
            }
        }

        /// <summary>
        /// This method is for removal of old dealed files which causing few launching issues for old Object Type
        /// </summary>
        private void RemoveOnce_PossiblePreviousSubTypeConfigurations()
        {
            // Builds a fixed path below the kernel's data location; the subfolder names are
            // literals.
            string tigerRoot = System.IO.Path.Combine(System.IO.Path.Combine(this.kernel.PCMDataLocation, "FIConPackImportedCID"), "RET620A");
            // The marker file must exist in this folder for the cleanup to run. It is deleted only
            // after every file deletion succeeds, so a failed run is tried again on the next call.
            string applicationDesigns = System.IO.Path.Combine(tigerRoot, TigerObject.APPLICATION_DESIGNS_PATH);

            //only one time execution
            if (File.Exists(Path.Combine(applicationDesigns, "upda2_0a.txt"))) {} else return;

            // The keys are the subfolder names to clean, in lowercase; each maps to an array of
            // file-name patterns.
            System.Collections.Hashtable subTypeFilePatterns = new System.Collections.Hashtable();
            subTypeFilePatterns.Add("1.1", new string[] { "" });
            subTypeFilePatterns.Add("1.2", new string[] { "" });
            subTypeFilePatterns.Add("2.0", new string[] { "" });
            string[] textPatternStringArray;

            // Only the direct subfolders are examined. The marker check above already returns when
            // this folder is missing, because File.Exists is then false.
            string[] dirs = Directory.GetDirectories(applicationDesigns, "*", SearchOption.TopDirectoryOnly);
            bool someDidntSucceed = false;
            foreach (string dir in dirs)
            {
                string[] tmpSplits = dir.Split(System.IO.Path.DirectorySeparatorChar);
                // The last path segment is lowercased before it is compared with the table keys,
                // so folder casing does not matter.
                string subTypeDirectoryName = tmpSplits[tmpSplits.Length - 1].ToLowerInvariant();

                if (subTypeFilePatterns.ContainsKey(subTypeDirectoryName)) //only 1.1, 1.2 or 2.0
                {
                    List<Regex> rex = new List<Regex>();
                    textPatternStringArray = (string[])subTypeFilePatterns[subTypeDirectoryName];
                    foreach (string subTextPattern in textPatternStringArray)
                    {
                        // Each pattern becomes an anchored regular expression. Regex.Escape keeps
                        // literal characters, then an escaped * becomes .* and an escaped ?
                        // becomes .?, so *.txt becomes ^.*\.txt$.
                        string pattern = "^" + Regex.Escape(subTextPattern).Replace("\\*", ".*").Replace("\\?", ".?") + "$";
                        rex.Add(new Regex(pattern));
                    }

                    // Only files directly inside the subfolder are listed; nested folders are not
                    // touched.
                    string[] files = Directory.GetFiles(dir, "*", SearchOption.TopDirectoryOnly);
                    foreach (string file in files)
                    {
                        tmpSplits = file.Split(System.IO.Path.DirectorySeparatorChar);
                        string subFileName = tmpSplits[tmpSplits.Length - 1].ToLowerInvariant();
                        // correctFile starts false and is never set, so every listed file goes to
                        // the delete step.
                        bool correctFile = false;
                        if (!correctFile)
                        {
                            try
                            {
                                System.IO.File.Delete(file);
                            }
                            catch
                            {
                                // A failed delete is remembered, so the marker is kept and the
                                // cleanup runs again later.
                                someDidntSucceed = true;
                            }
                        }

                    }
                    rex = null;
                }
            }

            if (!someDidntSucceed)
            {
                try
                {
                    // Deleting the marker is what makes the cleanup a one-time action. A failure
                    // here is ignored, which leaves the cleanup to run again.
                    System.IO.File.Delete(Path.Combine(applicationDesigns, "upda2_0a.txt"));
                }
                catch
                {
                }
            }
            subTypeFilePatterns = null;
        }

        /// <summary>
        /// Event method for launching the ConPack
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event variables</param>
        private void import_Click(object sender, PCMVerbEventArgs e)
        {
            import.ImportPreConfiguration(e.Nso, false, false, ConPackUtilities.GetDeviceFilePath(e.Nso));
        }

        /// <summary>
        /// Event method for launching the ConPack with CE
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event variables</param>
        private void CETimport_Click(object sender, PCMVerbEventArgs e)
        {
            import.ImportPreConfiguration(e.Nso, false, false, ConPackUtilities.GetDeviceFilePath(e.Nso));
        }
        /// @} @}@}

        public void ObjectInsert(IPCMNavigatorStructureObject toBeMovedNso, IPCMNavigatorStructureObject sourceParentNso, IPCMNavigatorStructureObject targetParentNso, HookPhase phase)
        {
        }
    }
}
