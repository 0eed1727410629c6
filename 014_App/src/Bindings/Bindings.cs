/*
 * Declares the contracts through which model objects drive their on-screen drawings. Every
 * interface extends App.ModelHelper.IDrawingElement and adds the setters for one kind of visual,
 * such as lines, polylines, text, colors, images, labels, gauges, charts, formations and clickable
 * areas. Most chart, gauge and label interfaces take their whole configuration in one
 * SetParameters call. The plot, status and sliced charts then manage their series, data points or
 * slices by int index. IObjectPlacement locates, orients and shows a group, and other elements
 * hang beneath it through AttachChild and DetachChild.
 */
namespace Displays
{

    /// <summary>
    /// Every renderer derives from IDrawingElement, so any renderer can be attached to an
    /// IObjectPlacement as a child.
    /// </summary>
    internal interface ILineRenderer : App.ModelHelper.IDrawingElement
    {
        /// <summary>
        /// Takes every setting of one line in a single call. After the LineStyle come a uint and a
        /// double, the same order IPolylineStyleRenderer.DrawPolyline uses after its own LineStyle.
        /// </summary>
        void DrawLine(double p0, double p1, uint p2, double p3, double p4, EvlaRex.LineStyle p5, uint p6, double p7, bool p8);
    }

    internal interface ITextRenderer : App.ModelHelper.IDrawingElement
    {
        void SetText(string p0);
        /// <summary>
        /// Measuring needs a Layout.IConstructionContext, the same context type that
        /// IConstructionLineProvider receives, so bounds can only be asked for where such a context
        /// is at hand.
        /// </summary>
        System.Drawing.Rectangle GetTextBounds(Layout.IConstructionContext p0);
    }

    internal interface IColorRenderer : App.ModelHelper.IDrawingElement
    {
        void SetColor(System.Drawing.Color p0);
    }

    /// <summary>
    /// StaticFormation gets and sets the shared formation that this reference places.
    /// </summary>
    internal interface IDisplayStaticFormation : App.ModelHelper.IDrawingElement
    {
        App.ModelHelper.IStaticFormation StaticFormation { get; set; }
        void SetParameters(AldaLix.Vector3 p0, AldaLix.Vector3 p1);
    }

    internal interface IDisplayDefinitionHost : App.ModelHelper.IDrawingElement
    {
        App.ModelHelper.DefinitionBase Definition { get; set; }
        void SetParameters(double p0, double p1);
        void SetAnimation(string p0, double p1, bool p2);
    }

    internal interface IDisplayRichLabel : App.ModelHelper.IDrawingElement
    {
        /// <summary>
        /// Configures the label in one call, with the font choice given as an
        /// EvlaRex.RichLabelDefaultFont. The displayed string is set separately through Text.
        /// </summary>
        void SetParameters(double p0, double p1, double p2, uint p3, int p4, double p5, EvlaRex.RichLabelDefaultFont p6);

        string Text { get; set; }
    }

    internal interface IDisplayPlotChart : App.ModelHelper.IDrawingElement
    {
        /// <summary>
        /// The last two parameters are optional and default to Summarization.None and
        /// Aggregation.None. C# writes optional values into each call site when it compiles, so a
        /// changed default reaches existing callers only after they are recompiled.
        /// </summary>
        void SetParameters(double p0, double p1, double p2, string p3, string p4, string p5, int p6, int p7, System.DateTime p8, string p9, double p10, EvlaRex.Summarization p11 = EvlaRex.Summarization.None, EvlaRex.Aggregation p12 = EvlaRex.Aggregation.None);
        /// <summary>
        /// Series are addressed by an int, and RemovePlotLine takes the same int. ClearValues takes
        /// no index at all.
        /// </summary>
        App.ModelHelper.IPlotSeries GetOrCreatePlotLine(int p0);
        void RemovePlotLine(int p0);

        void ClearValues();
    }

    internal interface IDisplayGaugeValue : App.ModelHelper.IDrawingElement
    {
        /// <summary>
        /// Has the same parameter list as IDisplayGauge.SetParameters, except that an
        /// App.ModelHelper.ShapeKind is inserted before the final double.
        /// </summary>
        void SetParameters(double p0, double p1, double p2, double p3, double p4, int p5, string p6, App.ModelHelper.ShapeKind p7, double p8);

        double Value { get; set; }
    }

    internal interface IDisplayStatusChart : App.ModelHelper.IDrawingElement
    {
        /// <summary>
        /// Like the plot chart, it ends with optional Summarization and Aggregation that default to
        /// None. The three Nullable parameters let a caller leave one DateTime and two ints unset
        /// by passing null.
        /// </summary>
        void SetParameters(double p0, double p1, double p2, string p3, string p4, bool p5, bool p6, double p7, double p8, EvlaRex.StatusChartType p9, EvlaRex.StatusChartArgumentType p10, System.Nullable<System.DateTime> p11, System.Nullable<int> p12, System.Nullable<int> p13, string p14, string p15, EvlaRex.Summarization p16 = EvlaRex.Summarization.None, EvlaRex.Aggregation p17 = EvlaRex.Aggregation.None);
        /// <summary>
        /// Returns the index that InsertData, UpdateData and RemoveData later take.
        /// </summary>
        int AddData(EvlaRex.StatusObjects.DataSource.DataPoint p0);
        void InsertData(int p0, EvlaRex.StatusObjects.DataSource.DataPoint p1);
        void UpdateData(int p0, EvlaRex.StatusObjects.DataSource.DataPoint p1);
        int RemoveDataWithArgumentOlderThan(int p0, int p1, System.DateTime p2);
        void RemoveData(int p0);
        void ClearData();
    }

    internal interface IDisplayStackedBar : App.ModelHelper.IDrawingElement
    {
        void SetParameters(double p0, double p1, double p2, EvlaRex.StackedBarShape p3, EvlaRex.StackedBarScaleType p4, EvlaRex.StackedBarFloorDisplayType p5);
        /// <summary>
        /// Sets each bar segment's material fraction along with one scalar shared by all segments.
        /// </summary>
        void SetData(App.ModelHelper.MaterialFraction[] p0, double p1);
    }

    internal interface IPolylineRenderer : App.ModelHelper.IDrawingElement
    {
        void SetPoints(System.Collections.Generic.IList<AldaLix.Vector3> p0);
    }

    internal interface IPolylineStyleRenderer : App.ModelHelper.IDrawingElement
    {
        void DrawPolyline(System.Collections.Generic.IList<AldaLix.Vector3> p0, uint p1, double p2, EvlaRex.LineStyle p3, uint p4, double p5);
    }

    internal interface IImageRenderer : App.ModelHelper.IDrawingElement
    {
        void SetImage(System.Drawing.Bitmap p0, string tooltip);
    }

    internal interface IObjectPlacement : App.ModelHelper.IDrawingElement
    {
        /// <summary>
        /// Both methods accept any IDrawingElement, and IObjectPlacement is one itself, so
        /// placements can be nested inside other placements.
        /// </summary>
        void AttachChild(App.ModelHelper.IDrawingElement p0);
        void DetachChild(App.ModelHelper.IDrawingElement p0);
        void SetOrientation(AldaLix.Quaternion p0);
        void SetLocation(AldaLix.Vector3 p0);
        void SetVisible(bool p0);

        [System.Runtime.CompilerServices.SpecialName]
        AldaLix.Quaternion GetPathStyle();
    }

    internal interface IDisplayFormation : App.ModelHelper.IDrawingElement
    {
        /// <summary>
        /// Has the same name and type as IDisplayStaticFormation.StaticFormation, so a class
        /// implementing both interfaces can satisfy them with one property.
        /// </summary>
        App.ModelHelper.IStaticFormation StaticFormation { get; set; }
        void SetVertices(System.Collections.Generic.IList<AldaLix.Vector3> p0);
        void SetParameters(double p0, bool p1, double p2);
    }

    internal interface IDisplayLine : App.ModelHelper.IDrawingElement
    {
        void SetParameters(AldaLix.Vector3 p0, AldaLix.Vector3 p1, double p2);
    }

    internal interface IDisplayText : App.ModelHelper.IDrawingElement
    {
        void SetParameters(double p0, double p1, double p2, uint p3, uint p4, double p5);

        /// <summary>
        /// Shares its name and type with IDisplayRichLabel.Text, so one implementing property can
        /// serve both.
        /// </summary>
        string Text { get; set; }
    }

    internal interface IDisplayGauge : App.ModelHelper.IDrawingElement
    {
        void SetParameters(double p0, double p1, double p2, double p3, double p4, int p5, string p6, double p7);

        double Value { get; set; }
    }

    internal interface IDisplaySlicedChart : App.ModelHelper.IDrawingElement
    {
        void SetParameters(double p0, double p1, double p2, string p3, string p4, bool p5, double p6, double p7);

        /// <summary>
        /// Slices change only through GetOrCreateSlice and RemoveSlice, both keyed by int.
        /// SliceCount has no setter.
        /// </summary>
        App.ModelHelper.ILegendEntry GetOrCreateSlice(int p0);
        void RemoveSlice(int p0);

        int SliceCount { get; }
    }

    internal interface IDisplayClickable : App.ModelHelper.IDrawingElement
    {
        void SetParameters(double p0, double p1, double p2, string p3, double p4);
        void EnableClicking(bool p0);

        /// <summary>
        /// Handlers receive the clickable element itself as the argument, so one handler can serve
        /// several elements and tell them apart.
        /// </summary>
        event global::System.Action<IDisplayClickable> Clicked;
    }

    internal interface IAnimationStyleRenderer : App.ModelHelper.IDrawingElement
    {
        /// <summary>
        /// IObjectPlacement declares a method with this same name and empty parameter list that
        /// returns AldaLix.Quaternion instead. A class implementing both interfaces must therefore
        /// implement at least one of them explicitly.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        App.ModelHelper.IModelScene GetPathStyle();
    }
}
