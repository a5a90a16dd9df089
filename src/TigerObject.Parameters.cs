/*
 * Builds and caches the parameter type data shown for IEC61850 and VisualLogic objects of an IED.
 * It does this by streaming the device's AD XML file together with a file-based resource set
 * chosen by language and standard. GetParameters first checks collectedParameters, a per-device
 * cache keyed by device GUID and then by a "node+category" string. On a miss it clears that
 * device's entries, parses the whole file once, files every node's parameters under one or more
 * keys, and returns the entry for the requested key. Parameters whose category is NoGroups are
 * expanded into one copy per setting group, and IsIPAddress marks the name-plate address settings
 * that get a dotted format. Each parse adds its timing and loop counts to shared fields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using DRAVEVIO.FI.Tiger.UpdateTool;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.Tools.ACTInterfaces;
using DRAVEVIO.PCM.Tools.ICMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using ConPackUtilities = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;

#pragma warning disable 108,114

namespace DRAVEVIO.PCM.ObjectTypes.FI
{
	/// <summary>
	/// Class implementing the objectType interfaces for all the functionalities provided by an IED (read GOOSE conf and Fault Records).
	/// </summary>
	public partial class TigerObject : GlobalizedObject, DRAVEVIO.PCM.ObjectTypes.FI.Tiger.IPropertyDescriptorBroker,
		DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType_v3,
		DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType_v2,
		DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType,
		DRAVEVIO.PCM.PCMInterfaces.IPCMStructureHooks,
		System.IDisposable,
		DRAVEVIO.PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherBrokerWithIedNso,
		DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IPCMParameterTypeDataBroker,
		DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IPCMParameterTypeDataInterfaceVersionBroker,
		DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMSignalMonitoringDispatcherBroker,
		DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker,
		DRAVEVIO.PCM.PCMConfigurationWizard.IPCMConfigurationWizardBroker,
		DRAVEVIO.PCM.ObjectTypes.IPCMParameterForCommunicationBroker,
		DRAVEVIO.PCM.ObjectTypes.IPCMLanguageMappingBroker,
		DRAVEVIO.PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherInterfaceVersionBroker,
		DRAVEVIO.PCM.Tools.ACTInterfaces.IPCMACTDispatcherBroker,
		DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSDispatcherBroker,
		DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeDataBroker,
		DRAVEVIO.PCM.PCMInterfaces.Communication.IPCMCommunicationMode_v2,
		DRAVEVIO.PCM.Tools.LCT.ILCTDispatcherBroker,
		DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces.ICMTBrokers,
		DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLDispatcherBroker,
		DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLTypeDataBroker,
		DRAVEVIO.PCM.PCMInterfaces.Tools.CRW.IPCMTransactionDispatcherBroker,
		DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM.IIEDUMDispatcherBroker,
		DRAVEVIO.PCM.PCMInterfaces.IPCMProjectHooks,
		DRAVEVIO.PCM.Tools.ICMInterfaces.ICMBroker,
		DRAVEVIO.PCM.PCMInterfaces.Tools.IPCMDocumentViewer,
		DRAVEVIO.PCM.ObjectTypes.IPCMGetLanguageMappedParameterDataBroker,
		DRAVEVIO.PCM.ObjectTypes.IPCMMenuForCommunicationBroker,
		DRAVEVIO.PCM.PCMInterfaces.IPCMLocalization_v3,
		DRAVEVIO.PCM.PCMInterfaces.IPCMLocalization_v2,
		DRAVEVIO.PCM.PCMInterfaces.IPCMLocalization,
		DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability.IPCMSMTCapabilityBroker,
		DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling.IPCMPaDSMemoryHandling,
		DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMEventListDispatcherBroker,
		DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability.IPCMGDECapabilityBroker,
		DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling.IPCMCDSMemoryHandling
	{
#region IPropertyDescriptorBroker

#region IPCMParameterDispatcherBrokerWithIedNso

		/// <inheritdoc/>
		public IParameterTypeData[] GetParameters(IPCMNavigatorStructureObject nso)
		{
			XmlTextReader reader = null;
			ResourceManager adResourceManager = null;
			// typeName starts as the FunctionID and becomes the cache key; typeCategory starts as
			// the FunctionRevision and is later reused for each group's category while parsing.
			String typeName = "";
			String typeCategory = "";
			String groupName = "";
			String nodeName = "";
			String originalCategory = "";
			Int32 groupNumber = 0;
			// These flags are set when FunctionID is one of the paired values below; either flag
			// makes the cache be bypassed and filters what is kept during parsing.
			Boolean isOriginalVersion=false;
			Boolean isChangedTo45 = false;

			// Cache entries are held per device, so the key comes from the parent IED, not from
			// nso itself.
			IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
			Guid deviceGuid = iedNso.GuidValue;
			// Devices whose IED object has a guidPairs property are served entirely by
			// GetParametersUsingGuid and skip the file parsing below.
			if (ConPackUtilities.ConPackUtilities.GetParentNso(iedNso, DataStructureObjectType.IED).Dso.HasProperty("guidPairs"))
			{
				return GetParametersUsingGuid(nso);
			}

			// Only IEC61850 and VisualLogic objects have parameters here; every other type falls
			// to default and returns null.
			switch (nso.PCMObjectType.Type)
			{
				//Parameters are needed by parametric and tabular information in parameter editor
				case DataStructureObjectType.IEC61850:
				case DataStructureObjectType.VisualLogic:
					try
					{
						if (nso.Dso.HasProperty("FunctionID"))
							typeName = (string)nso.Dso.GetPropertyValue("FunctionID");

						if (nso.Dso.HasProperty("FunctionRevision"))
							typeCategory = (string)nso.Dso.GetPropertyValue("FunctionRevision");
						// Any failure in this block, such as a FunctionID containing '-' that is
						// not a valid GUID, is swallowed and leaves typeName at whatever value it
						// had reached.
						try
						{
							var startRead = DateTime.Now;
							// A '-' marks a GUID-style FunctionID that is resolved to a type name
							// through GetTypeNameWithGuid.
							if(typeName.Contains("-"))
							{
								// Five pairs of values are handled: the first of each pair is
								// replaced by its partner and flagged isChangedTo45, while the
								// partner itself is flagged isOriginalVersion.
								if (string.Compare(typeName, "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77b", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									typeName = "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a";
									isChangedTo45 = true;
								}
								else if (string.Compare(typeName, "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									isOriginalVersion = true;
								} 
								else if (string.Compare(typeName, "c7ee2203-c65b-48e1-af21-051aa98faa5b", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									typeName = "c7ee2203-c65b-48e1-af21-051aa98faa5c";
									isChangedTo45 = true;
								}
								else if (string.Compare(typeName, "c7ee2203-c65b-48e1-af21-051aa98faa5c", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									isOriginalVersion = true;
								}
								else if (string.Compare(typeName, "d5463fda-20ce-41b2-8709-d64ef1dcff2b", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									typeName = "d5463fda-20ce-41b2-8709-d64ef1dcff26";
									isChangedTo45 = true;
								}
								else if (string.Compare(typeName, "d5463fda-20ce-41b2-8709-d64ef1dcff26", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									isOriginalVersion = true;
								}
								else if (string.Compare(typeName, "42d19513-26e3-4874-dravevio6-50cfb1cd503b", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									typeName = "42d19513-26e3-4874-dravevio6-50cfb1cd5032";
									isChangedTo45 = true;
								}
								else if (string.Compare(typeName, "42d19513-26e3-4874-dravevio6-50cfb1cd5032", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									isOriginalVersion = true;
								}
								else if (string.Compare(typeName, "d248601f-264d-467b-871e-72520732691b", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									typeName = "d248601f-264d-467b-871e-725207326919";
									isChangedTo45 = true;

								}
								else if (string.Compare(typeName, "d248601f-264d-467b-871e-725207326919", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									isOriginalVersion = true;
								}
								// new Guid throws on a malformed string, which the empty catch
								// below absorbs.
								Guid typeGuid = new Guid(typeName);
								typeName = ConPackUtilities.ConPackUtilities.GetTypeNameWithGuid(typeGuid,GetParentIEDNso(nso),true, typeCategory);
							}
							// The elapsed ticks of the lookup are added to the shared fileReadTime
							// counter.
							var diff = DateTime.Now.Ticks;
							diff -= startRead.Ticks;
							this.fileReadTime += diff;
						}
						catch{}
						// Dots become underscores, e.g. A.B becomes A_B, unless the name contains
						// DNP3.0, in which case it is left as is.
						if(typeName.Contains("."))
						{
							if (!typeName.Contains("DNP3.0"))
								typeName = typeName.Replace(".", "_");
						}

						// Only names of the form node+category can hit the cache; a name without
						// '+' returns null at once. A cached list is returned as a new array. When
						// either version flag is set the cache is skipped, and on a miss or a
						// flagged request all of this device's entries are cleared before
						// reparsing.
						if (typeName.Contains("+"))
						{
							if (this.collectedParameters.ContainsKey(deviceGuid))
							{
								if (this.collectedParameters[deviceGuid].ContainsKey(typeName) &&
								(!(isChangedTo45 || isOriginalVersion)))
								{
									return this.collectedParameters[deviceGuid][typeName].ToArray();
								}
								else
								{
									this.collectedParameters[deviceGuid].Clear();
								}
							}
						}
						else
						{
							return null;
						}
					}
					catch
					{
						// Errors from reading the object's properties end up here; typeName may
						// still be empty, which the check below turns into null.
						new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.Error);
					}
					if (string.IsNullOrEmpty(typeName))
						return null;

					String adFilePath = "";
					adFilePath = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);

					string resourceFileDirectory = "";
					// The resource folder is <description dir>\<ConPack_Version>\Language
					// Support\<language>; when the order code info is null it stays empty.
					OrderCodeVersionInfo ocInfo = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
					if (ocInfo != null)
						resourceFileDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), ocInfo.ConPack_Version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));

					//Defaulting language to English when not found.
					if (!Directory.Exists(resourceFileDirectory))
					{
						new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);
						// With no order code info the directory stays empty, so no English folder
						// can be formed.
						if (ocInfo != null)
							resourceFileDirectory =
							Path.Combine(
								Path.Combine(
									Path.Combine(
										GetDescriptionFileDirectory(nso), ocInfo.ConPack_Version),
									"Language Support"), "EN");
					}

					//Using the IEC version of AD files if the selected standard is not valid
					resourceFileDirectory = Path.Combine(resourceFileDirectory, ConPackUtilities.ConPackUtilities.GetStandard(nso));
					// If the standard subfolder is missing, its sibling IEC folder is used, e.g.
					// ...\Language Support\EN\<standard> falls back to ...\Language
					// Support\EN\IEC.
					if (!Directory.Exists(resourceFileDirectory))
					{
						new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetStandard(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);

						resourceFileDirectory = Path.Combine(Directory.GetParent(resourceFileDirectory).FullName, "IEC");
					}

					// Both the AD file and AD_RES_PATH.resources in the chosen folder must exist;
					// otherwise an invalidPath error is raised and null is returned.
					if (File.Exists(adFilePath) && File.Exists(Path.Combine(resourceFileDirectory,AD_RES_PATH+".resources")))
					{
						try
						{
							reader = new XmlTextReader(adFilePath);
							// A null XmlResolver stops the reader from fetching external DTDs or
							// entities referenced by the AD file.
							reader.XmlResolver = null;
						}
						catch (Exception ex)
						{
							new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + ex.Message, Category.Error);
							return null;
						}

						try
						{
							// The ResourceManager reads the .resources file from
							// resourceFileDirectory and is passed to every ParameterData
							// constructed below.
							adResourceManager = ResourceManager.CreateFileBasedResourceManager(TigerObject.AD_RES_PATH, resourceFileDirectory, null);
						}
						catch (Exception ex)
						{
							new PCMToolMessage(resourceManager.GetString("invalidResourceFile") + ex.Message, Category.Error);
							// The reader is already open here, so it is closed before returning.
							reader.Close();
							return null;
						}
						// One list is reused for every node. It is cleared at each node start, and
						// its contents are copied into the cache with AddRange, so cache entries
						// do not share it.
						List<IParameterTypeData> parameters = new List<IParameterTypeData>();
						if (adResourceManager == null)
							return null;

						var startExtraction = DateTime.Now;
						try
						{
						// This is a single forward pass over the file: the outer loop tracks the
						// current group name, and each node start hands control to the inner loop
						// that collects that node's parameters.
						while (reader.Read())
						{
							parameterLooperCount ++;
							if (string.Compare(reader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
							{
								// stop at the end of the LN-parameters
								// i.e. do not read device-specific parameters
								break;
							}
							// The text of a commonSA:Name element becomes the current group name;
							// the extra Read moves onto its text node.
							if(reader.Prefix.Equals("commonSA")&&reader.LocalName.Equals("Name")&&reader.NodeType!=XmlNodeType.EndElement)
							{
								reader.Read();
								groupName = reader.Value;
							}
							// typeCategory is recomputed from groupName on every node visited.
							// When the part after the last '_' is a number, the category becomes
							// the last two segments: for A_Settings_2, originalCategory is
							// A_Settings and typeCategory is Settings_2. For A_Settings it stays
							// Settings.
							originalCategory = "";
							groupNumber = 0;
							typeCategory = groupName.Substring(groupName.LastIndexOf("_")+1);
							if(Int32.TryParse(typeCategory,out groupNumber))
							{
								try
								{
									// A groupName with no '_' that is itself numeric, e.g. 5,
									// makes Substring(0, -1) throw; only a warning is raised, and
									// typeCategory keeps the whole name.
									originalCategory = groupName.Substring(0,groupName.LastIndexOf("_"));
									typeCategory = groupName.Substring(originalCategory.LastIndexOf("_")+1);
								}
								catch
								{
									new PCMToolMessage(
										"Problematic category encountered in typedata.",
										Category.Warning);
								}
							}
							//Start of new node
							if(reader.Prefix.Equals("commonSA")&&reader.LocalName.Equals("Node")&&reader.NodeType!=XmlNodeType.EndElement)
							{
								// Spaces, parentheses, commas and slashes are removed from the
								// node name, so Ph (A/B), 1 becomes PhAB1; this forms the first
								// half of the cache key.
								nodeName = reader.GetAttribute("name");
								if(nodeName.Contains(" "))
								{
									nodeName = nodeName.Replace(" ","");
								}
								if(nodeName.Contains("("))
								{
									nodeName = nodeName.Replace("(","");
								}
								if(nodeName.Contains(")"))
								{
									nodeName = nodeName.Replace(")","");
								}
								if(nodeName.Contains(","))
								{
									nodeName = nodeName.Replace(",","");
								}
								if(nodeName.Contains("/"))
								{
									nodeName = nodeName.Replace("/","");
								}
								parameters.Clear();
								bool readDone = false;
								// The inner loop starts on the Node element itself. It walks
								// forward until the node's commonSA:Parameters end tag, any
								// commonSA:Object node, or the end of the file.
								while(true)
								{
									readDone = false;
									parameterInnerLooperCount ++;
									//End of current node
									if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Parameters") && reader.NodeType == XmlNodeType.EndElement)
									{
										break;
									}
									if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Object"))
									{
										break;
									}
									//parameter nodes are extracted.
									if(reader.Prefix.Equals("commonSA")&&reader.LocalName.Equals("Parameter")&&reader.NodeType!=XmlNodeType.EndElement)
									{
										var cases = "0";
										// GetAttribute returns null when the attribute is absent,
										// replacing the "0" set just before.
										cases = reader.GetAttribute("cases");
										// ReadOuterXml consumes the whole Parameter element and
										// leaves the reader on the next node, so readDone stops
										// the loop from calling Read again and skipping that node.
										var parameterString = reader.ReadOuterXml();
										readDone = true;
										var deviceSpecificString = "";
										// Every unit="°C" attribute also gets
										// unitConversion="absolutetemperature" before parsing.
										parameterString = parameterString.Replace("unit=\"°C\"", "unit=\"°C\" unitConversion=\"absolutetemperature\"");
										// Parameters flagged by ContainsSpecialParameters are
										// loaded into an XmlDocument, passed to
										// HideSpecialParameters for this nso, and serialized back.
										if (DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.ContainsSpecialParameters(parameterString))
										{
											XmlDocument doc = new XmlDocument();
											doc.LoadXml(parameterString);
											DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.HideSpecialParameters(nso, doc);
											parameterString = doc.OuterXml;
										}

										PST.ParameterData parameter = null;
										parameter = new PST.ParameterData(cases, parameterString, adResourceManager, nso);
										PST.ParameterData sgParameter = null;
										// For ActSG a companion NumOfSG parameter is synthesized
										// with a fresh GUID and a Value equal to ActSG's maximum,
										// e.g. a maximum of 6 gives NumOfSG 6. It is added before
										// ActSG and regardless of the version filters.
										if(string.Compare(parameter.NativeName,"LD0.LLN0.SGCB.ActSG",StringComparison.InvariantCultureIgnoreCase)==0)
										{
											var actSgValue = parameter.MaximumValue.ToString();
											var numOfSgGuid = Guid.NewGuid();
											var numOfSGStr =
												"<commonSA:Parameter name=\"LD0.LLN0.SGCB.NumOfSG\" guid=\""
												+ numOfSgGuid.ToString() +
												"\" xmlns:commonSA=\"commonSA.vendor.example\"><commonSA:Value>" + actSgValue +
												"</commonSA:Value></commonSA:Parameter>";
											var numOfSgParameter = new PST.ParameterData("0", numOfSGStr, adResourceManager, nso);
											parameters.Add(numOfSgParameter);
										}
										// IEC61850Name is copied from NativeName before the
										// filters below test it.
										parameter.IEC61850Name = parameter.NativeName;
										if(IsIPAddress(parameter.NativeName))
										{
											parameter.Format = "##0.##0.##0.##0";
										}

										// NoGroups parameters are not added themselves. One copy
										// per setting group is added instead, with the native name
										// suffixed _SG_i and groupNumber="i" inserted before every
										// dataCategory= attribute; with 3 groups, X becomes
										// X_SG_1, X_SG_2 and X_SG_3.
										if (parameter.Category == ParameterFunction.NoGroups)
										{	
											var numberOfSettingGroups = GetNumberOfSettingGroups(nso);
											//Indexing of setting groups start from 1.
											for (var i = 1; i < numberOfSettingGroups + 1; i++ )
											{
												sgParameter = null;
												// Replace renames every occurrence of the native
												// name in the XML, not only the name attribute.
												deviceSpecificString = parameterString.Replace(parameter.NativeName, parameter.NativeName + "_SG_" + i);
												int spot = 0;
												while ((spot = deviceSpecificString.IndexOf("dataCategory=", spot)) != -1)
												{
													deviceSpecificString = deviceSpecificString.Insert(spot, "groupNumber=\"" + i + "\" ");
													// The inserted text is 16 characters for i below 10,
													// so dataCategory= now sits at spot+16. Skipping 27
													// lands inside it, so IndexOf moves on to the next
													// occurrence instead of matching the same one again.
													spot = spot + "dataCategory=".Length + 1 + "groupNumber=".Length + 1;
												}
												// The construction time of each per-group
												// ParameterData is added to parameterReaderReading.
												var readStart = DateTime.Now;
												sgParameter = new PST.ParameterData(cases, deviceSpecificString, adResourceManager, nso);
												var readDiff = DateTime.Now.Ticks;
												readDiff -= readStart.Ticks;
												parameterReaderReading += readDiff;
												sgParameter.IEC61850Name = sgParameter.NativeName;
												parameters.Add(sgParameter);

											}
										}
										else
										{
											// With a version flag set, only names containing Ind
											// (original) or SPCSO (changed) are kept. This filter
											// applies to every non-NoGroups parameter of the file
											// in this pass, so the cache entries written now hold
											// the filtered lists.
											if (isOriginalVersion)
											{
												if (parameter.IEC61850Name.Contains("Ind"))
													parameters.Add(parameter);
											}
											else if (isChangedTo45)
											{
												if (parameter.IEC61850Name.Contains("SPCSO"))
													parameters.Add(parameter);
											}
											else
											parameters.Add(parameter);
										}
									}
									// Read is only needed when ReadOuterXml did not already
									// advance the reader.
									if (!readDone)
									{
										if(!reader.Read())
										{
											break;
										}
									}
								}
								// A node's parameters are appended under nodeName+typeCategory; a
								// repeated key accumulates rather than replaces.
								if(parameters.Count>0)
								{
									if (!this.collectedParameters.ContainsKey(deviceGuid))
										this.collectedParameters.Add(deviceGuid, new Dictionary<string, List<IParameterTypeData>>());
									if (collectedParameters[deviceGuid].ContainsKey(nodeName + "+" + typeCategory))
									{
										collectedParameters[deviceGuid][nodeName + "+" + typeCategory].AddRange(parameters);
									}
									else
									{
										collectedParameters[deviceGuid].Add(nodeName + "+" +  typeCategory, new List<IParameterTypeData>());
										collectedParameters[deviceGuid][nodeName + "+" + typeCategory].AddRange(parameters);
									}
									// A numbered category is also filed under its base name: with
									// node N and typeCategory Settings_2, the same parameters go
									// to N+Settings_2 and N+Settings.
									if (typeCategory.Contains("_"))
									{
										var deviceTypeCategory = typeCategory.Substring(0, typeCategory.LastIndexOf('_'));
										var key = nodeName + "+" + deviceTypeCategory;
										if (collectedParameters[deviceGuid].ContainsKey(key))
										{
											collectedParameters[deviceGuid][key].AddRange(parameters);
										}
										else
										{
											collectedParameters[deviceGuid].Add(key, new List<IParameterTypeData>());
											collectedParameters[deviceGuid][key].AddRange(parameters);
										}
									}
									//Settings Category exists both in ld LLN0 and in ld serverName.
									//Adding setting category as another LN.
									if(string.Compare(typeCategory,"Settings",StringComparison.InvariantCultureIgnoreCase)==0)
									{
										// The extra key is the group name without its last segment
										// plus +Settings, e.g. Foo_Settings gives Foo+Settings.
										// Unlike the other keys, an existing entry here is
										// replaced, not extended.
										var settingsLogicalNode = "";
										settingsLogicalNode = groupName.Substring(0,groupName.LastIndexOf("_"))+"+"+typeCategory;

										if (!this.collectedParameters.ContainsKey(deviceGuid))
											this.collectedParameters.Add(deviceGuid, new Dictionary<string, List<IParameterTypeData>>());
										if (collectedParameters[deviceGuid].ContainsKey(settingsLogicalNode))
										{
											collectedParameters[deviceGuid][settingsLogicalNode].Clear();
											collectedParameters[deviceGuid][settingsLogicalNode].AddRange(parameters);
										}
										else
										{
											collectedParameters[deviceGuid].Add(settingsLogicalNode, new List<IParameterTypeData>());
											collectedParameters[deviceGuid][settingsLogicalNode].AddRange(parameters);
										}
									}
								}
							}
						}
						}
						finally
						{
							// The reader is closed even when parsing throws; the exception still
							// propagates.
							reader.Close();
						}
							adResourceManager = null;
							var diff = DateTime.Now.Ticks;
							diff -= startExtraction.Ticks;
							// The time for the whole extraction goes into
							// parameterTypeDataReading.
							parameterTypeDataReading += diff;
							// After the full pass the requested key is looked up; if no node
							// matched typeName, control reaches break and the method returns null.
							if (collectedParameters.ContainsKey(deviceGuid))
								if (collectedParameters[deviceGuid].ContainsKey(typeName))
									return collectedParameters[deviceGuid][typeName].ToArray();
						}
						else
						{
							new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.Error);
							return null;
						}
						break;

				default:
					return null;

			}

			return null;
		}
#endregion

#region IEC61850 Parameter Type Broker Functions
		// This is an exact, case-sensitive match against six name-plate address settings; any
		// other name, including null, returns false.
		public virtual Boolean IsIPAddress(string nativeName)
		{
			switch (nativeName)
			{
				case "LD0.LLN0.NamPlt.eIp":
					return true;
				case "LD0.LLN0.NamPlt.eIpSubNet":
					return true;
				case "LD0.LLN0.NamPlt.eIpFront":
					return true;
				case "LD0.LLN0.NamPlt.eIpSNTPpri":
					return true;
				case "LD0.LLN0.NamPlt.eIpSNTPsec":
					return true;
				case "LD0.LLN0.NamPlt.eIpGateWay":
					return true;
			}
			return false;
		}
#endregion

#endregion
	}
}
