using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;

namespace App.Interop
{
    interface IScheduleObject
    {
        string ObjectName { get; }
        string StaticDisplayName { get; }
        string DisplayCategory { get; }
        IBindingList WorkDayExceptions { get; }
        IBindingList WorkPeriodExceptions { get; }
        bool? CapacityTypeIsWorkSchedule { get; }
        bool IsResource { get; }
        bool IsTransporter { get; }
        bool IsAgent { get; }
        string[] GetNodeNames();
    }

    interface ISummaryRangeProvider
    {
        TimeRange GetSummaryTimeRange();
    }

    /// <summary>
    /// How a constraint item on a Gantt row is labelled and coloured: On (ByStreamItem) by the
    /// constrained entity, as the resource timelines add theirs; Off by its location and
    /// constraint item.
    /// </summary>
    enum GanttRangeMode
    {
        Off = 0,
        On = 1,
        ByStreamItem = On,
    }

    enum GanttItemKind
    {
        Default = 0,
        Summary = 1,
        Detail = 2,
    }

    enum GanttLayerState
    {
        Collapsed = 0,
        Expanded = 1,
    }

    enum GanttVisibility
    {
        Hidden = 0,
        Visible = 1,
    }

    enum GanttCellKind
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        ResourceUsage = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Constraint = 7,
        Task = 8,
        Value9 = 9,
        Value10 = 10,
        Value11 = 11,
        Value12 = 12,
        Value13 = 13,
        Value14 = 14,
        Value15 = 15,
        Value16 = 16,
        Value17 = 17,
        SummaryRange = 18,
        TransporterUsage = 19,
        ResourceState = 20,
        ResourceNamedState = 21,
        Capacity = 22,
        IndexedResourceUsage = 23,
        IndexedTransporterUsage = 24,
        IndexedResourceState = 25,
        IndexedResourceNamedState = 26,
        IndexedConstraint = 27,
        TextObservation = 28,
        NumericObservation = 29,
    }

    interface IGanttControl
    {
        void SetTimeRange(DateTime startTime, DateTime endTime);

        void GetTimeRange(out DateTime startTime, out DateTime endTime);

        void DefineColumn(int index, string headerText, int width, System.Collections.IComparer useSorter);
        void RemoveColumn(int index);
        void Sort(int index);

        object DefineLayerOn(object parentRow, int width);
        object DefineLayerOn(object parentRow, int width, object backColor, string imageID, string caption, string toolTip);
        object AddRootRow(string text, object clientInfo, bool forceExpansionArrow = false);
        object AddSubRowTo(object parent, string text, object clientInfo, bool forceExpansionArrow = false);
        void AddRootRow(object row);
        void AddSubRowTo(object parent, object row);
        object AddTimeItemToLayer(object layer, object timeItem, DateTime startDate, DateTime endDate);
        void ClearLayer(object layer);
        void SetCellValue(object row, int column, object value);
        void SetCellColor(object row, int column, Color color);
        void RemoveRow(object row);
        void RemoveAllRows();
        void SetRowVisibility(object row, bool visible);
        void SetRowExpanded(object row, bool expanded);
        void SetLayerVisibility(object layer, bool visible);
        bool GetLayerVisibility(object layer);
        void SetTimeItemVisibility(object timeItem, bool visible);
        void SelectRowItem(object timeItem);
        void SelectRowItems(IEnumerable<object> timeItems);
        void SelectRow(object row);
        void SetVisibleBounds(DateTime fromDate, DateTime toDate);
        void GetVisibleBounds(out DateTime fromDate, out DateTime toDate);
        void EnsureSomethingIsVisible();
        void BeginUpdate();
        void EndUpdate();
        void MoveRowItemTo(object timeItem, DateTime date);
        void MoveRowItemToNewRow(object timeItem, object newParentRow);

        Task DoIterativeLoadOperation(Func<IEnumerable<int>> iterator);

        void NotifyGanttCleared();
    }

    [Flags]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    enum NativeStyleFlags : uint
    {
        Bit0 = 0x00000001,
        Bit1 = 0x00000002,
        Bit2 = 0x00000004,
        Bit3 = 0x00000008,
        Bit4 = 0x00000010,
        Bit5 = 0x00000020,
        Bit6 = 0x00000040,
        Bit7 = 0x00000080,
        Bit8 = 0x00000100,
        Bit9 = 0x00000200,
        Bit10 = 0x00000400,
        Bit11 = 0x00000800,
        Bit12 = 0x00001000,
        Bit13 = 0x00002000,
        Bit14 = 0x00004000,
        Bit15 = 0x00008000,
        Bit16 = 0x00010000,
        Bit17 = 0x00020000,
        Bit18 = 0x00040000,
        Bit19 = 0x00080000,
        Bit20 = 0x00100000,
        Bit21 = 0x00200000,
        Bit22 = 0x00400000,
        Bit24 = 0x01000000,
        Bit25 = 0x02000000,
        Bit26 = 0x04000000,
        Bit27 = 0x08000000,
        Bit28 = 0x10000000,
        Bit29 = 0x20000000,
        Bit30 = 0x40000000,
        Bit31 = 0x80000000,
    }

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    struct NativeHandlePair
    {
        internal NativeInteropStructB First;
        internal NativeSize Second;
    }

    [Flags]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    enum NativeExtendedFlags : uint
    {
        Bit6 = 64u,
        Bit7 = 128u,

        Bit13 = 8192u,
        Bit5 = 32u,

        Bit12 = 4096u,

        Bit11 = 2048u,
        Bit15 = 32768u,
        Bit3 = 8u,
        Bit4 = 16u,

        Bit9 = 512u,
        Bit2 = 4u,
        Bit0 = 1u,
        Bit1 = 2u,
        Bit8 = 256u,
    }
}
