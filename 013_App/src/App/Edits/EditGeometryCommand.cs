/*
 * Changes a rectangle graphic's pen definition, rotation and scale together as one undoable step.
 */
using AgentPopulations;
using App.Drawing;
using Commands;

namespace App.Edits
{
    internal class EditGeometryCommand : IUndoableAction
    {
        private readonly RectangleGraphic graphic;
        private readonly PenStyle newDefinition;

        private readonly double newRotation;

        private readonly double newScale;

        private readonly PenStyle oldDefinition;

        private readonly double oldRotation;

        private readonly double oldScale;

        public EditGeometryCommand(RectangleGraphic graphic, PenStyle newDefinition, double newRotation, double newScale)
        {
            this.graphic = graphic;
            this.newDefinition = newDefinition;
            this.newRotation = newRotation;
            this.newScale = newScale;
            // The old values are read in the constructor, so the command must be built before the
            // graphic changes. If it were built afterwards, Undo would reapply the new values.
            this.oldDefinition = this.graphic.GetDefinition();
            this.oldRotation = this.graphic.Rotation;
            this.oldScale = this.graphic.GetScale();
        }

        public void Do()
        {
            // Do and Undo set the three properties in the same order: definition, rotation, scale.
            this.graphic.SetDefinition(this.newDefinition);
            this.graphic.Rotation = this.newRotation;
            this.graphic.SetScale(this.newScale);
        }

        public void Undo()
        {
            this.graphic.SetDefinition(this.oldDefinition);
            this.graphic.Rotation = this.oldRotation;
            this.graphic.SetScale(this.oldScale);
        }

        public override string ToString()
        {
            return "Edit geometry data";
        }
    }
}
