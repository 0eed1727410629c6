// Stand-in for DevExpress Data: the name and value type a filter or report parameter offers.
using System;

namespace DevExpress.Data
{
    public interface IFilterParameter
    {
        string Name { get; }

        Type Type { get; }
    }
}
