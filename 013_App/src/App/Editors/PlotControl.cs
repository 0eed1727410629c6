/*
 * Draws a bound list as a chart with SkiaSharp. It reads each item's named properties through
 * PropertyDescriptors, turns the visible slice into DataPoint2 values, and hands them to a
 * ChartAxis that draws them and runs hit tests. Setting DataSource, DataMember or any member name
 * resolves the descriptors and item count again, then clamps the scroll offset and repaints.
 * Painting, bitmap export and hit testing each build a fresh ChartAxis from the current state, and
 * a horizontal mode turns the drawing by ninety degrees. Zooming works on a view window between 0
 * and 1, and both zoom and orientation changes animate through repeated synchronous repaints.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using Timeline;

namespace App.Editors
{
    /// <summary>
    /// Hosts a docked SKControl and forwards its paint, mouse and size events, so callers subscribe
    /// to this control and not to the inner surface.
    /// </summary>
    internal class PlotControl : UserControl
    {
        /// <summary>
        /// Number of frames in both the orientation animation and the zoom animation; each frame is
        /// a blocking Refresh, so raising it lengthens the time the UI thread is busy.
        /// </summary>
        private const int AnimationSteps = 15;
        /// <summary>
        /// Pixel length each item gets along the category direction; it sets how many items fit on
        /// screen and how large the drawing grows when they don't.
        /// </summary>
        private const int ItemSize = 24;
        /// <summary>
        /// ZoomIn trims this fraction of the span from each side, so the span halves: [0, 1]
        /// becomes [0.25, 0.75]. ZoomAt doubles it, so it halves the span too.
        /// </summary>
        private const double ZoomFactor = 0.25;
        /// <summary>
        /// ZoomOut adds this fraction of the span to each side before clamping to [0, 1], so [0.25,
        /// 0.75] grows back to [0, 1].
        /// </summary>
        private const double ZoomOutFactor = 0.5;

        private SKControl skControl;
        /// <summary>
        /// Canvas from the most recent paint; the double-click handler builds its ChartAxis on it,
        /// so it is null until the first paint has run.
        /// </summary>
        private SKCanvas currentCanvas;

        private object dataSource;
        /// <summary>
        /// List resolved from DataSource and DataMember; items are counted and read from it, and
        /// only those two setters assign it.
        /// </summary>
        private IEnumerable dataList;
        private string dataMember;

        /// <summary>
        /// Each member name below is paired with a descriptor that UpdateBindings looks up on the
        /// list's item type; a blank or unknown name leaves its descriptor null, and the matching
        /// getter then returns its fallback value.
        /// </summary>
        private string xMember;
        private PropertyDescriptor xDescriptor;
        private string yMember;
        private PropertyDescriptor yDescriptor;
        private string zMember;
        private PropertyDescriptor zDescriptor;
        private string memberA;
        private PropertyDescriptor memberADescriptor;
        private string memberB;
        private PropertyDescriptor memberBDescriptor;
        private string memberC;
        private PropertyDescriptor memberCDescriptor;
        private string memberD;
        private PropertyDescriptor memberDDescriptor;
        private string memberE;
        private PropertyDescriptor memberEDescriptor;
        private string memberF;
        private PropertyDescriptor memberFDescriptor;
        private string memberG;
        private PropertyDescriptor memberGDescriptor;
        private string memberH;
        private PropertyDescriptor memberHDescriptor;
        private string memberI;
        private PropertyDescriptor memberIDescriptor;
        private string memberJ;
        private PropertyDescriptor memberJDescriptor;
        private string memberK;
        private PropertyDescriptor memberKDescriptor;
        private string memberL;
        private PropertyDescriptor memberLDescriptor;
        private string memberM;
        private PropertyDescriptor memberMDescriptor;
        private string memberN;
        private PropertyDescriptor memberNDescriptor;
        private string memberO;
        private PropertyDescriptor memberODescriptor;
        private string memberP;
        private PropertyDescriptor memberPDescriptor;
        private string memberQ;
        private PropertyDescriptor memberQDescriptor;
        private string memberR;
        private PropertyDescriptor memberRDescriptor;
        private string memberS;
        private PropertyDescriptor memberSDescriptor;

        private bool isHorizontal;
        /// <summary>
        /// Fraction of the rotation animation; 0 means no animation is running, and Render then
        /// applies the full horizontal rotation.
        /// </summary>
        private float animationProgress;
        private int itemCount;
        /// <summary>
        /// Raised only while RenderToBitmap draws, so that every item is visible and not just one
        /// screen's worth.
        /// </summary>
        private bool renderingAll;
        /// <summary>
        /// Index of the first visible item; the setters keep it at or below GetMaxOffset.
        /// </summary>
        private int scrollOffset;
        private string title;
        private Func<double, string> labelFormatter;
        /// <summary>
        /// When set, these labels decide both the item count and which items are shown, and in what
        /// order.
        /// </summary>
        private string[] labels;
        private bool showGrid;
        private bool showLabels;
        private bool showTicks;
        private bool showLegend;
        private bool allowPan;
        private bool allowZoom;
        private bool showAxis;
        /// <summary>
        /// viewStart and viewEnd form the zoom window as fractions of the full range; 0 and 1 mean
        /// not zoomed.
        /// </summary>
        private double viewStart;
        private IContainer components;
        private SKTypeface typeface = SKTypeface.Default;
        /// <summary>
        /// Both bounds default to NaN and go to ChartAxis unchanged.
        /// </summary>
        private double minValue = double.NaN;
        private double maxValue = double.NaN;
        private double viewEnd = 1d;

        /// <summary>
        /// InitializeComponent runs before the inner SKControl is created and wired, and the child
        /// is added to Controls last.
        /// </summary>
        public PlotControl()
        {
            InitializeComponent();
            // These styles make WinForms paint only in WM_PAINT and with double buffering; the
            // visible drawing itself comes from the SKControl's PaintSurface handler.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            skControl = new SKControl();
            skControl.Dock = DockStyle.Fill;
            skControl.PaintSurface += OnPaintSurface;
            skControl.MouseDown += OnPlotMouseDown;
            skControl.SizeChanged += OnPlotSizeChanged;
            skControl.DoubleClick += OnPlotDoubleClick;
            skControl.MouseMove += OnPlotMouseMove;
            Controls.Add(skControl);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public object DataSource
        {
            get { return dataSource; }
            set
            {
                // DataSource and DataMember both assign dataList before UpdateBindings, because
                // UpdateItemCount, which ends UpdateBindings, counts dataList and not the list
                // UpdateBindings fetches for itself.
                dataSource = value;
                dataList = ListBindingHelper.GetList(dataSource, dataMember) as IEnumerable;
                UpdateBindings();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string DataMember
        {
            get { return dataMember; }
            set
            {
                dataMember = value;
                dataList = ListBindingHelper.GetList(dataSource, dataMember) as IEnumerable;
                UpdateBindings();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string XMember
        {
            get { return xMember; }
            set
            {
                // Each member-name setter runs UpdateBindings again, and that resolves every
                // descriptor again, not only this one.
                xMember = value;
                UpdateBindings();
            }
        }

        /// <summary>
        /// The property must be exactly double. An int or float property, an unknown name or a null
        /// descriptor all give NaN, the shared fallback of the double getters.
        /// </summary>
        private double GetX(object item)
        {
            if (xDescriptor != null && xDescriptor.PropertyType == typeof(double))
            {
                return (double)xDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string YMember
        {
            get { return yMember; }
            set
            {
                yMember = value;
                UpdateBindings();
            }
        }

        /// <summary>
        /// When Y is unbound or not double, the result is GetX plus NaN, which is NaN whatever GetX
        /// returns.
        /// </summary>
        private double GetY(object item)
        {
            if (yDescriptor != null && yDescriptor.PropertyType == typeof(double))
            {
                return (double)yDescriptor.GetValue(item);
            }
            return GetX(item) + double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string ZMember
        {
            get { return zMember; }
            set
            {
                zMember = value;
                UpdateBindings();
            }
        }

        private double GetZ(object item)
        {
            if (zDescriptor != null && zDescriptor.PropertyType == typeof(double))
            {
                return (double)zDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberA
        {
            get { return memberA; }
            set
            {
                memberA = value;
                UpdateBindings();
            }
        }

        /// <summary>
        /// GetValueA through GetValueK, GetValueO, GetValueR and GetValueS follow the same rule as
        /// GetX: an exact double property, or else NaN.
        /// </summary>
        private double GetValueA(object item)
        {
            if (memberADescriptor != null && memberADescriptor.PropertyType == typeof(double))
            {
                return (double)memberADescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberB
        {
            get { return memberB; }
            set
            {
                memberB = value;
                UpdateBindings();
            }
        }

        private double GetValueB(object item)
        {
            if (memberBDescriptor != null && memberBDescriptor.PropertyType == typeof(double))
            {
                return (double)memberBDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberC
        {
            get { return memberC; }
            set
            {
                memberC = value;
                UpdateBindings();
            }
        }

        private double GetValueC(object item)
        {
            if (memberCDescriptor != null && memberCDescriptor.PropertyType == typeof(double))
            {
                return (double)memberCDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberD
        {
            get { return memberD; }
            set
            {
                memberD = value;
                UpdateBindings();
            }
        }

        private double GetValueD(object item)
        {
            if (memberDDescriptor != null && memberDDescriptor.PropertyType == typeof(double))
            {
                return (double)memberDDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberE
        {
            get { return memberE; }
            set
            {
                memberE = value;
                UpdateBindings();
            }
        }

        private double GetValueE(object item)
        {
            if (memberEDescriptor != null && memberEDescriptor.PropertyType == typeof(double))
            {
                return (double)memberEDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberF
        {
            get { return memberF; }
            set
            {
                memberF = value;
                UpdateBindings();
            }
        }

        private double GetValueF(object item)
        {
            if (memberFDescriptor != null && memberFDescriptor.PropertyType == typeof(double))
            {
                return (double)memberFDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberG
        {
            get { return memberG; }
            set
            {
                memberG = value;
                UpdateBindings();
            }
        }

        private double GetValueG(object item)
        {
            if (memberGDescriptor != null && memberGDescriptor.PropertyType == typeof(double))
            {
                return (double)memberGDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberH
        {
            get { return memberH; }
            set
            {
                memberH = value;
                UpdateBindings();
            }
        }

        private double GetValueH(object item)
        {
            if (memberHDescriptor != null && memberHDescriptor.PropertyType == typeof(double))
            {
                return (double)memberHDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberI
        {
            get { return memberI; }
            set
            {
                memberI = value;
                UpdateBindings();
            }
        }

        private double GetValueI(object item)
        {
            if (memberIDescriptor != null && memberIDescriptor.PropertyType == typeof(double))
            {
                return (double)memberIDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberJ
        {
            get { return memberJ; }
            set
            {
                memberJ = value;
                UpdateBindings();
            }
        }

        private double GetValueJ(object item)
        {
            if (memberJDescriptor != null && memberJDescriptor.PropertyType == typeof(double))
            {
                return (double)memberJDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberK
        {
            get { return memberK; }
            set
            {
                memberK = value;
                UpdateBindings();
            }
        }

        private double GetValueK(object item)
        {
            if (memberKDescriptor != null && memberKDescriptor.PropertyType == typeof(double))
            {
                return (double)memberKDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberL
        {
            get { return memberL; }
            set
            {
                memberL = value;
                UpdateBindings();
            }
        }

        /// <summary>
        /// Unlike the double getters this checks no property type. The value is cast with as, so a
        /// List&lt;double&gt; or double[] passes, while an int[] or a null value gives null.
        /// </summary>
        private IEnumerable<double> GetValuesL(object item)
        {
            if (memberLDescriptor != null)
            {
                return memberLDescriptor.GetValue(item) as IEnumerable<double>;
            }
            return null;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberM
        {
            get { return memberM; }
            set
            {
                memberM = value;
                UpdateBindings();
            }
        }

        /// <summary>
        /// True only when the property exists, is typed bool and holds true; every other case reads
        /// as false, so an unbound member and a false value look the same.
        /// </summary>
        private bool GetFlagM(object item)
        {
            return memberMDescriptor != null && memberMDescriptor.PropertyType == typeof(bool) && (bool)memberMDescriptor.GetValue(item);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberN
        {
            get { return memberN; }
            set
            {
                memberN = value;
                UpdateBindings();
            }
        }

        /// <summary>
        /// Returns null for unbound or non-string properties. GetVisibleEntries groups items by
        /// this text, so an item with null text can never match a label.
        /// </summary>
        private string GetTextN(object item)
        {
            if (memberNDescriptor != null && memberNDescriptor.PropertyType == typeof(string))
            {
                return (string)memberNDescriptor.GetValue(item);
            }
            return null;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberO
        {
            get { return memberO; }
            set
            {
                memberO = value;
                UpdateBindings();
            }
        }

        private double GetValueO(object item)
        {
            if (memberODescriptor != null && memberODescriptor.PropertyType == typeof(double))
            {
                return (double)memberODescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberP
        {
            get { return memberP; }
            set
            {
                memberP = value;
                UpdateBindings();
            }
        }

        private string GetTextP(object item)
        {
            if (memberPDescriptor != null && memberPDescriptor.PropertyType == typeof(string))
            {
                return (string)memberPDescriptor.GetValue(item);
            }
            return null;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberQ
        {
            get { return memberQ; }
            set
            {
                memberQ = value;
                UpdateBindings();
            }
        }

        /// <summary>
        /// The property must be exactly SKColor; otherwise SKColors.Empty is returned.
        /// </summary>
        private SKColor GetColorQ(object item)
        {
            if (memberQDescriptor != null && memberQDescriptor.PropertyType == typeof(SKColor))
            {
                return (SKColor)memberQDescriptor.GetValue(item);
            }
            return SKColors.Empty;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberR
        {
            get { return memberR; }
            set
            {
                memberR = value;
                UpdateBindings();
            }
        }

        private double GetValueR(object item)
        {
            if (memberRDescriptor != null && memberRDescriptor.PropertyType == typeof(double))
            {
                return (double)memberRDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MemberS
        {
            get { return memberS; }
            set
            {
                memberS = value;
                UpdateBindings();
            }
        }

        private double GetValueS(object item)
        {
            if (memberSDescriptor != null && memberSDescriptor.PropertyType == typeof(double))
            {
                return (double)memberSDescriptor.GetValue(item);
            }
            return double.NaN;
        }

        /// <summary>
        /// Returns the properties of a type's first generic argument, so List&lt;Foo&gt; or
        /// IEnumerable&lt;Foo&gt; gives Foo's properties, and a non-generic type gives null. For a
        /// type with several arguments, such as Dictionary&lt;K, V&gt;, it is K's properties that
        /// come back.
        /// </summary>
        private PropertyDescriptorCollection GetElementProperties(Type type)
        {
            if (type.IsGenericType)
            {
                Type[] arguments = type.GetGenericArguments();
                if (arguments.Length != 0)
                {
                    return TypeDescriptor.GetProperties(arguments[0]);
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves every member name to a descriptor on the list's item type and then counts the
        /// items again. The item type comes from the first non-null item when there is one. For an
        /// empty list it is taken from the list's own generic type, or from a generic interface
        /// whose name contains IEnumerable. On any early return (no source, no list, no item type
        /// found) the earlier descriptors and count stay as they were.
        /// </summary>
        private void UpdateBindings()
        {
            if (dataSource == null)
            {
                return;
            }
            IEnumerable list = ListBindingHelper.GetList(dataSource, dataMember) as IEnumerable;
            if (list == null)
            {
                return;
            }

            PropertyDescriptorCollection properties;
            // OfType skips null entries, so a list holding only nulls counts as empty here and
            // falls through to the type-based lookup.
            object first = list.OfType<object>().FirstOrDefault();
            if (first != null)
            {
                properties = ListBindingHelper.GetListItemProperties(first);
            }
            else
            {
                Type listType = list.GetType();
                // Collected up front but used only when the list type itself is not generic, for
                // example a non-generic class that implements IEnumerable<Foo>.
                Type[] interfaces = listType.FindInterfaces((type, criteria) => type.IsGenericType && type.Name.Contains("IEnumerable"), null);
                properties = GetElementProperties(listType);
                if (properties == null)
                {
                    properties = interfaces.Select(GetElementProperties).Where(collection => collection != null).FirstOrDefault();
                }
                if (properties == null)
                {
                    return;
                }
            }

            // The assignments run in a mixed order (E before D, G before F and so on); each is
            // independent, so the order has no effect.
            xDescriptor = FindDescriptor(properties, xMember);
            yDescriptor = FindDescriptor(properties, yMember);
            zDescriptor = FindDescriptor(properties, zMember);
            memberADescriptor = FindDescriptor(properties, memberA);
            memberBDescriptor = FindDescriptor(properties, memberB);
            memberCDescriptor = FindDescriptor(properties, memberC);
            memberEDescriptor = FindDescriptor(properties, memberE);
            memberDDescriptor = FindDescriptor(properties, memberD);
            memberGDescriptor = FindDescriptor(properties, memberG);
            memberFDescriptor = FindDescriptor(properties, memberF);
            memberIDescriptor = FindDescriptor(properties, memberI);
            memberHDescriptor = FindDescriptor(properties, memberH);
            memberKDescriptor = FindDescriptor(properties, memberK);
            memberJDescriptor = FindDescriptor(properties, memberJ);
            memberLDescriptor = FindDescriptor(properties, memberL);
            memberPDescriptor = FindDescriptor(properties, memberP);
            memberQDescriptor = FindDescriptor(properties, memberQ);
            memberMDescriptor = FindDescriptor(properties, memberM);
            memberRDescriptor = FindDescriptor(properties, memberR);
            memberSDescriptor = FindDescriptor(properties, memberS);
            memberNDescriptor = FindDescriptor(properties, memberN);
            memberODescriptor = FindDescriptor(properties, memberO);
            UpdateItemCount();
        }

        /// <summary>
        /// Blank names give null at once; otherwise Find with ignoreCase true matches regardless of
        /// case and returns null when no property has that name.
        /// </summary>
        private PropertyDescriptor FindDescriptor(PropertyDescriptorCollection properties, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            return properties.Find(name, true);
        }

        /// <summary>
        /// Clears to white and renders at the full plot size, which is wider or taller than the
        /// control when the items exceed one screen. The canvas is kept for the double-click
        /// handler.
        /// </summary>
        protected void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            currentCanvas = e.Surface.Canvas;
            currentCanvas.Clear(SKColors.White);
            using (SKSurface.Create(new SKImageInfo(GetPlotWidth(), GetPlotHeight())))
            {
                Render(currentCanvas, GetPlotWidth(), GetPlotHeight());
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsHorizontal
        {
            get { return isHorizontal; }
            set
            {
                // Switches orientation at once with no animation; ToggleAnimated uses this path
                // when the control is hidden.
                isHorizontal = value;
                skControl.Invalidate();
            }
        }

        /// <summary>
        /// Animates the switch by moving animationProgress one fifteenth per frame and calling
        /// Refresh, which repaints synchronously, so the call blocks until every frame is drawn.
        /// Going horizontal, isHorizontal is set first and the progress rises from 0. Going back,
        /// the progress falls from 1 while the flag is still true, and the flag flips only
        /// afterwards, because Render rotates only in horizontal mode.
        /// </summary>
        public void ToggleAnimated(bool horizontal)
        {
            // Asking for the current orientation does nothing.
            if (horizontal == isHorizontal)
            {
                return;
            }
            // A hidden control has nothing to animate, so it switches directly.
            if (!Visible)
            {
                IsHorizontal = horizontal;
                return;
            }
            float step = 1f / AnimationSteps;
            if (horizontal)
            {
                isHorizontal = horizontal;
                animationProgress = 0f;
                while (animationProgress < 1f)
                {
                    animationProgress += step;
                    Refresh();
                }
            }
            else
            {
                animationProgress = 1f;
                while (animationProgress > 0f)
                {
                    animationProgress -= step;
                    Refresh();
                }
                isHorizontal = horizontal;
            }
            // Setting 0 here matters, because Render treats 0 as no animation and, in horizontal
            // mode, applies the full 90-degree rotation.
            animationProgress = 0f;
            skControl.Invalidate();
        }

        /// <summary>
        /// Draws through a CanvasTransformAdapter inside the scope that ChartAxis.BeginTransform
        /// opens, and that scope is disposed when the using block ends. In horizontal mode the
        /// drawing is rotated about the control centre, and the axis gets the width and height
        /// swapped.
        /// </summary>
        private void Render(SKCanvas canvas, int width, int height)
        {
            ISkiaCanvas adapter = new CanvasTransformAdapter(canvas);
            using (ChartAxis.BeginTransform(adapter))
            {
                SKRect bounds = new SKRect(0f, 0f, width, height);
                if (IsHorizontal)
                {
                    float angle = 90f;
                    if (animationProgress != 0f)
                    {
                        angle *= animationProgress;
                    }
                    // Without animation the axis bounds take the swapped size. During animation
                    // both sides move linearly between the original and swapped sizes: with width
                    // 400, height 200 and progress 0.5, both become 300 and the angle is 45
                    // degrees.
                    int rotatedWidth = height;
                    int rotatedHeight = width;
                    if (animationProgress != 0f)
                    {
                        rotatedWidth = width + (int)((height - width) * animationProgress);
                        rotatedHeight = height + (int)((width - height) * animationProgress);
                    }
                    // Three steps run in this order: shift by half the size difference minus half
                    // the control, rotate, then move to the control centre. For the 400 by 200
                    // example at progress 0.5 the first shift is (50 - 200, -50 - 100) = (-150,
                    // -150); the first two halves use integer division.
                    adapter.TranslateTransform((width - rotatedWidth) / 2 - width / 2, (height - rotatedHeight) / 2 - height / 2, TransformSpace.World);
                    adapter.RotateTransform(angle, TransformSpace.Parent);
                    adapter.TranslateTransform(width / 2f, height / 2f, TransformSpace.Parent);
                    bounds = new SKRect(0f, 0f, rotatedWidth, rotatedHeight);
                }
                CreateAxis(bounds, canvas).Draw();
            }
        }

        /// <summary>
        /// Builds a new ChartAxis from the current state on each call. GetVisibleEntries is a lazy
        /// iterator, so items are read only when something enumerates the sequence.
        /// </summary>
        private ChartAxis CreateAxis(SKRect bounds, SKCanvas canvas)
        {
            return new ChartAxis(bounds, new CanvasTransformAdapter(canvas), GetVisibleEntries(), GetVisibleLabels(), viewStart, viewEnd, typeface, ShowGrid, ShowLabels, ShowTicks, ShowLegend, AllowPan, AllowZoom, ShowAxis, MinValue, MaxValue, Title, IsHorizontal, LabelFormatter);
        }

        /// <summary>
        /// The visible count depends on the size, so the offset is clamped again before repainting,
        /// and then this control's own SizeChanged is raised.
        /// </summary>
        protected void OnPlotSizeChanged(object sender, EventArgs e)
        {
            scrollOffset = Math.Min(scrollOffset, GetMaxOffset());
            skControl.Invalidate();
            OnSizeChanged(e);
        }

        /// <summary>
        /// Takes focus for this control, then raises MouseDown again so handlers attached to
        /// PlotControl see clicks on the inner surface.
        /// </summary>
        protected void OnPlotMouseDown(object sender, MouseEventArgs e)
        {
            Select();
            OnMouseDown(e);
        }

        /// <summary>
        /// Counts dataList by enumerating it, but a non-null labels array replaces that count with
        /// its length, even when some labels match no item. The offset is then clamped to the new
        /// maximum.
        /// </summary>
        public void UpdateItemCount()
        {
            itemCount = dataList != null ? dataList.Cast<object>().Count() : 0;
            if (labels != null)
            {
                itemCount = labels.Length;
            }
            scrollOffset = Math.Min(scrollOffset, GetMaxOffset());
            skControl.Invalidate();
        }

        public int GetItemCount()
        {
            return itemCount;
        }

        /// <summary>
        /// In horizontal mode a Height of 250 gives 250 / 24 = 10 whole items; a partly visible
        /// item is not counted. RenderToBitmap gets past this limit through renderingAll.
        /// </summary>
        private int GetVisibleCount()
        {
            if (renderingAll)
            {
                return GetItemCount();
            }
            if (isHorizontal)
            {
                return Height / ItemSize;
            }
            return Width / ItemSize;
        }

        /// <summary>
        /// Vertical mode lays items along the width, so the drawing grows to (count + 1) * 24
        /// pixels when that exceeds the control: 30 items give 744. GetPlotHeight does the same for
        /// horizontal mode.
        /// </summary>
        private int GetPlotWidth()
        {
            if (isHorizontal)
            {
                return Width;
            }
            return Math.Max(Width, (GetItemCount() + 1) * ItemSize);
        }

        private int GetPlotHeight()
        {
            if (!isHorizontal)
            {
                return Height;
            }
            return Math.Max(Height, (GetItemCount() + 1) * ItemSize);
        }

        public bool AllItemsVisible()
        {
            return GetItemCount() <= GetVisibleCount();
        }

        /// <summary>
        /// With 30 items and 10 visible, the largest offset is 20; it stays at 0 when everything
        /// fits.
        /// </summary>
        public int GetMaxOffset()
        {
            return Math.Max(0, itemCount - GetVisibleCount());
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int ScrollOffset
        {
            get { return scrollOffset; }
            // Only the upper bound from GetMaxOffset is applied before the value is stored and the
            // plot repainted.
            set
            {
                scrollOffset = Math.Min(value, GetMaxOffset());
                skControl.Invalidate();
            }
        }

        /// <summary>
        /// Lazily yields a DataPoint2 for each item whose position falls in [offset, offset +
        /// visibleCount). When everything fits, the offset is ignored so that an older offset can't
        /// hide items.
        /// </summary>
        private IEnumerable<DataPoint2> GetVisibleEntries()
        {
            int offset = ScrollOffset;
            int visibleCount = GetVisibleCount();
            if (GetItemCount() <= visibleCount)
            {
                offset = 0;
            }
            int index = 0;
            if (dataList == null)
            {
                yield break;
            }
            IEnumerable items = dataList;
            if (labels != null)
            {
                // With labels, items are grouped by their N text and groups with a null key are
                // dropped. Each label that has a group adds the first item of that group, in label
                // order. A label with no matching item adds nothing, and a label repeated in the
                // array yields the same item again.
                Dictionary<string, IGrouping<string, object>> groups = dataList.Cast<object>().GroupBy(GetTextN).Where(group => group.Key != null).ToDictionary(group => group.Key);
                items = labels.Where(groups.ContainsKey).Select(label => groups[label].FirstOrDefault());
            }
            foreach (object item in items)
            {
                if (index >= offset && index < offset + visibleCount)
                {
                    yield return new DataPoint2(item, GetTextN(item), GetValueO(item), GetX(item), GetY(item), GetZ(item), GetValueA(item), GetValueB(item), GetValueC(item), GetValueE(item), GetValueD(item), GetValueG(item), GetValueF(item), GetValueI(item), GetValueH(item), GetValueK(item), GetValueJ(item), GetValueR(item), GetValueS(item), GetFlagM(item), GetTextP(item), GetColorQ(item), GetValuesL(item));
                }
                index++;
            }
        }

        /// <summary>
        /// Skips ScrollOffset labels unless all items fit, then takes one screen's worth; without
        /// labels it returns null, and that null is what ChartAxis receives.
        /// </summary>
        private IEnumerable<string> GetVisibleLabels()
        {
            if (labels != null)
            {
                return labels.Skip(AllItemsVisible() ? 0 : ScrollOffset).Take(GetVisibleCount());
            }
            return null;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MinValue
        {
            get { return minValue; }
            set
            {
                minValue = value;
                skControl.Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MaxValue
        {
            get { return maxValue; }
            set
            {
                maxValue = value;
                skControl.Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                skControl.Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<double, string> LabelFormatter
        {
            get { return labelFormatter; }
            set
            {
                labelFormatter = value;
                skControl.Invalidate();
            }
        }

        /// <summary>
        /// Passing null goes back to counting and showing the items of dataList directly.
        /// </summary>
        public void SetLabels(string[] newLabels)
        {
            labels = newLabels;
            UpdateItemCount();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ShowGrid
        {
            get { return showGrid; }
            set
            {
                showGrid = value;
                skControl.Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ShowLabels
        {
            get { return showLabels; }
            set
            {
                showLabels = value;
                skControl.Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ShowTicks
        {
            get { return showTicks; }
            set
            {
                showTicks = value;
                skControl.Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ShowLegend
        {
            get { return showLegend; }
            set
            {
                showLegend = value;
                skControl.Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool AllowPan
        {
            get { return allowPan; }
            set
            {
                allowPan = value;
                skControl.Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool AllowZoom
        {
            get { return allowZoom; }
            set
            {
                allowZoom = value;
                skControl.Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ShowAxis
        {
            get { return showAxis; }
            set
            {
                showAxis = value;
                skControl.Invalidate();
            }
        }

        /// <summary>
        /// Renders the whole plot into a new bitmap at the full plot size. renderingAll is raised
        /// only around Render, so GetVisibleCount returns every item during that call. The bitmap
        /// is returned undisposed.
        /// </summary>
        public SKBitmap RenderToBitmap()
        {
            SKBitmap bitmap = new SKBitmap(GetPlotWidth(), GetPlotHeight(), false);
            using (SKCanvas canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                renderingAll = true;
                Render(canvas, GetPlotWidth(), GetPlotHeight());
                renderingAll = false;
            }
            return bitmap;
        }

        /// <summary>
        /// Builds a ChartAxis sized to the control on a canvas over a freshly rendered bitmap, and
        /// asks it for the tagged values at the point.
        /// </summary>
        public IEnumerable<TaggedValue> GetHitsAt(SKPoint point)
        {
            IEnumerable<TaggedValue> hits = null;
            SKCanvas canvas = new SKCanvas(RenderToBitmap());
            canvas.Clear(SKColors.White);
            using (canvas)
            {
                SKRect bounds = new SKRect(0f, 0f, Width, Height);
                if (IsHorizontal)
                {
                    // Maps the point into the unrotated frame as (y, Width - x) and swaps the
                    // bounds: with Width 400, the point (100, 50) becomes (50, 300).
                    point = new SKPoint(point.Y, Width - point.X);
                    bounds = new SKRect(0f, 0f, Height, Width);
                }
                hits = CreateAxis(bounds, canvas).FindHits(point);
            }
            return hits;
        }

        /// <summary>
        /// Converts the cursor to client coordinates, applies the same horizontal mapping as
        /// GetHitsAt, asks the axis for the value at the point's Y, and zooms around that value
        /// before raising DoubleClick. It builds the axis on currentCanvas, so it depends on at
        /// least one paint having run.
        /// </summary>
        protected void OnPlotDoubleClick(object sender, EventArgs e)
        {
            using (CreateGraphics())
            {
                SKRect bounds = new SKRect(0f, 0f, Width, Height);
                System.Drawing.Point cursor = PointToClient(Cursor.Position);
                SKPoint point = new SKPoint(cursor.X, cursor.Y);
                if (IsHorizontal)
                {
                    point = new SKPoint(point.Y, Width - point.X);
                    bounds = new SKRect(0f, 0f, Height, Width);
                }
                double value = CreateAxis(bounds, currentCanvas).ToValue((int)point.Y);
                ZoomAt(value);
            }
            OnDoubleClick(e);
        }

        protected void OnPlotMouseMove(object sender, MouseEventArgs e)
        {
            OnMouseMove(e);
        }

        private double GetViewSpan()
        {
            return viewEnd - viewStart;
        }

        private double GetViewCenter()
        {
            return viewStart + GetViewSpan() * 0.5;
        }

        /// <summary>
        /// Moves the window without changing its span; nothing here clamps it to [0, 1].
        /// </summary>
        private void SetViewCenter(double center)
        {
            double span = GetViewSpan();
            viewStart = center - span * 0.5;
            viewEnd = viewStart + span;
            skControl.Invalidate();
        }

        /// <summary>
        /// Free travel of the window: 1 minus the span, so 0.5 for span 0.5 and 0 when not zoomed.
        /// </summary>
        private double GetScrollRange()
        {
            return 1d - GetViewSpan();
        }

        /// <summary>
        /// The centre at which viewStart is 0; with span 0.5 this is 0.25.
        /// </summary>
        private double GetMinCenter()
        {
            return GetViewSpan() / 2d;
        }

        /// <summary>
        /// Position of the window, before inversion 0 when viewStart is 0 and 1 when viewEnd is 1:
        /// span 0.5 centred at 0.5 gives (0.5 - 0.25) / 0.5 = 0.5. Vertical mode inverts it. At
        /// span 1 the range is 0, which is why ViewPosition checks IsZoomed first.
        /// </summary>
        private double GetScrollFraction()
        {
            double fraction = (GetViewCenter() - GetMinCenter()) / GetScrollRange();
            if (!isHorizontal)
            {
                fraction = 1d - fraction;
            }
            return fraction;
        }

        /// <summary>
        /// Inverse of GetScrollFraction: fraction 0.5 at span 0.5 sets the centre to 0.25 + 0.5 *
        /// 0.5 = 0.5.
        /// </summary>
        private void SetScrollFraction(double fraction)
        {
            double value = fraction;
            if (!isHorizontal)
            {
                value = 1d - value;
            }
            SetViewCenter(GetMinCenter() + value * GetScrollRange());
        }

        /// <summary>
        /// Range divided by span, times 10: span 0.5 gives 10, span 0.25 gives 30, and an unzoomed
        /// view gives 0.
        /// </summary>
        private double GetScale()
        {
            return GetScrollRange() / GetViewSpan() * 10d;
        }

        public int GetScaleInt()
        {
            return (int)GetScale();
        }

        /// <summary>
        /// Integer scroll position from 0 to GetScale. At span 0.5 centred at 0.5 the getter gives
        /// (int)(10 * 0.5) = 5, and setting 5 gives fraction 0.5 back. When not zoomed the getter
        /// returns 0 and the setter does nothing, which keeps both away from a zero range.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(0d)]
        internal int ViewPosition
        {
            get { return IsZoomed() ? (int)(GetScale() * GetScrollFraction()) : 0; }
            set
            {
                if (IsZoomed())
                {
                    SetScrollFraction(value / GetScale());
                }
            }
        }

        /// <summary>
        /// Exact comparison against the defaults, so any zoom that ends at exactly 0 and 1, such as
        /// ResetZoom, counts as not zoomed.
        /// </summary>
        public bool IsZoomed()
        {
            return viewStart != 0d || !(viewEnd == 1d);
        }

        /// <summary>
        /// Animates first, then assigns the final window exactly, since AnimateZoom stops one frame
        /// short of the target. No clamping happens, and each call halves the span again.
        /// </summary>
        public void ZoomIn()
        {
            double span = viewEnd - viewStart;
            double start = viewStart + span * ZoomFactor;
            double end = viewEnd - span * ZoomFactor;
            AnimateZoom(start, end);
            viewStart = start;
            viewEnd = end;
            skControl.Invalidate();
        }

        /// <summary>
        /// Expands by half the span on each side, clamped to [0, 1]; from [0.25, 0.75] this gives
        /// [0, 1]. Near an edge the clamp makes the result lopsided: from [0, 0.5] it gives [0,
        /// 0.75].
        /// </summary>
        public void ZoomOut()
        {
            double span = viewEnd - viewStart;
            double start = Math.Max(0d, viewStart - span * ZoomOutFactor);
            double end = Math.Min(1d, viewEnd + span * ZoomOutFactor);
            AnimateZoom(start, end);
            viewStart = start;
            viewEnd = end;
            skControl.Invalidate();
        }

        public void ResetZoom()
        {
            AnimateZoom(0d, 1d);
            viewStart = 0d;
            viewEnd = 1d;
            skControl.Invalidate();
        }

        /// <summary>
        /// Halves the span while keeping the given value at the same relative position: from [0, 1]
        /// at 0.2, start is 0 + 0.2 * 0.5 = 0.1 and end is 1 - 0.8 * 0.5 = 0.6, so 0.2 is still a
        /// fifth of the way in.
        /// </summary>
        public void ZoomAt(double value)
        {
            double before = value - viewStart;
            double after = viewEnd - value;
            double start = viewStart + before * 2d * ZoomFactor;
            double end = viewEnd - after * 2d * ZoomFactor;
            AnimateZoom(start, end);
            viewStart = start;
            viewEnd = end;
            skControl.Invalidate();
        }

        /// <summary>
        /// Moves both ends linearly over steps 1 to 14 of 15 and refreshes synchronously after each
        /// one, stopping short of the target; every caller assigns the target values afterwards.
        /// </summary>
        private void AnimateZoom(double targetStart, double targetEnd)
        {
            double originalStart = viewStart;
            double originalEnd = viewEnd;
            double startDelta = targetStart - viewStart;
            double endDelta = targetEnd - viewEnd;
            for (int step = 1; step < AnimationSteps; step++)
            {
                double progress = step / (double)AnimationSteps;
                viewStart = originalStart + progress * startDelta;
                viewEnd = originalEnd + progress * endDelta;
                Refresh();
            }
        }

        /// <summary>
        /// Disposes the components container when disposing; the SKControl sits in Controls, and
        /// the base Control disposal handles it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the control's name inside a suspended layout pass and does nothing more.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "SMOREPlot";
            ResumeLayout(false);
        }
    }
}
