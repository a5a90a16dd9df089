namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger
{
    /// <summary>
    /// Gives access to the product's property descriptor.
    /// </summary>
    public interface IPropertyDescriptorBroker
    {
        IPropertyDescriptor GetDescriptor();
    }
}
