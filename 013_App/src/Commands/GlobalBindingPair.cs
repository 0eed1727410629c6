using System.Collections.Generic;

namespace Commands
{
    /// <summary>
    /// One export binding as the binding menus list it: the data binding's name, the name of the
    /// host it belongs to, and whether the binding is a multi-binding. Values are set once; two
    /// pairs are equal when all three values are equal.
    /// </summary>
    internal sealed class GlobalBindingPair<TDataBindingName, THostName, TMultiBinding>
    {
        public GlobalBindingPair(TDataBindingName dataBindingName, THostName hostName, TMultiBinding multiBinding)
        {
            DataBindingName = dataBindingName;
            HostName = hostName;
            MultiBinding = multiBinding;
        }

        public TDataBindingName DataBindingName { get; }

        public THostName HostName { get; }

        public TMultiBinding MultiBinding { get; }

        public override bool Equals(object obj)
        {
            return obj is GlobalBindingPair<TDataBindingName, THostName, TMultiBinding> other
                && EqualityComparer<TDataBindingName>.Default.Equals(DataBindingName, other.DataBindingName)
                && EqualityComparer<THostName>.Default.Equals(HostName, other.HostName)
                && EqualityComparer<TMultiBinding>.Default.Equals(MultiBinding, other.MultiBinding);
        }

        public override int GetHashCode()
        {
            int hash = EqualityComparer<TDataBindingName>.Default.GetHashCode(DataBindingName);
            hash = hash * 31 + EqualityComparer<THostName>.Default.GetHashCode(HostName);
            return hash * 31 + EqualityComparer<TMultiBinding>.Default.GetHashCode(MultiBinding);
        }

        public override string ToString()
        {
            return "{ DataBindingName = " + DataBindingName + ", HostName = " + HostName + ", MultiBinding = " + MultiBinding + " }";
        }
    }
}
