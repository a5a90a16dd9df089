/*
 * Supplies the host with this device type's dispatchers and capabilities, finds which languages a
 * device's design package supports, and limits how many devices keep their AD type data loaded.
 * Most broker methods build a new dispatcher or capability object on each call. The property
 * descriptor, resource manager and temporary folder list are static, so every instance shares
 * them. Methods that take a node first resolve its parent IED through GetParentIEDNso and key
 * their cached data by that IED's GUID. PropertyHandler holds a device's type, revision, order
 * code and ConPack values, with defaults for a new object.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ICM;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ACT;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CMT;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.GDE;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.SCL;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CRW;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.IEDUM;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.SMTCapability;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.Tools.ICMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using EventDispatcher = DRAVEVIO.FI.EventDispatcher.Tiger;

namespace DRAVEVIO.PCM.ObjectTypes.FI
{

  public partial class TigerObject : GlobalizedObject,
    Tiger.IPropertyDescriptorBroker,
    IPCMObjectType_v3,
    IPCMParameterDispatcherBrokerWithIedNso,
    IPCMParameterForCommunicationBroker,
    IPCMLanguageMappingBroker,
    DRAVEVIO.PCM.ObjectTypes.IPCMGetLanguageMappedParameterDataBroker,
    IPCMSignalMonitoringDispatcherBroker,
    DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker,
    DRAVEVIO.PCM.Tools.ACTInterfaces.IPCMACTDispatcherBroker,
    IPCMCDSDispatcherBroker,
    IPCMCDSTypeDataBroker,
    DRAVEVIO.PCM.Tools.LCT.ILCTDispatcherBroker,
    DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces.ICMTBrokers,
    DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLDispatcherBroker,
    DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLTypeDataBroker,
    IPCMTransactionDispatcherBroker,
    DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM.IIEDUMDispatcherBroker,
    DRAVEVIO.PCM.Tools.ICMInterfaces.ICMBroker,
    IPCMDocumentViewer,
    IPCMConfigurationWizardBroker,
    IPCMMenuForCommunicationBroker,
    IPCMSMTCapabilityBroker,
    IPCMEventListDispatcherBroker,
    IPCMGDECapabilityBroker,
    IPCMPaDSMemoryHandling,
    IPCMCDSMemoryHandling,
    IPCMCommunicationMode_v2,
    IPCMObjectType_v2,
    IPCMObjectType,
    IPCMStructureHooks,
    IDisposable,
    IPCMParameterTypeDataBroker,
    IPCMParameterTypeDataInterfaceVersionBroker,
    IPCMParameterDispatcherInterfaceVersionBroker,
    IPCMProjectHooks,
    IPCMLocalization_v3,
    IPCMLocalization_v2,
    IPCMLocalization
  {

    #region Interface Implementation
    #region IPCMObjectType_v3

    /// <summary>
    /// This is the same object ProductPropertyDescriptorLoader hands out, so PropertyHandler's
    /// default revision and this class's descriptor always agree. Here its IsAnsi answer picks the
    /// terminology for language folders with an unrecognised name.
    /// </summary>
    private static IPropertyDescriptor _descriptors = ProductPropertyDescriptorLoader.GetPropertyDescriptor();
    private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DRAVEVIO.PCM.ObjectTypes.FI.Tiger.Dyn_TigerObject", System.Reflection.Assembly.GetExecutingAssembly());
    /// <summary>
    /// Static, so one list serves every instance of this class.
    /// </summary>
    private static List<string> l_SclDispTempFolders = new List<string>();
    #region Attributes

    /// <summary>
    /// Lets a property's category be a resource key. CategoryAttribute asks GetLocalizedString for
    /// the display text, and when the key has no entry (null returned) the key itself is shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal class LocalizableCategoryAttribute : CategoryAttribute
    {
      public LocalizableCategoryAttribute(string name)
        : base(name)
      {
      }
      protected override string GetLocalizedString(string val)
      {
        return resourceManager.GetString(val);
      }
    }
    #endregion

    public delegate DialogResult InvokeDelegate();

    /// <summary>
    /// Gets a collection of strings containing the supported culture info names.
    /// </summary>
    /// <returns>a collection of cultures</returns>
    public List<PCMCultureInfo> GetSupportedCultures(IPCMNavigatorStructureObject iedNso)
    {
      List<PCMCultureInfo> lSupportedLanguageCulture = new List<PCMCultureInfo>();
      string ConpackCurrentVersion = CONNPACK_CURRENT_VERSION;
      try
      {
        // The revision stored on the parent IED object replaces the default. A missing property or
        // a failed read only creates an error message and keeps the earlier value.
        if (GetParentIEDNso(iedNso).Dso.HasProperty("ConPackRevision"))
        {
          ConpackCurrentVersion = GetParentIEDNso(iedNso).Dso.GetPropertyValue("ConPackRevision").ToString();
        }
        else
          new PCMToolMessage("Could not find ConnPack version for " + iedNso.Caption, Category.Error);
      }
      catch (Exception e)
      {
        new PCMToolMessage("Getting ConnPack version for " + iedNso.Caption + " failed. " + e.Message, Category.Error);
      }
      // ConPack 1.3 and 1.4 are read from the 1.2 folders.
      if (string.Compare(ConpackCurrentVersion, "1.3", StringComparison.InvariantCultureIgnoreCase) == 0
        || string.Compare(ConpackCurrentVersion, "1.4", StringComparison.InvariantCultureIgnoreCase) == 0)
        ConpackCurrentVersion = "1.2"; // temporary fix, until we have support for Connpack most recent
      try
      {
        if (string.Compare(ConpackCurrentVersion, "2.1", StringComparison.InvariantCultureIgnoreCase) == 0)
          ConpackCurrentVersion = "2.0";

        if (string.Compare(ConpackCurrentVersion, "2.5", StringComparison.InvariantCultureIgnoreCase) == 0)
          ConpackCurrentVersion = "2.0";

        // When the order-code lookup succeeds, its ConPack version replaces every value chosen
        // above, including the 2.1 and 2.5 mapping. Any exception in this block sets 2.0 instead.
        OrderCodeVersionInfo orderCodeVersionInfo = Tiger.ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(iedNso);
        ConpackCurrentVersion = orderCodeVersionInfo.ConPack_Version;
      }
      catch
      {
        ConpackCurrentVersion = "2.0";
      }

      // With version 2.0 the search starts at <ConPack root>\<designs path>\2.0\Language Support.
      // Directory.GetDirectories throws when that folder does not exist, and nothing here catches
      // it.
      string currentRootDir = Path.Combine(Path.Combine(Path.Combine(GetConPackRootDirectory(), APPLICATION_DESIGNS_PATH), ConpackCurrentVersion), "Language Support");

      string[] lDirsUnderConpack = Directory.GetDirectories(currentRootDir, "*", System.IO.SearchOption.TopDirectoryOnly);
      List<string> processed = new List<string>();

      // Each first-level folder names a language: its lowercased name is mapped to a culture name.
      // Each folder under it names a terminology.
      foreach (string basicDir in lDirsUnderConpack)
      {
        string[] directoriesOfBasic = basicDir.Split(Path.DirectorySeparatorChar);
        string basic = directoriesOfBasic[directoriesOfBasic.Length - 1].ToLowerInvariant();
        string mapped_culture = Tiger.ConPackUtilities.ConPackUtilities.Map_to_CultureInfoName(basic);
        string[] lTerminologiesUnderBasic = Directory.GetDirectories(basicDir, "*", System.IO.SearchOption.TopDirectoryOnly);
        foreach (string terminologyDir in lTerminologiesUnderBasic)
        {
          string[] directoriesOfTerminology = terminologyDir.Split(Path.DirectorySeparatorChar);
          string terminology = directoriesOfTerminology[directoriesOfTerminology.Length - 1].ToUpperInvariant();

          PCMCultureInfo culture = null;
          // The folder name is upper-cased first, so "ansi" and "Ansi" also match. Any other name
          // takes the descriptor's default, which is ANSI for this product.
          switch (terminology)
          {
            case "ANSI":
              culture = new PCMCultureInfo(Terminology.ANSI, CultureInfo.GetCultureInfo(mapped_culture));
              break;
            case "IEC":
              culture = new PCMCultureInfo(Terminology.IEC, CultureInfo.GetCultureInfo(mapped_culture));
              break;
            case "IEC61850":
              culture = new PCMCultureInfo(Terminology.IEC61850, CultureInfo.GetCultureInfo(mapped_culture));
              break;
            default:
              culture = new PCMCultureInfo(_descriptors.IsAnsi() ? Terminology.ANSI : Terminology.IEC, CultureInfo.GetCultureInfo(mapped_culture));
              break;
          }
          // The duplicate key joins culture and terminology: "en-US" with ANSI gives "en-USANSI",
          // so two folders that map to the same pair add one entry. CultureInfo.GetCultureInfo
          // throws for an unknown culture name, and that exception is not caught.
          string CheckString = mapped_culture + culture.Terminology.Value.ToString();
          if (!processed.Contains(CheckString))
          {
            lSupportedLanguageCulture.Add(culture);
            processed.Add(CheckString);
          }

          //generic
          if (CheckString.Contains("-"))
          {
            // The neutral culture before the first hyphen is added once per terminology. "en-US"
            // with ANSI also adds "en" with ANSI, and a later "en-GB" with ANSI adds no second
            // "en".
            string basicString = CheckString.Substring(0, CheckString.IndexOf('-'));
            string basicCheckString = basicString + culture.Terminology.Value.ToString();

            if (!processed.Contains(basicCheckString))
            {
              lSupportedLanguageCulture.Add(new PCMCultureInfo(culture.Terminology.Value, CultureInfo.GetCultureInfo(basicString)));
              processed.Add(basicCheckString);
            }
          }
        }
      }
      return lSupportedLanguageCulture;
    }

		/// <summary>
		/// Implementation of <c>ICM.Broker.GetIEDConfigurationMigration</c>.
		/// </summary>
		/// <returns>A class implementing the <c>IIEDConfigurationMigration</c> interface.</returns>
		public IIEDConfigurationMigration GetIEDConfigurationMigration()
		{
			// A new migration object is created on every call.
			return new ICMDispatcher();
		}

		/// <summary>
		/// Returns the smt capability interface for this object
		/// </summary>
		/// <returns>The <c>PCMCapability</c> class.</returns>
		public IPCMSMTCapability PCMCapability()
		{
			// A null frame version gives null. For the rest: 2.3 gives null, because the minor
			// part is below 4, while 2.4 and 3.0 both get a new SMTCapability.
			Version frameVersion = kernel.PCMFrameVersion;
			if (frameVersion != null && (frameVersion.Major > 2 || (frameVersion.Major >= 2 && frameVersion.Minor >= 4)))
				return new SMTCapability();
			else
				return null;
		}

		/// <summary>
		/// Called to release resources used on a distributed system due to use of PST tools.
		/// </summary>
		/// <param name="nso">The navigator structure object where the PST tools have been used.</param>
		public void ReleaseTypedataReferences(IPCMNavigatorStructureObject nso)
		{
			// Cached parameters are keyed by the parent IED, so any node under that device
			// releases the whole device's list. The list is cleared before it is removed, and
			// nothing happens when the device has no entry.
			IPCMNavigatorStructureObject nsoIED = GetParentIEDNso(nso);
			if (collectedParameters.ContainsKey(nsoIED.GuidValue))
			{
				collectedParameters[nsoIED.GuidValue].Clear();
				collectedParameters.Remove(nsoIED.GuidValue);
			}
		}

    /// <summary>
    /// The explicit interface implementation repeats the same release. Calls made through
    /// IPCMPaDSMemoryHandling reach this method, not the public one.
    /// </summary>
    void IPCMPaDSMemoryHandling.ReleaseTypedataReferences(IPCMNavigatorStructureObject nso)
    {
      IPCMNavigatorStructureObject nsoIED = GetParentIEDNso(nso);
      if (collectedParameters.ContainsKey(nsoIED.GuidValue))
      {
        collectedParameters[nsoIED.GuidValue].Clear();
        collectedParameters.Remove(nsoIED.GuidValue);
      }
    }

		/// <summary>
		/// ht_ad_type_data maps each IED GUID to a usage count. While two or more devices are
		/// listed, one other device's AD documents are unloaded on each call, so only a small
		/// number of devices keep loaded type data.
		/// </summary>
		private void HandleTypeDataDictionaryMemoryUsage(IPCMNavigatorStructureObject thisNso)
		{
			IPCMNavigatorStructureObject nsoIED = GetParentIEDNso(thisNso);

			// A device seen for the first time starts with a count of 1.
			if (!ht_ad_type_data.ContainsKey(nsoIED.GuidValue))
			{
				ht_ad_type_data.Add(nsoIED.GuidValue, 1);
			}

			// if more than one IED is currently loaded in navigator, determine which has the least IED activity and unload it
			if (ht_ad_type_data.Count > 1)
			{
				// Finds the smallest count among the other devices, in enumeration order, skipping
				// the current one. Ties keep the first entry found. Example: {A:3, B:1, C:1} with
				// C current picks B. At least one other entry exists here, so a key is always
				// chosen. The current device's count is not raised in this branch.
				IDictionaryEnumerator id_enum = ht_ad_type_data.GetEnumerator();
				string leastUsedKey = "";
				int iMinValue = -1;

				while (id_enum.MoveNext())
				{
					if ((int.Parse(id_enum.Value.ToString()) < iMinValue) || (iMinValue == -1))
					{
						if (id_enum.Key.ToString() != nsoIED.GuidValue.ToString())
						{
							iMinValue = int.Parse(id_enum.Value.ToString());
							leastUsedKey = id_enum.Key.ToString();
						}
					}
				}

				// If the chosen device is no longer in the active structure, only its table entry
				// is dropped and nothing is unloaded.
				Guid leastUsedGuid = new Guid(leastUsedKey);
				IPCMNavigatorStructureObject nsoIED_least = nsoIED.Kernel.Navigator.ActiveStructure.GetObject(leastUsedGuid);
				if (nsoIED_least != null)
				{
					Unload_ad_documents(nsoIED_least);
					ht_ad_type_data.Remove(nsoIED_least.GuidValue);
				}
				else
					ht_ad_type_data.Remove(leastUsedGuid);
			}
			else
			{
				// With a single entry, that entry is the current device. Its count goes up by one,
				// e.g. 1 to 2, by removing the entry and adding it back.
				IDictionaryEnumerator id_enum = ht_ad_type_data.GetEnumerator();
				int iThisValue = 0;

				while (id_enum.MoveNext())
				{
					if (id_enum.Key.ToString() == nsoIED.GuidValue.ToString())
					{
						iThisValue = int.Parse(id_enum.Value.ToString());
						break;
					}
				}

				ht_ad_type_data.Remove(nsoIED.GuidValue);
				ht_ad_type_data.Add(nsoIED.GuidValue, iThisValue+1);
			}
		}
		
		#region IPCMRouteBroker

		public IPCMEventListDispatcher GetEventListDispatcher(IPCMNavigatorStructureObject nso)
		{
			// Each call builds a new event dispatcher bound to the given node.
			return new EventDispatcher.EventDispatcher(nso);
		}

    #region IPCMGDECapabilityBroker

    public IPCMGDECapability GetPCMGDECapability()
    {
      // Each call returns a new GDE capability object.
      return new GDECapability();
    }
    #endregion

    #endregion

    #endregion

    #region IPropertyDescriptorBroker

    /// <summary>
    /// Get the current property descriptor.
    /// </summary>
    /// <returns>The current property descriptor.</returns>
    public IPropertyDescriptor GetDescriptor()
    {
      return _descriptors;
    }

    /// <summary>
    /// Static access to the same shared descriptor that GetDescriptor returns.
    /// </summary>
    public static IPropertyDescriptor PropertyDescriptor
    {
      get
      {
        return _descriptors;
      }
    }

    /// <summary>
    /// Walks up to the product object and reads the 18th character of its order code. A character
    /// that sorts at or after "D" gives 6 groups, e.g. "E"; an earlier one gives 4, e.g. "C". An
    /// order code shorter than 18 characters throws ArgumentOutOfRangeException, and a value that
    /// is not a string throws InvalidCastException.
    /// </summary>
    public static int GetNumberOfSettingGroups(IPCMNavigatorStructureObject nso)
    {
      int max_setting_groups = 4;
      while (nso.Dso.DataStructureObjectType != DataStructureObjectType.OCTProductObjectType)
      {
        nso = nso.GetParent();
      }
      string cd = ((string)nso.Dso.GetPropertyValue("OrderCode")).Substring(17, 1);
      if (cd.CompareTo("D") >= 0)
      {
        max_setting_groups = 6;
      }
      return max_setting_groups;
    }

    #endregion
    public string[] GetObjectTools(IPCMNavigatorStructureObject nso)
    {
      // The tool list comes entirely from GetConnPackObjectTools.
      return GetConnPackObjectTools(nso);
		}

		/// <summary>
		/// Volatile, so each read sees the latest value written by any thread.
		/// </summary>
		static volatile bool fetchingCaseParameters = false;
		#endregion
	} // public class TigerObject

	public class PropertyHandler
	{
		IPCMKernel kernel = null;
		/// <summary>
		/// The default matches the single TigerIEDType name.
		/// </summary>
		string tigType = "RET620A";
		/// <summary>
		/// Equals the descriptor's CurrentVersion, "4.0".
		/// </summary>
		string revisionTig = ProductPropertyDescriptorLoader.DefaultRevision();

		string orderCodeTiger = "";
		string productTypeCodeTiger = "";
		/// <summary>
		/// Set separately from the descriptor, also to "4.0". ConPackRevision and ConPackBuild have
		/// no setters, and nothing in this class assigns these two fields after construction.
		/// </summary>
		string connpackVersion = "4.0";
		string connpackBuild = "";

		public PropertyHandler(IPCMKernel _kernel)
		{
			kernel = _kernel;
		}

		#region Attributes

		[AttributeUsage(AttributeTargets.Property)]
		internal class LocalizableCategoryAttribute : CategoryAttribute
		{
			public LocalizableCategoryAttribute(string name)
				: base(name)
			{
			}
			protected override string GetLocalizedString(string val)
			{
				return resourceManager.GetString(val);
			}
		}
		/// <summary>
		/// A separate manager from TigerObject's, with the same resource base name and assembly,
		/// used by this class's own category attribute.
		/// </summary>
		private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DRAVEVIO.PCM.ObjectTypes.FI.Tiger.Dyn_TigerObject", System.Reflection.Assembly.GetExecutingAssembly());
		#endregion


		/// <summary>
		/// Browsable(false) hides IEDType and RevisionTiger from a property grid. ReadOnly(true) on
		/// OrderCode and ProductTypeCode shows them without letting the grid edit them, but code
		/// can still call their setters.
		/// </summary>
		[GlobalizedProperty("PrLbl_IEDType", Table = "Dyn_TigerObject.resx")]
		[Browsable(false)]
		[LocalizableCategoryAttribute("CaLbl_Hardware")]
		public string IEDType
		{
			get
			{
				return tigType;
			}
			set
			{
				tigType = value;
			}
		}

		[Browsable(false)]
		[GlobalizedProperty("PrLbl_Revision", Table = "Dyn_TigerObject.resx")]
		[LocalizableCategoryAttribute("CaLbl_Hardware")]
		public string RevisionTiger
		{
			get
			{
				return revisionTig;
			}
			set
			{
				revisionTig = value;
			}
		}

		[GlobalizedProperty("PrLbl_OrderCode", Table = "Dyn_TigerObject.resx")]
    [ReadOnly(true)]
    [LocalizableCategoryAttribute("CaLbl_OrderCode")]
    public string OrderCode
    {
      get
      {
        return orderCodeTiger;
      }
      set
      {
        orderCodeTiger = value;
      }
    }

		[LocalizableCategoryAttribute("CaLbl_OrderCode")]
		[GlobalizedProperty("PrLbl_ProductTypeCode", Table = "Dyn_TigerObject.resx")]
		[ReadOnly(true)]
		public string ProductTypeCode
		{
			get
			{
				return productTypeCodeTiger;
			}
			set
			{
				productTypeCodeTiger = value;
			}
		}

		[Browsable(false)]
		public string ConPackRevision
		{
			get
			{
				return connpackVersion;
			}
		}

		[Browsable(false)]
		public string ConPackBuild
		{
			get
			{
				return connpackBuild;
			}
		}
	}
}

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger
{
	#region Hook-up Connectivity Events

	/// <summary>
	/// Delegate definition describing signature of the get contents delegate used for dynamic enum lists.
	/// This signature is needed when a new version of a product has changed contents in a dynamic enum list,
	/// and the software will bring information that it has to do, but can of course not deduct a new content
	/// for the Strings list itself. Just a convenience delegate.
	/// </summary>
	public delegate string[] GetDynamicEnumListContentsDelegate(IDataStructureObject dso);

	#endregion Hook-up Connectivity Events
}
