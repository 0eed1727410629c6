using System.ComponentModel;

namespace Helpers {

    /// <summary>
    /// A list view that stands over another list and can hand out the innermost list it wraps.
    /// </summary>
    internal interface ICoreListProvider {

        IBindingList PropertyDescriptorInterceptorBindingList_CoreList { get; }
    }
}
