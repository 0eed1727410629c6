using Dorvetec.DorvetecEnums;

namespace AgentModel
{
    class PolylineView: global::App.Drawing.DrawingViewBase
    {
        private global::App.Adapters.PolylineDisplayManager DisplayManager => (global::App.Adapters.PolylineDisplayManager)base.GetProject();

        public PolylineView(global::App.Adapters.PolylineDisplayManager DM) : base(DM)
        {
        }

        /// <summary>
        /// Starts an interactive drawing of a new polygon on this view's manager.
        /// </summary>
        public void MoveAllObjectsToLayer()
        {
            this.StartDrawing(new global::Commands.PolygonFactory(this.DisplayManager));
        }

        /// <summary>
        /// Edits the decorator's content: a new polygon is drawn on this view (the edit content command).
        /// </summary>
        public void Edit() => this.MoveAllObjectsToLayer();

        /// <summary>
        /// The view is always fixed.
        /// </summary>
        protected override bool ViewIsFixed => true;
    }
}
