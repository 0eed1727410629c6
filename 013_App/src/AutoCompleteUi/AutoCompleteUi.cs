using System;
using System.Collections.Generic;
using System.Drawing;
using OgreBindingInterfaces;
using App.Drawing;
using App.ListViews;
using App.Model2;
using App.ModelHelper;
using Engine;

namespace AutoCompleteUi
{
    interface IChartAxis
    {
        double Min { get; set; }
        double Max { get; set; }
        int Ticks { get; set; }
        double Value { get; set; }
        string LookIndex { get; set; }
        IChartImageGenerator CreateImageGenerator(double width, double height);
    }

    interface IChartImageGenerator : IDisposable
    {
        System.Drawing.SizeF ImageSize(double raiseCalculationDetailLevel);
        void DrawToBitmap(System.Drawing.Bitmap bitmap, System.Drawing.RectangleF renderRect, double magnification, double raiseCalculationDetailLevel, double normWidth);
    }

    interface IPieChart : IDisposable
    {
        IChartImageGenerator CreateImageGenerator(double width, double height);
        PieSliceEntry GetOrCreatePieSlice(int index);
        void RemovePieSlice(int index);
        int PieSliceCount { get; }
        bool SetupPie(string pieName, string categoryFieldName, bool isPieSlicesElement, double opacity);
    }

    interface IPlotChart
    {
        IChartImageGenerator CreateImageGenerator(double width, double height);
        PlotLineEntry GetOrCreatePlotLine(int index);
        void RemovePlotLine(int index);
        int PlotLineCount { get; }

        void ClearValues();
        void Destroy();

        bool SetupPlot(
            string plotName,
            string plotType,
            string valueFieldName,
            int memory,
            int timeResolution,
            DateTime startDate,
            string timeResolutionStr,
            double opacity,
            EvlaRex.Summarization summarization = EvlaRex.Summarization.None,
            EvlaRex.Aggregation aggregation = EvlaRex.Aggregation.None
            );

        object PlotData
        {
            set; get;
        }
    }

    interface ITimeRangeSettings
    {
        int RangeType { get; }
        DateTime InitialStartDate { get; }
        DateTime InitialEndDate { get; }

        double DEFAULT_MIN { get; }
        double DEFAULT_MAX { get; }
        TimeSpan ScrollSpan { get; }
        TimeSpan RangeSpan { get; }
        double TextScale { get; }

        Action RefreshPlotLineDisplays { get; }
        Action RefreshDisplay { get; }
    }

    interface IRenderWindowHost
    {
        void Redraw();

        void ForceRedraw();

        void ShowWindow();

        /// <summary>
        /// Updates the mouse cursor type.
        /// </summary>
        /// <param name="kind">Kind of cursor.</param>
        void UpdateCursor(DrawingViewBase.DrawState kind);

        /// <summary>
        /// Gets the handle of the window.
        /// </summary>
        IntPtr Handle { get; }

        int ViewportWidth { get; }

        int ViewportHeight { get; }

        void SetSize(int width, int height);

        bool IsVisible { get; }

        bool IsActive { get; }

        /// <summary>
        /// Gets a value indicating whether this window has the focus.
        /// </summary>
        bool Focused { get; }

        void StopAutoRepaint();

        void StartAutoRepaint();

        Point PointToClient(Point point);

        Point ClientToScreen(Point point);

        Point ControlMousePosition
        {
            get;
        }

        Point CursorPosition
        {
            get;
        }

        MouseButtonState ControlMouseButtons
        {
            get;
        }

        bool IsKeyLocked(ColumnFlags key);

        void PromptForSelection(Point p, Action<object> selectionChanged, Action doubleClicked, IList<ListItem> includeHandling);

        IPreciseTimer CreatePreciseTimer(double periodMs);

        Func<IOgreRenderWindow> CreateRenderWindowFunc { get; }
    }

    [Flags]
    enum MouseButtonState
    {
        None = 0,
        Left = 1,
        Right = 2,
        Middle = 4,
    }

    [Flags]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    enum NativeWindowOptions : uint
    {
        PrimaryAndSecondary = 3,
        Primary = 1,
        None = 0,
        Extended = 4,
        ExtendedCombined = 12,
        Secondary = 2,
    }

    interface IStatusChart : IDisposable
    {
        IChartImageGenerator CreateImageGenerator(double width, double height);
        bool SetupChart(string name, string transporterType, bool isFillStyle, bool isContinuous, double opacity, EvlaRex.StatusChartType statusChartType, EvlaRex.StatusChartArgumentType statusChartArgumentType, DateTime? initialStartDate, int? slidingWindowSize, int? memory, string customChartArguments, string customChartValues, EvlaRex.Summarization summarization, EvlaRex.Aggregation aggregation);
        int AddData(EvlaRex.StatusObjects.DataSource.DataPoint newData);
        void InsertData(int arrayIndex, EvlaRex.StatusObjects.DataSource.DataPoint newData);
        void UpdateData(int arrayIndex, EvlaRex.StatusObjects.DataSource.DataPoint newData);
        void RemoveData(int arrayIndex);
        int RemoveDataWithArgumentOlderThan(int slidingWindowSeconds, int memory, DateTime chartEntry);
        void ClearData();
    }

    interface IMeshSource : IDisposable
    {
        string MeshName { get; }
    }

    struct PieSliceEntry
    {
        public ILegendEntry Slice;
        public bool IsVisible;
    }

    struct PlotLineEntry
    {
        public IPlotSeries PlotLine;
        public bool IsVisible;
    }

    interface IChartSeries : IDisposable
    {
        string Name { get; set; }
        void AddPoint(DateTime dateTime, double value);
        void ClearPoints();
    }

    interface IChartControl : IDisposable
    {
        void SetupChart();
        void SetupAxis();
        void UpdateScalesAtTime(double startTimeHours, double rangeTimeHours, double minValue);
        IChartImageGenerator CreateImageGenerator(double width, double height);
        IChartSeries CreateSeries();
        void AddSeries(IChartSeries series);
        void RemoveSeries(IChartSeries series);
        void SetTitle(string title, ref bool isDirty);
        bool SetAxisTitles(string xTitle, string yTitle, ref bool isDirty);
        bool SetLook(string graphLook, ref bool isDirty);
        System.Drawing.Color ColorForIndex(int index);
        double CurrentStartTimeHours { get; }
        double CurrentTimeRangeHours { get; }
        double CurrentValueMin { get; }
        double CurrentValueRange { get; }
        System.Drawing.RectangleF LastPaneRect { get; }
        void HideStuffForPreview();
    }

    interface IPreciseTimer : IDisposable
    {
        event EventHandler Elapsed;

        /// <summary>
        /// Start generating <see cref="Elapsed"/> events.
        /// </summary>
        void Start();

        /// <summary>
        /// Stop generating <see cref="Elapsed"/> events.
        /// </summary>
        void Stop();
    }

    enum ToggleState
    {
        Off = 0,
        On = 1,
    }

    interface IMapRenderer : IDisposable
    {
        void PreViewportUpdate(IOgreViewport viewport);
        void PostViewportUpdate(IOgreViewport viewport);

        void UpdateProjection(IProjection projection);
        void SetupMapTiles(AssetReference mapTiles);
    }

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    struct NativeWindowInfo
    {
        internal uint Style;
        internal WindowHandle Rect;
        internal NativeWindowOptions Options;
        internal uint Extra;
        internal uint Reserved;
    }

    /// <summary>
    /// A form's component that holds the completion provider of the active model (RunPresenter)
    /// for the form's expression editors; the form sets it when it opens.
    /// </summary>
    internal class ThemeManager : System.ComponentModel.Component
    {
        public ThemeManager()
        {
        }

        public ThemeManager(System.ComponentModel.IContainer container)
        {
            container?.Add(this);
        }

        public Commands.AutoCompleteProvider RunPresenter { get; set; }
    }
}
