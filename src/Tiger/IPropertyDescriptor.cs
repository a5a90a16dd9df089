using System;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger
{
    /// <summary>
    /// Describes the product: its ConPack version, its IED types and its symbol standard.
    /// </summary>
    public interface IPropertyDescriptor
    {
        /// <summary>ConPack version folder under "Application Designs".</summary>
        string CurrentVersion { get; }

        /// <summary>Enum whose names are the IED type spellings the IEDType property accepts.</summary>
        Type GetTypeEnum();

        /// <summary>True when the product uses ANSI symbols, false for IEC.</summary>
        bool IsAnsi();
    }
}
