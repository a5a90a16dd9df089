using System;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger
{
    /// <summary>
    /// IED types of this product; the names are the accepted IEDType spellings.
    /// </summary>
    public enum TigerIEDType
    {
        RET620A
    }

    /// <summary>
    /// Property descriptor of this product.
    /// </summary>
    public class TigerPropertyDescriptor : IPropertyDescriptor
    {
        /// <summary>The ConPack version folder the plug-in starts from ("4.0").</summary>
        public string CurrentVersion
        {
            get { return "4.0"; }
        }

        public Type GetTypeEnum()
        {
            return typeof(TigerIEDType);
        }

        /// <summary>
        /// ANSI: the product's documents are all ANSI editions ("RET620 ANSI Application Manual",
        /// "620 series ANSI ..."), so an unknown symbol standard falls back to the ANSI folders.
        /// </summary>
        public bool IsAnsi()
        {
            return true;
        }
    }
}
