// Stand-in for the dashboard library's item data (DevExpress.DashboardCommon.ViewerData): the values an item shows,
// by dimension ("Argument" is the item's first field), each distinct value an axis point.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DevExpress.DashboardCommon.ViewerData
{
    public class DimensionDescriptor
    {
        internal DimensionDescriptor(string id, string dataMember)
        {
            ID = id;
            DataMember = dataMember;
        }

        public string ID { get; }

        public string DataMember { get; }
    }

    public class DimensionDescriptorCollection : ReadOnlyCollection<DimensionDescriptor>
    {
        internal DimensionDescriptorCollection(IList<DimensionDescriptor> list) : base(list)
        {
        }
    }

    public class AxisPoint
    {
        internal AxisPoint(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class MultiDimensionalData
    {
        private readonly Dictionary<string, List<DimensionDescriptor>> axes = new Dictionary<string, List<DimensionDescriptor>>();
        private readonly Dictionary<DimensionDescriptor, List<object>> values = new Dictionary<DimensionDescriptor, List<object>>();

        internal void AddDimension(string axis, string dataMember, IEnumerable<object> dimensionValues)
        {
            var descriptor = new DimensionDescriptor(axis + "." + dataMember, dataMember);
            if (!axes.TryGetValue(axis, out List<DimensionDescriptor> list))
                axes[axis] = list = new List<DimensionDescriptor>();
            list.Add(descriptor);
            values[descriptor] = dimensionValues.Distinct().ToList();
        }

        public DimensionDescriptorCollection GetDimensions(string axisName)
        {
            return new DimensionDescriptorCollection(axes.TryGetValue(axisName, out List<DimensionDescriptor> list) ? list : new List<DimensionDescriptor>());
        }

        public IList<AxisPoint> GetAxisPointsByDimension(DimensionDescriptor dimension)
        {
            return values.TryGetValue(dimension, out List<object> list) ? list.Select(v => new AxisPoint(v)).ToList() : new List<AxisPoint>();
        }
    }
}
