/*
 * Undoable actions that add and remove repeat parts in a path decorator's list. The add action
 * creates its part once, when the command is built, so each Do re-adds and each Undo removes that
 * same instance. The remove action holds the part it was given and runs the two steps the other
 * way round. Only the add action disposes its part.
 */
using Commands;
using Displays;
using System;

namespace App.ResourceLogs
{
    partial class DrawingDecoratorsView
    {
        private class AddRepeatPartCommand : IUndoableAction, IDisposable
        {
            private PathDecorator.RepeatPartList collection;
            private PathDecorator.RepeatPart part;

            public AddRepeatPartCommand(PathDecorator.RepeatPartList collection, ProjectController manager)
            {
                this.collection = collection;
                // The part is created here rather than in Do, so a redo after an undo puts back
                // the very same object.
                this.part = new PathDecorator.RepeatPart(manager.GetServices());
            }

            public void Do()
            {
                collection.Add(part);
            }

            public void Undo()
            {
                collection.Remove(part);
            }

            public override string ToString()
            {
                return "Add repeat part";
            }

            public void Dispose()
            {
                // The field is cleared after the first call, so calling Dispose twice disposes the
                // part once.
                if (part != null)
                {
                    part.Dispose();
                    part = null;
                }
            }
        }

        private class RemoveRepeatPartCommand : IUndoableAction
        {
            private PathDecorator.RepeatPartList collection;
            private PathDecorator.RepeatPart part;

            public RemoveRepeatPartCommand(PathDecorator.RepeatPartList collection, PathDecorator.RepeatPart part)
            {
                this.collection = collection;
                // The part is not owned here; it stays in the caller's hands and is never disposed
                // by this command.
                this.part = part;
            }

            public void Do()
            {
                collection.Remove(part);
            }

            public void Undo()
            {
                collection.Add(part);
            }

            public override string ToString()
            {
                return "Remove repeat part";
            }
        }
    }
}
