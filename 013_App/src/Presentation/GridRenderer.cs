/*
 * Paints a horizontally scrollable grid of cell models, the links between them and a titled header
 * into a GDI+ Graphics, for a view host that supplies size, mouse position, scroll offset and
 * images. PaintCell is the entry point. It fills the background, draws the header and row labels,
 * then draws each cell and link inside a translation by the host's ViewOffsetX, collecting routed
 * paths in an EdgeRouter and painting them last. Most sizes derive from fontSize or from
 * DefaultUnit, which multiplies by a process-wide text scale. MeasureTitleHeight should run before
 * UpdateLayout and painting, because ContentTop, row positions and the scroll arrows read the
 * header height it stores.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using AddInRegistry;
using App.Facility;
using App.Model2;
using App.Tables;
using App.Tokens;
using Csv;
using Displays;
using Dorvetec.Containers;

namespace Presentation
{
    internal class GridRenderer
    {
        /// <summary>
        /// Pattern of the overlay that PaintCell lays over a Normal cell when the context can be
        /// edited.
        /// </summary>
        private const HatchStyle HATCH_STYLE = HatchStyle.BackwardDiagonal;

        /// <summary>
        /// Alpha out of 255 used to fill the translucent highlight frames drawn by the colour
        /// overload of DrawBox.
        /// </summary>
        private const int ALPHA_NODE = 48;

        /// <summary>
        /// Starting value of penWidth, the outline width of branch boxes, which also feeds
        /// LabelOffsetY and LabelWidth.
        /// </summary>
        private const float RECTANGLE_BORDER_CONNECTOR = 2f;

        /// <summary>
        /// Host view that supplies the context, size, mouse position, scroll offset, labels and
        /// images used on every paint.
        /// </summary>
        private readonly IViewHost Actor;

        /// <summary>
        /// Shared by all renderers. When it is null, GetTextScale falls back to 1, so DefaultUnit
        /// returns its argument unchanged.
        /// </summary>
        private static Func<double> textScaleProvider;

        /// <summary>
        /// Header height from the last MeasureTitleHeight call. It starts at twice the scaled unit
        /// of 10 (20 at scale 1), and the scale is read only once, when the field is initialised.
        /// </summary>
        private int measuredHeaderHeight = DefaultUnit(10) * 2;

        /// <summary>
        /// Base font size in pixels. All node geometry scales from it, such as NodeDiameter = 7 ×
        /// fontSize, so at 10 a branch box is 70 × 30.
        /// </summary>
        internal int fontSize = DefaultUnit(10);

        internal float penWidth = RECTANGLE_BORDER_CONNECTOR;

        /// <summary>
        /// Cached total height. Only UpdateLayout writes it, so it goes stale after a font or
        /// header change until UpdateLayout is called again.
        /// </summary>
        private int contentHeight;

        /// <summary>
        /// First interactive run found by IsActiveStep. It is kept once found and never searched
        /// for again.
        /// </summary>
        private ExperimentRunner interactiveRun;

        /// <summary>
        /// Chooses how PaintCell draws: Normal applies scrolling, busy shading, hatching and the
        /// overlays, while Highlighted skips all of these.
        /// </summary>
        public enum CellKind
        {
            Normal,

            Highlighted
        }

        /// <summary>
        /// Where a link leaves its source cell. AnchorPoint maps Center to the right edge, Before
        /// and After to a quarter width left or right on the bottom edge, and Start to the bottom
        /// centre.
        /// </summary>
        public enum AnchorSide
        {
            Center,

            Before,

            After,

            Start
        }

        /// <summary>
        /// The field initialiser has already scaled fontSize by the static text scale. The
        /// constructor multiplies it again by the host's ApplicationTextScale, truncating to int:
        /// 10 × 1.25 gives 12.
        /// </summary>
        public GridRenderer(IViewHost actor)
        {
            this.Actor = actor;
            this.fontSize = (int)(this.fontSize * Actor.ApplicationTextScale);
        }

        public ConnectorGrid Context =>
            this.Actor.Context;

        private int ViewWidth =>
            Actor.Width;

        private int ViewHeight =>
            Actor.Height;

        public static Func<double> GetTextScaleProvider()
        {
            return textScaleProvider;
        }

        public static void SetTextScaleProvider(Func<double> value)
        {
            textScaleProvider = value;
        }

        /// <summary>
        /// Invokes the registered provider on every call, so a new provider changes every
        /// DefaultUnit-based size on the next read.
        /// </summary>
        public static double GetTextScale() =>
            GetTextScaleProvider()?.Invoke() ?? 1d;

        /// <summary>
        /// Centre of a grid cell in content coordinates, before the scroll translation. At fontSize
        /// 10 and scale 1, NodeTotalWidth is 110, RowHeight 62 and Padding 4; with ContentTop 32,
        /// cell (1, 2) gives X = 4 + 220 + 55 = 279 and Y = 32 + 62 + 31 = 125.
        /// </summary>
        public PointF CellCenter(int row, int column)
        {
            PointF point = new PointF
            {
                X = this.Padding + column * this.NodeTotalWidth + (this.NodeTotalWidth / 2),
                Y = this.ContentTop + row * this.RowHeight + (this.RowHeight / 2)
            };

            return point;
        }

        /// <summary>
        /// Full scrollable width including the padding on both sides. HasRightOverflow compares
        /// this against the visible width.
        /// </summary>
        public int ContentWidth =>
            this.Padding + this.ScrollableWidth + this.Padding;

        private int MaxContentWidth =>
            this.ViewWidth - 2 * this.Padding;

        /// <summary>
        /// Paints one frame in a fixed order: background, optional hatch, header, row labels, then
        /// cells and links. Scroll arrows and the drop preview come last so they sit on top.
        /// contentSize only bounds the background fills; everything else is placed from the layout
        /// properties.
        /// </summary>
        public void PaintCell(Graphics gfx, Rectangle contentSize, CellKind kind)
        {
            Color backgroundColor = this.BackgroundColor;

            // A Normal cell shows the disabled background while the context is busy. A Highlighted
            // cell always uses the regular background.
            if (kind == CellKind.Normal && this.Context.IsBusy())
            {
                backgroundColor = this.DisabledBackgroundColor;
            }

            using (Brush br = new SolidBrush(backgroundColor))
            {
                gfx.FillRectangle(br, contentSize);
            }

            // These are set after the flat fills, so they affect only the shapes and text drawn
            // from here on.
            gfx.SmoothingMode = SmoothingMode.HighQuality;
            gfx.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

            // The hatch is drawn over the solid fill, and its colours switch to the disabled
            // variants while busy.
            if (kind == CellKind.Normal && this.Context.CanEdit())
            {
                using (Brush br = new HatchBrush(HATCH_STYLE, this.Context.IsBusy() ? this.DisabledHatchColor : this.HatchColor, this.Context.IsBusy() ? this.DisabledBackgroundColor : this.BackgroundColor))
                {
                    gfx.FillRectangle(br, contentSize);
                }
            }

            this.DrawHeader(gfx, true);

            this.DrawContentArea(gfx);

            this.DrawContentAreaArrowHeads(gfx, kind);

            // The scroll arrows and drop preview belong only to the interactive Normal view.
            if (kind == CellKind.Normal)
            {
                this.DrawTeleporterIndicators(gfx);

                this.DrawDropConnectorIndicator(gfx);
            }
        }

        /// <summary>
        /// Serves two passes. With firstPass true it draws the icons, title and description. With
        /// firstPass false it only measures, for MeasureTitleHeight. Each shown state icon moves
        /// the text right by 16 plus TinySpacing (18 at scale 1). The return value is the tallest
        /// of HeaderHeight, the title and the description.
        /// </summary>
        private int DrawHeader(Graphics gfx, bool firstPass)
        {
            using (Font fnt = new Font(FontFamily.GenericSansSerif, this.TitleFontSize, GraphicsUnit.Pixel))
            {
                StringFormat strformat = new StringFormat
                {
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Center,
                    Trimming = StringTrimming.EllipsisWord
                };

                SizeF sizeTypeText = SizeF.Empty;
                SizeF sizeDescriptionText = SizeF.Empty;
                float xOffset = 0;

                // draw inherit icon first
                if (this.Context.IsCollapsed())
                {
                    // Icons are drawn only on the drawing pass, but xOffset grows on both passes
                    // so that the measured and drawn text start at the same place.
                    if (firstPass && this.Actor.InheritedProcessImage != null)
                    {
                        gfx.DrawImage(this.Actor.InheritedProcessImage, new PointF(this.Padding + xOffset, this.Padding));
                    }

                    xOffset += 16f;

                    xOffset += this.TinySpacing;
                }

                // draw interface icon second
                if (this.Context.IsExpanded())
                {
                    if (firstPass && this.Actor.InterfaceProcess != null)
                    {
                        gfx.DrawImage(this.Actor.InterfaceProcess, new PointF(this.Padding + xOffset, this.Padding));
                    }

                    xOffset += 16f;

                    xOffset += this.TinySpacing;
                }

                // draw override icon third
                if (this.Context.IsPinned())
                {
                    if (firstPass && this.Actor.OverriddenProcess != null)
                    {
                        gfx.DrawImage(this.Actor.OverriddenProcess, new PointF(this.Padding + xOffset, this.Padding));
                    }

                    xOffset += 16f;

                    xOffset += this.TinySpacing;
                }

                // measure the title font and whether it will fit
                using (Font fntTitleBrush = new Font(fnt, FontStyle.Bold))
                {
                    // The bold title is measured within the full content width and one header
                    // height. Its measured width then places the description just to its right.
                    sizeTypeText = gfx.MeasureString(this.Context.ContainerName(), fntTitleBrush, new SizeF(this.MaxContentWidth, this.HeaderHeight), strformat);

                    RectangleF textArea = new RectangleF(
                        this.Padding + xOffset,
                        this.Padding,
                        this.MaxContentWidth,
                        this.HeaderHeight);

                    if (firstPass)
                    {
                        gfx.DrawString(this.Context.ContainerName(), fntTitleBrush, this.TitleBrush, textArea, strformat);
                    }
                }

                // measure the description font and if there is room draw it in the remaining space
                using (Font fntDescriptionBrush = new Font(fnt, FontStyle.Regular))
                {
                    // The measuring pass lets the description wrap up to MaxLabelHeight (200 at
                    // scale 1). The drawing pass clips it to the height that measurement produced,
                    // so a long description can grow the header instead of being cut at
                    // HeaderHeight.
                    int maximumDescriptionHeight = firstPass ? this.measuredHeaderHeight : this.MaxLabelHeight;

                    RectangleF textArea = new RectangleF(
                        this.Padding + xOffset + sizeTypeText.Width + this.SmallMargin,
                        this.Padding,
                        this.MaxContentWidth - (xOffset + sizeTypeText.Width + this.SmallMargin),
                        maximumDescriptionHeight);

                    if (firstPass)
                    {
                        gfx.DrawString(this.Context.Description(), fntDescriptionBrush, this.DescriptionBrush, textArea, strformat);
                    }

                    // Measured with the same box used for drawing, so on the measuring pass the
                    // height reflects how the description wraps in the space left after the title.
                    sizeDescriptionText = gfx.MeasureString(this.Context.Description(), fntDescriptionBrush, textArea.Size, strformat);
                }

                // Never smaller than HeaderHeight, even when both texts are short or empty.
                return (int)Math.Max(this.HeaderHeight, Math.Max(sizeTypeText.Height, sizeDescriptionText.Height));
            }
        }

        /// <summary>
        /// Runs DrawHeader's measuring pass on a throwaway 1 × 1 bitmap, so it can be called
        /// outside a paint. Its result feeds ContentTop, the row-label positions and ArrowCenterY.
        /// </summary>
        public void MeasureTitleHeight()
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            {
                using (Graphics gfx = Graphics.FromImage(bmp))
                {
                    this.measuredHeaderHeight = this.DrawHeader(gfx, false);
                }
            }
        }

        /// <summary>
        /// Vertical middle of the area below the measured header, where both scroll arrows are
        /// centred.
        /// </summary>
        private int ArrowCenterY =>
            this.measuredHeaderHeight + ((this.ViewHeight - this.measuredHeaderHeight) / 2);

        /// <summary>
        /// Triangle with its tip ScrollArrowInset from the left edge, pointing left. At fontSize 10
        /// and scale 1, RowHeight 62 × 0.4 truncates to 24, so the tip is at x = 5 and the base at
        /// x = 29, spanning y ± 24.
        /// </summary>
        public Point[] LeftArrow()
        {
            int y = this.ArrowCenterY;

            Point[] ret =
            [
                new Point(this.ScrollArrowInset, y),
                new Point(this.ScrollArrowInset + this.ScrollArrowWidth, y - this.ScrollArrowHalfHeight),
                new Point(this.ScrollArrowInset + this.ScrollArrowWidth, y + this.ScrollArrowHalfHeight)
            ];

            return ret;
        }

        /// <summary>
        /// Mirror of LeftArrow, measured from the view's right edge, with its tip pointing right.
        /// </summary>
        public Point[] RightArrow()
        {
            int y = this.ArrowCenterY;

            Point[] ret =
            [
                new Point(this.ViewWidth - this.ScrollArrowInset, y),
                new Point(this.ViewWidth - (this.ScrollArrowInset + this.ScrollArrowWidth), y - this.ScrollArrowHalfHeight),
                new Point(this.ViewWidth - (this.ScrollArrowInset + this.ScrollArrowWidth), y + this.ScrollArrowHalfHeight)
            ];

            return ret;
        }

        /// <summary>
        /// Top of the first grid row: padding, then the measured header, then one RowSpacing per
        /// row label reported by ReferenceFlag(), then LargePadding. With a header of 20 and no
        /// label rows: 4 + 20 + 0 + 8 = 32.
        /// </summary>
        public int ContentTop =>
            this.Padding + this.measuredHeaderHeight + (this.RowSpacing * this.Context.ReferenceFlag()) + this.LargePadding;

        /// <summary>
        /// At least the visible width minus padding, so a narrow grid still fills the view and a
        /// wide one extends past it.
        /// </summary>
        public int ScrollableWidth =>
            Math.Max(this.ViewWidth - 2 * this.Padding, this.NodeTotalWidth * this.ColumnCount);

        /// <summary>
        /// Number of grid columns, taken from dimension 1 of the context's array. 0 when there is
        /// no grid.
        /// </summary>
        private int ColumnCount
        {
            get
            {
                if (this.Context.Grid() != null)
                {
                    return this.Context.Grid().GetLength(1);
                }

                return 0;
            }
        }

        private int RowCount
        {
            get
            {
                if (this.Context.Grid() != null)
                {
                    return this.Context.Grid().GetLength(0);
                }

                return 0;
            }
        }

        /// <summary>
        /// Same as ContentTop but with the fixed HeaderHeight. UpdateLayout uses it as a floor if
        /// the measured header is smaller.
        /// </summary>
        private int MinimumContentTop =>
            this.Padding + this.HeaderHeight + (this.RowSpacing * this.Context.ReferenceFlag()) + this.LargePadding;

        /// <summary>
        /// Total height is the content top plus all rows plus bottom padding. With top 32, three
        /// rows of 62 and padding 4, that is 32 + 186 + 4 = 222.
        /// </summary>
        public void UpdateLayout()
        {
            this.contentHeight = Math.Max(this.MinimumContentTop, this.ContentTop) + (this.RowHeight * this.RowCount) + this.Padding;
        }

        public int ContentHeight =>
            this.contentHeight;

        /// <summary>
        /// Draws one label row per ReferenceFlag() count directly under the header, outside the
        /// scroll translation, so these rows stay fixed while the grid scrolls.
        /// </summary>
        private void DrawContentArea(Graphics gfx)
        {
            for (int row = 0; row < this.Context.ReferenceFlag(); row++)
            {
                RectangleF r = new RectangleF(
                    this.Padding,
                    this.Padding + this.measuredHeaderHeight + (row * this.RowSpacing),
                    this.ScrollableWidth,
                    this.RowSpacing);

                // add in extra space to accommodate the lightning bolt
                RectangleF childRowHeaderRec = r;
                // The icon column is IconSize plus a margin on each side, 16 + 2 × 2 = 20 at scale
                // 1. The image is centred vertically in the row.
                childRowHeaderRec.Width = this.IconSize + (this.RowIconMargin * 2);

                if (this.Actor.lightningbolt != null)
                {
                    gfx.DrawImage(this.Actor.lightningbolt, childRowHeaderRec.Left + this.RowIconMargin, childRowHeaderRec.Top + ((childRowHeaderRec.Height - this.IconSize) / 2f));
                }

                // The label box starts after the icon column and loses that width, so text never
                // overlaps the icon.
                r.Width -= childRowHeaderRec.Width;
                r.X += childRowHeaderRec.Width;

                using (Font fnt = new Font(FontFamily.GenericSansSerif, this.LabelFontSize, GraphicsUnit.Pixel))
                {
                    StringFormat sfmt = new StringFormat
                    {
                        Alignment = StringAlignment.Near,
                        LineAlignment = StringAlignment.Center
                    };
                    gfx.DrawString(this.Context.LookupName(row), fnt, this.RowLabelBrush, r, sfmt);
                }
            }
        }

        /// <summary>
        /// Draws every cell, then every link, then the collected routes. Later drawing paints over
        /// earlier, so links lie over cells and routes over both. Highlighted drawing uses no
        /// horizontal offset.
        /// </summary>
        private void DrawContentAreaArrowHeads(Graphics gfx, CellKind kind)
        {
            // For Normal drawing the whole grid is shifted by the host's ViewOffsetX. Mouse tests
            // below must subtract that offset to compare in the same space.
            using (new TransformScope(gfx, g => g.TranslateTransform(kind == CellKind.Normal ? this.Actor.ViewOffsetX : 0, 0f)))
            {
                List<LayoutCell> cells = new List<LayoutCell>();
                CellModel[,] grid = this.Context.Grid();

                if (grid != null)
                {
                    for (int row = 0; row < grid.GetLength(0); row++)
                    {
                        for (int column = 0; column < grid.GetLength(1); column++)
                        {
                            CellModel cell = grid[row, column];

                            if (cell == null)
                            {
                                continue;
                            }

                            // Every non-null cell gives its primary link, anchored at the centre.
                            // Branch cells also give their Before and After links. Links are
                            // queued and drawn after all cells.
                            cells.Add(
                                new LayoutCell
                                {
                                    Row = row,
                                    Column = column,
                                    Link = cell.PrimaryLink,
                                    Side = AnchorSide.Center
                                }
                            );

                            BranchCell branch = cell as BranchCell;
                            if (branch != null)
                            {
                                cells.Add(
                                    new LayoutCell
                                    {
                                        Row = row,
                                        Column = column,
                                        Link = branch.BeforeLink,
                                        Side = AnchorSide.Before
                                    }
                                );

                                cells.Add(
                                    new LayoutCell
                                    {
                                        Row = row,
                                        Column = column,
                                        Link = branch.AfterLink,
                                        Side = AnchorSide.After
                                    }
                                );
                            }

                            // Each cell is drawn with the origin moved to its centre, so the
                            // drawing helpers build shapes centred on (0, 0).
                            PointF offset = this.CellCenter(row, column);
                            using (new TransformScope(gfx, g => g.TranslateTransform(offset.X, offset.Y)))
                            {
                                if (branch != null)
                                {
                                    // The continue leaves the using block, so the cell's
                                    // translation is undone before the next cell is drawn.
                                    this.DrawBranchCell(gfx, branch);
                                    continue;
                                }

                                // Converts the client mouse position into this cell's local space
                                // by removing the scroll offset and the cell centre.
                                Point drawingPoint = this.Actor.PointToClientControlMousePosition;
                                drawingPoint.X -= this.Actor.ViewOffsetX + (int)offset.X;
                                drawingPoint.Y -= (int)offset.Y;

                                // The node counts as hovered when the mouse is within half a
                                // handle of its centre on both axes, a 12 × 12 box at scale 1.
                                bool isDragInteraction = (Math.Abs(drawingPoint.X) < this.HandleSize / 2) && (Math.Abs(drawingPoint.Y) < this.HandleHeight / 2);

                                this.DrawContentAreaNode(gfx, cell, isDragInteraction);
                            }
                        }
                    }
                }

                // The router collects selected routes while links are drawn and may adjust point
                // arrays through SpreadOverlaps.
                EdgeRouter router = new EdgeRouter(this);

                cells.ForEach(c => this.DrawLink(gfx, router, grid, c.Row, c.Column, c.Link, c.Side));
                // Routes are sorted by FixedStart, false before true, so routes with a fixed start
                // are painted last and appear on top.
                router.GetRoutes().Sort(
                    (first, second) => first.FixedStart.CompareTo(second.FixedStart)
                );

                router.GetRoutes().ForEach(route => this.DrawRoutedPath(gfx, route.Points, route.FixedStart, route.FixedEnd));
            }
        }

        /// <summary>
        /// Draws a preview branch box under the mouse while a definition is selected. It is skipped
        /// if a route is pending, the context is busy, or the mouse is outside the client area.
        /// </summary>
        private void DrawDropConnectorIndicator(Graphics gfx)
        {
            if (this.Context.Editor().SelectedDefinition != null && !this.Context.HasPendingRoute() && !this.Context.IsBusy())
            {
                Point mousePosition = Actor.PointToClientControlMousePosition;

                // only show details for mouse events inside the view control's client area
                if (this.Actor.ClientRectangle.Contains(mousePosition))
                {
                    // This runs outside the scroll translation, so raw client coordinates place
                    // the preview exactly at the cursor.
                    using (new TransformScope(gfx, g => g.TranslateTransform(mousePosition.X, mousePosition.Y)))
                    {
                        BranchCell preview = new BranchCell(this.Context);

                        preview.IsPreview = true;
                        preview.Caption = this.Context.Editor().SelectedDefinition.Name;
                        preview.IsDefinition = this.Context.Editor().SelectedDefinition is StepDefinition;
                        preview.IsMultiple = this.Context.Editor().SelectedDefinition is MultipleDefinition;

                        // The editor's selected colour, when not Color.Empty, replaces the default
                        // fill of the preview.
                        BranchCell toDraw = preview;
                        if (this.Context.Editor().SelectedColor != Color.Empty)
                        {
                            toDraw.FillColor = this.Context.Editor().SelectedColor;
                        }

                        this.DrawBranchCell(gfx, toDraw);
                    }
                }
            }
        }

        /// <summary>
        /// Each arrow appears only when content lies beyond that side of the view.
        /// </summary>
        private void DrawTeleporterIndicators(Graphics gfx)
        {
            if (this.HasLeftOverflow)
            {
                this.DrawTeleporterIndicatorInternal(gfx, this.LeftArrow(), this.IsLeftArrowHovered);
            }

            if (this.HasRightOverflow)
            {
                this.DrawTeleporterIndicatorInternal(gfx, this.RightArrow(), this.IsRightArrowHovered);
            }
        }

        /// <summary>
        /// A hovered arrow is filled at alpha 128, a resting one at 64. The outline turns to the
        /// drag colour only while hovered and the host is scrolling.
        /// </summary>
        private void DrawTeleporterIndicatorInternal(Graphics gfx, Point[] position, bool highlight)
        {
            Color defaultColor;
            if (highlight)
            {
                using (Brush br = new SolidBrush(Color.FromArgb(128, this.ScrollArrowColor)))
                {
                    gfx.FillPolygon(br, position);
                }
            }
            else
            {
                using (Brush br = new SolidBrush(Color.FromArgb(64, this.ScrollArrowColor)))
                {
                    gfx.FillPolygon(br, position);
                }
            }

            defaultColor = this.ScrollArrowColor;

            if (highlight && this.Actor.IsScrolling)
            {
                defaultColor = this.ScrollArrowDragColor;
            }

            using (Pen pn = new Pen(defaultColor, 2))
            {
                gfx.DrawPolygon(pn, position);
            }
        }

        /// <summary>
        /// A target at row 0, column 0 is taken as no link, so nothing is drawn. The end widths are
        /// NodeDiameter for branch cells and HandleSize for plain nodes, so the line meets the edge
        /// of the shape.
        /// </summary>
        private void DrawLink(Graphics gfx, EdgeRouter router, CellModel[,] grid, int row, int column, CellModel.ExitState link, AnchorSide side)
        {
            if (link.Target.Row() != 0 || link.Target.Column() != 0)
            {
                this.AdjustPoints(
                    gfx,
                    router,
                    (grid[row, column] is BranchCell) ? this.NodeDiameter : this.HandleSize,
                    row,
                    column,
                    side,
                    link.TargetKind,
                    link.Lane,
                    link.DetourRow,
                    (grid[link.Target.Row(), link.Target.Column()] is BranchCell) ? this.NodeDiameter : this.HandleSize,
                    link.Target.Row(),
                    link.Target.Column(),
                    link.Selection,
                    link.Label);
            }
        }

        /// <summary>
        /// Splits text before uppercase letters into at most parts pieces. The first character is
        /// never a break. Example: "ProcessStepName" with parts 2 has capitals at 7 and 11, step 15
        /// / 2 = 7, target 7, so it splits into "Process" and "StepName".
        /// </summary>
        private static List<string> SplitAtCapitals(string text, int parts)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new List<string>();
            }

            List<int> capitals = new List<int>();
            for (int i = 1; i < text.Length; i++)
            {
                if (char.IsUpper(text[i]))
                {
                    capitals.Add(i);
                }
            }

            List<int> breaks = new List<int>();
            // With fewer capitals than needed breaks, every capital is used, so the result can
            // have fewer pieces than asked. Text with no capitals comes back whole.
            if (capitals.Count < parts - 1)
            {
                breaks = capitals;
            }
            else
            {
                // Otherwise each break is the capital closest to an even step past the previous
                // break, capped at the last index.
                int step = text.Length / parts;
                int last = 0;
                for (int i = 1; i < parts; i++)
                {
                    int target = Math.Min(last + step, text.Length - 1);
                    int best = ClosestIndex(capitals, target);
                    breaks.Add(best);
                    last = best;
                }
            }

            List<string> result = new List<string>();
            int start = 0;
            foreach (int position in breaks)
            {
                result.Add(text.Substring(start, position - start));
                start = position;
            }

            result.Add(text.Substring(start));
            return result;
        }

        /// <summary>
        /// Returns the candidate nearest target, and the earliest one on ties. It reads
        /// candidates[0], so the list must be non-empty; SplitAtCapitals guarantees this whenever
        /// parts is at least 2.
        /// </summary>
        private static int ClosestIndex(List<int> candidates, int target)
        {
            int best = candidates[0];
            int bestDistance = Math.Abs(target - best);
            foreach (int candidate in candidates)
            {
                int distance = Math.Abs(target - candidate);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = candidate;
                }
            }

            return best;
        }

        /// <summary>
        /// Ratio of the space inside a branch box to the text's unwrapped size at the current font,
        /// taking the tighter axis. At fontSize 10 the space is 66 × 22.8, so text measuring 80 ×
        /// 26 gives min(0.877, 0.825) = 0.825. A value under 1 means the text does not fit.
        /// </summary>
        private float MeasureFitScale(string text, Graphics gfx)
        {
            using (Font fnt = new Font(FontFamily.GenericSansSerif, this.fontSize, GraphicsUnit.Pixel))
            {
                SizeF size = gfx.MeasureString(text, fnt, int.MaxValue);
                return Math.Min(this.AvailableHeight / size.Height, this.AvailableWidth / size.Width);
            }
        }

        /// <summary>
        /// Draws a branch box centred on the origin, its caption, an optional label with a count
        /// badge above it, and the active and selected highlight frames.
        /// </summary>
        private void DrawBranchCell(Graphics gfx, BranchCell cell)
        {
            Rectangle box = default(Rectangle);
            // Inflating an empty rectangle centres it on (0, 0). At fontSize 10 this gives (-35,
            // -15, 70, 30), matching the translation to the cell centre.
            box.Inflate(this.NodeDiameter / 2, this.TripleFontSize / 2);

            Color fillColor = this.CellFillColor;
            Color borderColor = this.CellBorderColor;

            if (cell.IsDefinition)
            {
                borderColor = Color.Turquoise;
            }

            if (cell.HasBreakpoint && this.Actor.BreakpointSmall != null)
            {
                gfx.DrawImage(this.Actor.BreakpointSmall, new Point(box.Left - 15, box.Top + box.Height / 2 - 17));
            }

            if (cell.FillColor != Color.Empty)
            {
                fillColor = cell.FillColor;
            }

            if (cell.IsPreview && !cell.IsMultiple)
            {
                fillColor = Color.FromArgb(136, fillColor);
            }

            using (Brush br = new SolidBrush(fillColor))
            {
                using (Pen p = new Pen(borderColor, this.penWidth))
                {
                    // A multiple cell is drawn as three stacked boxes, each shrunk by 6 × 4. The
                    // first is offset +6, +4, the second sits at -29, -11, and the front one,
                    // filled WhiteSmoke, is at -35, -15. The caption and label then use that front
                    // box.
                    if (cell.IsMultiple)
                    {
                        int stackX = 3;
                        int stackY = 2;

                        box.Inflate(-stackX * 2, -stackY * 2);
                        box.Offset(stackX * 2, stackY * 2);
                        this.DrawBox(gfx, box, this.fontSize - 3, br, p);
                        box.Offset(-stackX * 2, -stackY * 2);
                        this.DrawBox(gfx, box, this.fontSize - 3, br, p);
                        box.Offset(-stackX * 2, -stackY * 2);

                        using (Brush front = new SolidBrush(Color.WhiteSmoke))
                        {
                            this.DrawBox(gfx, box, this.fontSize - 3, front, p);
                        }
                    }
                    else
                    {
                        this.DrawBox(gfx, box, this.fontSize, br, p);
                    }
                }
            }

            this.DrawBranchCaption(gfx, cell, box);

            // bounds keeps the final box, which is the front box for multiple cells, so the
            // highlight frames surround what the user sees.
            Rectangle bounds = box;

            if (!string.IsNullOrEmpty(cell.Label))
            {
                using (Font fnt = new Font(FontFamily.GenericSansSerif, this.fontSize, GraphicsUnit.Pixel))
                {
                    StringFormat sfmt = new StringFormat
                    {
                        LineAlignment = StringAlignment.Near,
                        Alignment = StringAlignment.Near,
                        Trimming = StringTrimming.EllipsisCharacter,
                        FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip
                    };

                    // The label sits above the box, raised by LabelOffsetY (10 + 2 + 3 = 15 at
                    // fontSize 10). It can run wider than the box, up to LabelWidth.
                    RectangleF labelArea = new RectangleF(box.Left - this.penWidth, box.Top - this.LabelOffsetY, this.LabelWidth, this.fontSize);

                    using (SolidBrush labelBrush = new SolidBrush(global::Csv.ColorConverter.ContrastingColorToUse(this.BackgroundColor)))
                    {
                        gfx.DrawString(cell.Label, fnt, labelBrush, labelArea, sfmt);
                    }

                    // The count badge is drawn only when the cell has a label and a non-zero
                    // count. It straddles the top-right corner of the box.
                    int count = cell.Count;
                    if (count != 0)
                    {
                        SizeF wsize = gfx.MeasureString(count.ToString(), fnt, new SizeF(this.MaxContentWidth, this.fontSize), sfmt);
                        Rectangle countBox = new Rectangle(box.Right - this.Padding * 2, box.Top - this.Padding, (int)wsize.Width, (int)wsize.Height);

                        this.DrawCountBadge(gfx, count, countBox, wsize, fnt);
                    }
                }
            }

            // The active frame inflates by 14 and the selected frame by 4 at scale 1, so both can
            // show at once.
            if (this.IsActiveStep(cell.Node?.Element.Step))
            {
                this.DrawBox(gfx, bounds, this.ActiveHighlightInflate, this.ActiveHighlightColor);
            }

            if (cell.IsSelected)
            {
                this.DrawBox(gfx, bounds, this.SelectedHighlightInflate, this.SelectedHighlightColor);
            }
        }

        /// <summary>
        /// Tries a two-line caption split at capitals. If it does not fit and the caption has more
        /// than two uppercase letters, it also tries three lines and keeps whichever needs less
        /// shrinking.
        /// </summary>
        private void DrawBranchCaption(Graphics gfx, BranchCell cell, Rectangle box)
        {
            string caption = string.Join(Environment.NewLine, SplitAtCapitals(cell.Caption, 2));
            float scale = this.MeasureFitScale(caption, gfx);

            if (scale < 1f)
            {
                if (cell.Caption.Count(c => char.IsUpper(c)) > 2)
                {
                    string threeLines = string.Join(Environment.NewLine, SplitAtCapitals(cell.Caption, 3));
                    float threeLineScale = this.MeasureFitScale(threeLines, gfx);
                    if (threeLineScale > scale)
                    {
                        scale = threeLineScale;
                        caption = threeLines;
                    }
                }
            }

            // The font shrinks only for scales between 0.5 and 1. Otherwise it stays full size,
            // and a caption too long for the box is trimmed at a word with an ellipsis. A scale of
            // 0.825 gives 8.25 px.
            float size = scale < 1f && scale > 0.5 ? this.fontSize * scale : this.fontSize;

            using (Font fnt = new Font(FontFamily.GenericSansSerif, size, GraphicsUnit.Pixel))
            {
                RectangleF textArea = new RectangleF(box.Left, box.Top, box.Width, box.Height);
                gfx.DrawString(caption, fnt, this.CellTextBrush, textArea, new StringFormat
                {
                    LineAlignment = StringAlignment.Center,
                    Alignment = StringAlignment.Center,
                    Trimming = StringTrimming.EllipsisWord
                });
            }
        }

        /// <summary>
        /// Draws a plain node, choosing whether to show its indicator label, then adds the
        /// highlight frames.
        /// </summary>
        private void DrawContentAreaNode(Graphics gfx, CellModel node, bool isDragInteraction)
        {
            bool showIndicator = true;

            // For an Option3 node whose first input comes from a routable step, the label is
            // hidden when that source's exit of the editor's current type already points back to
            // this node's element. Because && binds tighter than ||, each exit type is paired only
            // with its own exit.
            if (
                node.Mode == ConstructionMode.Option3
                &&
                node.Node.Element.Inputs.Count > 0
                &&
                this.Context.IsRoutable(node.Node.Element.Inputs[0].From.Step)
            )
            {
                if (
                    this.Context.Editor().ExitType == StepExitType.Main
                    &&
                    ReferenceEquals(node.Node.Element.Inputs[0].From.MainExit.Element, node.Node.Element)
                    ||
                    this.Context.Editor().ExitType == StepExitType.Alternate
                    &&
                    ReferenceEquals(node.Node.Element.Inputs[0].From.AlternateExit.Element, node.Node.Element)
                )
                {
                    showIndicator = false;
                }
            }

            // toggled carries showIndicator and firstPass is true, so the drag-hint branch of the
            // drawing overload is available here.
            Rectangle box = this.DrawContentAreaNode(gfx, node.Mode, showIndicator, true, isDragInteraction);

            // Only Option1 and Option2 nodes show the active-step frame. The selection frame
            // applies to every mode.
            if (node.Mode == ConstructionMode.Option1 || node.Mode == ConstructionMode.Option2)
            {
                if (this.IsActiveStep(node.Node?.Element.Step))
                {
                    this.DrawBox(gfx, box, this.ActiveHighlightInflate, this.ActiveHighlightColor);
                }
            }

            if (node.IsSelected)
            {
                this.DrawBox(gfx, box, this.SelectedHighlightInflate, this.SelectedHighlightColor);
            }
        }

        /// <summary>
        /// Draws a HandleSize × HandleHeight ellipse centred on the origin and returns its bounds.
        /// The mode picks the brush, outline colour and label. otherwise is the hover flag; for
        /// Option3 it switches the fill to the outline colour and picks the hover text.
        /// </summary>
        private Rectangle DrawContentAreaNode(Graphics gfx, ConstructionMode type, bool toggled, bool firstPass, bool otherwise)
        {
            Rectangle b = new Rectangle();
            b.Inflate(this.HandleSize / 2, this.HandleHeight / 2);

            Brush brColor = null;
            Color clr = default(Color);
            string nodeLabel = null;
            bool addWarningBackground = false;

            switch (type)
            {
                case ConstructionMode.Option1:
                    {
                        brColor = this.BeginNodeBackgroundBrush;
                        clr = this.BeginNodeHighlightColor;
                        nodeLabel = this.Actor.BeginNodeLabel;

                        // The begin node shows the context's child count in a badge placed 2 ×
                        // Padding to the left of the node and centred vertically on it.
                        if (this.Context.ChildCount() != 0)
                        {
                            using (Font fnt = new Font(FontFamily.GenericSansSerif, this.fontSize, GraphicsUnit.Pixel))
                            {
                                StringFormat sfmt = new StringFormat
                                {
                                    LineAlignment = StringAlignment.Near,
                                    Alignment = StringAlignment.Near,
                                    Trimming = StringTrimming.EllipsisCharacter,
                                    FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip
                                };

                                SizeF wsize = gfx.MeasureString(this.Context.ChildCount().ToString(), fnt, new SizeF(this.MaxContentWidth, this.HeaderHeight), sfmt);
                                Rectangle boxholdCount = new Rectangle((int)(b.Left - (this.Padding * 2) - wsize.Width), b.Top + (b.Height / 2) - (int)(wsize.Height / 2), (int)wsize.Width, (int)wsize.Height);

                                this.DrawCountBadge(gfx, this.Context.ChildCount(), boxholdCount, wsize, fnt);
                            }
                        }

                        break;
                    }

                case ConstructionMode.Option2:
                    {
                        brColor = this.EndNodeBackgroundBrush;
                        clr = this.EndNodeHighlightColor;
                        nodeLabel = this.Actor.EndNodeLabel;

                        break;
                    }

                case ConstructionMode.Option3:
                    {
                        brColor = this.NormalNodeBackgroundBrush;
                        clr = this.NormalNodeHighlightColor;
                        // Label choice for Option3 nodes. When toggled and not busy, it shows the
                        // interaction hint on hover and the available label otherwise. When not
                        // toggled, it shows the drag hint only on hover during the first pass, and
                        // that hint is not trimmed.
                        if (toggled && !this.Context.IsBusy())
                        {
                            nodeLabel = otherwise ? this.Actor.AvailableNodeInteractionHint : this.Actor.AvailableNodeLabel;
                        }
                        else if (otherwise && firstPass && !this.Context.IsBusy())
                        {
                            nodeLabel = this.Actor.AvailableNodeDragHint;
                            addWarningBackground = true;
                        }

                        break;
                    }
            }

            // Only the hover brush is created here. The shared brushes come from Brushes and must
            // not be disposed, which is why the later check disposes only a brush that differs
            // from brColor.
            Brush br = brColor;
            if (type == ConstructionMode.Option3 && otherwise)
            {
                br = new SolidBrush(clr);
            }

            gfx.FillEllipse(br, b);
            using (Pen p = new Pen(clr, 2))
            {
                gfx.DrawEllipse(p, b);
            }

            if (br != brColor)
            {
                br.Dispose();
            }

            if (nodeLabel != null)
            {
                using (Font fnt = new Font(FontFamily.GenericSansSerif, this.fontSize, GraphicsUnit.Pixel))
                {
                    // The label box is NodeDiameter wide and sits above the node. At fontSize 10
                    // its top is -(10 + 6 + 5) = -21 and its bottom -11, which is 5 px above the
                    // node's top edge at -6.
                    RectangleF textArea = new RectangleF(
                        new PointF(-this.NodeDiameter / 2, -(this.fontSize + (this.HandleHeight / 2) + (this.fontSize / 2))),
                        new SizeF(this.NodeDiameter, this.fontSize));

                    StringFormat strformat = new StringFormat
                    {
                        LineAlignment = StringAlignment.Center,
                        Alignment = StringAlignment.Center,
                        Trimming = StringTrimming.EllipsisCharacter,
                        FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip
                    };

                    if (addWarningBackground)
                    {
                        strformat.Trimming = StringTrimming.None;
                    }

                    using (Brush flagcolor = new SolidBrush(clr))
                    {
                        gfx.DrawString(nodeLabel, fnt, flagcolor, textArea, strformat);
                    }
                }
            }

            return b;
        }

        /// <summary>
        /// Gives a link's start point relative to the source centre. extra is the source width, so
        /// with a branch width of 70 and fontSize 10, Before is (X - 17, Y + 15) and After is (X +
        /// 17, Y + 15).
        /// </summary>
        private Point AnchorPoint(PointF source, AnchorSide side, int extra)
        {
            switch (side)
            {
                case AnchorSide.Center:
                    return new Point((int)source.X + (extra / 2), (int)source.Y);

                case AnchorSide.Start:
                    return new Point((int)source.X, (int)source.Y + this.TripleFontSize / 2);

                case AnchorSide.Before:
                    return new Point((int)source.X - (extra / 4), (int)source.Y + this.TripleFontSize / 2);

                case AnchorSide.After:
                    return new Point((int)source.X + (extra / 4), (int)source.Y + this.TripleFontSize / 2);

                default:
                    return Point.Empty;
            }
        }

        /// <summary>
        /// Builds a link's axis-aligned polyline from source cell to target cell. The shape depends
        /// on the lane, the anchor side, the target's handle kind and the detour row, and every
        /// case ends at the target's left edge. extra and targetExtra are the source and target
        /// widths.
        /// </summary>
        private void AdjustPoints(Graphics gfx, EdgeRouter router, int extra, int actorRow, int actorColumn, AnchorSide side, HandleKind nextType, int lane, int detourRow, int targetExtra, int row, int column, SelectionKind selection, string c)
        {
            // vl is the gap from the source's right edge to the edge of its column: 55 - 6 = 49
            // for a plain node at fontSize 10. mid2 is the same gap for the target.
            int middle = extra / 2;
            int vl = (this.NodeTotalWidth / 2) - middle;
            int mid = targetExtra / 2;
            int mid2 = (this.NodeTotalWidth / 2) - mid;

            PointF fromPoint = this.CellCenter(actorRow, actorColumn);
            PointF toPoint = this.CellCenter(row, column);

            // Default end point: the left edge of the target shape at its centre height.
            Point endPoint = new Point((int)toPoint.X - mid, (int)toPoint.Y);

            if (lane == 0)
            {
                if (side == AnchorSide.Center)
                {
                    Point startPoint = this.AnchorPoint(fromPoint, side, extra);

                    // A centre link with no handle kind is a single straight segment from the
                    // source's right edge to the target's left edge.
                    if (nextType == HandleKind.None)
                    {
                        this.DrawLineBetweenTwoNodes(gfx, router, [startPoint, endPoint], selection, c, false);
                        return;
                    }

                    // Option1 turns at the column gap before the target: across at the source
                    // height, then vertically to the target height, then into the target. Other
                    // handle kinds on this path draw nothing.
                    if (nextType == HandleKind.Option1)
                    {
                        Point endPoint2 = new Point(endPoint.X - mid2, startPoint.Y);
                        Point endPoint3 = new Point(endPoint2.X, endPoint.Y);

                        this.DrawLineBetweenTwoNodes(gfx, router, [startPoint, endPoint2, endPoint3, endPoint], selection, c, false);
                        return;
                    }
                }
                else
                {
                    Point startPoint = this.AnchorPoint(fromPoint, side, extra);

                    // A Before or After link to a branch cell in the same column drops straight
                    // down to the top of the target box. It stops LabelOffsetY higher if the
                    // target has a label, and its arrowhead moves to the line's end.
                    if (actorColumn == column && targetExtra == this.NodeDiameter)
                    {
                        endPoint = new Point(startPoint.X, (int)toPoint.Y - this.TripleFontSize / 2);

                        BranchCell tp = this.Context.Grid()[row, column] as BranchCell;
                        bool addTopOffset = false;

                        if (tp != null && !string.IsNullOrWhiteSpace(tp.Label))
                        {
                            endPoint.Y -= this.LabelOffsetY;

                            addTopOffset = true;
                        }

                        this.DrawLineBetweenTwoNodes(gfx, router, [startPoint, endPoint], selection, c, addTopOffset);
                        return;
                    }

                    // Otherwise the link goes down from the anchor to the target's height, then
                    // across.
                    Point middlePoint = new Point(startPoint.X, endPoint.Y);

                    this.DrawLineBetweenTwoNodes(gfx, router, [startPoint, middlePoint, endPoint], selection, c, false);
                    return;
                }
            }
            else
            {
                // With a non-zero lane, a centre link exits right into the column gap, drops to
                // the lane line at lane × DoubleFontSize below the box bottom (35 below centre for
                // lane 1 at fontSize 10), runs across to the target column's left edge, then turns
                // into the target.
                if (side == AnchorSide.Center)
                {
                    Point startPoint = this.AnchorPoint(fromPoint, side, extra);
                    Point middlePoint = new Point(startPoint.X + vl, startPoint.Y);
                    Point middlePoint2 = new Point(middlePoint.X, (int)fromPoint.Y + (this.TripleFontSize / 2) + (lane * this.DoubleFontSize));
                    Point middlePoint3 = new Point((int)toPoint.X - (this.NodeTotalWidth / 2), middlePoint2.Y);
                    Point middlePoint4 = new Point(middlePoint3.X, endPoint.Y);

                    this.DrawLineBetweenTwoNodes(gfx, router, [startPoint, middlePoint, middlePoint2, middlePoint3, middlePoint4, endPoint], selection, c, false);
                    return;
                }

                // A Before or After link with a detour row first drops to that row's centre height
                // in the source column, then runs across to the target column's edge.
                if (detourRow != 0)
                {
                    Point p = this.AnchorPoint(fromPoint, side, extra);
                    PointF mid_next_point = this.CellCenter(detourRow, actorColumn);

                    Point middlePoint1 = new Point(p.X, (int)mid_next_point.Y);
                    Point middlePoint2 = new Point((int)toPoint.X - (this.NodeTotalWidth / 2), middlePoint1.Y);
                    Point middlePoint3 = new Point(middlePoint2.X, endPoint.Y);

                    this.DrawLineBetweenTwoNodes(gfx, router, [p, middlePoint1, middlePoint2, middlePoint3, endPoint], selection, c, false);
                    return;
                }

                // Without a detour row, it drops straight to its lane line and follows the same
                // path across.
                Point start = this.AnchorPoint(fromPoint, side, extra);
                Point lanePoint1 = new Point(start.X, (int)fromPoint.Y + (this.TripleFontSize / 2) + (lane * this.DoubleFontSize));
                Point lanePoint2 = new Point((int)toPoint.X - (this.NodeTotalWidth / 2), lanePoint1.Y);
                Point lanePoint3 = new Point(lanePoint2.X, endPoint.Y);

                this.DrawLineBetweenTwoNodes(gfx, router, [start, lanePoint1, lanePoint2, lanePoint3, endPoint], selection, c, false);
            }
        }

        /// <summary>
        /// Draws one link and its label. It also registers the points with the router when the
        /// selection needs a route. Option3 and Option4 mark the start as fixed, Option2 and
        /// Option4 mark the end as fixed, and any other selection adds no route.
        /// </summary>
        private void DrawLineBetweenTwoNodes(Graphics gfx, EdgeRouter router, Point[] pts, SelectionKind selection, string label, bool middleTop = false)
        {
            // Runs before drawing, so the link is drawn from, and any route is stored with, the
            // same array the router has already processed.
            router.SpreadOverlaps(pts);

            using (Pen pen = new Pen(this.LinkColor, this.LinkPenWidth))
            {
                this.DrawLineBetweenTwoNodes(gfx, pen, pts, middleTop);
            }

            switch (selection)
            {
                case SelectionKind.Option1:
                case SelectionKind.Option2:
                case SelectionKind.Option3:
                case SelectionKind.Option4:
                    router.AddRoute(pts, selection == SelectionKind.Option3 || selection == SelectionKind.Option4, selection == SelectionKind.Option4 || selection == SelectionKind.Option2);
                    break;
            }

            // The label is drawn at the link's first point in a single-line box BadgeWidth wide,
            // 60 px at fontSize 10.
            if (label != null)
            {
                using (Font fnt = new Font(FontFamily.GenericSansSerif, this.BaseFontSize, GraphicsUnit.Pixel))
                {
                    RectangleF textArea = new RectangleF(
                        new PointF(pts[0].X, pts[0].Y),
                        new SizeF(this.BadgeWidth, this.BaseFontSize));

                    StringFormat strformat = new StringFormat
                    {
                        LineAlignment = StringAlignment.Near,
                        Alignment = StringAlignment.Near,
                        Trimming = StringTrimming.EllipsisCharacter,
                        FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip
                    };

                    gfx.DrawString(label, fnt, this.LinkLabelBrush, textArea, strformat);
                }
            }
        }

        /// <summary>
        /// Paints a stored route with a thick translucent pen. The highlight colour is used when
        /// its end is fixed and the context is not busy.
        /// </summary>
        private void DrawRoutedPath(Graphics gfx, Point[] pts, bool fixedStart, bool fixedEnd)
        {
            using (Pen pen = new Pen(fixedEnd && !this.Context.IsBusy() ? this.RouteHighlightColor : this.RouteColor, this.RoutePenWidth))
            {
                this.DrawLineBetweenTwoNodes(gfx, pen, pts, false);
            }

            // A route with a fixed start gets an Option3 handle just left of its last point,
            // HandleSize / 2 + 1 = 7 px at scale 1. It is drawn with toggled and firstPass false,
            // so it shows no label and only changes its fill on hover.
            if (fixedStart)
            {
                Point anchor = pts[pts.Length - 1];
                anchor.X -= (int)(this.HandleSize / 2 + 1f);

                using (new TransformScope(gfx, g => g.TranslateTransform(anchor.X, anchor.Y)))
                {
                    Point drawingPoint = Actor.PointToClientControlMousePosition;
                    drawingPoint.X -= this.Actor.ViewOffsetX + anchor.X;
                    drawingPoint.Y -= anchor.Y;

                    bool isDragInteraction = (Math.Abs(drawingPoint.X) < this.HandleSize / 2) && (Math.Abs(drawingPoint.Y) < this.HandleHeight / 2);

                    this.DrawContentAreaNode(gfx, ConstructionMode.Option3, false, false, isDragInteraction);
                }
            }
        }

        /// <summary>
        /// Draws a polyline of axis-aligned segments with rounded corners and one arrowhead at the
        /// middle of the longest segment. A two-point line is drawn straight.
        /// </summary>
        private void DrawLineBetweenTwoNodes(Graphics gfx, Pen pen, Point[] pts, bool middleTop = false)
        {
            Point start = default, end = default;
            Point middle = default;

            if (pts.Length == 2)
            {
                gfx.DrawLine(pen, pts[0], pts[1]);
                start = pts[0];
                end = pts[1];
            }
            else
            {
                List<Point> points = [];

                int max = -1;

                // Each segment is shortened by CornerRadius at every inner corner, towards its own
                // direction, which is ±1 from the coordinate difference. Zero-length segments get
                // 0. At fontSize 10 the radius is 8. Any segment whose X values differ is treated
                // as horizontal.
                for (int i = 0; i < pts.Length - 1; i++)
                {
                    Point local = pts[i];
                    Point next = pts[i + 1];

                    int dist;
                    if (local.X == next.X)
                    {
                        dist = Math.Abs(next.Y - local.Y);
                        int res2 = 0;
                        if (dist != 0)
                        {
                            res2 = (next.Y - local.Y) / dist;
                        }

                        if (i != 0)
                        {
                            local.Y += this.CornerRadius * res2;
                        }

                        if (i != pts.Length - 2)
                        {
                            next.Y -= this.CornerRadius * res2;
                        }
                    }
                    else
                    {
                        dist = Math.Abs(next.X - local.X);
                        int res2 = 0;
                        if (dist != 0)
                        {
                            res2 = (next.X - local.X) / dist;
                        }

                        if (i != 0)
                        {
                            local.X += this.CornerRadius * res2;
                        }

                        if (i != pts.Length - 2)
                        {
                            next.X -= this.CornerRadius * res2;
                        }
                    }

                    // The strictly longest segment wins, and the first one on ties, so the
                    // arrowhead goes on the longest shortened segment.
                    if (dist > max)
                    {
                        max = dist;
                        start = local;
                        end = next;
                    }

                    gfx.DrawLine(pen, local, next);
                    points.Add(local);
                    points.Add(next);
                }

                // Corner i joins the end of segment i - 1, at points[2i - 1], to the start of
                // segment i, at points[2i], with a Bezier whose two control points are both the
                // original corner.
                for (int i = 1; i < pts.Length - 1; i++)
                {
                    gfx.DrawBezier(pen, points[i * 2 - 1], pts[i], pts[i], points[i * 2]);
                }
            }

            // Midpoint of the chosen segment, which becomes the arrowhead's tip.
            middle = new Point(end.X + ((start.X - end.X) / 2), start.Y + ((end.Y - start.Y) / 2));

            // For the straight drop onto a branch box, the tip moves to 2 px before the end, so
            // the arrow touches the target instead of sitting mid-line.
            if (middleTop)
            {
                if (start.X == end.X)
                {
                    middle.Y = end.Y - 2;
                }
                else if (start.Y == end.Y)
                {
                    middle.X = end.X - 2;
                }
            }

            using (Brush br = new SolidBrush(this.ArrowFillColor))
            {
                Point[] res;

                // The tip points towards end. On a horizontal segment running left, the base lies
                // ArrowWidth to the right of the tip; on a vertical segment, the base lies
                // ArrowHeight back along the direction of travel.
                if (start.Y == end.Y)
                {
                    res =
                    [
                        middle, new Point(middle.X + ((end.X < start.X) ? this.ArrowWidth : -this.ArrowWidth), middle.Y + (this.ArrowHeight / 2)),
                        new Point(middle.X + ((end.X < start.X) ? this.ArrowWidth : -this.ArrowWidth), middle.Y - (this.ArrowHeight / 2))
                    ];
                }
                else
                {
                    res =
                    [
                        middle, new Point(middle.X - (this.ArrowWidth / 2), middle.Y + ((end.Y < start.Y) ? this.ArrowHeight : -this.ArrowHeight)),
                        new Point(middle.X + (this.ArrowWidth / 2), middle.Y + ((end.Y < start.Y) ? this.ArrowHeight : -this.ArrowHeight))
                    ];
                }

                gfx.FillPolygon(br, res);
                gfx.DrawPolygon(pen, res);
            }
        }

        /// <summary>
        /// Highlight frame: the rectangle is grown by extra on every side, filled at alpha
        /// ALPHA_NODE and outlined at full colour, 1 px wide.
        /// </summary>
        private void DrawBox(Graphics gfx, Rectangle r, int extra, Color c)
        {
            r.Inflate(extra, extra);

            using (Brush br = new SolidBrush(Color.FromArgb(ALPHA_NODE, c)))
            {
                gfx.FillRectangle(br, r);
            }

            using (Pen p = new Pen(c, 1))
            {
                gfx.DrawRectangle(p, r);
            }
        }

        /// <summary>
        /// Rounded rectangle built from four corner arcs of radius xd, going clockwise from the
        /// top-left. CloseFigure adds the straight edges between the arcs.
        /// </summary>
        private void DrawBox(Graphics gfx, Rectangle r, int xd, Brush c, Pen p)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                int dia = 2 * xd;

                Rectangle arc = new Rectangle(r.Location, new Size(dia, dia));
                path.AddArc(arc, 180, 90);
                arc.X = r.Right - dia;
                path.AddArc(arc, 270, 90);
                arc.Y = r.Bottom - dia;
                path.AddArc(arc, 0, 90);
                arc.X = r.Left;
                path.AddArc(arc, 90, 90);

                path.CloseFigure();
                gfx.FillPath(c, path);
                gfx.DrawPath(p, path);
            }
        }

        /// <summary>
        /// Draws a count badge: a rounded box of radius 3 filled and outlined in the same colour,
        /// with the number centred from its precomputed size sf.
        /// </summary>
        private void DrawCountBadge(Graphics gfx, int jc, Rectangle boxTotalCompletions, SizeF sf, Font fonttot)
        {
            float x, y;

            using (Brush backgroundBrush = new SolidBrush(this.TotalCompletionsBackgroundColor))
            {
                using (Pen p = new Pen(this.TotalCompletionsBackgroundColor, 1))
                {
                    this.DrawBox(gfx, boxTotalCompletions, 3, backgroundBrush, p);
                }
            }

            x = boxTotalCompletions.X + ((boxTotalCompletions.Width - sf.Width) / 2.0F);
            y = boxTotalCompletions.Y + ((boxTotalCompletions.Height - sf.Height) / 2.0F);

            gfx.DrawString(jc.ToString(), fonttot, this.TotalCompletionsLabelBrush, x, y);
        }

        /// <summary>
        /// True only when step is the same object as a step of this context's container, found in
        /// one of the parent runner's runs, and its InstanceId equals the active step id of the
        /// cached interactive run. Returns false when no interactive run exists.
        /// </summary>
        private bool IsActiveStep(StepBase step)
        {
            ExperimentRunner runner = this.Context.Container().Parent?.Runner;

            if (this.interactiveRun == null)
            {
                foreach (ExperimentRunner candidate in runner?.Model?.Runs ?? new List<ExperimentRunner>())
                {
                    if (candidate.IsInteractive)
                    {
                        this.interactiveRun = candidate;
                        break;
                    }
                }

                if (this.interactiveRun == null)
                {
                    return false;
                }
            }

            // Read on every call, so the active step follows the cached run even though the run
            // itself is never looked up again.
            int? activeStepId = this.interactiveRun.ActiveModel?.ActiveStepId;

            // A null runner or model gives an empty list, so the loop is skipped and the method
            // returns false.
            foreach (ExperimentRunner run in runner?.Model?.Runs ?? new List<ExperimentRunner>())
            {
                foreach (ProcessElement process in run.Facility.Experiments2)
                {
                    if (ReferenceEquals(process, this.Context.Container()))
                    {
                        foreach (StepBase candidate in process.Steps())
                        {
                            if (ReferenceEquals(candidate, step) && candidate.InstanceId == activeStepId)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A negative offset means content has been scrolled past the left edge.
        /// </summary>
        public bool HasLeftOverflow =>
            this.Actor.ViewOffsetX < 0;

        /// <summary>
        /// True when content extends beyond the visible right edge. With ContentWidth 600, Width
        /// 400 and offset -100: 600 - 500 = 100 &gt; 0.
        /// </summary>
        public bool HasRightOverflow =>
            (this.ContentWidth - (this.Actor.Width - this.Actor.ViewOffsetX)) > 0;

        public bool IsLeftArrowHovered
        {
            get
            {
                Point location = this.Actor.PointToClientControlMousePosition;
                return this.IsMouseInPreviousNext(location, this.LeftArrow());
            }
        }

        public bool IsRightArrowHovered
        {
            get
            {
                Point location = this.Actor.PointToClientControlMousePosition;
                return this.IsMouseInPreviousNext(location, this.RightArrow());
            }
        }

        /// <summary>
        /// Point-in-triangle test: the point lies inside when it is on the same side of all three
        /// edges, using the sign of each edge's cross product. A point exactly on an edge gives
        /// false for that edge, so it usually counts as outside.
        /// </summary>
        private bool IsMouseInPreviousNext(Point location, Point[] pts)
        {
            bool s1 = this.Sign(location, pts[0], pts[1]);
            bool s2 = this.Sign(location, pts[1], pts[2]);
            bool s3 = this.Sign(location, pts[2], pts[0]);

            return s1 == s2 && s2 == s3;
        }

        private bool Sign(Point pt1, Point pt2, Point pt3) =>
            ((pt1.Y - pt2.Y) * (pt3.X - pt2.X)) - ((pt1.X - pt2.X) * (pt3.Y - pt2.Y)) < 0;

        /// <summary>
        /// Steps the font by FontStep, capped at the scaled unit of 20. UpdateLayout must run
        /// afterwards, because the cached content height does not follow the change.
        /// </summary>
        internal void IncreaseFontSize()
        {
            this.fontSize = Math.Min(this.fontSize + this.FontStep, (int)(DefaultUnit(20) * Actor.ApplicationTextScale));
        }

        /// <summary>
        /// Steps the font down, with a floor of the scaled unit of 4. At scale 1 the size stays
        /// within 4 to 20 px.
        /// </summary>
        internal void DecreaseFontSize()
        {
            this.fontSize = Math.Max(this.fontSize - this.FontStep, (int)(DefaultUnit(4) * Actor.ApplicationTextScale));
        }

        /// <summary>
        /// Scales a base unit by the static text scale and truncates. At scale 1.25,
        /// DefaultUnit(10) is 12.
        /// </summary>
        private static int DefaultUnit(int unit) =>
            (int)(unit * GridRenderer.GetTextScale());

        private static float DefaultUnit(float unit) =>
            (float)(unit * GridRenderer.GetTextScale());

        internal int TitleFontSize =>
            DefaultUnit(10);

        internal int SmallMargin =>
            DefaultUnit(5);

        internal int Padding =>
            DefaultUnit(4);

        internal int LargePadding =>
            DefaultUnit(8);

        internal int TinySpacing =>
            DefaultUnit(2);

        internal int IconSize =>
            DefaultUnit(16);

        internal float Diagram =>
            DefaultUnit(0.8f);

        internal float MediumScale =>
            DefaultUnit(0.5f);

        /// <summary>
        /// Text height allowed inside a branch box: 30 - 0.9 × 8 = 22.8 at fontSize 10.
        /// </summary>
        internal float AvailableHeight =>
            this.TripleFontSize - (0.9f * this.BorderInset);

        /// <summary>
        /// Text width allowed inside a branch box: 70 - 0.5 × 8 = 66 at fontSize 10.
        /// </summary>
        internal float AvailableWidth =>
            this.NodeDiameter - (0.5f * this.NodePadding);

        /// <summary>
        /// Applies both the static text scale and the host's ApplicationTextScale, matching how the
        /// constructor scales fontSize.
        /// </summary>
        internal int FontStep =>
            (int)(DefaultUnit(2) * Actor.ApplicationTextScale);

        internal int DoubleFontSize =>
            this.fontSize * 2;

        internal int NodeDiameter =>
            this.fontSize * 7;

        internal int NodePadding =>
            (int)(this.fontSize * this.Diagram);

        internal int TripleFontSize =>
            this.fontSize * 3;

        /// <summary>
        /// Vertical inset used for row spacing and caption fitting: (int)(10 × 0.5) + 3 = 8 at
        /// fontSize 10.
        /// </summary>
        internal int BorderInset =>
            (int)(this.fontSize * this.MediumScale) + 3;

        /// <summary>
        /// Column pitch: the branch box, a handle on each side and padding on each side. At
        /// fontSize 10 this is 70 + 24 + 16 = 110.
        /// </summary>
        internal int NodeTotalWidth =>
            this.NodeDiameter + (2 * this.HandleSize) + (this.NodePadding * 2);

        /// <summary>
        /// Row pitch: the branch box height plus four insets. At fontSize 10 this is 30 + 32 = 62.
        /// </summary>
        internal int RowHeight =>
            this.TripleFontSize + (this.BorderInset * 4);

        /// <summary>
        /// Height the label rises above a branch box, which clears the label's font and the box
        /// outline: 10 + 2 + 3 = 15.
        /// </summary>
        internal int LabelOffsetY =>
            (int)(this.fontSize + this.penWidth + 3f);

        /// <summary>
        /// Label width: the box, both outlines and a quarter column, 70 + 4 + 27 = 101 at fontSize
        /// 10.
        /// </summary>
        internal float LabelWidth =>
            this.NodeDiameter + (2f * this.penWidth) + (this.NodeTotalWidth / 4);

        internal int HandleSize =>
            DefaultUnit(12);

        internal int HandleHeight =>
            DefaultUnit(12);

        internal int BaseFontSize =>
            this.fontSize;

        /// <summary>
        /// (24 + 16) × 1.5 = 60 at fontSize 10 and scale 1.
        /// </summary>
        internal int BadgeWidth =>
            (int)(((2 * this.HandleSize) + (this.NodePadding * 2)) * 1.5);

        internal int HeaderHeight =>
            this.TitleFontSize * 2;

        /// <summary>
        /// Height limit the measuring pass gives the header description, 200 at scale 1.
        /// </summary>
        internal int MaxLabelHeight =>
            this.TitleFontSize * 20;

        internal int LabelFontSize =>
            this.TitleFontSize;

        /// <summary>
        /// Height of each label row under the header, 20 at scale 1. ContentTop and DrawContentArea
        /// both step by this value.
        /// </summary>
        internal int RowSpacing =>
            this.LabelFontSize * 2;

        /// <summary>
        /// Lightens the host's parent colour by raising its luminance by half through HslColor.
        /// Without a parent colour it is white.
        /// </summary>
        private Color BackgroundColor
        {
            get
            {
                if (this.Actor.ParentBackgroundColor.HasValue)
                {
                    HslColor hsl = new HslColor(this.Actor.ParentBackgroundColor.Value);
                    hsl.Luminance = hsl.Luminance * 1.5;
                    return (Color)hsl;
                }
                else
                {
                    return Color.White;
                }
            }
        }

        /// <summary>
        /// The disabled background is the parent colour itself, so a busy view looks darker than
        /// the lightened normal background.
        /// </summary>
        private Color DisabledBackgroundColor =>
            this.Actor.ParentBackgroundColor ?? Color.LightGray;

        private Brush TitleBrush =>
            Brushes.CornflowerBlue;

        private Brush DescriptionBrush =>
            Brushes.Gray;

        private Brush RowLabelBrush =>
            Brushes.Black;

        private Brush TotalCompletionsLabelBrush =>
            Brushes.White;

        private Color HatchColor =>
            Color.FromArgb(128, Color.LightBlue);

        private Color DisabledHatchColor =>
            Color.LightBlue;

        private Color TotalCompletionsBackgroundColor =>
            Color.FromArgb(86, 173, 137);

        private int RowIconMargin =>
            this.TinySpacing;

        private Color CellFillColor =>
            Color.LightGray;

        private Color CellBorderColor =>
            Color.Black;

        private Brush CellTextBrush =>
            Brushes.Black;

        private Brush LinkLabelBrush =>
            Brushes.Gray;

        private Brush BeginNodeBackgroundBrush =>
            Brushes.Honeydew;

        private Color BeginNodeHighlightColor =>
            Color.ForestGreen;

        private Brush EndNodeBackgroundBrush =>
            Brushes.Salmon;

        private Color EndNodeHighlightColor =>
            Color.Red;

        private Brush NormalNodeBackgroundBrush =>
            Brushes.PaleGoldenrod;

        private Color NormalNodeHighlightColor =>
            Color.Goldenrod;

        private Color ActiveHighlightColor =>
            Color.LightGreen;

        private Color SelectedHighlightColor =>
            Color.Blue;

        /// <summary>
        /// The extra 10 px keeps the active frame outside the selection frame when both are drawn.
        /// </summary>
        private int ActiveHighlightInflate =>
            DefaultUnit(4) + 10;

        private int SelectedHighlightInflate =>
            DefaultUnit(4);

        private float LinkPenWidth =>
            DefaultUnit(2f);

        /// <summary>
        /// Truncated to a whole pixel before conversion to float: 4 at fontSize 10.
        /// </summary>
        public float SmallScaleFactor =>
            (int)(this.fontSize * 0.4f);

        public float ThinScaleFactor =>
            (int)(this.fontSize * 0.4f);

        /// <summary>
        /// Distance each segment is cut back at a corner before the Bezier rounds it: 8 at fontSize
        /// 10.
        /// </summary>
        private int CornerRadius =>
            (int)(this.fontSize * 0.8f);

        private Color LinkColor =>
            Color.Black;

        /// <summary>
        /// Much thicker than LinkPenWidth, so a translucent route shows as a broad band over the
        /// thin black link beneath it.
        /// </summary>
        private float RoutePenWidth =>
            DefaultUnit(8f);

        private Color RouteColor =>
            Color.FromArgb(128, Color.Goldenrod);

        private Color RouteHighlightColor =>
            Color.FromArgb(128, Color.Blue);

        private Color ArrowFillColor =>
            Color.Black;

        private int ArrowWidth =>
            DefaultUnit(4);

        private int ArrowHeight =>
            DefaultUnit(4);

        private int ScrollArrowInset =>
            DefaultUnit(5);

        /// <summary>
        /// Share of RowHeight used for both the width and the half-height of each scroll arrow.
        /// </summary>
        private float ScrollArrowRatio =>
            DefaultUnit(0.4f);

        /// <summary>
        /// (int)(62 × 0.4) = 24 at fontSize 10 and scale 1.
        /// </summary>
        private int ScrollArrowWidth =>
            (int)(this.RowHeight * this.ScrollArrowRatio);

        private int ScrollArrowHalfHeight =>
            (int)(this.RowHeight * this.ScrollArrowRatio);

        private Color ScrollArrowColor =>
            Color.Gray;

        private Color ScrollArrowDragColor =>
            Color.LimeGreen;
    }
}
