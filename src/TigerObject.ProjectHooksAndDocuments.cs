/*
 * Supplies this object type's transaction and IEDUM dispatchers, handles the project lifecycle
 * hooks, and builds the documentation menu for a navigator object. Among the hooks, only
 * ProjectOpen does work: after a project opens, it subscribes to the configuration data server's
 * resync event and resets bays of this object type. GetDocumentVerbs picks a documentation folder
 * from the install layout and the object's language and standard. It adds one verb per manual
 * found there or in the English IEC folder, plus launch entries for two helper executables whose
 * arguments come from the technical manual path and the order code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.Data.EnumTypes;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;


namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    public partial class TigerObject : GlobalizedObject, IPropertyDescriptorBroker
    {
        #region Methods

        /// <summary>
        /// Each new transaction dispatcher starts from a clean state. Earlier SCL dispatcher temp
        /// files are deleted, the folder list is replaced, and any cached AD type data document for
        /// nso is set to null while its key stays in the dictionary.
        /// </summary>
        public DRAVEVIO.PCM.PCMInterfaces.Tools.CRW.ITransactionDispatcher GetTransactionDispatcher(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            DeleteSCLDispatcherTempFiles();
            l_SclDispTempFolders = new List<string>();

            if (ad_type_data_documents != null && ad_type_data_documents.ContainsKey(nso.GuidValue)) ad_type_data_documents[nso.GuidValue] = null;

            return new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CRW.TransactionDispatcher();
        }

        /// <summary>
        /// A new dispatcher instance is created on every call; nothing is cached.
        /// </summary>
        public DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM.IIEDUMDispatcher GetIEDUMDispatcher()
        {
            return new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.IEDUM.IEDUMDispatcher();
        }

        /// <summary>
        /// Returns the IEDUMTypeDataBroker implementation to allow IED UM features
        /// </summary>
        /// <returns></returns>
        public DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM.IIEDUMTypeDataBroker GetIEDUMTypeDataBroker()
        {
            return new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.IEDUM.IEDUMTypeDataBroker();
        }

        public void ProjectClose(string serverName, string projectName, string projectGuidValue, HookPhase phase)
        {
            // Nothing to implement here
        }

        public void ProjectCopy(string sourceServerName, string sourceProjectName, string sourceProjectGuidValue, string targetServerName, string targetProjectName, string targetProjectGuidValue, HookPhase phase)
        {
            // Nothing to implement here
        }

        public void ProjectCreate(string serverName, string projectName, string projectGuidValue, HookPhase phase)
        {
            // Nothing to implement here
        }

        public void ProjectDelete(string serverName, string projectName, string projectGuidValue, HookPhase phase)
        {
            // Nothing to implement here
        }

        public void ProjectExport(string dataLocation, string serverName, string projectName, string projectGuidValue)
        {
            // Nothing to implement here
        }

        public void ProjectImport(string dataLocation, string serverName, string projectName, string projectGuidValue)
        {
            // Nothing to implement here
        }

        public void ProjectMove(string sourceServerName, string targetServerName, string projectName, string projectGuidValue, HookPhase phase)
        {
            // Nothing to implement here
        }

        /// <summary>
        /// Only the Post phase acts. Every call in that phase adds one more handler to
        /// CDSResyncControlsEvent, and nothing here removes it.
        /// </summary>
        public void ProjectOpen(string serverName, string projectName, string projectGuidValue, HookPhase phase)
        {
            if (phase == HookPhase.Post)
            {
                IPCMNavigatorStructureObject logicalRoot = null;
                List<IPCMNavigatorStructureObject> bays = new List<IPCMNavigatorStructureObject>();
                // The service is fetched by name and cast directly; a null result would throw at
                // the subscription on the next line.
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.IPCMConfigurationDataServer cds = (DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.IPCMConfigurationDataServer)kernel.GetServiceTool("ConfigurationDataServer");
                cds.CDSResyncControlsEvent += new DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.CDSResyncControlsEventHandler(cds_CDSResyncControlsEvent);
                logicalRoot = kernel.Navigator.GetStructure(DataStructureType.Logical).GetRoot();
                // All Bay objects under the logical root are collected, but only those whose
                // object type name equals this object's Name are changed.
                bays = Tiger.ConPackUtilities.ConPackUtilities.GetChildNsos(logicalRoot, DataStructureObjectType.Bay);
                foreach (IPCMNavigatorStructureObject bay in bays)
                {
                    // Each matching bay has its CRW-ongoing mark cleared and, if it has a
                    // ConPackRevision property, that property set to connpackVersion.
                    if (bay.PCMObjectType.Name == this.Name)
                    {
                        /* RQ0000555857 */
                        Tiger.ConPackUtilities.ConPackUtilities.SetCRWOngoing(bay, false);
                        /* end RQ0000555857 */
                        if (bay.Dso.HasProperty("ConPackRevision"))
                            bay.Dso.SetPropertyValue("ConPackRevision", connpackVersion);
                    }
                }
            }
        }

        /// <summary>
        /// The verbs come in a fixed order: the manuals in the order they are checked below, then
        /// the auto-reclosing helper, then label printing. Nothing is added for a file found in
        /// neither folder.
        /// </summary>
        public PCMDocumentVerbCollection GetDocumentVerbs(IPCMNavigatorStructureObject nso)
        {
            PCMDocumentVerbCollection verbs = new PCMDocumentVerbCollection();
            string path = "";
            string documentationFolder = "Documents";
            string targetFolder = "Documents";
            string arhelperExePath = "";
            string labelprintExePath = "";
            string technicalManualPath = "";
            string modbusPointListPath = "";
            string iec61850Path = "";
            string dnpPointListPath = "";
            string arguments = "154";
            char[] delimiters = "\\".ToCharArray();
            string[] pathDirectories = null;
            // The install root is two levels above the assembly's folder: an assembly in R\a\b
            // gives R, and documents are looked for under R\Documents.
            path = Path.GetDirectoryName(this.GetType().Assembly.Location);
            path = Directory.GetParent(path).Parent.FullName;
            pathDirectories = path.Split(delimiters);
            // targetFolder is the fixed fallback R\Documents\EN\IEC.
            targetFolder = Path.Combine(Path.Combine(Path.Combine(path, documentationFolder), "EN"), "IEC");
            // The preferred folder is Documents\<language>\<standard>; failing that,
            // Documents\<language>\IEC, and then the fallback.
            documentationFolder = Path.Combine(Path.Combine(Path.Combine(path, documentationFolder), Tiger.ConPackUtilities.ConPackUtilities.GetLanguage(nso)), Tiger.ConPackUtilities.ConPackUtilities.GetStandard(nso));
            if (!System.IO.Directory.Exists(documentationFolder)) // documentation folder for ANSI does not exist under language folder
            {
                documentationFolder = Path.Combine(Path.Combine(Path.Combine(path, "Documents"), Tiger.ConPackUtilities.ConPackUtilities.GetLanguage(nso)), "IEC");
                if (!System.IO.Directory.Exists(documentationFolder))
                    documentationFolder = targetFolder; // if not there check in Documents\EN\IEC (default location of documentation)
            }
            // Helper executables are matched by file-name prefix and a case-insensitive .exe
            // extension; if several match, the last one listed wins. A tool missing from the
            // chosen folder is searched for again in the fallback folder.
            try
            {
                string[] files = System.IO.Directory.GetFiles(documentationFolder);
                foreach (string file in files)
                {
                    if (System.IO.Path.GetFileName(file).StartsWith("AutoReclosingHelp") && string.Compare(System.IO.Path.GetExtension(file), ".exe", StringComparison.InvariantCultureIgnoreCase) == 0)
                        arhelperExePath = file;
                    if (System.IO.Path.GetFileName(file).StartsWith("LabelPrint") && string.Compare(System.IO.Path.GetExtension(file), ".exe", StringComparison.InvariantCultureIgnoreCase) == 0)
                        labelprintExePath = file;
                }
                if (arhelperExePath == "")
                {
                    // check under English folder if not found
                    files = System.IO.Directory.GetFiles(targetFolder);
                    foreach (string file in files)
                    {
                        if (System.IO.Path.GetFileName(file).StartsWith("AutoReclosingHelp") && string.Compare(System.IO.Path.GetExtension(file), ".exe", StringComparison.InvariantCultureIgnoreCase) == 0)
                            arhelperExePath = file;
                    }
                }
                if (labelprintExePath == "")
                {
                    // check under English folder if not found
                    files = System.IO.Directory.GetFiles(targetFolder);
                    foreach (string file in files)
                    {
                        if (System.IO.Path.GetFileName(file).StartsWith("LabelPrint") && string.Compare(System.IO.Path.GetExtension(file), ".exe", StringComparison.InvariantCultureIgnoreCase) == 0)
                            labelprintExePath = file;
                    }
                }
            }
            catch (Exception e)
            {
                // Any I/O failure, such as a missing fallback folder, raises an Important message
                // and leaves the paths empty, so the helper verbs are skipped.
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Getting AR Helper path failed. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Important);
            }

            // Each manual is looked up first in the chosen folder and then in the fallback, and is
            // added at most once under a localized label. An exception here silently ends the
            // remaining checks but keeps the verbs already added.
            try
            {
                // documentation path under language folder (Documentation installer install IEC version at this location)
                if (System.IO.File.Exists(Path.Combine(documentationFolder, "620 series ANSI Installation Manual.pdf")))
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("installationManual"), Path.Combine(documentationFolder, "620 series ANSI Installation Manual.pdf")));
                else if (System.IO.File.Exists(Path.Combine(targetFolder, "620 series ANSI Installation Manual.pdf"))) // else check under EN\IEC (IEC configuration wizard install document at this location)
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("installationManual"), Path.Combine(targetFolder, "620 series ANSI Installation Manual.pdf")));


                if (System.IO.File.Exists(Path.Combine(documentationFolder, "620 series ANSI Engineering Manual.pdf")))
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("iecEngineeringManual"), Path.Combine(documentationFolder, "620 series ANSI Engineering Manual.pdf")));
                else if (System.IO.File.Exists(Path.Combine(targetFolder, "620 series ANSI Engineering Manual.pdf")))
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("iecEngineeringManual"), Path.Combine(targetFolder, "620 series ANSI Engineering Manual.pdf")));


                if (System.IO.File.Exists(Path.Combine(documentationFolder, "620 series ANSI DNP3 Communication Protocol Manual.pdf")))
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("dnpManual"), Path.Combine(documentationFolder, "620 series ANSI DNP3 Communication Protocol Manual.pdf")));
                else if (System.IO.File.Exists(Path.Combine(targetFolder, "620 series ANSI DNP3 Communication Protocol Manual.pdf")))
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("dnpManual"), Path.Combine(targetFolder, "620 series ANSI DNP3 Communication Protocol Manual.pdf")));


                if (System.IO.File.Exists(Path.Combine(documentationFolder, "620 series ANSI Modbus Communication Protocol Manual.pdf")))
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("modbusManual"), Path.Combine(documentationFolder, "620 series ANSI Modbus Communication Protocol Manual.pdf")));
                else if (System.IO.File.Exists(Path.Combine(targetFolder, "620 series ANSI Modbus Communication Protocol Manual.pdf")))
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("modbusManual"), Path.Combine(targetFolder, "620 series ANSI Modbus Communication Protocol Manual.pdf")));


                if (System.IO.File.Exists(Path.Combine(documentationFolder, "620 series ANSI Operation Manual.pdf")))
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("operationManual"), Path.Combine(documentationFolder, "620 series ANSI Operation Manual.pdf")));
                else if (System.IO.File.Exists(Path.Combine(targetFolder, "620 series ANSI Operation Manual.pdf")))
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("operationManual"), Path.Combine(targetFolder, "620 series ANSI Operation Manual.pdf")));


                if (System.IO.File.Exists(Path.Combine(documentationFolder, "RET620 ANSI Application Manual.pdf")))
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("applicationManual"), Path.Combine(documentationFolder, "RET620 ANSI Application Manual.pdf")));
                else if (System.IO.File.Exists(Path.Combine(targetFolder, "RET620 ANSI Application Manual.pdf")))
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("applicationManual"), Path.Combine(targetFolder, "RET620 ANSI Application Manual.pdf")));


                if (System.IO.File.Exists(Path.Combine(documentationFolder, "620 series ANSI Technical Manual.pdf")))
                {
                    // The technical manual path is kept because the auto-reclosing helper is
                    // launched with it.
                    technicalManualPath = Path.Combine(documentationFolder, "620 series ANSI Technical Manual.pdf");
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("technicalManual"), technicalManualPath));
                }
                else if (System.IO.File.Exists(Path.Combine(targetFolder, "620 series ANSI Technical Manual.pdf")))
                {
                    technicalManualPath = Path.Combine(targetFolder, "620 series ANSI Technical Manual.pdf");
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("technicalManual"), technicalManualPath));
                }
                if (System.IO.File.Exists(Path.Combine(documentationFolder, "RET620 ANSI DNP3 Point List Manual.pdf")))
                {
                    dnpPointListPath = Path.Combine(documentationFolder, "RET620 ANSI DNP3 Point List Manual.pdf");
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("dnpPointList"), dnpPointListPath));
                }
                else if (System.IO.File.Exists(Path.Combine(targetFolder, "RET620 ANSI DNP3 Point List Manual.pdf")))
                {
                    dnpPointListPath = Path.Combine(targetFolder, "RET620 ANSI DNP3 Point List Manual.pdf");
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("dnpPointList"), dnpPointListPath));
                }

                if (System.IO.File.Exists(Path.Combine(documentationFolder, "RET620 ANSI Modbus Point List Manual.pdf")))
                {
                    modbusPointListPath = Path.Combine(documentationFolder, "RET620 ANSI Modbus Point List Manual.pdf");
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("modbusPointList"), modbusPointListPath));
                }
                else if (System.IO.File.Exists(Path.Combine(targetFolder, "RET620 ANSI Modbus Point List Manual.pdf")))
                {
                    modbusPointListPath = Path.Combine(targetFolder, "RET620 ANSI Modbus Point List Manual.pdf");
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("modbusPointList"), modbusPointListPath));
                }

                if (System.IO.File.Exists(Path.Combine(documentationFolder, "620 series ANSI IEC 61850 Engineering Guide.pdf")))
                {
                    iec61850Path = Path.Combine(documentationFolder, "620 series ANSI IEC 61850 Engineering Guide.pdf");
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("iec61850EngineeringGuide"), iec61850Path));
                }
                else if (System.IO.File.Exists(Path.Combine(targetFolder, "620 series ANSI IEC 61850 Engineering Guide.pdf")))
                {
                    iec61850Path = Path.Combine(targetFolder, "620 series ANSI IEC 61850 Engineering Guide.pdf");
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("iec61850EngineeringGuide"), iec61850Path));
                }
            }
            catch { }
            // If both the helper and the technical manual exist, the quoted manual path and the
            // fixed argument 154 follow a '?' after the executable, e.g. H.exe?"T.pdf" 154.
            // Otherwise the bare executable path is used.
            if (System.IO.File.Exists(arhelperExePath))
            {
                PCMDocumentVerb d = new PCMDocumentVerb(resourceManager.GetString("arHelper"), arhelperExePath);
                if (!string.IsNullOrEmpty(technicalManualPath))
                    d = new PCMDocumentVerb(resourceManager.GetString("arHelper"), arhelperExePath + "?\"" + technicalManualPath + "\" " + arguments);
                verbs.Add(d);

            }

            // The label-print entry always carries a quoted file path after '?': an
            // order-code-specific file if one exists next to the executable, otherwise the file
            // named default there.
            if (System.IO.File.Exists(labelprintExePath))
            {
                string orderCode = null;
                string parameter = "";
                bool defaultLabel = true;
                // Errors while reading the order code are swallowed and leave the default label in
                // place.
                try
                {
                    if (nso.Dso.HasProperty("OrderCode") && (nso.Dso.GetPropertyValue("OrderCode") != null))
                    {
                        orderCode = nso.Dso.GetPropertyValue("OrderCode").ToString();
                        // The characters at index 3 and 13 form the file name, so at least 15
                        // characters are needed. For ABCDEFGHIJKLMNO they are D and N, giving <exe
                        // folder>\DN.
                        if (orderCode.Length > 14)
                        {
                            parameter += Path.GetDirectoryName(labelprintExePath) + Path.DirectorySeparatorChar;
                            parameter += orderCode.Substring(3, 1);
                            parameter += orderCode.Substring(13, 1);
                            if (System.IO.File.Exists(parameter))
                            {
                                defaultLabel = false;
                            }
                        }
                    }
                }
                catch { }

                // Use default label if OrderCode file does not exist
                parameter = String.Empty;
                // parameter was used above to probe for the file, so it is rebuilt here. orderCode
                // is non-null in this branch because defaultLabel only becomes false after it was
                // read.
                if (!defaultLabel)
                {
                    parameter += "?\"";
                    parameter += Path.GetDirectoryName(labelprintExePath) + Path.DirectorySeparatorChar;
                    parameter += orderCode.Substring(3, 1);
                    parameter += orderCode.Substring(13, 1);
                    parameter += "\"";
                }
                else
                {
                    parameter += "?\"";
                    parameter += Path.GetDirectoryName(labelprintExePath) + Path.DirectorySeparatorChar;
                    parameter += "default";
                    parameter += "\"";
                }

                // The verb text is the executable path directly followed by that argument string,
                // e.g. <label exe>?"<dir>\default".
                PCMDocumentVerb d = new PCMDocumentVerb(resourceManager.GetString("labelPrinting"), labelprintExePath + parameter);
                verbs.Add(d);
            }
            return verbs;
        }
        #endregion
    }
}
