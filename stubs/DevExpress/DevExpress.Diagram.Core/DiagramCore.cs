// Stand-in for DevExpress Diagram.Core: the diagram's value types and enums (sides, paddings, drag and selection
// modes, connector kinds, theme ids, stencils, connection points) and the resizing record.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using DevExpress.Utils;

namespace DevExpress.Diagram.Core
{
    [Flags]
    public enum Sides { None = 0, Left = 1, Top = 2, Right = 4, Bottom = 8, All = 15 }

    public enum ContainerDragMode { ByAnyPoint, ByHeader }

    public enum SelectionMode { None, Single, Multiple, Extended }

    public enum CanvasSizeMode { None, AutoSize, Fill }

    public enum ConnectorType { Straight, Curved, RightAngle, OrgChart }

    public enum StretchMode { Stretch, Uniform, UniformToFill, None }

    public enum DiagramThemeColorId { Black, White, Dark_1, Light_1, Dark_2, Light_2, Accent1, Accent2, Accent3, Accent4, Accent5, Accent6 }

    public enum DiagramShapeStyleId { Default, Subtle1, Subtle2, Subtle3, Subtle4, Subtle5, Subtle6, Variant1, Variant2, Variant3, Variant4 }

    public struct ThicknessInfo
    {
        public ThicknessInfo(double uniform) : this(uniform, uniform, uniform, uniform) { }

        public ThicknessInfo(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class StencilCollection : List<string>
    {
        public StencilCollection() { }

        public StencilCollection(IEnumerable<string> stencils) : base(stencils) { }
    }

    public class PointCollection : List<PointFloat>
    {
        public PointCollection() { }

        public PointCollection(IEnumerable<PointFloat> points) : base(points) { }
    }

    /// <summary>A shape kind a diagram item draws (its name; every kind is drawn as a rectangle here).</summary>
    public class ShapeDescription
    {
        public ShapeDescription(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public override string ToString() => Id;
    }

    public static class BasicShapes
    {
        public static ShapeDescription Rectangle { get; } = new ShapeDescription("Rectangle");
        public static ShapeDescription RoundedRectangle { get; } = new ShapeDescription("RoundedRectangle");
        public static ShapeDescription Ellipse { get; } = new ShapeDescription("Ellipse");
    }

    public static class StandardContainers
    {
        public static ShapeDescription Classic { get; } = new ShapeDescription("Classic");
        public static ShapeDescription Alternating { get; } = new ShapeDescription("Alternating");
    }

    public class ResizingItem
    {
        public ResizingItem(object item, SizeF oldSize, SizeF newSize)
        {
            Item = item;
            OldSize = oldSize;
            NewSize = newSize;
        }

        public object Item { get; }
        public SizeF OldSize { get; }
        public SizeF NewSize { get; set; }
    }

    public interface IKeySelector
    {
        object GetKey(object source);
    }

    /// <summary>A tool of the diagram's pointer (pointer or pan).</summary>
    public class DiagramTool
    {
        internal DiagramTool(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
