using App.Containers;
using App.Support2;

namespace App.Views2
{
    /// <summary>
    /// Represents the project item that is the project file itself.
    /// </summary>
    internal class OverviewView : ItemViewBase
    {
        /// <summary>
        /// The constructor for the IItemDescriptor for the project file.
        /// </summary>
        public OverviewView()
            : base(null)
        {
        }

        /// <summary>
        /// The format string for presenting the view title to the user.
        /// </summary>
        protected override string ViewTitleFormat
        {
            get { return LocalizedStrings.jx(); }
        }

        /// <summary>
        /// The description of the view.
        /// </summary>
        protected override string ViewDescription
        {
            // The root item has no description text.
            get { return null; }
        }

        /// <summary>
        /// The unique number of this project item.
        /// </summary>
        public override int ViewType
        {
            get { return 1; }
        }
    }
}
