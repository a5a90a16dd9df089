using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;

namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    /// <summary>
    /// Hands out the property descriptor of the product this plug-in serves.
    /// </summary>
    public static class ProductPropertyDescriptorLoader
    {
        private static readonly IPropertyDescriptor descriptor = new TigerPropertyDescriptor();

        /// <summary>
        /// Returns the product's property descriptor.
        /// </summary>
        public static IPropertyDescriptor GetPropertyDescriptor()
        {
            return descriptor;
        }

        /// <summary>
        /// Returns the revision a new object of this type starts with: the ConPack version the
        /// product's descriptor is current at.
        /// </summary>
        public static string DefaultRevision()
        {
            return descriptor.CurrentVersion;
        }
    }
}
