#define TRACE
using AgentPopulations;
using AgentStatistics;
using App.Adapters;
using App.Drawing;
using App.Facility;
using App.Memory;
using App.Model2;
using App.ModelHelper;
using Commands;
using Displays;
using Editing;
using Engine;
using Presentation;
using AldaLix;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using App.Support2;
using PointCollector2 = Displays.PointCollector2;

namespace AgentModel
{
    /// <summary>
    /// Drawing view for symbol content: each Add/Start method begins an interactive drawing tool
    /// bound to the owning content view, and point, decorator and symbol edits go through undoable
    /// commands.
    /// </summary>
    internal class SymbolEditor : DrawingViewBase
    {
        public SymbolEditor(GraphicsContainer contentView) : base(contentView)
        {
        }

        /// <summary>
        /// Get the owning content view.
        /// </summary>
        public GraphicsContainer ToggleLayerLock()
        {
            // Casts the project to GraphicsContainer; this throws if the view was built over any
            // other project type.
            return (GraphicsContainer)this.GetProject();
        }

        public GraphicsContainer GetFacilityView()
        {
            return this.ToggleLayerLock();
        }

        public GraphicsContainer V()
        {
            return this.ToggleLayerLock();
        }

        public void A(ISessionProvider session, ProjectController controller)
        {
            this.HandlePasteCommand(session, controller);
        }

        public void a(ISessionProvider session, ProjectController controller)
        {
            this.CopySelectionToClipboard(session, controller);
        }

        public void A(ISessionProvider session, ModelReader readContext, ProjectController controller)
        {
            this.PasteFromClipboard(session, readContext, controller);
        }

        public void MoveAllObjectsToLayer()
        {
            this.StartDrawing(new RectangleCollector(this.ToggleLayerLock()));
        }

        public void ResetDefaults()
        {
            this.StartDrawing(new OvalShape(this.ToggleLayerLock()));
        }

        public void GetLicenseInfo()
        {
            this.StartDrawing(new PolygonCollector(this.ToggleLayerLock()));
        }

        public void CanCopySelection()
        {
            this.StartDrawing(new CurveFactory(this.ToggleLayerLock()));
        }

        public void CanCutSelection()
        {
            this.StartDrawing(new ClosedCurveFactory(this.ToggleLayerLock()));
        }

        public void AddTextSymbol()
        {
            this.StartDrawing(new EllipseCreator(this.ToggleLayerLock()));
        }

        private void StartSymbolPlacement(SymbolDefinition symbol, string name)
        {
            this.StartDrawing(new PlacementCollector(this.ToggleLayerLock(), symbol, name));
        }

        public void AddLinkSymbol()
        {
            this.StartDrawing(new PointCollector2(this.ToggleLayerLock()));
        }

        public void AddConnectorSymbol()
        {
            this.StartDrawing(new RichLabelFactory(this.ToggleLayerLock()));
        }

        protected static SymbolDefinition CreateSymbol(PenStyle startNode, PenStyle endNode, SymbolList link, double angleInDegrees, double mirrorFixedAngleInDegrees, string name, string description, ModelContext context)
        {
            SymbolDefinition symbol = new SymbolDefinition(context);

            // The start node is always added at the origin with the given angle and a fixed
            // rotation applied after the node is created.
            symbol.GetGraph().CreateGeometry(Vector3.ZERO, angleInDegrees, startNode).Rotation = mirrorFixedAngleInDegrees;

            // A null end node gives a single-node symbol; only the start node is then added.
            if (endNode != null)
            {
                symbol.GetGraph().CreateGeometry(Vector3.ZERO, angleInDegrees, endNode).Rotation = mirrorFixedAngleInDegrees;
            }

            symbol.Name = name;
            symbol.Description = description;
            // The list may return a different instance than the one passed in, so the returned
            // value is the one kept and handed to the caller.
            symbol = link.Add(symbol, SymbolList.InsertOrigin.Created);

            return symbol;
        }

        public SymbolDefinition CreateAndAddSymbol(PenStyle startNode, PenStyle endNode, SymbolList link, double angleInDegrees, double mirrorFixedAngleInDegrees, string name, string description)
        {
            // Uses the editor-wide services as context; CreateSymbolInContext is the variant for
            // callers that supply their own.
            SymbolDefinition symbol = CreateSymbol(startNode, endNode, link, angleInDegrees, mirrorFixedAngleInDegrees, name, description, EditorContext.GetServices());

            // The symbol is already in the list before placement starts; a null name leaves naming
            // to the placement tool.
            this.StartSymbolPlacement(symbol, null);

            return symbol;
        }

        public static SymbolDefinition CreateSymbolInContext(PenStyle startNode, PenStyle endNode, SymbolList link, double angleInDegrees, double mirrorFixedAngleInDegrees, string name, string description, ModelContext context)
        {
            return CreateSymbol(startNode, endNode, link, angleInDegrees, mirrorFixedAngleInDegrees, name, description, context);
        }

        public void AddSubgraphSymbol()
        {
            PointCollectionTool utility = new PointCollectionTool(this.ToggleLayerLock());

            // Every point the tool reports is routed through InsertPoint so each insertion lands
            // on the undo stack.
            utility.AddPointAdded(new PointCollectionTool.PointAddedHandler(this.InsertPoint));

            this.StartDrawing(utility);
        }

        public bool CanRemoveSelectedPoint()
        {
            if (this.RenameLayer() != null)
            {
                IPathShape network = this.RenameLayer().ReferencedNode as IPathShape;

                if (network != null)
                {
                    // The same handle-to-index mapping is used in RemoveSelectedPoint, so the
                    // check and the removal agree on which point is meant.
                    int index = network.GetRemovalIndexForHandle(this.RenameLayer());

                    return network.CanRemovePoint(index);
                }
            }

            return false;
        }

        /// <summary>
        /// Invoke the remove node operation for the selected
        /// handle.
        /// </summary>
        public void RemoveSelectedPoint()
        {
            if (this.RenameLayer() != null)
            {
                IPathShape network = this.RenameLayer().ReferencedNode as IPathShape;

                if (network != null)
                {
                    int index = network.GetRemovalIndexForHandle(this.RenameLayer());
                    // The point is removed straight away; the command recorded below is only added
                    // when the removal reports Cwe and an editor context exists, otherwise the
                    // removal is not undoable.
                    IndexedPoint removedPoint = network.RemovePoint(index);

                    if (removedPoint.Cwe && this.GetEditorContext() != null)
                    {
                        this.GetEditorContext().GetProjectContext().HUX.Record(new RemovePointCommand(network, removedPoint), null, null);
                    }

                    // Clears the handle because the removed point's handle no longer refers to a
                    // live point.
                    this.SetCurrentHandle((ILinkNode) null);
                }
            }
        }

        /// <summary>
        /// This is different from the standard ICommand execute method, because we also need to 
        /// pass in the selection request passed from the client code.
        /// </summary>
        /// <param name="decoratorRequest"></param>
        public IUndoableAction CreateDecoratorCommand(PathDecorator decoratorRequest)
        {
            // Returns null when nothing qualifies or no selected object is a decorator binding, so
            // callers must handle a null command.
            if (this.ToggleLayerLock().GetSelection().HasItems() && this.CanApplyDecoratorInThisContent(decoratorRequest))
            {
                List<IUndoableAction> undoList = new List<IUndoableAction>();
                this.ToggleLayerLock().GetSelection().ForEach(
                    (obj) =>
                    {
                        if (obj is IDecoratorBinding link)
                        {
                            // Create decorator
                            undoList.Add(
                                new SetDecoratorCommand(decoratorRequest, link)
                            );
                        }
                    });

                if (undoList.Count > 0)
                {
                    // All selected paths are grouped into one composite so a single undo reverts
                    // the decorator on every one of them.
                    return new CompositeCommand(undoList, null);
                }
            }

            return null;
        }

        public IUndoableAction CreateApplyDecoratorAction(PathDecorator decoratorRequest)
        {
            return this.CreateDecoratorCommand(decoratorRequest);
        }

        public bool HasDecoratedSymbol()
        {
            // Scans the whole selection; true as soon as any bound path carries a decorator.
            bool hasDecorator = false;
            this.ToggleLayerLock().GetSelection().ForEach(
                (obj) =>
                {
                    if (obj is IDecoratorBinding link && link.Decorator != null)
                    {
                        hasDecorator = true;
                    }
                });

            return hasDecorator;
        }

        protected virtual bool CanApplyDecoratorInThisContent(PathDecorator selection)
        {
            return true;
        }

        /// <summary>
        /// Whether a decorator can be applied or cleared here: the view's own check, as the apply
        /// and clear commands make it (the clear command passes no decorator).
        /// </summary>
        public bool CanApplyPathDecorator()
        {
            return this.CanApplyDecoratorInThisContent(null);
        }

        /// <summary>
        /// Add Additional Symbol: the selected graphic gets a new look, which is shown.
        /// </summary>
        public void AddAdditionalSymbol()
        {
            this.ChangeSelectedLooks(LocalizedStrings.AddSymbol(), group =>
            {
                group.AddLook();
                group.SelectLook(group.Ct() - 1);
            });
        }

        /// <summary>
        /// Remove Active Symbol: the look the selected graphic shows is removed and the one now at
        /// its place (the last, when it was the last) is shown; a graphic keeps at least one look.
        /// </summary>
        public void RemoveActiveSymbol()
        {
            ChartSettings selected = this.ToggleLayerLock().GetSelection().GetFirst() as ChartSettings;
            if (selected == null || selected.Ct() <= 1 || selected.CurrentSymbolIndex < 0)
            {
                return;
            }
            this.ChangeSelectedLooks(LocalizedStrings.RemoveSymbol(), group =>
            {
                int index = group.CurrentSymbolIndex;
                group.Looks().RemoveAt(index);
                group.SelectLook(Math.Min(index, group.Ct() - 1));
            });
        }

        /// <summary>
        /// Reset Active Symbol To External: the look the selected graphic shows goes back to showing
        /// no symbol of its own.
        /// </summary>
        public void ResetActiveSymbolToExternal()
        {
            this.ChangeSelectedLooks(LocalizedStrings.ApplySymbol(), group => group.ResetSymbol());
        }

        /// <summary>
        /// Select Active Look: the selected graphic shows the look at the index the command's value
        /// gives (as the look lists carry it), as one undoable step (SelectSymbolCommand); nothing
        /// without a selected graphic or for a value that is no number.
        /// </summary>
        public void SelectActiveLook(string value)
        {
            ChartSettings selected = this.ToggleLayerLock().GetSelection().GetFirst() as ChartSettings;
            int index;
            if (selected == null || !int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out index))
            {
                return;
            }
            SelectSymbolCommand command = new SelectSymbolCommand(selected, index);
            if (this.GetEditorContext() != null)
            {
                this.GetEditorContext().GetProjectContext().HUX.Execute(command);
            }
            else
            {
                command.Do();
            }
        }

        /// <summary>
        /// Changes the looks of the selected graphic as one undoable step (nothing without a
        /// selected graphic; done directly, with no undo, without an editor context).
        /// </summary>
        private void ChangeSelectedLooks(string text, Action<ChartSettings> change)
        {
            ChartSettings selected = this.ToggleLayerLock().GetSelection().GetFirst() as ChartSettings;
            if (selected == null)
            {
                return;
            }
            LooksCommand command = new LooksCommand(selected, change, text);
            if (this.GetEditorContext() != null)
            {
                this.GetEditorContext().GetProjectContext().HUX.Execute(command);
            }
            else
            {
                command.Do();
            }
        }

        /// <summary>
        /// A change of a graphic's looks: Do makes it (the first time) or puts back the looks it
        /// left, Undo puts back the looks, the shown look and its symbol as they were before.
        /// </summary>
        private class LooksCommand : IUndoableAction
        {
            private readonly ChartSettings group;
            private readonly Action<ChartSettings> change;
            private readonly string text;
            private LooksState before;
            private LooksState after;

            public LooksCommand(ChartSettings group, Action<ChartSettings> change, string text)
            {
                this.group = group;
                this.change = change;
                this.text = text;
            }

            public void Do()
            {
                if (this.after == null)
                {
                    this.before = new LooksState(this.group);
                    this.change(this.group);
                    this.after = new LooksState(this.group);
                }
                else
                {
                    this.after.Restore(this.group);
                }
            }

            public void Undo()
            {
                this.before.Restore(this.group);
            }

            public override string ToString()
            {
                return this.text;
            }

            private sealed class LooksState
            {
                private readonly List<IStaticSymbol> looks;
                private readonly int index;
                private readonly SymbolDefinition symbol;

                public LooksState(ChartSettings group)
                {
                    this.looks = new List<IStaticSymbol>(group.Looks());
                    this.index = group.CurrentSymbolIndex;
                    this.symbol = group.CurrentLookSymbol;
                }

                public void Restore(ChartSettings group)
                {
                    group.Looks().Clear();
                    group.Looks().AddRange(this.looks);
                    if (this.index >= 0 && this.index < this.looks.Count)
                    {
                        this.looks[this.index].B(this.symbol);
                    }
                    group.SelectLook(this.index);
                }
            }
        }

        /// <summary>
        /// Invoke the Place command for the provided symbol.
        /// </summary>
        /// <param name="symbol">a <see cref="SymbolDefinition"/> symbol.</param>
        /// <param name="name">the name of the network.</param>
        public void PlaceSymbol(SymbolDefinition symbol, String name)
        {
            // With no editor context the null-conditional yields a null resource, which the using
            // statement skips.
            using (this.GetEditorContext()?.GetProjectContext().HUX.CreateScope(() => this.ToggleLayerLock().BeginChangeBatch(), (string)null))
            {
                //Check if we are actually replacing the selected network or not.
                this.ToggleLayerLock().GetSelection().ForEach(
                    (obj) =>
                    {
                        if (obj is ChartSettings network)
                        {
                            if (this.GetEditorContext() != null)
                            {
                                // The multi-symbol path runs only when the network is on symbol 0
                                // and holds more than one symbol.
                                if (network.CurrentSymbolIndex == 0 && network.Ct() > 1)
                                {
                                    //Get the unique number of networks
                                    var networkCount = network.Cs().Select(r => r.Hzm).Distinct().Count();

                                    //Get the unique number of net types
                                    var networkTypeCount = network.Cm().GetSizeList().Distinct().Count();

                                    // The symbol is copied into every slot only when all slots
                                    // share one network and one type; otherwise only the current
                                    // slot gets it.
                                    if (networkCount == 1 && networkTypeCount == 1)
                                    {
                                        // The commands below are recorded between this call and
                                        // the closing call at the end of the block.
                                        this.GetEditorContext().GetProjectContext().HUX.BeginGroup();

                                        //Use dummy command to switch to a new symbol, so that undo works as expected.
                                        for (int i = 0; i < network.Ct(); i++)
                                        {
                                            //If we are on the first index: Don't switch to it, this will happen automatically.
                                            if (i != 0)
                                            { 
                                                // Switching slots before each add records the switch
                                                // too, so undo walks back through the slots in
                                                // reverse order.
                                                this.GetEditorContext().GetProjectContext().HUX.Execute(new SelectSymbolCommand(network, i));
                                            }

                                            this.GetEditorContext().GetProjectContext().HUX.Execute(new AddSymbolCommand(network, symbol, name));

                                        }

                                        //Switch back to symbol 0, so the undo stack is set up properly.
                                        this.GetEditorContext().GetProjectContext().HUX.Execute(new SelectSymbolCommand(network, 0));
                                        // Closes the block opened above; the return skips the
                                        // single-slot add further down.
                                        this.GetEditorContext().GetProjectContext().HUX.EndGroup((Func<IDisposable>)null, (Func<IDisposable>)null, (string)null);
                                        return;
                                    }
                                }


                                this.GetEditorContext().GetProjectContext().HUX.Execute(new AddSymbolCommand(network, symbol, name));

                            }

                            else
                            {
                                // Without an editor context the symbol is applied directly and
                                // nothing is recorded for undo.
                                network.ReplaceLookSymbol(symbol, name, null);
                            }
                        }
                    }
                );
            }
        }

        protected virtual bool CanPlaceSymbol(SymbolDefinition symbol)
        {
            return true;
        }

        /// <summary>
        /// This is different from the standard ICommand execute method, because we also need to 
        /// pass in the selection request passed from the client code.
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool TryPlaceSymbol(SymbolDefinition symbol, string name)
        {
            if (this.CanPlaceSymbol(symbol))
            {
                // Placement is interactive; true only means the tool was started, not that the
                // symbol was placed.
                this.StartSymbolPlacement(symbol, name);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Invoke the Insert Point command.
        /// </summary>
        /// <param name="network">the network <see cref="IPathShape"/> to insert into.</param>
        /// <param name="index">the index before which to insert the new node.</param>
        /// <param name="node">the new Node position.</param>
        /// <param name="redirectPointIndex">the point index for redirecting a complex segment.</param>
        private void InsertPoint(IPathShape network, int index, Vector3 node, int redirectPointIndex)
        {
            if (this.GetEditorContext() != null)
            {
                // Without an editor context the point is dropped, because the command is the only
                // place the insertion happens.
                this.GetEditorContext().GetProjectContext().HUX.Record(new InsertPointCommand(network, index, node, redirectPointIndex), null, null);
            }
        }

        /// <summary>
        /// Do stores the index the shape actually used, so Undo removes that point even if it
        /// differs from the requested index.
        /// </summary>
        private class InsertPointCommand : IUndoableAction
        {
            private IPathShape shape;
            private int index;
            private Vector3 position;
            private int insertedIndex;
            public InsertPointCommand(IPathShape shape, int index, Vector3 position, int insertedIndex)
            {
                this.shape = shape;
                this.index = index;
                this.position = position;
                this.insertedIndex = insertedIndex;
            }

            public void Do()
            {
                // The constructor's redirect index is overwritten here, so after Do the field
                // holds the inserted position.
                this.insertedIndex = this.shape.InsertPoint(this.index, this.position);
            }

            public void Undo()
            {
                this.shape.RemovePoint(this.insertedIndex);
            }

            public override string ToString()
            {
                return String.Format(LocalizedStrings.InsertVertex(), this.shape.ToString());
            }
        }

        [SuppressMessage("Usage", "CA2213:Disposable fields should be disposed", Justification = "Does not own these objects.  It simply restores them during undo.")]
        private class RemovePointCommand : IUndoableAction
        {
            private IPathShape shape;
            private int index;
            private IndexedPoint point;
            public RemovePointCommand(IPathShape shape, IndexedPoint point)
            {
                this.shape = shape;
                this.point = point;
            }

            public void Do()
            {
                // The index field stays at its default until Undo has run once.
                this.point = this.shape.RemovePoint(this.index);
            }

            public void Undo()
            {
                // Reinserts at the point's saved index and position, then keeps the index the
                // shape reports for the next redo.
                this.index = this.shape.InsertPoint(this.point.Cwd, this.point.CwE);
            }

            public override string ToString()
            {
                return String.Format(LocalizedStrings.RemoveVertex(), this.shape.ToString());
            }
        }

        /// <summary>
        /// Applies a decorator to a path; undo restores the previous decorator and width.
        /// </summary>
        private class SetDecoratorCommand : IUndoableAction
        {
            private PathDecorator decorator;
            private PathDecorator previousDecorator;
            private double previousWidth;
            private IDecoratorBinding target;
            public SetDecoratorCommand(PathDecorator decoratorRequest, IDecoratorBinding target)
            {
                this.decorator = decoratorRequest;
                this.target = target;
                this.previousDecorator = this.target.Decorator;
                this.previousWidth = this.target.DecoratorWidth;
            }

            public void Do()
            {
                // Do sets only the decorator; the width is left to the target, and Undo restores
                // both.
                this.target.Decorator = this.decorator;
            }

            public void Undo()
            {
                this.target.Decorator = this.previousDecorator;
                this.target.DecoratorWidth = this.previousWidth;
            }

            public override string ToString()
            {
                return LocalizedStrings.ApplyPathDecorator();
            }
        }

        /// <summary>
        /// Set the current symbol index of the given network.
        /// </summary>
        protected class SelectSymbolCommand : IUndoableAction
        {
            private ChartSettings group;
            private int symbolIndex;
            private int previousIndex;

            public SelectSymbolCommand(ChartSettings network, int symbolIndex)
            {
                this.group = network;

                this.symbolIndex = symbolIndex;
            }

            public void Do()
            {
                // The previous index is read at Do time, not at construction, so redo after other
                // changes still undoes to the right slot.
                this.previousIndex = this.group.CurrentSymbolIndex;
                this.group.D(this.symbolIndex);
            }

            public void Undo()
            {
                this.group.D(this.previousIndex);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.ChangeSymbol(),
                    this.group.GetGridObjectInstanceName(), this.previousIndex, this.symbolIndex);
            }
        }

        /// <summary>
        /// Adds a symbol to the current slot; Undo restores the replaced record and the node
        /// locations the add overwrote.
        /// </summary>
        protected class AddSymbolCommand : IUndoableAction
        {
            private ChartSettings group;
            private SymbolDefinition symbol;
            private string name;
            private SymbolRecord record;
            private Location2 previousLocation;
            public AddSymbolCommand(ChartSettings group, SymbolDefinition symbol, string name)
            {
                this.group = group;
                this.symbol = symbol;
                this.name = name;
            }

            public void Do()
            {
                // The create symbol calls will write over the node locations.
                DimensionState location = this.group.Cm().GetSizeState();
                // The location is copied into a fresh value so later writes to the live state
                // cannot alter what Undo restores.
                this.previousLocation = new Location2(location.GetLength(), location.GetWidth(), location.GetHeight());
                this.record = this.group.ReplaceLookSymbol(this.symbol, this.name, null);
            }

            public void Undo()
            {
                // Undo order: restore the record, then the saved location, then the last record
                // value.
                this.group.ReplaceLookSymbol(this.record.CVA, this.record.CVa, this.record.CVb);
                this.group.Cm().A(this.previousLocation.biE, this.previousLocation.bie, this.previousLocation.biF);
                this.group.RestoreVertices(this.record.CVB);
            }

            public override string ToString()
            {
                return LocalizedStrings.ApplySymbol();
            }
        }
    }
}

namespace AgentModel
{
    /// <summary>
    /// The symbol editor's line tool (the drawing command after the rectangle's): collects clicked
    /// points with a preview line and turns them into a line in the given container, as
    /// CurveFactory does for a curve.
    /// </summary>
    internal class OvalShape : App.ModelHelper.OpenCurvePointCollector<Displays.GraphicsContainer>
    {
        public OvalShape(Displays.GraphicsContainer graphic) : base(graphic)
        {
        }

        public override App.Drawing.ILinkConnector CreateLineObject(App.ModelHelper.IModelScene scene)
        {
            return scene.CreateLine();
        }

        public override App.Drawing.CurveBase CreateObject(Displays.GraphicsContainer graphic)
        {
            return graphic.CreateLine(EIM);
        }
    }
}
