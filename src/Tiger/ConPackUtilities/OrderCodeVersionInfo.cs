namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities
{
    /// <summary>
    /// The connectivity package version and IED version that belong to one order-code version letter.
    /// </summary>
    public class OrderCodeVersionInfo
    {
        public OrderCodeVersionInfo(string conPackVersion, string iedVersion)
        {
            ConPack_Version = conPackVersion;
            IED_Version = iedVersion;
        }

        /// <summary>
        /// Folder name of the application designs under "Application Designs", e.g. "4.0".
        /// </summary>
        public string ConPack_Version { get; }

        /// <summary>
        /// Version of the IED, written to the node's IEDVersion property.
        /// </summary>
        public string IED_Version { get; }
    }
}
