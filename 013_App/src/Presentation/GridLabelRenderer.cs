/*
 * Lays out rows of values as a grid of text labels on a background rectangle inside one display
 * group. Render sizes cells from the given width and length. It splits the width among columns in
 * proportion to the length of each header text, and reuses, adds or destroys labels so there is
 * one label per cell. Row 0 is drawn in header colors with its text split at camel-case
 * boundaries. Direction and position are kept in fields and reapplied on each Render; ClearLabels
 * removes the labels and the group.
 */
namespace Presentation
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using AgentPopulations;
    using App.Expressions;
    using App.ModelHelper;
    using App.ResourceLocations;
    using Displays;
    using Engine;
    using AldaLix;

    /// <summary>
    /// Draws a grid of value labels over a background rectangle.
    /// </summary>
    class GridLabelRenderer
    {
        readonly IDisplayTransform group;
        readonly ILineConfig background;
        /// <summary>
        /// Labels are reused across renders in column-major order: every row of column 0 first,
        /// then column 1, and so on.
        /// </summary>
        readonly List<IDisplayText> labels = new List<IDisplayText>();
        /// <summary>
        /// Identity and zero until SetDirection2 or SetPosition set them.
        /// </summary>
        Quaternion direction = Quaternion.IDENTITY;
        Vector3 position = Vector3.ZERO;

        public GridLabelRenderer(IPositionedObject statusObject, IModelScene scene)
        {
            group = scene.CreateGroup();
            group.Object = statusObject;
            background = scene.CreateRectangle();
            background.Object = statusObject;
            group.Add(background);
        }

        public IDisplayTransform Group => group;

        public IEnumerable<IDrawingElement> Labels2 => labels;

        public void Render(List<ExpressionValue[]> values, double width, double length, IModelScene scene, IPositionedObject statusObject, Color borderColor, Color backColor, Color textColor, Color headerBackColor, Color headerTextColor)
        {
            // The column count comes from row 0, so every row is indexed up to that length.
            int columnCount = values.Count > 0 ? values[0].Length : 0;
            int rowCount = values.Count;
            // Spacing is 5% of the smaller of the average column width and the average row length;
            // width 10 over 4 columns and length 6 over 3 rows gives min(0.125, 0.1) = 0.1.
            double spacing = Math.Min(width / columnCount * 0.05, length / rowCount * 0.05);
            // Continuing that example, cellWidth = (10 - 0.4) / 4 = 2.4 and cellLength = (6 - 0.3)
            // / 3 = 1.9.
            double cellWidth = (width - spacing * columnCount) / columnCount;
            double cellLength = (length - spacing * rowCount) / rowCount;
            string headerText = string.Empty;
            for (int column = 0; column < columnCount; column++)
                headerText += values[0][column].ToString();
            // Row height is capped at twice the width per header character; with 20 header
            // characters this is 9.6 / 20 * 2 = 0.96, so rowLength = min(1.9, 0.96) = 0.96, and
            // the rows may not fill the length.
            double textLength = (width - columnCount * spacing) / headerText.Length * 2.0;
            double rowLength = Math.Min(cellLength, textLength);
            double[] columnEnds = new double[columnCount];
            for (int column = 0; column < columnCount; column++)
            {
                // A column's share of columnCount * cellWidth equals its header's share of
                // characters; a 5-character header out of 20 gets 0.25 * 9.6 = 2.4. columnEnds
                // holds running totals that exclude spacing.
                double columnWidth = (double)(values[0][column].ToString() ?? string.Empty).Length / headerText.Length * columnCount * cellWidth;
                if (column == 0)
                    columnEnds[column] = columnWidth;
                else
                    columnEnds[column] = columnEnds[column - 1] + columnWidth;
            }
            // Applying the stored direction and position again keeps the group placed however
            // Render and the setters are ordered.
            group.SetDirection(direction);
            group.MoveTo(position);
            background.SetParameters(width, length, (uint)borderColor.ToArgb(), 0.0, spacing, EvlaRex.LineStyle.Solid, (uint)borderColor.ToArgb(), 0.0, false);
            // The background is lowered slightly below the labels so the labels draw over it.
            background.MoveTo(new Vector3(0.0, -0.001, 0.0));
            int labelIndex = 0;
            for (int column = 0; column < columnCount; column++)
            {
                double columnWidth = columnEnds[0];
                if (column > 0)
                    columnWidth = columnEnds[column] - columnEnds[column - 1];
                // Column 0 is centered half its width plus half a spacing from the left edge.
                // Later columns add one spacing per earlier column to the running end.
                double x = spacing / 2.0 + columnEnds[0] / 2.0 - width / 2.0;
                if (column > 0)
                    x = columnEnds[column - 1] + column * spacing + spacing / 2.0 + (columnEnds[column] - columnEnds[column - 1]) / 2.0 - width / 2.0;
                for (int row = 0; row < rowCount; row++)
                {
                    // Rows are stacked from the -length/2 edge at a pitch of rowLength + spacing.
                    double z = spacing / 2.0 + rowLength / 2.0 + row * (rowLength + spacing) - length / 2.0;
                    string text = values[row][column].ToString();
                    if (row == 0 && text != null)
                        text = CsvEscaping.SplitCamelCaseString(text);
                    // New labels are created only when this render needs more cells than earlier
                    // renders did.
                    while (labels.Count - 1 < labelIndex)
                    {
                        IDisplayText newLabel = scene.CreateStatusLabel();
                        newLabel.Object = statusObject;
                        labels.Add(newLabel);
                        group.Add(newLabel);
                    }
                    Color fillColor = backColor;
                    Color foreColor = textColor;
                    if (row == 0)
                    {
                        fillColor = headerBackColor;
                        foreColor = headerTextColor;
                    }
                    IDisplayText label = labels[labelIndex];
                    label.MoveTo(new Vector3(x, 0.0, z));
                    label.SetParameters(columnWidth, rowLength, 0.0, (uint)fillColor.ToArgb(), (uint)foreColor.ToArgb(), 0.0);
                    label.Text = text;
                    labelIndex++;
                }
            }
            // Surplus labels from a larger earlier grid are destroyed from the end of the list.
            while (labels.Count > labelIndex)
            {
                IDisplayText last = labels[labels.Count - 1];
                labels.RemoveAt(labels.Count - 1);
                DestroyItem(group, last);
            }
        }

        public void SetDirection2(Quaternion value)
        {
            direction = value;
            group?.SetDirection(value);
        }

        public void SetPosition(Vector3 value)
        {
            position = value;
            group?.MoveTo(value);
        }

        /// <summary>
        /// Labels are destroyed through this group, and then the group is destroyed through
        /// parentGroup.
        /// </summary>
        public void ClearLabels(IDisplayTransform parentGroup)
        {
            foreach (IDisplayText label in labels)
                DestroyItem(group, label);
            labels.Clear();
            DestroyItem(parentGroup, group);
        }

        /// <summary>
        /// With a parent, the item is removed through the parent's DestroyChild; without one, it
        /// destroys itself.
        /// </summary>
        void DestroyItem(IDisplayTransform parentGroup, IDrawingElement item)
        {
            if (parentGroup != null)
            {
                parentGroup.DestroyChild(item);
                return;
            }
            item.Destroy();
        }
    }
}
