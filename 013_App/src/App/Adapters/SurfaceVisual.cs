/*
 * Draws a status table in the scene as grids of value labels: one grid on top and, when the table
 * has positive height, four more on its sides. The constructor builds the top renderer and runs
 * one update at once. Each later UpdateGraphics call picks the run spaces that supply cell values,
 * rebuilds every grid from the same value rows, and places each grid around the table's center
 * with the table's rotation. Side renderers are created on the first update with height and
 * destroyed when the height is zero, so TopLevelDisplays lists only groups that exist.
 * NullErrorReporter discards every reported error and offers no expression evaluator.
 */
namespace App.Adapters
{
    using System.Collections.Generic;
    using AgentModel;
    using AgentPopulations;
    using App.Bindings;
    using App.Elements;
    using App.Facility;
    using App.Gauges;
    using App.Model2;
    using App.ModelHelper;
    using Displays;
    using Engine;
    using Presentation;
    using AldaLix;
    using WorkDays;
    using IRunSpaceContext = AutoCompleteProviders.IRunSpaceContext;

    /// <summary>
    /// Animates a status table as a grid of labels on its top and, when it has a height, on its four sides.
    /// </summary>
    class SurfaceVisual : IDisplayInstance
    {
        /// <summary>
        /// Fixed orientations combined in UpdateGraphics: Upright stands a flat grid on edge, and
        /// the half, quarter and negative quarter turns use the same first-angle axis as the table
        /// rotation, so they face the back, left and right sides.
        /// </summary>
        static readonly Quaternion Upright = Quaternion.FromAngles(0.0, 90.0, 0.0);
        static readonly Quaternion HalfTurn = Quaternion.FromRadians(System.Math.PI, 0.0, 0.0);
        static readonly Quaternion QuarterTurn = Quaternion.FromRadians(System.Math.PI / 2.0, 0.0, 0.0);
        static readonly Quaternion NegativeQuarterTurn = Quaternion.FromRadians(-System.Math.PI / 2.0, 0.0, 0.0);

        readonly StatusTableObject table;
        /// <summary>
        /// The top renderer lives as long as this object; the four side renderers stay null while
        /// the table has no height.
        /// </summary>
        readonly GridLabelRenderer topRenderer;
        GridLabelRenderer frontRenderer;
        GridLabelRenderer backRenderer;
        GridLabelRenderer leftRenderer;
        GridLabelRenderer rightRenderer;

        public SurfaceVisual(StatusTableObject table, IModelScene scene, ChangeKind context, Vector3 offset)
        {
            this.table = table;
            Offset = offset;
            topRenderer = new GridLabelRenderer(table, scene);
            // The first update uses unit scale and null run space, parent group and placement, so
            // the values come from BuildTableValues with null run spaces.
            UpdateGraphics(DisplayGroupKind.Static, scene, context, Vector3.UNIT_SCALE, null, null, null);
        }

        public void UpdateGraphics(DisplayGroupKind kind, IModelScene host, ChangeKind context, Vector3 scale, IDisplayTransform parentGroup, ObjectRunSpace runSpace, PlacementContext placement)
        {
            // tableRunSpace is the second run space passed to BuildTableValues; it starts as the
            // caller's run space and may be replaced by either block below.
            ObjectRunSpace tableRunSpace = runSpace;
            if (tableRunSpace != null && table.AttachedObject2 != null && table.Table != null)
            {
                // When the table's library and the table's parent have the same inheritance, the
                // attached element's run space is used.
                if (table.ParentLibrary?.CompareInheritance(table.Table.Parent) == FacilityModel.FacilityRelation.Same)
                    tableRunSpace = ((Element)table.AttachedObject2).GetRunSpace(tableRunSpace) as ObjectRunSpace;
            }
            // runSpace is narrowed to the attached element's run space only after the block above,
            // which still read the caller's value.
            if (runSpace != null && table.AttachedObject2 != null)
                runSpace = ((Element)table.AttachedObject2).GetRunSpace(runSpace) as ObjectRunSpace;
            if (runSpace != null && table.Table != null)
            {
                // When the narrowed run space's definition parent matches the table's parent,
                // values come from one level up. That is the agent parent's object run space if
                // runSpace is an agent with one, or else runSpace's own parent. This overrides the
                // choice made above.
                if (runSpace.Definition.Parent?.CompareInheritance(table.Table.Parent) == FacilityModel.FacilityRelation.Same)
                {
                    ObjectRunSpace agentParent = (runSpace as Agent2)?.AgentParent?.ParentObjectRunSpace2;
                    if (agentParent != null)
                        tableRunSpace = agentParent;
                    else if (runSpace.ParentObjectRunSpace2 != null)
                        tableRunSpace = runSpace.ParentObjectRunSpace2;
                }
            }
            // Row 0 of these values is drawn as the header row by every renderer.
            List<ExpressionValue[]> values = table.BuildTableValues(runSpace, tableRunSpace);
            Vector3 location = Offset + LocationExtensions.GetAttachmentOffset(table, runSpace);
            // Sizes and center are divided by the scale, so a grid scaled by its parent lands at
            // the table's own size; for example, a width of 4 under scale.x 2 is rendered as 2.
            Vector3 center = (table.GetCenter() + location) / scale;
            double width = table.GetWidth() / scale.x;
            double length = table.GetLength() / scale.z;
            double height = table.GetHeight() / scale.y;
            // The top grid spans width by length, and all five faces share the table's colors.
            topRenderer.Render(values, width, length, host, table, table.GetBorderColor(), table.GetBackColor(), table.GetTextColor(), table.GetHeaderBackColor(), table.GetHeaderTextColor());
            // One rotation is built from the table's rotation and composed with every face's own
            // orientation below.
            Quaternion rotation = Quaternion.FromRadians(-table.Rotation, 0.0, 0.0);
            topRenderer.SetDirection2(rotation);
            // A positive height adds the four walls; at zero or below, only the top is drawn, flat
            // at the center.
            if (height > 0.0)
            {
                // The top moves up by the full height, so it sits level with the upper edges of
                // the side grids.
                topRenderer.SetPosition(center + new Vector3(0.0, height, 0.0));
                if (frontRenderer == null)
                    frontRenderer = new GridLabelRenderer(table, host);
                frontRenderer.Render(values, width, height, host, table, table.GetBorderColor(), table.GetBackColor(), table.GetTextColor(), table.GetHeaderBackColor(), table.GetHeaderTextColor());
                frontRenderer.SetDirection2(rotation * Upright);
                // Each wall sits at half height and half the footprint out from the center, with
                // its offset rotated with the table; for example, length 6 and height 2 put the
                // front at (0, 1, 3) before rotation.
                frontRenderer.SetPosition(center + rotation * new Vector3(0.0, height / 2.0, length / 2.0));
                if (backRenderer == null)
                    backRenderer = new GridLabelRenderer(table, host);
                backRenderer.Render(values, width, height, host, table, table.GetBorderColor(), table.GetBackColor(), table.GetTextColor(), table.GetHeaderBackColor(), table.GetHeaderTextColor());
                backRenderer.SetDirection2(rotation * HalfTurn * Upright);
                backRenderer.SetPosition(center + rotation * new Vector3(0.0, height / 2.0, -length / 2.0));
                if (leftRenderer == null)
                    leftRenderer = new GridLabelRenderer(table, host);
                // The left and right walls span length by height, while the front and back span
                // width by height.
                leftRenderer.Render(values, length, height, host, table, table.GetBorderColor(), table.GetBackColor(), table.GetTextColor(), table.GetHeaderBackColor(), table.GetHeaderTextColor());
                leftRenderer.SetDirection2(rotation * QuarterTurn * Upright);
                leftRenderer.SetPosition(center + rotation * new Vector3(-width / 2.0, height / 2.0, 0.0));
                if (rightRenderer == null)
                    rightRenderer = new GridLabelRenderer(table, host);
                rightRenderer.Render(values, length, height, host, table, table.GetBorderColor(), table.GetBackColor(), table.GetTextColor(), table.GetHeaderBackColor(), table.GetHeaderTextColor());
                rightRenderer.SetDirection2(rotation * NegativeQuarterTurn * Upright);
                rightRenderer.SetPosition(center + rotation * new Vector3(width / 2.0, height / 2.0, 0.0));
                // Returning here skips the teardown below, so the side renderers are kept for the
                // next update.
                return;
            }
            // Without height, any side grids are cleared through parentGroup and set to null, so a
            // later update with height builds new ones.
            topRenderer.SetPosition(center);
            frontRenderer?.ClearLabels(parentGroup);
            frontRenderer = null;
            backRenderer?.ClearLabels(parentGroup);
            backRenderer = null;
            leftRenderer?.ClearLabels(parentGroup);
            leftRenderer = null;
            rightRenderer?.ClearLabels(parentGroup);
            rightRenderer = null;
        }

        /// <summary>
        /// Labels and groups are destroyed, but the renderer fields are left set.
        /// </summary>
        public void DestroyGraphics(IDisplayTransform parentGroup)
        {
            topRenderer.ClearLabels(parentGroup);
            frontRenderer?.ClearLabels(parentGroup);
            backRenderer?.ClearLabels(parentGroup);
            leftRenderer?.ClearLabels(parentGroup);
            rightRenderer?.ClearLabels(parentGroup);
        }

        public IEnumerable<IDrawingElement> TopLevelDisplays
        {
            get
            {
                yield return topRenderer.Group;
                // The current table height is checked here, not the height of the last update, and
                // null renderers are skipped.
                if (table.GetHeight() > 0.0)
                {
                    if (frontRenderer != null)
                        yield return frontRenderer.Group;
                    if (backRenderer != null)
                        yield return backRenderer.Group;
                    if (leftRenderer != null)
                        yield return leftRenderer.Group;
                    if (rightRenderer != null)
                        yield return rightRenderer.Group;
                }
            }
        }

        public Vector3 Offset { get; set; }

        public IEnumerable<IDisplayInstance> ChildDisplays => null;

        public IDisplayContainer Source { get { return table; } }

        public IEnumerable<IMaterial> AppliedMaterials => null;
    }
    /// <summary>
    /// Rule reporter that ignores every error and returns no evaluator.
    /// </summary>
    class NullErrorReporter : IRuleReporter
    {
        public void ReportError(string message, IRunSpaceContext context, ObjectRunSpace runSpace, ElementRunSpace elementRunSpace)
        {
        }
        public IExpressionEvaluator ExpressionEvaluator => null;
    }
}
