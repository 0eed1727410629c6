#pragma warning disable 0168
#pragma warning disable 1573
#pragma warning disable 1591
namespace Displays
{
    using System.Drawing;
    using App.Model2;
    using Dorvetec.Containers;

    /// <summary>
    /// Adds the alternate and second alternate exit states. Members declared with new hide the base
    /// members only for calls made through a BranchCell-typed reference; calls through CellModel
    /// still reach the base versions.
    /// </summary>
    internal class BranchCell : CellModel
    {
        private bool isSelected;
        private bool isHovered;
        private bool isLocked;
        private bool isVisible;
        private Color fillColor;
        private string label;

        /// <summary>
        /// The state of the alternate exit.
        /// </summary>
        private readonly CellModel.ExitState alternateExit;

        /// <summary>
        /// The state of the second alternate exit.
        /// </summary>
        private readonly CellModel.ExitState secondAlternateExit;

        public BranchCell(ConnectorGrid parent) : base(parent)
        {
            // Both exits take this cell as their parent, so their ComputeStatus reads this cell's
            // layout.
            this.alternateExit = new CellModel.ExitState(this, StepExitType.Alternate);
            this.secondAlternateExit = new CellModel.ExitState(this, StepExitType.SecondAlternate);
        }

        public new bool GetLabel()
        {
            return this.isSelected;
        }

        public void SetIsSelected(bool value)
        {
            this.isSelected = value;
        }

        public new bool GetTooltip()
        {
            return this.isHovered;
        }

        public void SetIsHovered(bool value)
        {
            this.isHovered = value;
        }

        public new bool GetLayoutOffset()
        {
            return this.isLocked;
        }

        public void SetIsLocked(bool value)
        {
            this.isLocked = value;
        }

        /// <summary>
        /// ExitState holds its parent as CellModel, so its status checks still call the base
        /// HasLayoutSpan, not this isVisible flag.
        /// </summary>
        public new bool HasLayoutSpan()
        {
            return this.isVisible;
        }

        public void SetIsVisible(bool value)
        {
            this.isVisible = value;
        }

        public new Color GetMainExit()
        {
            return this.fillColor;
        }

        public void SetFillColor(Color value)
        {
            this.fillColor = value;
        }

        public new string GetLayout()
        {
            return this.label;
        }

        /// <summary>
        /// Writes this class's own label field, which GetLayout returns. The base label read
        /// through CellModel.GetLabel stays unchanged.
        /// </summary>
        public new void SetLabel(string value)
        {
            this.label = value;
        }

        /// <summary>
        /// Through a BranchCell reference, GetRole returns the alternate exit state instead of the
        /// role.
        /// </summary>
        public new CellModel.ExitState GetRole()
        {
            return this.alternateExit;
        }

        public CellModel.ExitState GetSecondAlternateExit()
        {
            return this.secondAlternateExit;
        }

        /// <summary>
        /// The selected flag that SetIsSelected writes, or the cell's step being selected.
        /// </summary>
        public new bool IsSelected => this.isSelected || base.IsSelected;

        /// <summary>
        /// Through a BranchCell reference, D and d are the alternate and second alternate exit
        /// states, the exits drawn before and after the cell.
        /// </summary>
        public new CellModel.ExitState D() => this.alternateExit;

        public CellModel.ExitState d() => this.secondAlternateExit;

        public CellModel.ExitState BeforeLink => this.alternateExit;

        public CellModel.ExitState AfterLink => this.secondAlternateExit;

        /// <summary>
        /// True when the cell's step has a breakpoint.
        /// </summary>
        public bool HasBreakpoint { get; set; }

        // The setters under the names the process grid calls them by.
        public void a(bool hasBreakpoint) => this.HasBreakpoint = hasBreakpoint;

        public void B(bool isDefinition) => this.IsDefinition = isDefinition;

        public void b(bool isMultiple) => this.IsMultiple = isMultiple;

        public void A(bool isPreview) => this.IsPreview = isPreview;

        public void A(Color fillColor) => this.FillColor = fillColor;

        public void A(string label) => this.SetLabel(label);

        /// <summary>
        /// The fill color that SetFillColor writes; Color.Empty leaves the renderer's default fill.
        /// </summary>
        public Color FillColor
        {
            get { return this.fillColor; }
            set { this.fillColor = value; }
        }

        /// <summary>
        /// This class's own label, the one that SetLabel writes and GetLayout returns.
        /// </summary>
        public string Label => this.label;

        /// <summary>
        /// The number of links that lead into this cell's step, which the grid shows as a badge;
        /// the base's count, hidden here by the flag of the same name.
        /// </summary>
        public int Count => base.GetLayoutOffset();

        /// <summary>
        /// True for the cell drawn under the mouse before a definition is placed.
        /// </summary>
        public bool IsPreview { get; set; }

        public string Caption { get; set; }

        public bool IsDefinition { get; set; }

        public bool IsMultiple { get; set; }

    }
}
