/*
 * Answers the host's questions about one device object type: fixed identity values, a property
 * handler, accepted parents, context-menu verbs and tool names. It also reacts to create, delete
 * and property-change hooks. Initialize must run first, because it stores the kernel that
 * ObjectTools, ObjectCreate and the property handler depend on, and it subscribes to project open
 * and close events. Verbs and tools are chosen on every call from the node's order code, the host
 * product ID, the debug flag and the frame version, and both lookups clear appdata_version.
 * ObjectCreate's Pre phase records the kernel, and its Post phase uses it to open the wizard.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Threading;
using System.Text.RegularExpressions;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.Utility;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.MetaData;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.Data.Events;
using DRAVEVIO.FI.DRCommDispatcherTiger;
using DRAVEVIO.FI.Tiger.UpdateTool;
using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;


namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    public partial class TigerObject : GlobalizedObject, Tiger.IPropertyDescriptorBroker,
        DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType_v3, DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType, DRAVEVIO.PCM.PCMInterfaces.IPCMStructureHooks, System.IDisposable,
        PCMInterfaces.Tools.PST.IPCMParameterDispatcherBrokerWithIedNso, IPCMParameterTypeDataBroker,
        IPCMParameterTypeDataInterfaceVersionBroker, PCMInterfaces.Tools.MonitoringInterfaces.IPCMSignalMonitoringDispatcherBroker,
        PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker, PCMConfigurationWizard.IPCMConfigurationWizardBroker,
        IPCMParameterForCommunicationBroker, IPCMLanguageMappingBroker, PCMInterfaces.Tools.PST.IPCMParameterDispatcherInterfaceVersionBroker,
        DRAVEVIO.PCM.Tools.ACTInterfaces.IPCMACTDispatcherBroker, PCMInterfaces.Connectivity.CDS.IPCMCDSDispatcherBroker,
        PCMInterfaces.Connectivity.CDS.IPCMCDSTypeDataBroker, PCMInterfaces.Communication.IPCMCommunicationMode_v2,
        DRAVEVIO.PCM.Tools.LCT.ILCTDispatcherBroker, PCMInterfaces.CMTInterfaces.ICMTBrokers,
        PCMInterfaces.Connectivity.ISCLDispatcherBroker, PCMInterfaces.Connectivity.ISCLTypeDataBroker,
        PCMInterfaces.Tools.CRW.IPCMTransactionDispatcherBroker, 
        PCMInterfaces.Tools.IEDUM.IIEDUMDispatcherBroker, PCMInterfaces.IPCMProjectHooks, DRAVEVIO.PCM.Tools.ICMInterfaces.ICMBroker,
        PCMInterfaces.Tools.IPCMDocumentViewer, IPCMGetLanguageMappedParameterDataBroker, IPCMMenuForCommunicationBroker,
        PCMInterfaces.IPCMLocalization_v3, PCMInterfaces.Tools.SMTInterfaces.SMTCapability.IPCMSMTCapabilityBroker,
        PCMInterfaces.Connectivity.MemoryHandling.IPCMPaDSMemoryHandling,
        PCMInterfaces.Tools.MonitoringInterfaces.IPCMEventListDispatcherBroker,
        PCMInterfaces.Tools.GDEInterfaces.GDECapability.IPCMGDECapabilityBroker,
        PCMInterfaces.Connectivity.MemoryHandling.IPCMCDSMemoryHandling
    {

        #region Members

        // Starting value of connpackVersion.
        private const string CONNPACK_CURRENT_VERSION = "4.0";
        public const string APPLICATION_DESIGNS_PATH = "Application Designs";
        public const string AD_FILE_PATH = "ad.xml";
        public const string AD_RES_PATH = "ad";
        // Default device type string; the Name property returns the same literal.
        private string _tigerType = "RET620A";
        private string _revisionTiger = ProductPropertyDescriptorLoader.DefaultRevision();
        private System.Threading.Thread pstWorkerThread;
        private Thread padsWorkerThread;
        private const string DEFAULT_IED_NAME = "TIGER";
        private const string DEFAULT_IED_NAME2 = "BAY1";
        DRAVEVIO.PCM.PCMInterfaces.Tools.CRW.IPCMCommonReadWriteEnabled pst;
        string productTypeCodeTiger = "";
        string orderCodeTiger = "";
        // Volatile, so a value written on one thread is seen by reads on other threads without
        // stale caching.
        private volatile DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject pstNso;

        Tiger.Import import = new Tiger.Import();
        DRAVEVIO.PCM.PCMInterfaces.IPCMKernel kernel = null;
        Dictionary<Guid, Dictionary<Guid, bool>> nsosWithSGs = new Dictionary<Guid, Dictionary<Guid, bool>>();
        Dictionary<Guid, Dictionary<string, List<IParameterTypeData>>> collectedParameters = new Dictionary<Guid, Dictionary<string, List<IParameterTypeData>>>();
        Hashtable activeSGParameters = new Hashtable();
        // A Windows Forms timer raises Tick on the thread that runs its message loop, not on a
        // worker thread.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        private DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject timerNso = null;
        private DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject activeWizNso = null;
        private bool _isFinishClick = true;

        string connpackVersion = CONNPACK_CURRENT_VERSION;
        // Reset to empty at the start of every GetVerbs and GetConnPackObjectTools call.
        string appdata_version = "";
        string connpackBuild = "";
        string missingLocalizations = "\n**********\nFollowing stuff is missing from localization file: \n";

        long fileReadTime = 0;
        long extraMenuBuilding = 0;

        private long parameterTypeDataReading = 0;
        private long menuTypeDataReading = 0;
        private long parameterReaderReading = 0;
        private long menubuilder = 0;

        private long parameterLooperCount = 0;
        private long parameterInnerLooperCount = 0;
        private long menuLooperCount = 0;
        private long menuInnerLooperCount = 0;

        //Application design
        private System.Collections.Hashtable ht_ad_type_data = new System.Collections.Hashtable();

        DRAVEVIO.PCM.PCMConfigurationWizard.PCMConfigurationWizard configWizard = null;

        System.ComponentModel.PropertyDescriptorCollection properties = null;
        PropertyHandler propertyHandler = null;

        //Progressbar dispatching
        volatile int currentProgress = 0;
        volatile string currentProgressLabelText = "";
        ProgressBar pBar = new ProgressBar();
        Label progressLabel = new Label();
        
        Form progressForm = new Form();

        volatile bool pstReady = false;
        private volatile string ldToolDefaultFileLocation = "";
        private volatile string saveLocation = "";
        private volatile bool ldStartReady = false;
        private volatile bool pBarVisibility = true;

        Tiger.ConPackUtilities.CommunicationHelper commHelp = new Tiger.ConPackUtilities.CommunicationHelper();

        // Three-valued: null until true or false is assigned.
        private Nullable<bool> status = null;

        bool readCheck = false;

        private List<String> parameterList = new List<string>();
        private PCMInterfaces.Communication.PCMParameterDescription[] ppd = null;

        DRAVEVIO.FI.FaultRecordTool.faultForm1 fault = null;

        Tiger.ConPackUtilities.OrderCodeVersionInfo ocvi = null;

        string assemblyLocation = System.String.Empty;
        string completeFileLocation = System.String.Empty;
        string languageFileLocation = System.String.Empty;

        //Load profile tool instance
        private DRAVEVIO.FI.LoadProfileTool.LPRMain _loadProfileTool = null;

        long init = 0;
        long fileTest = 0;

        private Dictionary<Guid, XmlDocument> ad_type_data_documents = new Dictionary<Guid, XmlDocument>();
        #endregion

        // Hands resourceManager to the GlobalizedObject base; Description, Caption, Group and the
        // verb labels read their strings from the same manager.
        public TigerObject()
            : base(resourceManager)
        {

        }

        // Stores the kernel and hooks project open and close events; the interface Initialize
        // calls this before it builds the property handler.
        public void Initialize(DRAVEVIO.PCM.PCMInterfaces.IPCMKernel ker)
        {
            kernel = ker;

            RemoveOnce_PossiblePreviousSubTypeConfigurations();

            // Requires the kernel's data server to be the concrete ProjectDataServer, because the
            // events are reached through that class; with any other type the as-cast yields null
            // and the next line throws NullReferenceException.
            DRAVEVIO.PCM.Data.ProjectDataServer pds = kernel.ProjectDataServer as DRAVEVIO.PCM.Data.ProjectDataServer;
            // Each call adds another pair of subscriptions, and nothing here removes them.
            pds.OpenProjectPostEvent += new ProjectOpenedPostEventHandler(pds_OpenProjectPostEvent);
            pds.CloseProjectPostEvent += new ProjectClosedPostEventHandler(pds_CloseProjectPostEvent);
        }

        #region Hooks

        [Browsable(false)]
        public string[] DataServers
        {
            get
            {

                return null;
            }
        }


        [GlobalizedPropertyAttribute("PrLbl_Description", Table = "Dyn_TigerObject.resx")]
        [LocalizableCategoryAttribute("CaLbl_Appearance")]
        public string Description
        {
            get
            {

                return resourceManager.GetString("description");
            }
        }

        [Browsable(false)]
        public bool Visible
        {
            get
            {

                return true;
            }
        }


        [GlobalizedPropertyAttribute("PrLbl_Caption", Table = "Dyn_TigerObject.resx")]
        [LocalizableCategoryAttribute("CaLbl_Appearance")]
        public string Caption
        {
            get
            {

                return resourceManager.GetString("caption");
            }
        }

        // Ignores nso, caches the base descriptor collection in the properties field, and returns
        // it.
        PropertyDescriptorCollection IPCMObjectType.GetProperties(IPCMNavigatorStructureObject nso)
        {
            properties = base.GetProperties();

            return properties;
        }

        // Builds a fresh verb list on every call from four inputs: the node's OrderCode property,
        // the host ProductID, DebugModeEnabled and PCMFrameVersion.
        public PCMVerbCollection GetVerbs(IPCMNavigatorStructureObject nso)
        {

            PCMVerbCollection verbs = new PCMVerbCollection();
            string orderCode = String.Empty;
            string orderCodeVersion = String.Empty;
            string residualVoltageOrNot = String.Empty;
            string iedType = String.Empty;
            // With no OrderCode property, or a null or empty value, all three order-code letters
            // stay empty, and the letter checks below treat that as "not A, B, C or D".
            if (nso.Dso.HasProperty("OrderCode"))
            {
                object o = nso.Dso.GetPropertyValue("OrderCode");
                if (o != null)
                {
                    orderCode = (String)o;

                    // A non-empty order code must be at least 18 characters long; a shorter one
                    // makes Substring throw ArgumentOutOfRangeException, which this method does
                    // not catch.
                    if (orderCode.Length != 0)
                    {
                        //Get the Order code version
                        orderCodeVersion = orderCode.Substring(17, 1);
                        //Get the 3rd and 4th value. for e.g TB : Normal and TM : Advanced
                        residualVoltageOrNot = orderCode.Substring(2, 1);
                        iedType = orderCode.Substring(3, 1);
                    }

                }
            }

            //Empty the application design version value.
            appdata_version = "";

            //Project wizard

            if (nso.Kernel.ProductID == "PCM600" || nso.Kernel.ProductID == "PCMFRAME")
            {
                // On PCM600 and PCMFRAME the wizard verb appears only in debug mode.
                if (nso.Kernel.DebugModeEnabled)
                {
                    PCMVerb verbWizard = new PCMVerb(resourceManager.GetString("wizardname"));
                    verbWizard.Click += delegate(System.Object o1, PCMVerbEventArgs e1) { wizard_Click(o1, e1); };
                    verbs.Add(verbWizard);
                }
            }
            else
            {
                // Any other product always gets the wizard verb.
                PCMVerb verbWizard = new PCMVerb(resourceManager.GetString("wizardname"));
                verbWizard.Click += delegate(System.Object o1, PCMVerbEventArgs e1) { wizard_Click(o1, e1); };
                verbs.Add(verbWizard);
            }

            // Debug-only diagnostic verbs follow; none of them depend on the order code.
            if (nso.Kernel.DebugModeEnabled)
            {
                PCMVerb vDebugger = new PCMVerb("Populate CDS");
                vDebugger.Click += delegate(System.Object o, PCMVerbEventArgs e) { addHWModules_Click(o, e); };
                verbs.Add(vDebugger);
            }

            if (nso.Kernel.DebugModeEnabled)
            {
                PCMVerb vgetProp = new PCMVerb("Get CDS typedata");
                vgetProp.Click += delegate(System.Object o, PCMVerbEventArgs e) { getProps_Click(o, e); };
                verbs.Add(vgetProp);
            }

            // Every product except COM600 (compared case-insensitively) can set the IED name.
            if (string.Compare(nso.Kernel.ProductID, "COM600", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                PCMVerb vSCLName = new PCMVerb(resourceManager.GetString("mnuSetIEDName"));
                vSCLName.Click += delegate(object o, PCMVerbEventArgs e) { setSCLTechnicalKey_Click(o, e); };
                verbs.Add(vSCLName);
            }

            //IED update verb
            if (nso.Kernel.ProductID == "PCM600" || nso.Kernel.ProductID == "PCMFRAME")
            {
                // Passes for frame version 2.2 or later. For example, 2.1 fails both tests, 2.2
                // passes the second and 3.0 passes the first.
                if (nso.Kernel.PCMFrameVersion.Major > 2 || (nso.Kernel.PCMFrameVersion.Major >= 2 && nso.Kernel.PCMFrameVersion.Minor >= 2))
                {
                    PCMVerb updateVerb = new PCMVerb(resourceManager.GetString("mnuUpdateIED"));
                    updateVerb.Click += delegate(object o, PCMVerbEventArgs e) { updateVerb_Click(o, e); };
                    verbs.Add(updateVerb);
                }

                //Show the verb for fault rec only if D type order code is there.
                if (!orderCodeVersion.Equals("A") && !orderCodeVersion.Equals("B") && !orderCodeVersion.Equals("C"))
                {
                    // Reached for any order-code version except A, B or C, including the empty one
                    // left when the node has no order code, and only under the same 2.2 frame
                    // check.
                    if (nso.Kernel.PCMFrameVersion.Major > 2 || (nso.Kernel.PCMFrameVersion.Major >= 2 && nso.Kernel.PCMFrameVersion.Minor >= 2))
                    {
                        PCMVerb faultVerb = new PCMVerb(resourceManager.GetString("mnuFaultRecordTool"));
                        faultVerb.Click += delegate(object o, PCMVerbEventArgs e) { faultVerb_Click(o, e); };
                        verbs.Add(faultVerb);

                        //Load profile tool for B3,B4 and B5.
                        if (!orderCodeVersion.Equals("D"))
                        {
                            // Only versions other than A through D reach this verb, so the empty
                            // version also gets it.
                            PCMVerb loadProfileRecordsVerb = new PCMVerb(resourceManager.GetString("mnuLoadProfileTool"));
                            loadProfileRecordsVerb.Click += delegate(object o, PCMVerbEventArgs e) { loadProfileRecordsVerb_Click(o, e); };
                            verbs.Add(loadProfileRecordsVerb);
                        }
                    }
                }
            }

            if (nso.Kernel.DebugModeEnabled)
            {
                PCMVerb vTypeDataImporter = new PCMVerb("Add Type Data");
                vTypeDataImporter.Click += delegate(System.Object o, PCMVerbEventArgs e) { typeDataImporter_Click(o, e); };
                verbs.Add(vTypeDataImporter);

            }

            //Logical node wizard should be visible for B3,B4 and B5
            if (!orderCodeVersion.Equals("A") && !orderCodeVersion.Equals("B") && !orderCodeVersion.Equals("C") && !orderCodeVersion.Equals("D"))
            {
                //Logical node wizard for M-Advanced and T-Advanced
                if (residualVoltageOrNot.Equals("T") || (residualVoltageOrNot.Equals("M") && !iedType.Equals("A")))
                {
                    //COM600 doesn't have the LNWizard
                    if (string.Compare(nso.Kernel.ProductID, "COM600", true) != 0)
                    {
                        // Needs a version outside A–D, and either a T at index 2 or an M at index
                        // 2 with something other than A at index 3. For example, an order code
                        // with "E" at index 17, "M" at index 2 and "B" at index 3 shows the verb
                        // unless the product is COM600.
                        PCMVerb LNWizardVerb = new PCMVerb(resourceManager.GetString("LDTool"));
                        LNWizardVerb.Click += delegate(System.Object o, PCMVerbEventArgs e) { LDTool_Click(o, e); };
                        verbs.Add(LNWizardVerb);
                    }
                }
            }


            // Both GDE test verbs are added together, only in debug mode.
            if (nso.Kernel.DebugModeEnabled)
            {
                PCMVerb vGDEReadDebugger = new PCMVerb("GDE Read Test");
                vGDEReadDebugger.Click += delegate(System.Object o, PCMVerbEventArgs e) { gde_read_debugger_Click(o, e); };
                verbs.Add(vGDEReadDebugger);

                PCMVerb vGDEWriteDebugger = new PCMVerb("GDE Write Test");
                vGDEWriteDebugger.Click += delegate(System.Object o, PCMVerbEventArgs e) { gde_write_debugger_Click(o, e); };
                verbs.Add(vGDEWriteDebugger);
            }

            if (nso.Kernel.DebugModeEnabled)
            {
                // ACT layout load and save verbs are debug-only as well.
                PCMVerb vLoadACT = new PCMVerb("Load ACT layout..");
                vLoadACT.Click += delegate(System.Object o, PCMVerbEventArgs e) { act_layout_load_Click(o, e); };
                verbs.Add(vLoadACT);

                PCMVerb vSaveACT = new PCMVerb("Save ACT layout..");
                vSaveACT.Click += delegate(System.Object o, PCMVerbEventArgs e) { act_layout_save_Click(o, e); };
                verbs.Add(vSaveACT);
            }

            // The list holds the verbs in the order they were added above.
            return verbs;
        }

        

        [Browsable(false)]
        public string Name
        {
            get
            {

                // PropertyChange compares the node's object type name with this value to limit
                // SCLTechnicalKey validation to this type.
                return "RET620A";
            }
        }

        [PCMPropertyAppendContent(true)]
        [Browsable(false)]
        public string[] ObjectTools
        {
            get
            {
                // Uses the currently selected object of the active structure rather than a passed
                // node; the kernel must already be set, because it is dereferenced here before
                // GetConnPackObjectTools checks it for null.
                return GetConnPackObjectTools(kernel.Navigator.ActiveStructure.SelectedObject);
            }
        }

        // Returns tool names that depend on the active structure type, the order-code version, the
        // debug flag and the frame version, or null when there is no kernel or the structure is
        // neither SCL nor product.
        private string[] GetConnPackObjectTools(IPCMNavigatorStructureObject nso)
        {
            appdata_version = "";
            if (kernel != null)
            {
                // The SCL structure always offers only LNWizard, whatever the order code.
                if (kernel.Navigator.ActiveStructure.StructureType == DRAVEVIO.PCM.Data.EnumTypes.DataStructureType.ESTRUCTURE_SCL)
                {
                    return new string[] { "LNWizard" };
                }
                else if (kernel.Navigator.ActiveStructure.StructureType == DRAVEVIO.PCM.Data.EnumTypes.DataStructureType.ENUM_PRODUCT_STRUCTURE)
                {
                    string orderCode = "";
                    try
                    {
                        // Any exception is swallowed and leaves orderCode empty, which falls
                        // through to the last else and yields the longest tool list.
                        orderCode = Tiger.ConPackUtilities.ConPackUtilities.GetOrderCodeVersion(nso);

                    }
                    catch
                    {
                        //Ignore
                    }
                    System.Version frameVersion = kernel.PCMFrameVersion;
                    // Version A gets one fixed list, independent of debug mode and frame version.
                    if (orderCode == "A")
                    {
                        return new string[] { "PST", "Signal Monitoring", "DRHToolPCM600", "SMT", "CommunicationManagmentTool", "IedUmConfigurationTool","CMTFor61850"};
                    }

                    else if (orderCode == "B")
                    {
                        // In debug mode, B adds ICM; outside debug mode both frame-version
                        // branches return the same list.
                        if (kernel.DebugModeEnabled)
                            return new string[] { "PST", "Signal Monitoring", "DRHToolPCM600", "ICM", "SMT", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" };
                        else
                        {
                            if (frameVersion.Major > 2 || (frameVersion.Major >= 2 && frameVersion.Minor >= 8))
                                return new string[] { "PST", "Signal Monitoring", "DRHToolPCM600", "SMT", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" };
                            else
                                return new string[] { "PST", "Signal Monitoring", "DRHToolPCM600", "SMT", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" };
                        }
                    }
                    else if (orderCode == "C")
                    {
                        // In debug mode, C adds ICM and ACTMain; outside debug mode the frame
                        // version again makes no difference.
                        if (kernel.DebugModeEnabled)
                            return new string[] { "PST", "Signal Monitoring", "DRHToolPCM600", "ICM", "ACTMain", "SMT", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" };
                        else
                        {
                            if (frameVersion.Major > 2 || (frameVersion.Major >= 2 && frameVersion.Minor >= 8))
                                return new string[] { "PST", "Signal Monitoring", "DRHToolPCM600", "SMT", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" };
                            else
                                return new string[] { "PST", "Signal Monitoring", "DRHToolPCM600", "SMT", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" };
                        }
                    }
                    else if (orderCode == "D")
                    {
                        // D in debug mode adds ICM, ACTMain and GDE.
                        if (kernel.DebugModeEnabled)
                            return new string[] { "PST", "Signal Monitoring", "DRHToolPCM600", "ICM", "ACTMain", "SMT", "GDE", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" };
                        else
                        {
                            // Frame 2.8 or later adds ACTMain and GDE. For example, 2.7 gives the
                            // base seven tools, 2.8 gives nine and 3.0 gives nine through Major >
                            // 2.
                            if (frameVersion.Major > 2 || (frameVersion.Major >= 2 && frameVersion.Minor >= 8))
                                return new string[] { "PST", "Signal Monitoring", "DRHToolPCM600", "ACTMain", "SMT", "GDE", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" };
                            else
                                return new string[] { "PST", "Signal Monitoring", "DRHToolPCM600", "SMT", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" };
                        }
                    }
                    else
                    {
                        // Every other version, including an empty one, adds Event Viewer to the
                        // lists.
                        if (kernel.DebugModeEnabled)
                            return new string[] { "PST", "Signal Monitoring", "Event Viewer", "DRHToolPCM600", "ICM", "ACTMain", "SMT", "GDE", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" };
                        else
                        {
                            // Without debug mode, ACTMain and GDE are offered only from frame 2.8
                            // on; Event Viewer is offered on every frame version.
                            if (frameVersion.Major > 2 || (frameVersion.Major >= 2 && frameVersion.Minor >= 8))
                                return new string[] { "PST", "Signal Monitoring", "Event Viewer", "DRHToolPCM600", "ACTMain", "SMT", "GDE", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" };
                            else
                                return new string[] { "PST", "Signal Monitoring", "Event Viewer", "DRHToolPCM600","SMT", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" };
                        }
                    }

                }
                else return null;
            }
            else return null;
        }

        [Browsable(false)]
        public DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType Type
        {
            get
            {

                return DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.DSO_IED;
            }
        }

        public string GetMemberObjectType(IPCMNavigatorStructureObject nso)
        {

            // The same member type is returned for every node.
            return "IED";
        }


        [Browsable(false)]
        public bool ParentControlByTypeEnabled
        {
            get
            {

                return true;
            }
        }


        [Browsable(false)]
        public bool ParentControlByNameEnabled
        {
            get
            {

                return true;
            }
        }


        [Browsable(false)]
        public string Group
        {
            get
            {

                return resourceManager.GetString("group");
            }
        }

        [Browsable(false)]
        public System.Drawing.Image Icon
        {
            get
            {
                // Loads a new Image from disk on each access, taken from two levels above the
                // assembly's folder. For example, an assembly in C:\A\B\C gives C:\A\Tiger.ico.
                return Image.FromFile(Path.Combine(Directory.GetParent(Path.GetDirectoryName(GetType().Assembly.Location)).Parent.FullName, "Tiger.ico"));
            }
        }

        // In the SCL structure only an IED group may be the parent; in the product structure a
        // subnetwork or a bay may; any other structure gets null.
        public DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType[] GetAcceptedParentsByType(DRAVEVIO.PCM.Data.EnumTypes.DataStructureType dst)
        {
            if (dst.Equals(DRAVEVIO.PCM.Data.EnumTypes.DataStructureType.ESTRUCTURE_SCL))
            {
                return new DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType[] { DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.DSO_IEDGROUP };
            }
            else if (dst.Equals(DRAVEVIO.PCM.Data.EnumTypes.DataStructureType.ENUM_PRODUCT_STRUCTURE))
            {
                return new DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType[] { DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.DSO_SUBNETWORK, DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.DSO_BAY };
            }
            else return null;
        }

        public string[] GetAcceptedParentsByName(DRAVEVIO.PCM.Data.EnumTypes.DataStructureType dst)
        {
            // Ignores dst and returns the same three names for every structure type.
            return new string[] { "IEC61850 Subnetwork", "Bay", "IEDGroup" };
        }

        #endregion Hooks

        #region IPCMObjectType Hooks

        // The order matters: the public Initialize stores the kernel before PropertyHandler is
        // built with it.
        void DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType.Initialize(DRAVEVIO.PCM.PCMInterfaces.IPCMKernel kernel)
        {
            Initialize(kernel);

            propertyHandler = new PropertyHandler(kernel);
            // Copies the current RevisionTiger and IEDType values into the handler once; this
            // method does not pass on later changes.
            propertyHandler.RevisionTiger = RevisionTiger;
            propertyHandler.IEDType = IEDType;
        }


        public object GetProperties(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            // Returns null until the interface Initialize has created the handler.
            return propertyHandler;
        }

        #endregion

        #region IPCMObjectType methods

        public void ObjectCaptionChange(IPCMNavigatorStructureObject selectedNso, string currentCaption, string newCaption)
        {

        }

        // Handles two properties: IEDType is normalised to an enum name, and SCLTechnicalKey on
        // this object type is validated by throwing.
        public void PropertyChange(string tableName, string propertyName, Object oldPropertyValue, Object newPropertyValue, IPCMNavigatorStructureObject selectedNso)
        {
            if (propertyName == "IEDType")
            {

                // Requires a non-null old value; an unchanged value returns at once.
                if (oldPropertyValue.Equals(newPropertyValue))
                    return;

                object matchedIedType = null;
                bool foundit = false;

                // Valid IED types are the names of the descriptor's type enum.
                string[] lst_values = Enum.GetNames(GetDescriptor().GetTypeEnum());
                foreach (string s in lst_values)
                {

                    // Matching ignores case. For example, a new value "ret620a" matches the name
                    // "RET620A", and that spelling is stored.
                    if (s.ToUpperInvariant().Equals(newPropertyValue.ToString().ToUpperInvariant()))
                    {
                        //assign found value for matchedIedType
                        matchedIedType = s;
                        foundit = true;
                        break;
                    }
                }

                // On a match, the enum's own spelling is written back over what the user typed.
                if (foundit)
                {
                    //"SET IEDTYPE"
                    selectedNso.Dso.SetPropertyValue(propertyName, tableName, matchedIedType);
                }
                else
                {

                    // The message joins the rejected value with two localized strings and uses the
                    // Warning category.
                    new PCMToolException(newPropertyValue.ToString() + resourceManager.GetString("isNotValidPropertyFor") + resourceManager.GetString("IEDType"), DRAVEVIO.PCM.Utility.Logging.Category.Warning);

                    try
                    {
                        // Falls back to the property spec's default value; any exception from this
                        // reset is swallowed, so PropertyChange returns normally.
                        selectedNso.Dso.SetPropertyValue(propertyName, tableName, selectedNso.Dso.GetPropertySpec(propertyName).DefaultValue);
                    }
                    catch
                    {
                        //Illegal choice
                    }
                }
            }
            //Only do this for our specific object type..
            if (selectedNso.PCMObjectType.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase))
            {
                // Compares type names case-insensitively with Name; other object types skip this
                // validation.
                if (propertyName.Equals("SCLTechnicalKey"))
                {
                    //Validate the setting..
                    if (oldPropertyValue == null || newPropertyValue == null)
                    {
                        // A null old or new value skips all checks.
                        return;
                    }

                    // An empty key is rejected with a localized message.
                    if (String.IsNullOrEmpty(newPropertyValue.ToString()))
                    {
                        throw new Exception(resourceManager.GetString("EmptyTechnicalKey"));
                    }

                    string technicalKey = newPropertyValue.ToString();
                    // The first pattern finds any character that is not an ASCII letter, digit or
                    // underscore, and the second finds a leading digit. For example, "Bay_1"
                    // passes, "Bay-1" fails on the hyphen and "1Bay" fails on the leading digit.
                    Regex invalidCharRegex = new Regex(@"[^a-zA-Z_0-9]", RegexOptions.CultureInvariant);
                    Regex leadingDigitRegex = new Regex(@"^[0-9]", RegexOptions.CultureInvariant);
                    if (invalidCharRegex.IsMatch(technicalKey) || leadingDigitRegex.IsMatch(technicalKey))
                    {
                        throw new Exception(resourceManager.GetString("illegalChars"));
                    }
                    // Length is checked after the character checks, so a 21-character key made
                    // only of valid characters fails here.
                    if (technicalKey.Length > 20)
                    {
                        throw new Exception(resourceManager.GetString("tooManyChars"));
                    }
                }
            }
        }
        #endregion IPCMObjectType methods

        #region Hooks for delete,create,move

        // Runs for every hook phase and for any deleted node, and closes the one load profile
        // viewer this object holds; the field keeps its reference afterwards.
        public void ObjectDelete(IPCMNavigatorStructureObject parentNso, IPCMNavigatorStructureObject sentencedToDeathNso, DRAVEVIO.PCM.PCMInterfaces.HookPhase phase)
        {
            if (_loadProfileTool != null)
            {
                //Closes and disposes LPR.
                _loadProfileTool.Close();
            }
        }

        // The Pre phase stores the parent's kernel, and the Post phase reads it to find the user
        // management tool, so Post relies on kernel having been set by then.
        public void ObjectCreate(IPCMNavigatorStructureObject parentNso, IPCMNavigatorStructureObject newNso, DRAVEVIO.PCM.PCMInterfaces.HookPhase phase)
        {
            if (phase == DRAVEVIO.PCM.PCMInterfaces.HookPhase.Pre)
            {
                kernel = parentNso.Kernel;
            }
            if (phase == DRAVEVIO.PCM.PCMInterfaces.HookPhase.Post)
            {

                // A direct cast, so a tool instance that does not implement IPCMUserManagement
                // throws InvalidCastException here.
                IPCMUserManagement ums = (IPCMUserManagement)kernel.GetToolDescriptorInstance("UMS");

                if (ums.ShowWizards)
                {
                    //Do not open wizard if this is a COM600.
                    if (string.Compare(parentNso.Kernel.ProductID, "COM600", StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        // Opens the wizard for the new node with no sender, and only when the user
                        // management tool allows wizards and the product is not COM600.
                        wizard_Click(null, new PCMVerbEventArgs(newNso));
                    }
                }
            }

        }

        // Copy and move need no extra handling for this type.
        public void ObjectCopy(IPCMNavigatorStructureObject sourceNso, IPCMNavigatorStructureObject newParentNso, IPCMNavigatorStructureObject newNso, DRAVEVIO.PCM.PCMInterfaces.HookPhase phase)
        {
        }

        public void ObjectMove(IPCMNavigatorStructureObject toBeMovedNso, IPCMNavigatorStructureObject sourceParentNso, IPCMNavigatorStructureObject targetParentNso, DRAVEVIO.PCM.PCMInterfaces.HookPhase phase)
        {
        }

        #endregion Hooks
    }
}
