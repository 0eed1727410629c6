/*
 * Exposes one IBindingList through its single property.
 */
namespace Csv
{
    internal interface IBindingListHost
    {
        System.ComponentModel.IBindingList PropertyDescriptorInterceptorBindingList_CoreList { get; }
    }
}
