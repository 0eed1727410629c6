/*
 * Editor for a decorator's content that refuses anything referring back to the decorator being
 * edited. Both overrides reject an item that references the owning view's decorator, and otherwise
 * leave the decision to the base editor's rules.
 */
using AgentModel;
using App.Adapters;
using Displays;

namespace App.ResourceLogs
{
    partial class DrawingDecoratorsView
    {
        private class DecoratorPlacementRule : SymbolEditor
        {
            private DrawingDecoratorsView view;

            public DecoratorPlacementRule(GraphicsContainer container, DrawingDecoratorsView parent) : base(container)
            {
                view = parent;
            }

            protected override bool CanApplyDecoratorInThisContent(PathDecorator decor)
            {
                // Rejecting here means the owner's content can never take a decorator that
                // references the owner itself.
                if (decor.ReferencesDecorator(view.owner))
                    return false;
                return base.CanApplyDecoratorInThisContent(decor);
            }

            protected override bool CanPlaceSymbol(SymbolDefinition child)
            {
                if (child.ReferencesPathDecorator(view.owner))
                    return false;
                return base.CanPlaceSymbol(child);
            }
        }
    }
}
