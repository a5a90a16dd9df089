using System.IO;
using System.Xml;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger
{
    /// <summary>
    /// Imports a preconfiguration file into an IED.
    /// </summary>
    public class Import
    {
        // Node properties a pre-configuration file may carry as attributes of its root element.
        private static readonly string[] CarriedProperties = { "OrderCode", "IEDType" };

        /// <summary>
        /// Makes the XML file the node's AD and device file and sets the order code and IED type it
        /// carries (root element attributes of those names) on the node. The flags are not used
        /// (every caller passes false).
        /// </summary>
        public void ImportPreConfiguration(IPCMNavigatorStructureObject nso, bool flag1, bool flag2, string fileName)
        {
            fileName = Path.GetFullPath(fileName);
            XmlDocument document = new XmlDocument();
            document.Load(fileName);
            ConPackUtilities.ConPackUtilities.SetADFilePath(nso, fileName);
            ConPackUtilities.ConPackUtilities.SetDeviceFilePath(nso, fileName);
            foreach (string property in CarriedProperties)
            {
                XmlAttribute value = document.DocumentElement.Attributes[property];
                if (value == null)
                    continue;
                if (!nso.Dso.HasProperty(property))
                    nso.Dso.CreatePropertySpec(new PropertySpec(property, typeof(string)));
                nso.Dso.SetPropertyValue(property, value.Value);
            }
            new PCMToolMessage("Imported " + Path.GetFileName(fileName) + " into " + nso.Caption, Category.Information);
        }
    }
}
