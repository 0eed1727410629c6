/*
 * Manages a facility model's processes, elements, child models and external nodes, including
 * processes it overrides from its parent facility. Added elements and processes share one path:
 * set scope and the auto-created flag, register, raise ElementAdded2, then let every object react
 * through ForEachObject with a small state object and request an update. A process override
 * replaces the entry at the process's RunSpaceIndex in Experiments2, and undo records
 * (ProcessWrap, NodeWrap) carry the model that made them so only that model reverses them. Nodes
 * live in Nodes with two parallel lists, nodeLocations and initialValueOverrides, indexed by each
 * node's elementIndex, which is renumbered after every insert or removal. Placing an object also
 * creates or links its default object references, with buildingStack stopping self-recursive
 * creation.
 */
using AddInContexts;
using AgentStatistics;
using App.Containers;
using App.Elements;
using App.Memory;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using GalteZa;
using GalteZa.Extensions;
using StepDefinitions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using ValueProviders;
using App.Links;

namespace App.Facility
{
    internal partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
    {
        /// <summary>
        /// Returns a snapshot that reverses the given one, or null when the argument is not an
        /// InitialValueSnapshot. Instance values come back with their first two tuple items swapped
        /// and node values with before and after swapped, so passing the result back in undoes this
        /// call. All work runs inside the scope returned by ReadOnlyGuard.b().
        /// </summary>
        public object RestoreInitialValues(object snapshot)
        {
            using (ReadOnlyGuard.b())
            {
                if (snapshot is InitialValueSnapshot previous)
                {
                    var restored = new InitialValueSnapshot
                    {
                        Model = previous.Model,
                    };
                    // The explicit try/finally disposes the enumerator even if a restore throws.
                    // Pairs whose RestoreDefaultValue returns null are dropped from the result.
                    var enumerator = SequenceHelper.A(previous.DefaultValues).A();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            var value = enumerator.Current;
                            var defaultValue = value.Item1.RestoreDefaultValue(value.Item2);
                            if (defaultValue != null)
                            {
                                restored.DefaultValues.Add(Tuple.Create(value.Item1, defaultValue));
                            }
                        }
                    }
                    finally
                    {
                        enumerator.Dispose();
                    }
                    foreach (var entry in previous.InstanceValues)
                    {
                        var definition = entry.Key.Item1;
                        // The property is looked up in the stored instance's own propertyGroup by
                        // the definition's dup key.
                        var property = entry.Key.Item2.propertyGroup[definition.dup];
                        var current = entry.Value.Item1;
                        var original = entry.Value.Item2;
                        var state = entry.Value.Item3;
                        // property.A receives the first stored value and the prior state, and its
                        // returned state is kept. The tuple is then stored as (original, current,
                        // state), so a later call passes the other value.
                        state = property.A(current, state);
                        restored.InstanceValues[entry.Key] = Tuple.Create(original, current, state);
                    }
                    foreach (var entry in previous.NodeValues)
                    {
                        var node = entry.Key;
                        var before = entry.Value.Item1;
                        var after = entry.Value.Item2;
                        // A node whose before and after arrays are both empty skips the write but
                        // still gets a swapped entry. For example, before of length 0 and after of
                        // length 2 clears the values, merges the empty before array, and stores
                        // (after, before).
                        if (before.Length != 0 || after.Length != 0)
                        {
                            // Passing create true makes an override list exist even for a node
                            // owned by another model.
                            var values = previous.Model.GetInitialValues(node, true);
                            if (values != null)
                            {
                                values.ClearValues();
                                values.MergeValues(before);
                            }
                        }
                        restored.NodeValues[node] = Tuple.Create(after, before);
                    }
                    // Defaults are carried over only when the secondary context is an
                    // IDefaultsLoader and the snapshot holds defaults; otherwise the result has
                    // none set.
                    if (GetSecondaryContext() is IDefaultsLoader loader && previous.GetDefaults() != null)
                    {
                        restored.SetDefaults(loader.UpdateDefaultsFromInstance(null, previous.GetDefaults()));
                    }
                    return restored;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns what the definition registry's B gives back for the model, not necessarily the
        /// argument itself.
        /// </summary>
        public FacilityModel AddChildModel(FacilityModel model)
        {
            childModels.Add(model);
            var result = GetDefinitionRegistry().B(model);
            RequestUpdate();
            return result;
        }

        /// <summary>
        /// Reverses both registrations made by AddChildModel.
        /// </summary>
        public void RemoveChildModel(FacilityModel model)
        {
            childModels.Remove(model);
            GetDefinitionRegistry().RemoveReference(model);
        }

        public bool HasChildModel(FacilityModel model)
        {
            return childModels.Contains(model);
        }

        public IEnumerable<FacilityModel> GetChildren()
        {
            return childModels;
        }

        /// <summary>
        /// Reverts the override and wraps this model, the overriding process and the inherited one,
        /// so UndoProcessRevert can put the override back.
        /// </summary>
        public ProcessUndo RevertProcessWithUndo(ProcessElement process)
        {
            var inherited = RevertProcessOverride(process);
            return new ProcessWrap(this, process, inherited);
        }

        /// <summary>
        /// Expects the ProcessWrap made by RevertProcessWithUndo. Only the model that created it
        /// reapplies the override, passing the saved override as the replacement with copyContent
        /// false and apply true. Any other model returns null.
        /// </summary>
        public ProcessElement UndoProcessRevert(ProcessUndo undo)
        {
            var wrap = undo as ProcessWrap;
            if (wrap.GetModel() == this)
            {
                return OverrideProcess(wrap.GetInherited(), wrap.GetOverride(), false, true);
            }
            return null;
        }

        /// <summary>
        /// Adds an already created element; it is never flagged as auto-created.
        /// </summary>
        public T AddElement<T>(T element, Dorvetec.DorvetecEnums.ElementScope scope) where T : Element
        {
            return (T)AddCreatedElement(element, scope, false);
        }

        public T A<T>(T element, Dorvetec.DorvetecEnums.ElementScope scope) where T : Element => AddElement<T>(element, scope);

        /// <summary>
        /// The definition type is found from T's constructors, and its cached definition instance
        /// creates the element before it is added.
        /// </summary>
        public T CreateElement<T>(string name, Dorvetec.DorvetecEnums.ElementScope scope) where T : Element
        {
            var element = (T)(object)ElementDefinitionBase.GetCachedDefinition(GetDefinitionType<T>(HXo), HXo).CreateInstance(name);
            return AddElement<T>(element, scope);
        }

        /// <summary>
        /// Finds the definition type an element type needs by scanning its public constructors in
        /// order and taking the first parameter type that derives from ElementDefinitionBase. For
        /// example, a constructor taking (string, D) with D deriving from ElementDefinitionBase
        /// yields D. Results are cached per context under a lock on the shared map.
        /// </summary>
        static Type GetDefinitionType<T>(ModelContext context) where T : Element
        {
            var typeMap = context.A(ModelContext.ModelKeys.dQE, TypeMapFactory);
            var elementType = typeof(T);
            lock (typeMap)
            {
                if (!typeMap.TryGetValue(elementType, out var definitionType))
                {
                    definitionType = null;
                    foreach (ConstructorInfo constructor in elementType.GetConstructors())
                    {
                        foreach (ParameterInfo parameter in constructor.GetParameters())
                        {
                            if (parameter.ParameterType.IsSubclassOf(typeof(ElementDefinitionBase)))
                            {
                                definitionType = parameter.ParameterType;
                                break;
                            }
                        }
                        // Stops the outer constructor loop as soon as the inner loop has found a
                        // match.
                        if ((object)definitionType != null)
                        {
                            break;
                        }
                    }
                    // A null result is cached too, so a type with no such parameter is scanned
                    // only once per context.
                    typeMap[elementType] = definitionType;
                }
                return definitionType;
            }
        }

        public Element CreateElement(ElementDefinitionBase definition, string name, Dorvetec.DorvetecEnums.ElementScope scope, bool autoCreated = false)
        {
            // Process definitions go through AddProcess, which always uses Public scope whatever
            // scope was passed.
            if (definition is ProcessElement2)
            {
                return AddProcess(name, Dorvetec.DorvetecEnums.ElementScope.Public, autoCreated);
            }
            var element = (Element)definition.CreateInstance(name);
            return AddCreatedElement(element, scope, autoCreated);
        }

        public Element A(ElementDefinitionBase definition, string name, Dorvetec.DorvetecEnums.ElementScope scope, bool autoCreated = false) => CreateElement(definition, name, scope, autoCreated);

        /// <summary>
        /// Scope and auto-created flag are set before registration so listeners of ElementAdded2
        /// see them. The index passed on is the last slot of Elements3, counted after
        /// RegisterElement has run.
        /// </summary>
        Element AddCreatedElement(Element element, Dorvetec.DorvetecEnums.ElementScope scope, bool autoCreated = false)
        {
            element.SetScope(scope);
            element.AutoCreated = autoCreated;
            RegisterElement(element);
            ElementAdded2?.Invoke(this, new CommitArgs(element));
            InsertAddedElement(element, Elements3.Count - 1);
            return element;
        }

        /// <summary>
        /// Registers the element's name, lets every object connect to it, then requests an update
        /// and raises Update with ChangeKind.glt.
        /// </summary>
        void InsertAddedElement(Element element, int index)
        {
            var state = new AddElementState();
            state.Source = element;
            state.Index2 = index;
            RegisterName(state.Source.InstanceName, state.Source);
            ForEachObject(state.Connect);
            RequestUpdate();
            Update(ChangeKind.glt);
        }

        /// <summary>
        /// Mirrors InsertAddedElement: unregisters the name and lets every object disconnect from
        /// the element.
        /// </summary>
        void RemoveAddedElement(Element element)
        {
            var state = new AddProcessState();
            state.Source = element;
            UnregisterName(state.Source.InstanceName, state.Source);
            ForEachObject(state.Disconnect);
            Update(ChangeKind.glt);
        }

        /// <summary>
        /// Moves one element by removing it and then inserting it, so toIndex counts positions
        /// after the removal. For example, [a,b,c] with fromIndex 0 and toIndex 2 becomes [b,c] and
        /// then [b,c,a]. Every RunSpaceIndex is then renumbered before objects are told of the
        /// swap.
        /// </summary>
        void ReorderElement(int fromIndex, int toIndex)
        {
            var swapper = new ItemSwapper();
            swapper.First = fromIndex;
            swapper.Second = toIndex;
            var element = Elements3[swapper.First];
            Elements3.RemoveAt(swapper.First);
            Elements3.Insert(swapper.Second, element);
            for (int index = 0; index < Elements3.Count; index++)
            {
                Elements3[index].RunSpaceIndex = index;
            }
            ForEachObject(swapper.Swap);
        }

        /// <summary>
        /// Uses a unique name based on "Process" and Private scope.
        /// </summary>
        public ProcessElement AddProcess()
        {
            return AddProcess(GetUniqueName("Process"), Dorvetec.DorvetecEnums.ElementScope.Private, false);
        }

        /// <summary>
        /// The Begin and End steps are added before the initialize callback runs, so the callback
        /// already sees them. The process is registered through RegisterExperiment and placed at
        /// the last slot of Experiments2.
        /// </summary>
        ProcessElement AddProcess(string name, Dorvetec.DorvetecEnums.ElementScope scope, Action<ProcessElement> initialize, bool autoCreated = false)
        {
            var process = (ProcessElement)ProcessElement2.Create(HXo).CreateInstance(name);
            process.SetScope(scope);
            process.AutoCreated = autoCreated;
            RegisterExperiment(process);
            process.propertyGroup.Bz();
            process.p<BeginStepInstance, BeginStep>("Begin");
            process.p<EndStepInstance, EndStep>("End");
            initialize?.Invoke(process);
            ElementAdded2?.Invoke(this, new CommitArgs(process));
            AddObjectAt(process, Experiments2.Count - 1);
            return process;
        }

        public ProcessElement AddProcess(string name, Dorvetec.DorvetecEnums.ElementScope scope, bool autoCreated = false)
        {
            return AddProcess(name, scope, null, autoCreated);
        }

        /// <summary>
        /// Copies by writing the source to an XML fragment and reading that fragment into the
        /// target, so the target gets objects read back from XML rather than shared references.
        /// </summary>
        protected void CopyProcessContent(ProcessElement source, ProcessElement target)
        {
            var sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, XmlSettings.FragmentWriterSettings))
            {
                source.WriteXml3(writer, new XmlWriteContext());
            }
            using (StringReader sr = new StringReader(sb.ToString()))
            {
                LoadContext context = new LoadContext(HXo, LoadContext.ExperimentFormat.DQv);
                using (XmlReader reader = XmlReader.Create(sr, XmlSettings.ReaderSettings))
                {
                    target.ReadXml3(reader, context);
                }
            }
        }

        /// <summary>
        /// Overrides with a copy of the current content, then applies the replacement.
        /// </summary>
        public ProcessElement OverrideProcess(ProcessElement process)
        {
            return OverrideProcess(process, true, true);
        }

        /// <summary>
        /// Overrides with only the Begin and End steps and no copied content.
        /// </summary>
        public ProcessElement OverrideProcessEmpty(ProcessElement process, bool apply = true)
        {
            return OverrideProcess(process, false, apply);
        }

        public ProcessElement OverrideProcess(ProcessElement process, bool copyContent, bool apply = true)
        {
            return OverrideProcess(process, null, copyContent, apply);
        }

        /// <summary>
        /// With no replacement given, returns null when the slot at the process's RunSpaceIndex no
        /// longer holds the process, for example because it is already overridden. The process is
        /// detached before the slot is read, so its steps raise deletion and its validation errors
        /// are removed. A new override copies name, scope, index, interface index, class kind and
        /// the user-executable flag from the current process and is parented to this model.
        /// </summary>
        public ProcessElement OverrideProcess(ProcessElement process, ProcessElement replacement, bool copyContent, bool apply = true)
        {
            bool createNew = replacement == null;
            if (createNew && !ReferenceEquals(Experiments2[process.RunSpaceIndex], process))
            {
                return null;
            }
            DetachProcess(process);
            var current = Experiments2[process.RunSpaceIndex];
            if (createNew)
            {
                replacement = new ProcessElement(process.InstanceName, process.GetScope(), HXo);
                replacement.RunSpaceIndex = process.RunSpaceIndex;
                ((ObjectInstance)replacement).Parent = this;
                replacement.isOverride = true;
                replacement.propertyGroup.Bz();
                replacement.interfaceProcessIndex = current.interfaceProcessIndex;
                replacement.ObjectClassKind = current.ObjectClassKind;
                replacement.SetShowAsUserExecutableProcess(current.ShowAsUserExecutableProcess());
            }
            // Only a newly built override gets fresh Begin and End steps; a supplied replacement,
            // as in the undo path, keeps its own.
            if (createNew)
            {
                replacement.p<BeginStepInstance, BeginStep>("Begin");
                replacement.p<EndStepInstance, EndStep>("End");
            }
            // Content is copied from whatever the slot held, which can differ from the argument
            // when a replacement was supplied.
            if (copyContent)
            {
                CopyProcessContent(current, replacement);
            }
            Experiments2[process.RunSpaceIndex] = replacement;
            // With apply false the slot is changed but names, notifications and other objects are
            // not updated.
            if (apply)
            {
                ApplyProcessReplacement(process, replacement);
            }
            return replacement;
        }

        /// <summary>
        /// Puts the parent facility's process at the same index back into the slot and then
        /// re-raises creation for its steps. This needs a ParentFacility, and the inherited process
        /// is returned.
        /// </summary>
        public ProcessElement RevertProcessOverride(ProcessElement process)
        {
            DetachProcess(process);
            var inherited = ParentFacility.Experiments2[process.RunSpaceIndex];
            Experiments2[process.RunSpaceIndex] = inherited;
            ApplyProcessReplacement(process, inherited);
            AttachProcess(inherited);
            return inherited;
        }

        bool IsProcessReplaced(ProcessElement process)
        {
            return !ReferenceEquals(Experiments2[process.RunSpaceIndex], process);
        }

        /// <summary>
        /// True when some process is an override owned by this model and the model has a parent
        /// facility that is not the root class. With no parent facility, or a root-class parent, it
        /// is always false.
        /// </summary>
        public bool HasOwnedProcesses()
        {
            foreach (var process in Experiments2)
            {
                if (process.isOverride && ReferenceEquals(process.Parent, this) && ParentFacility != null && !ParentFacility.IsRootClass())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// If the slot now holds an override instead of the given process, that override is
        /// reverted first, its undo record is appended to undos, and the reverted process becomes
        /// the target every object then replaces.
        /// </summary>
        void ResetProcessOverrides(ProcessElement process, List<ProcessUndo> undos)
        {
            var replacer = new ItemReplacer();
            replacer.Target = process;
            replacer.Items = undos;
            var current = Experiments2[replacer.Target.RunSpaceIndex];
            if (!ReferenceEquals(current, replacer.Target))
            {
                replacer.Items.Add(RevertProcessWithUndo(current));
                replacer.Target = current;
            }
            ForEachObject(replacer.Replace);
        }

        /// <summary>
        /// Each undo is sent back to the model recorded in it, so undos collected across several
        /// models are each reversed by their own model.
        /// </summary>
        void UndoProcessReverts(List<ProcessUndo> undos)
        {
            if (undos != null)
            {
                foreach (ProcessWrap undo in undos)
                {
                    undo.GetModel().UndoProcessRevert(undo);
                }
            }
        }

        /// <summary>
        /// Does nothing when the slot no longer holds the given process.
        /// </summary>
        void ReplaceProcessIfCurrent(ProcessElement process, ProcessElement replacement)
        {
            var current = Experiments2[process.RunSpaceIndex];
            if (ReferenceEquals(current, process))
            {
                Experiments2[process.RunSpaceIndex] = replacement;
                ApplyProcessReplacement(process, replacement);
            }
        }

        /// <summary>
        /// The flag is kept as switch dqF on the model context and is read by
        /// ApplyProcessReplacement.
        /// </summary>
        public static void SetProcessReplaceFlag(ModelContext context, bool value)
        {
            context.SetSwitch(ModelContext.Switch.dqF, value);
        }

        public static bool GetProcessReplaceFlag(ModelContext context)
        {
            return context.IsOn(ModelContext.Switch.dqF);
        }

        /// <summary>
        /// Steps run in order: drop the old name and report its removal, register the new name,
        /// announce the old process unless the replace flag is on, report the new one as changed,
        /// let every object swap references, request an update, and raise the pair-changed event.
        /// </summary>
        internal void ApplyProcessReplacement(ProcessElement oldProcess, ProcessElement newProcess)
        {
            var swapper = new ObjectPairSwapper();
            swapper.First = oldProcess;
            swapper.Second = newProcess;
            UnregisterName(swapper.First.InstanceName, swapper.First);
            NotifyElementRemoved((Element)swapper.First);
            RegisterName(swapper.Second.InstanceName, swapper.Second);
            if (!GetProcessReplaceFlag(HXo))
            {
                AnnounceElement(swapper.First);
            }
            NotifyElementChanged(swapper.Second);
            ForEachObject(swapper.Swap);
            RequestUpdate();
            RaisePairChanged(swapper.First, swapper.Second);
        }

        /// <summary>
        /// Raises creation for every step and refreshes the process's owner in the grid.
        /// </summary>
        void AttachProcess(ProcessElement process)
        {
            process.Steps().ForEach(RaiseObjectCreated);
            RefreshOwner((IGridObject)process);
        }

        /// <summary>
        /// Raises deletion for every step and clears the process's entries from the runtime
        /// validation errors.
        /// </summary>
        void DetachProcess(ProcessElement process)
        {
            process.Steps().ForEach(RaiseObjectDeleted);
            Runtime.GetValidationErrors().RemoveEntries((IGridObject)process);
        }

        public bool GetSuspended()
        {
            return suspended;
        }

        public void SetSuspended(bool value)
        {
            suspended = value;
        }

        /// <summary>
        /// The counter is incremented before use in the name. elementIndex is preset to the append
        /// position, which AppendNode then fills.
        /// </summary>
        public ExternalNode AddNode()
        {
            var node = (ExternalNode)ExternalNodeFactory.Create(HXo).CreateInstance("Node" + ++nodeCounter);
            node.elementIndex = Nodes.Count;
            ((ObjectInstance)node).Parent = this;
            AppendNode(node);
            AddNode(node);
            return node;
        }

        /// <summary>
        /// Nodes owned by another model are ignored; a node with no parent is accepted.
        /// elementIndex is set to -1 only after DetachNode has used it to remove the parallel list
        /// entries, and the returned links are discarded.
        /// </summary>
        public void DeleteExternalNode(ExternalNode node)
        {
            if ((object)node.Parent != null && node.Parent != this)
            {
                return;
            }
            DetachNode(node, false);
            node.elementIndex = -1;
            ((ObjectInstance)node).Parent = null;
            NotifyNodeAdded(node);
        }

        /// <summary>
        /// Unlike DeleteExternalNode, this keeps the node's elementIndex and the detached links in
        /// the NodeWrap, so RestoreNode can reinsert it at the same position with the same
        /// connections.
        /// </summary>
        public NodeUndo RemoveNodeWithUndo(ExternalNode node, bool recursive)
        {
            if ((object)node.Parent != null && node.Parent != this)
            {
                return null;
            }
            var links = DetachNode(node, recursive);
            ((ObjectInstance)node).Parent = null;
            NotifyNodeAdded(node);
            return new NodeWrap(this, node, links);
        }

        public NodeUndo DestroyElement(ExternalNode node, bool recursive) => RemoveNodeWithUndo(node, recursive);

        /// <summary>
        /// Only the model recorded in the NodeWrap restores the node; any other model returns null.
        /// </summary>
        public ExternalNode RestoreNode(NodeUndo undo)
        {
            var wrap = undo as NodeWrap;
            if (wrap.GetModel() == this)
            {
                ((ObjectInstance)wrap.GetNode()).Parent = this;
                InsertNodeAt(wrap.GetNode(), wrap.GetNode().elementIndex, wrap.GetLinks());
                AddNode(wrap.GetNode());
                return wrap.GetNode();
            }
            return null;
        }

        public void AppendNode(ExternalNode node)
        {
            InsertNodeAt(node, Nodes.Count, null);
        }

        /// <summary>
        /// Inserts the node and then gives every attached object that has a parent a connector for
        /// it. A matching saved link with gMc set restores a saved instance, one with only gMb set
        /// reuses and renames an existing connector on the owner, and otherwise a fresh object
        /// instance is added. Restored connectors go into Gqx at the link's gMC position.
        /// </summary>
        public void InsertNodeAt(ExternalNode node, int index, IEnumerable<NodeLink> links)
        {
            Nodes.Insert(index, node);
            GetNameRegistry().Register(node.InstanceName, node);
            foreach (var instance in BX())
            {
                var connector = new ConnectorState();
                connector.Target = (AttachedObjectType)instance;
                var owner = connector.Target.Parent;
                if (owner != null)
                {
                    var lookup = new ConnectorLookup();
                    lookup.Binding = default(NodeLink);
                    if (links != null)
                    {
                        lookup.Binding = links.FirstOrDefault(connector.Matches);
                    }
                    if (lookup.Binding.gMc != null)
                    {
                        if (owner.RestoreObjectInstance(lookup.Binding.gMc) is FacilityNode existing)
                        {
                            existing.HIw = node;
                            existing.HIX = lookup.Binding.gMa;
                            connector.Target.Gqx.Insert(lookup.Binding.gMC, existing);
                        }
                    }
                    else if (lookup.Binding.gMb != null)
                    {
                        var existing = owner.Connectors.FirstOrDefault(lookup.Matches);
                        if (existing != null)
                        {
                            existing.HIw = node;
                            existing.HIX = lookup.Binding.gMa;
                            existing.InstanceName = lookup.Binding.gMB;
                            connector.Target.Gqx.Insert(lookup.Binding.gMC, existing);
                        }
                    }
                    else
                    {
                        owner.AddObjectInstance(node, index, connector.Target, node.NodeClassName);
                    }
                }
            }
            // Empty slots keep the parallel lists aligned. For example, inserting at 1 into
            // [n0,n2] gives [n0,new,n2]; n2's stored location and initial values shift to index 2,
            // matching its renumbered elementIndex.
            nodeLocations.Insert(index, null);
            initialValueOverrides.Insert(index, null);
            for (int position = 0, count = Nodes.Count; position < count; ++position)
            {
                Nodes[position].elementIndex = position;
            }
            RegisterInsertedNode(node, index, links);
        }

        /// <summary>
        /// Each attached object reports the links it drops into the shared list before the node
        /// leaves Nodes and the name registry. Parallel entries are removed only when elementIndex
        /// is not -1, and the detached node's own elementIndex is left unchanged.
        /// </summary>
        List<NodeLink> DetachNode(ExternalNode node, bool recursive)
        {
            var links = new List<NodeLink>();
            foreach (var instance in BX())
            {
                var element = (AttachedObjectType)instance;
                element.OnNodeDetached(node, recursive, links);
            }
            Nodes.Remove(node);
            GetNameRegistry().Unregister(node.InstanceName, node);
            if (node.elementIndex != -1)
            {
                nodeLocations.RemoveAt(node.elementIndex);
                initialValueOverrides.RemoveAt(node.elementIndex);
            }
            for (int index = 0, count = Nodes.Count; index < count; ++index)
            {
                Nodes[index].elementIndex = index;
            }
            links.AddRange(UnregisterNode(node, recursive));
            return links;
        }

        /// <summary>
        /// Swaps the node at one index without touching the parallel lists, so the stored location
        /// and initial values stay with the position. Does nothing if the same node is already
        /// there.
        /// </summary>
        void ReplaceExternalNodeAt(int index, ExternalNode node)
        {
            var adder = new IndexedObjectAdder();
            adder.Index3 = index;
            adder.Element = node;
            var previous = Nodes[adder.Index3];
            if (ReferenceEquals(previous, adder.Element))
            {
                return;
            }
            Nodes[adder.Index3] = adder.Element;
            UnregisterName(previous.InstanceName, previous);
            RegisterName(adder.Element.InstanceName, adder.Element);
            // One scope per distinct parent of the attached objects is opened, and all are
            // disposed together only after every OnNodeReplaced call has finished.
            using (new DisposableGroup(BX().Select(instance => instance.Parent).Distinct().ToList().Select(DelegateCache.Instance.DisposeModelScope).ToArray()))
            {
                foreach (var instance in BX())
                {
                    var element = (AttachedObjectType)instance;
                    element.OnNodeReplaced(previous, adder.Element);
                }
            }
            ForEachObject(adder.Add8);
        }

        /// <summary>
        /// Registers the node's name and lets every object add it, passing the index and any saved
        /// links along.
        /// </summary>
        void RegisterInsertedNode(ExternalNode node, int index, IEnumerable<NodeLink> links)
        {
            var state = new InsertNodeState();
            state.Element = node;
            state.Index4 = index;
            state.Items = links;
            RegisterName(state.Element.InstanceName, state.Element);
            ForEachObject(state.AddRange);
            RequestUpdate();
            Update(ChangeKind.glt);
        }

        /// <summary>
        /// Every object adds the links it drops to the shared results, which DetachNode appends to
        /// its own list.
        /// </summary>
        List<NodeLink> UnregisterNode(ExternalNode node, bool recursive)
        {
            var collector = new RangeCollector();
            collector.Element = node;
            collector.Recursive = recursive;
            collector.Results = new List<NodeLink>();
            UnregisterName(collector.Element.InstanceName, collector.Element);
            ForEachObject(collector.Collect);
            Update(ChangeKind.glt);
            return collector.Results;
        }

        /// <summary>
        /// Moves a node together with its stored location, its initial-value override and each
        /// attached object's connector, so all lists stay aligned. For example, moving from 0 to 2
        /// in [a,b,c] gives [b,c,a] in each list. ParentElement is skipped when moving connectors.
        /// </summary>
        void MoveNodeIndex(int fromIndex, int toIndex)
        {
            var swapper = new IndexPairSwapper();
            swapper.First = fromIndex;
            swapper.Second = toIndex;
            var node = GetObjects()[swapper.First];
            GetObjects().RemoveAt(swapper.First);
            GetObjects().Insert(swapper.Second, node);
            var location = nodeLocations[swapper.First];
            nodeLocations.RemoveAt(swapper.First);
            nodeLocations.Insert(swapper.Second, location);
            var initialValues = initialValueOverrides[swapper.First];
            initialValueOverrides.RemoveAt(swapper.First);
            initialValueOverrides.Insert(swapper.Second, initialValues);
            for (int index = 0; index < GetObjects().Count; index++)
            {
                GetObjects()[index].elementIndex = index;
            }
            foreach (AttachedObjectType element in BX())
            {
                if (!ReferenceEquals(element, ParentElement))
                {
                    var connector = element.Gqx[swapper.First];
                    element.Gqx.RemoveAt(swapper.First);
                    element.Gqx.Insert(swapper.Second, connector);
                }
            }
            ForEachObject(swapper.Swap);
        }

        /// <summary>
        /// Replaces each attached object's connector for the node with one of the new class and
        /// inserts it at the old index. Undo records are kept under this model's id. Passing the
        /// returned dictionary back as state restores the saved records instead of building new
        /// ones. Null is returned when neither the loop nor copy.Fill recorded anything.
        /// </summary>
        public object ChangeNodeClass(ExternalNode node, NodeObject nodeClass, object state)
        {
            var copy = new CopyInstancesState();
            copy.Element = node;
            copy.Context = nodeClass;
            var saved = state as Dictionary<Guid, object>;
            copy.Values = new Dictionary<Guid, object>();
            foreach (AttachedObjectType element in BX())
            {
                if (element.Gqx == null)
                {
                    // Attached objects without a connector list are skipped.
                    continue;
                }
                var connector = element.Gqx.FirstOrDefault(copy.Matches);
                if (connector != null)
                {
                    var owner = connector.Parent;
                    if (owner != null)
                    {
                        var index = element.Gqx.IndexOf(connector);
                        element.Gqx.Remove(connector);
                        connector.HIX = null;
                        connector.HIw = null;
                        FacilityNode replacement = null;
                        if (saved == null || saved.Count == 0)
                        {
                            // With no class given, the class from the model context is used.
                            if (copy.Context == null)
                            {
                                copy.Context = NodeObject.GetFromContext(HXo);
                            }
                            var result = owner.ReplaceElement((AttachedObjectType)connector, owner.GetDefinitionRegistry().B((FacilityModel)copy.Context), false);
                            replacement = result.Replacement as FacilityNode;
                            copy.Values[GetModelId()] = result.UndoRecord;
                            ((ObjectInstance)connector).RemoveInstance(replacement);
                        }
                        else
                        {
                            var result = owner.RestoreState(saved[GetModelId()]);
                            replacement = result.Replacement as FacilityNode;
                            copy.Values[GetModelId()] = result.UndoRecord;
                        }
                        replacement.HIw = copy.Element;
                        replacement.HIX = element;
                        element.Gqx.Insert(index, replacement);
                    }
                }
            }
            ForEachObject(copy.Fill);
            if (copy.Values.Count == 0)
            {
                return null;
            }
            return copy.Values;
        }

        public void NotifyNodeParentChanged(ExternalNode node)
        {
            var notifier = new ParentTransferNotifier();
            notifier.Element = node;
            // Listeners are visited with IncludingInherited scope and the IncludeOwn filter.
            ProcessListeners(new Action<IParentObjectListener>(notifier.Notify), ListenerScope.IncludingInherited, true, null, null, ListenerFilter.IncludeOwn);
        }

        /// <summary>
        /// Lookup order: an owned node's own location, then this model's stored override at the
        /// node's index, then the parent facility's answer, and last the node's own location. For
        /// example, a node inherited from a parent with no stored override here gets whatever the
        /// parent chain returns.
        /// </summary>
        public Location2 GetNodeLocation(ExternalNode node)
        {
            if ((object)node.Parent == this)
            {
                return node.GetLocation();
            }
            if (node.elementIndex >= 0 && node.elementIndex < nodeLocations.Count)
            {
                var location = nodeLocations[node.elementIndex];
                if (location.HasValue)
                {
                    return location.Value;
                }
            }
            if (ParentFacility != null)
            {
                return ParentFacility.GetNodeLocation(node);
            }
            return node.GetLocation();
        }

        /// <summary>
        /// A non-owned node's location is stored as an override here and never written to the node.
        /// MoveNode receives the value from before the change: the earlier override if one existed,
        /// otherwise the node's own location.
        /// </summary>
        public void SetNodeLocation(ExternalNode node, Location2 location)
        {
            var previous = node.GetLocation();
            if ((object)node.Parent == this)
            {
                node.SetLocation(location);
            }
            else if (node.elementIndex >= 0 && node.elementIndex < nodeLocations.Count)
            {
                var stored = nodeLocations[node.elementIndex];
                if (stored.HasValue)
                {
                    previous = stored.Value;
                }
                nodeLocations[node.elementIndex] = location;
            }
            MoveNode(node, previous);
        }

        /// <summary>
        /// An empty list counts as not all located.
        /// </summary>
        bool AllNodesLocated()
        {
            if (nodeLocations.Count > 0)
            {
                return nodeLocations.All(location => location.HasValue);
            }
            return false;
        }

        internal bool HasNodeLocation(ExternalNode node)
        {
            int index = node.elementIndex;
            if (index >= 0 && index < nodeLocations.Count)
            {
                return nodeLocations[index].HasValue;
            }
            return false;
        }

        /// <summary>
        /// Resolved in the same order as GetNodeLocation. With create true an override list is made
        /// on demand and returned even if empty; without it, an empty override falls through to the
        /// parent facility, which is always asked without create.
        /// </summary>
        public PendingOperation GetInitialValues(ExternalNode node, bool create = false)
        {
            if ((object)node.Parent == this)
            {
                return node.GetInitialValues();
            }
            if (node.elementIndex >= 0 && node.elementIndex < initialValueOverrides.Count)
            {
                var values = initialValueOverrides[node.elementIndex];
                if (values == null && create)
                {
                    values = node.CreateInitialValues(this);
                    initialValueOverrides[node.elementIndex] = values;
                }
                if (values != null)
                {
                    if (create || values.Count > 0)
                    {
                        return values;
                    }
                }
            }
            if (ParentFacility != null)
            {
                return ParentFacility.GetInitialValues(node);
            }
            return node.GetInitialValues();
        }

        /// <summary>
        /// True when any override list has been allocated, even an empty one.
        /// </summary>
        bool AnyNodeSpan()
        {
            if (initialValueOverrides.Count > 0)
            {
                return initialValueOverrides.Any(values => values != null);
            }
            return false;
        }

        /// <summary>
        /// The definition comes from the node's parent registry; when it is a NodeObject it is also
        /// registered in this model's registry, otherwise a node definition from the model context
        /// is used. Initial values come from the owner's definition when it is a FacilityModel,
        /// else from the node. A negative index appends the instance to the owner's Gqx.
        /// </summary>
        public FacilityNode CreateNodeInstance(string name, ExternalNode node, int index, Dorvetec.DorvetecEnums.ElementScope scope, AttachedObjectType owner, NodeObject nodeClass)
        {
            var definition = node.Parent.GetDefinitionRegistry().B((FacilityModel)(nodeClass ?? node.NodeClassName)) as NodeObject;
            if (definition != null)
            {
                GetDefinitionRegistry().A(definition, owner?.definition as FacilityModel, null);
            }
            if (definition == null)
            {
                definition = NodeObject.CreateForContext(HXo);
            }
            var instance = (FacilityNode)definition.CreateInstance(name);
            instance.SetScope(scope);
            instance.HIX = owner;
            instance.HIw = node;
            instance.SetRotationChanges(node.GetRotationChangesLocation());
            var values = (owner?.definition as FacilityModel)?.GetInitialValues(node) ?? node.GetInitialValues();
            values?.Apply(instance.propertyGroup, TableRow.ApplyMode.fDA);
            RegisterNode(instance, true, -1);
            if (owner != null)
            {
                if (index >= 0)
                {
                    owner.Gqx.Insert(index, instance);
                }
                else
                {
                    owner.Gqx.Add(instance);
                }
            }
            RefreshElement(instance);
            RaiseElementActivated(instance);
            NotifyNodeInserted(instance, GetProcesses().Count - 1);
            return instance;
        }

        public AttachedObjectType A(FacilityModel definition, Dorvetec.DorvetecEnums.ElementScope scope, Location2 location, AttachedObjectType owner = null) => PlaceObject(definition, scope, location, owner);

        public AttachedObjectType PlaceObjectInstance(FacilityModel definition, Dorvetec.DorvetecEnums.ElementScope scope, Location2 location, AttachedObjectType owner = null) => PlaceObject(definition, scope, location, owner);

        /// <summary>
        /// The definition is first replaced by the registry's copy from B, and then every ancestor
        /// below the root class that the registry lacks is registered too. The walk stops at a root
        /// class or a missing parent.
        /// </summary>
        public AttachedObjectType PlaceObject(FacilityModel definition, Dorvetec.DorvetecEnums.ElementScope scope, Location2 location, AttachedObjectType owner = null)
        {
            if (definition == null)
            {
                throw new ArgumentNullException();
            }
            definition = GetDefinitionRegistry().B(definition);
            for (FacilityModel parent = definition.ParentFacility; parent?.IsRootClass() == false; parent = parent.ParentFacility)
            {
                if (!GetDefinitionRegistry().ContainsInternal(parent))
                {
                    GetDefinitionRegistry().B(parent);
                }
            }
            var placed = AddElement(definition, GetUniqueName(definition.Name), scope, owner);
            placed?.a(location, ValueMode.Alternate);
            InstantiateDefaults(definition, scope, location, placed);
            Update(ChangeKind.glt);
            return placed;
        }

        /// <summary>
        /// The definition stays on buildingStack while its defaults are created, even if creation
        /// throws, so CreateDefaultReference can refuse to nest it again. For example, when A's
        /// default reference is A, or A leads to B and B back to A, the inner A is skipped.
        /// </summary>
        void InstantiateDefaults(FacilityModel definition, Dorvetec.DorvetecEnums.ElementScope scope, Location2 location, AttachedObjectType owner)
        {
            buildingStack.Push(definition);
            try
            {
                InstantiateDefaultReferences(definition, scope, location, owner);
            }
            finally
            {
                buildingStack.Pop();
            }
        }

        /// <summary>
        /// Only object-reference properties that resolve to an object definition for the placed
        /// object's property group are handled; they are ordered by the key defaults.Count gives.
        /// </summary>
        void InstantiateDefaultReferences(FacilityModel definition, Dorvetec.DorvetecEnums.ElementScope scope, Location2 location, AttachedObjectType owner)
        {
            var defaults = new DefaultsState();
            defaults.Target = owner;
            foreach (var property in definition.Bw().OfType<ObjectReferenceProperty>().OrderBy(defaults.Count))
            {
                if (property.GetObjectDefinition(defaults.Target.propertyGroup) == null)
                {
                    continue;
                }
                switch (property.DefaultValueInstantiation)
                {
                    // FirstInstance only links to an existing element, AutoCreateInstance always creates one, and
                    // FirstOrAutoCreateInstance creates one only when no existing element matches.
                    case GalteZa.DefaultValueInstantiation.FirstInstance:
                        LinkExistingDefault(defaults.Target, property);
                        break;
                    case GalteZa.DefaultValueInstantiation.AutoCreateInstance:
                        CreateDefaultReference(scope, location, defaults.Target, property);
                        break;
                    case GalteZa.DefaultValueInstantiation.FirstOrAutoCreateInstance:
                        if (!LinkExistingDefault(defaults.Target, property))
                        {
                            CreateDefaultReference(scope, location, defaults.Target, property);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The first element in Elements2 that matches has its name written into the placed
        /// object's reference property. Returns false when none matches, which lets the
        /// FirstOrAutoCreate case create one instead.
        /// </summary>
        bool LinkExistingDefault(AttachedObjectType element, ObjectReferenceProperty property)
        {
            var state = new DefaultLinkState();
            state.Context = property;
            state.Target = element;
            var existing = Elements2.FirstOrDefault(state.Matches);
            if (existing != null)
            {
                state.Target.propertyGroup[state.Context.dup].HXJ = existing.InstanceName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Skips definitions that are already being built. For a link definition a connector is
        /// created only when both node locations exist and are different objects, with NaN passed
        /// as the size the resolver may override. Any other definition is placed at the offset
        /// location through PlaceObject, which recurses into its own defaults, then rotated and
        /// resized only when the resolved size differs.
        /// </summary>
        void CreateDefaultReference(Dorvetec.DorvetecEnums.ElementScope scope, Location2 location, AttachedObjectType owner, ObjectReferenceProperty property)
        {
            var definition = property.GetObjectDefinition(owner.propertyGroup);
            if (buildingStack.Contains(definition))
            {
                return;
            }
            AttachedObjectType created = null;
            if (definition is LinkElement link)
            {
                var start = property.GetNodeLocations(owner.propertyGroup);
                var end = property.GetEndingNodeLocation(owner.propertyGroup);
                if (start != null && end != null && !ReferenceEquals(start, end))
                {
                    created = AddConnector(link, start, end, Dorvetec.DorvetecEnums.ElementScope.Public, null);
                    var size = property.ResolveSize(owner.propertyGroup, new ObjectSize(double.NaN, double.NaN, double.NaN));
                    (created as NetworkLink).ApplySize(size);
                }
            }
            else
            {
                created = PlaceObject(definition, scope, location + property.ResolveOffset(owner.propertyGroup, DoubleVector3.bGm), owner);
                var willBeRotated = property.ResolveYaw(owner.propertyGroup, created.Yaw);
                created.E(willBeRotated);
                var size = property.ResolveSize(owner.propertyGroup, created.GetObjectSize());
                if (size != created.GetObjectSize())
                {
                    created.A(size.Length, size.Width, size.Height);
                }
            }
            // The created object's name fills the reference property and the object is added to
            // the owner's GqY list.
            if (created != null)
            {
                owner.propertyGroup[property.dup].HXJ = created.InstanceName;
                owner.GqY.Add(created);
            }
        }

        /// <summary>
        /// Refuses a definition when CompareInheritance with this model gives gMZ or when it
        /// inherits from this model; every other definition is allowed.
        /// </summary>
        public bool CanPlace(FacilityModel definition)
        {
            if (definition.CompareInheritance(this) == FacilityRelation.gMZ || definition.InheritsFrom(this))
            {
                return false;
            }
            return true;
        }

    }
}
