namespace Displays
{

    /// <summary>
    /// Every renderer derives from IAddInAccessor, so any renderer can be attached to an
    /// IObjectPlacement as a child.
    /// </summary>
    public interface ILineRenderer : AddInRegistry.IAddInAccessor
    {
        void DrawLine(double p0, double p1, uint p2, double p3, double p4, EvlaRex.LineStyle p5, uint p6, double p7, bool p8);
    }

    public interface ITextRenderer : AddInRegistry.IAddInAccessor
    {
        void SetText(string p0);
        System.Drawing.Rectangle GetTextBounds(Layout.IConstructionContext p0);
    }

    public interface IColorRenderer : AddInRegistry.IAddInAccessor
    {
        void SetColor(System.Drawing.Color p0);
    }

    /// <summary>
    /// These accessor-style methods form a get and set pair for the path style transform.
    /// </summary>
    public interface IDisplayStaticFormation : AddInRegistry.IAddInAccessor
    {
        [System.Runtime.CompilerServices.SpecialName]
        Display.IDisplayTransform GetPathStyle();
        [System.Runtime.CompilerServices.SpecialName]
        void SetPathStyle(Display.IDisplayTransform p0);
        void DrawSegment(AldaLix.Vector3 p0, AldaLix.Vector3 p1);
    }

    public interface IDisplayDefinitionHost : AddInRegistry.IAddInAccessor
    {
        /// <summary>
        /// The getter is called GetPathStyle while the setter is SetBoundsStyle. Search for both
        /// names when renaming.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        Display.BoundsStyle GetPathStyle();

        [System.Runtime.CompilerServices.SpecialName]
        void SetBoundsStyle(Display.BoundsStyle p0);
        void SetBoundsSize(double p0, double p1);
        void DrawBoundsLabel(string p0, double p1, bool p2);
    }

    public interface IDisplayRichLabel : AddInRegistry.IAddInAccessor
    {
        void DrawLabel(double p0, double p1, double p2, uint p3, int p4, double p5, EvlaRex.RichLabelDefaultFont p6);

        [System.Runtime.CompilerServices.SpecialName]
        string GetPathStyle();

        [System.Runtime.CompilerServices.SpecialName]
        void SetLabelText(string p0);
    }

    public interface IDisplayPlotChart : AddInRegistry.IAddInAccessor
    {
        /// <summary>
        /// The last two parameters default to None, so callers get unsummarized, unaggregated data
        /// unless they ask for more.
        /// </summary>
        void AddChartSeries(double p0, double p1, double p2, string p3, string p4, string p5, int p6, int p7, System.DateTime p8, string p9, double p10, EvlaRex.Summarization p11 = EvlaRex.Summarization.None, EvlaRex.Aggregation p12 = EvlaRex.Aggregation.None);
        /// <summary>
        /// Series are addressed by integer position. Removing one may shift the positions of those
        /// after it.
        /// </summary>
        Display.INamedDisplay GetChartSeries(int p0);
        void RemoveChartSeries(int p0);

        [System.Runtime.CompilerServices.SpecialName]
        int GetPathStyle();

        void ClearChartSeries();
    }

    public interface IDisplayGaugeValue : AddInRegistry.IAddInAccessor
    {
        void DrawGauge(double p0, double p1, double p2, double p3, double p4, int p5, string p6, Display.SubpartMode p7, double p8);

        [System.Runtime.CompilerServices.SpecialName]
        double GetPathStyle();

        [System.Runtime.CompilerServices.SpecialName]
        void SetGaugeValue(double p0);
    }

    public interface IDisplayStatusChart : AddInRegistry.IAddInAccessor
    {
        /// <summary>
        /// Nullable date and integer arguments may be left unset, and the last two parameters
        /// default to None.
        /// </summary>
        void AddStatusSeries(double p0, double p1, double p2, string p3, string p4, bool p5, bool p6, double p7, double p8, EvlaRex.StatusChartType p9, EvlaRex.StatusChartArgumentType p10, System.Nullable<System.DateTime> p11, System.Nullable<int> p12, System.Nullable<int> p13, string p14, string p15, EvlaRex.Summarization p16 = EvlaRex.Summarization.None, EvlaRex.Aggregation p17 = EvlaRex.Aggregation.None);
        /// <summary>
        /// Returns the index that SetDataPoint, UpdateDataPoint and RemoveDataPoint later take.
        /// </summary>
        int AddDataPoint(EvlaRex.StatusObjects.DataSource.DataPoint p0);
        void SetDataPoint(int p0, EvlaRex.StatusObjects.DataSource.DataPoint p1);
        void UpdateDataPoint(int p0, EvlaRex.StatusObjects.DataSource.DataPoint p1);
        /// <summary>
        /// Looks up a data point by two integers and a time and returns its index for the other
        /// data point calls.
        /// </summary>
        int FindDataPointIndex(int p0, int p1, System.DateTime p2);
        void RemoveDataPoint(int p0);
        void GetPathStyle();
    }

    public interface IDisplayStackedBar : AddInRegistry.IAddInAccessor
    {
        void SetBarStyle(double p0, double p1, double p2, EvlaRex.StackedBarShape p3, EvlaRex.StackedBarScaleType p4, EvlaRex.StackedBarFloorDisplayType p5);
        /// <summary>
        /// Sets each bar segment's material weight along with one scalar shared by all segments.
        /// </summary>
        void SetBarSegments(Display.MaterialWeight[] p0, double p1);
    }

    public interface IPolylineRenderer : AddInRegistry.IAddInAccessor
    {
        void SetPoints(System.Collections.Generic.IList<AldaLix.Vector3> p0);
    }

    public interface IPolylineStyleRenderer : AddInRegistry.IAddInAccessor
    {
        void DrawPolyline(System.Collections.Generic.IList<AldaLix.Vector3> p0, uint p1, double p2, EvlaRex.LineStyle p3, uint p4, double p5);
    }

    public interface IImageRenderer : AddInRegistry.IAddInAccessor
    {
        void SetImage(System.Drawing.Bitmap p0, string tooltip);
    }

    /// <summary>
    /// The placement owns its attached children. Detach a child before giving it another parent.
    /// </summary>
    public interface IObjectPlacement : AddInRegistry.IAddInAccessor
    {
        void AttachChild(AddInRegistry.IAddInAccessor p0);
        void DetachChild(AddInRegistry.IAddInAccessor p0);
        void SetOrientation(AldaLix.Quaternion p0);
        void SetLocation(AldaLix.Vector3 p0);
        void SetVisible(bool p0);

        /// <summary>
        /// Orientation is read through GetPathStyle and written through SetOrientation, as one
        /// accessor pair.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        AldaLix.Quaternion GetPathStyle();
    }

    public interface IDisplayFormation : AddInRegistry.IAddInAccessor
    {
        [System.Runtime.CompilerServices.SpecialName]
        Display.IDisplayTransform GetPathStyle();
        [System.Runtime.CompilerServices.SpecialName]
        void SetShapeStyle(Display.IDisplayTransform p0);
        void SetShapePoints(System.Collections.Generic.IList<AldaLix.Vector3> p0);
        void DrawShape(double p0, bool p1, double p2);
    }

    public interface IDisplayLine : AddInRegistry.IAddInAccessor
    {
        void DrawArc(AldaLix.Vector3 p0, AldaLix.Vector3 p1, double p2);
    }

    public interface IDisplayText : AddInRegistry.IAddInAccessor
    {
        void DrawTextBlock(double p0, double p1, double p2, uint p3, uint p4, double p5);

        [System.Runtime.CompilerServices.SpecialName]
        string GetPathStyle();

        [System.Runtime.CompilerServices.SpecialName]
        void SetTextBlockText(string p0);
    }

    public interface IDisplayGauge : AddInRegistry.IAddInAccessor
    {
        void DrawMeter(double p0, double p1, double p2, double p3, double p4, int p5, string p6, double p7);

        [System.Runtime.CompilerServices.SpecialName]
        double GetPathStyle();

        [System.Runtime.CompilerServices.SpecialName]
        void SetMeterValue(double p0);
    }

    public interface IDisplaySlicedChart : AddInRegistry.IAddInAccessor
    {
        void DrawTable(double p0, double p1, double p2, string p3, string p4, bool p5, double p6, double p7);

        Display.IDisplayProperties GetTableRow(int p0);
        void RemoveTableRow(int p0);

        [System.Runtime.CompilerServices.SpecialName]
        int GetPathStyle();
    }

    public interface IDisplayClickable : AddInRegistry.IAddInAccessor
    {
        void DrawAnimation(double p0, double p1, double p2, string p3, double p4);
        void SetVisible(bool p0);

        /// <summary>
        /// Register and unregister the same delegate instance, or removal will not find the
        /// handler.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void AddAnimationCompletedHandler(global::System.Action<IDisplayClickable> p0);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveAnimationCompletedHandler(global::System.Action<IDisplayClickable> p0);
    }

    internal interface IAnimationStyleRenderer : AddInRegistry.IAddInAccessor
    {
        [System.Runtime.CompilerServices.SpecialName]
        Display.IDisplayContext GetPathStyle();
    }
}
