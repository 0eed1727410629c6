/*
 * Maps each object class's interface-process enumeration to a slot in one flat process list. It
 * also builds the expression auto-complete choices and member lookups for a facility model, plus a
 * set of fixed function namespaces. An interface process is addressed by adding a per-class
 * offset, taken from an offset table indexed by the class's numeric value, to its enum value, and
 * the sum indexes Experiments2. The name, index and count helpers all go through
 * GetInterfaceProcessType. GetAutoCompleteChoices fills the list an editor shows, choosing one of
 * two branches by the Member10 flag, while GetAutoCompleteObject resolves one typed name to the
 * source of its members by trying each kind of model item in a fixed order. The function namespace
 * classes are singletons that list function names and resolve no members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Facility;
using App.Containers;
using App.Elements;
using App.Experimentation;
using App.Memory;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using PropertyGrid;
using Dorvetec;
using Dorvetec.Containers;
using GalteZa;
using GalteZa.Extensions;
using Timeline;
using ValueProviders;

namespace App.Facility
{
    internal partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
    {
        /// <summary>
        /// Picks the enum type whose members enumerate a class's interface processes. A class not
        /// in the switch yields null, and the Enum calls in the helpers below then throw
        /// ArgumentNullException.
        /// </summary>
        private static Type GetInterfaceProcessType(ObjectClass objectClass)
        {
            Type processType = (Type)null;
            switch (objectClass)
            {
                case ObjectClass.Object:
                    processType = typeof(ObjectInterfaceProcess);
                    break;
                case ObjectClass.Fixed:
                    processType = typeof(FixedInterfaceProcess);
                    break;
                case ObjectClass.Link:
                    processType = typeof(LinkInterfaceProcess);
                    break;
                case ObjectClass.Node:
                    processType = typeof(NodeInterfaceProcess);
                    break;
                case ObjectClass.Agent:
                    processType = typeof(AgentInterfaceProcess);
                    break;
                case ObjectClass.Entity:
                    processType = typeof(EntityInterfaceProcess);
                    break;
                case ObjectClass.Transporter:
                    processType = typeof(TransporterInterfaceProcess);
                    break;
            }
            return processType;
        }

        /// <summary>
        /// Turns a class-local process value back into its enum member name; Enum.GetName gives
        /// null when no member has that value.
        /// </summary>
        public static string GetInterfaceProcessName(ObjectClass objectClass, int index)
        {
            return Enum.GetName(FacilityModel.GetInterfaceProcessType(objectClass), (object)index);
        }

        /// <summary>
        /// Matches with NameComparer rather than Enum.Parse, so the comparison follows the model's
        /// naming rules. The result is the position in the Enum.GetNames array, which .NET orders
        /// by member value, or -1 when nothing matches.
        /// </summary>
        public static int GetInterfaceProcessIndex(ObjectClass objectClass, string name)
        {
            string[] names = Enum.GetNames(FacilityModel.GetInterfaceProcessType(objectClass));
            if (names != null)
            {
                for (int i = 0; i < names.Length; ++i)
                {
                    if (NameComparer.NamesEqual(name, names[i]))
                        return i;
                }
            }
            // Reached when no name compared equal, including for an enum with no members.
            return -1;
        }

        /// <summary>
        /// Adds up the member counts of each listed class's enum. With no arguments it returns 0,
        /// and a class listed twice is counted twice.
        /// </summary>
        public static int CountInterfaceProcesses(params ObjectClass[] interfaceProcessObjectClasses)
        {
            int count = 0;
            foreach (ObjectClass objectClass in interfaceProcessObjectClasses)
            {
                Type processType = FacilityModel.GetInterfaceProcessType(objectClass);
                count += Enum.GetValues(processType).Length;
            }
            return count;
        }

        /// <summary>
        /// Builds the start offsets into the flat process list, one entry per ObjectClass value in
        /// numeric order, each summing the process counts of the classes passed to
        /// CountInterfaceProcesses. A new ObjectClass[1] passes one element holding the zero-valued
        /// member. Example: if that class had 12 processes, entry 1 is 12, so process 0 of class 1
        /// lands at slot 12.
        /// </summary>
        private static int[] BuildInterfaceProcessOffsets()
        {
            return new int[7]
            {
        0,
        FacilityModel.CountInterfaceProcesses(new ObjectClass[1]),
        FacilityModel.CountInterfaceProcesses(ObjectClass.Object, ObjectClass.Agent),
        FacilityModel.CountInterfaceProcesses(ObjectClass.Object, ObjectClass.Agent, ObjectClass.Entity),
        FacilityModel.CountInterfaceProcesses(ObjectClass.Object, ObjectClass.Fixed),
        FacilityModel.CountInterfaceProcesses(new ObjectClass[1]),
        FacilityModel.CountInterfaceProcesses(ObjectClass.Object, ObjectClass.Fixed)
            };
        }

        /// <summary>
        /// Converts a class-local value to a slot in Experiments2 by adding the class's offset; an
        /// offset of 12 and an index of 3 give slot 15. The offset table needs an entry for every
        /// class value cast here, or the array access throws.
        /// </summary>
        private static int GetGlobalProcessIndex(ObjectClass objectClass, int index)
        {
            return FacilityModel.InterfaceProcessOffsets[(int)objectClass] + index;
        }

        /// <summary>
        /// Reads the slot directly, so the interface processes must sit in Experiments2 at their
        /// global positions. The index is not checked against the class's own enum, so a value past
        /// its end lands in the next class's slots.
        /// </summary>
        public ProcessElement GetInterfaceProcessByClass(ObjectClass objectClass, int index)
        {
            int globalIndex = FacilityModel.GetGlobalProcessIndex(objectClass, index);
            return this.Experiments2[globalIndex];
        }

        /// <summary>
        /// This overload and the six below cast the enum value to its class-local index and differ
        /// only in the ObjectClass they pass.
        /// </summary>
        public ProcessElement GetInterfaceProcess(ObjectInterfaceProcess process)
        {
            return this.GetInterfaceProcessByClass(ObjectClass.Object, (int)process);
        }

        public ProcessElement GetInterfaceProcess(FixedInterfaceProcess process)
        {
            return this.GetInterfaceProcessByClass(ObjectClass.Fixed, (int)process);
        }

        public ProcessElement GetInterfaceProcess(LinkInterfaceProcess process)
        {
            return this.GetInterfaceProcessByClass(ObjectClass.Link, (int)process);
        }

        public ProcessElement GetInterfaceProcess(NodeInterfaceProcess process)
        {
            return this.GetInterfaceProcessByClass(ObjectClass.Node, (int)process);
        }

        public ProcessElement GetInterfaceProcess(AgentInterfaceProcess process)
        {
            return this.GetInterfaceProcessByClass(ObjectClass.Agent, (int)process);
        }

        public ProcessElement GetInterfaceProcess(EntityInterfaceProcess process)
        {
            return this.GetInterfaceProcessByClass(ObjectClass.Entity, (int)process);
        }

        public ProcessElement GetInterfaceProcess(TransporterInterfaceProcess process)
        {
            return this.GetInterfaceProcessByClass(ObjectClass.Transporter, (int)process);
        }

        /// <summary>
        /// Same slot lookup as GetInterfaceProcessByClass, but the slot's process is passed to
        /// OverrideProcess with true, and the caller receives what OverrideProcess returns rather
        /// than the stored element itself.
        /// </summary>
        public ProcessElement GetOrCreateInterfaceProcess(ObjectClass objectClass, int index)
        {
            int globalIndex = FacilityModel.GetGlobalProcessIndex(objectClass, index);
            ProcessElement process = this.Experiments2[globalIndex];
            return this.OverrideProcess(process, true);
        }

        /// <summary>
        /// Virtual switch read by GetInterfaceProcessInformation; while it is false, enum values 1
        /// and 2 are left out of the list.
        /// </summary>
        protected virtual bool ShowCreatedDestroyingProcesses => false;

        /// <summary>
        /// Collects the selectable Object interface processes into items. The numbers below are
        /// ObjectInterfaceProcess values, not positions. Because the method is virtual, derived
        /// classes can add items for their own classes.
        /// </summary>
        public virtual void GetInterfaceProcessInformation(ICollection<INamedIndex> items)
        {
            List<int> excluded = new List<int>();
            if (!this.ShowCreatedDestroyingProcesses)
                excluded.AddRange((IEnumerable<int>)new int[2] { 1, 2 });
            // Without resource logic, values 3, 4, 5, 6, 9 and 10 are hidden too; with both flags
            // off, eight values are excluded in all.
            if (!this.ResourceLogic)
                excluded.AddRange((IEnumerable<int>)new int[6] { 3, 4, 6, 9, 10, 5 });
            // Items are tagged with ObjectClass.Object so that ResolveInterfaceProcessItem can map
            // them back to a slot.
            this.AddInterfaceProcessItems(items, typeof(ObjectInterfaceProcess), ObjectClass.Object, excluded);
        }

        /// <summary>
        /// Maps a chosen item back to its process. The cast throws InvalidCastException for any
        /// item that is not an InterfaceProcessChoiceItem, so only items built by
        /// AddInterfaceProcessItems may be passed in.
        /// </summary>
        public ResolvedInterfaceProcess ResolveInterfaceProcessItem(INamedIndex item, bool createOverride)
        {
            InterfaceProcessChoiceItem choiceItem = (InterfaceProcessChoiceItem)item;
            int index = FacilityModel.GetGlobalProcessIndex(choiceItem.EntityClass(), choiceItem.Index);
            ProcessElement process;
            // When the slot's process reports IsInterfaceProcessBound, the caller gets a process
            // only if it asked for an override; otherwise Process comes back null.
            if (this.Experiments2[index].IsInterfaceProcessBound())
            {
                if (createOverride)
                {
                    process = this.GetOrCreateInterfaceProcess(choiceItem.EntityClass(), choiceItem.Index);
                }
                else
                {
                    process = (ProcessElement)null;
                }
            }
            else
            {
                process = this.Experiments2[index];
                // The slot's process is returned as is, and CreatedOverride is forced false
                // because OverrideProcess was not called.
                createOverride = false;
            }

            // In the bound case, CreatedOverride echoes the caller's flag rather than anything
            // OverrideProcess reports.
            return new ResolvedInterfaceProcess { Process = process, CreatedOverride = createOverride };
        }

        /// <summary>
        /// Overload with no exclusions, so every enum value becomes an item.
        /// </summary>
        protected void AddInterfaceProcessItems(ICollection<INamedIndex> items, Type processType, ObjectClass objectClass) => this.AddInterfaceProcessItems(items, processType, objectClass, (List<int>)null);

        protected void AddInterfaceProcessItems(
          ICollection<INamedIndex> items,
          Type processType,
          ObjectClass objectClass,
          List<int> excluded)
        {
            // Values come in Enum.GetValues order, sorted by value. Exclusions are matched against
            // values, and a null list keeps all of them. Each item stores the value, its member
            // name and the class.
            foreach (int value in Enum.GetValues(processType))
            {
                if (excluded == null || !excluded.Contains(value))
                    items.Add((INamedIndex)new InterfaceProcessChoiceItem(value, Enum.GetName(processType, (object)value), objectClass));
            }
        }

        /// <summary>
        /// Fills choices for the editor. Member10 selects between two branches. In both, Member7
        /// skips the model items, Member12 also admits items whose reference property has creation
        /// state BreakpointScope.Element, and Member11 also admits items that are not public. The
        /// base class adds its own choices at the end.
        /// </summary>
        public override void GetAutoCompleteChoices(
          List<AutoCompleteChoice> choices,
          AutoCompleteOptions options,
          FacilityModel context)
        {
            if (options.HasFlag(AutoCompleteOptions.Member10))
            {
                // First branch: no choice is marked as an expression item, and most kinds below
                // are marked as having members.
                if (!options.HasFlag(AutoCompleteOptions.Member7))
                {
                    foreach (AttachedObjectType element in this.Elements2)
                    {
                        // An element is kept unless its owner's reference property has creation
                        // state Element, which Member12 overrides; a null owner or a property of
                        // another type keeps it.
                        if (!(element.Owner?.GetProperty() is ObjectReferenceProperty referenceProperty && referenceProperty.GetCreationState() == BreakpointScope.Element) || options.HasFlag(AutoCompleteOptions.Member12))
                        {
                            if (element.IsPublic() || options.HasFlag(AutoCompleteOptions.Member11))
                            {
                                string description = element.Description;
                                // Agent instances with a path reference set get a hint naming the
                                // instance. The blank-line separator is added only when text
                                // already exists, so an empty description does not start with
                                // blank lines.
                                if (element is AgentInstance agentInstance && (agentInstance.AbsolutePathReferencingSet() || agentInstance.RelativePathReferencingSet()))
                                {
                                    if (!string.IsNullOrEmpty(description))
                                        description += "\n\n";
                                    description += string.Format(ResourceStrings.AgentReferenceHint(), (object)element.InstanceName);
                                }
                                AutoCompleteChoice choice = new AutoCompleteChoice(element.Name, element.AutoCompleteChoiceType, (int)element.AutoCompleteChoiceIconIndex, description, null);
                                choice.SetHasMembers(true);
                                choices.Add(choice);
                            }
                        }
                    }
                    // A node is skipped if either its own owner or the owner of what it is
                    // attached to has an Element-scoped reference property, unless Member12 is
                    // set.
                    foreach (FacilityNode node in this.GetProcesses())
                    {
                        if (((node.Owner?.GetProperty() as ObjectReferenceProperty)?.GetCreationState() == BreakpointScope.Element || (node.AttachedTo?.Owner?.GetProperty() as ObjectReferenceProperty)?.GetCreationState() == BreakpointScope.Element) && !options.HasFlag(AutoCompleteOptions.Member12))
                            continue;
                        if (node.IsPublic() || options.HasFlag(AutoCompleteOptions.Member11))
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(node.Name, node.AutoCompleteChoiceType, (int)node.AutoCompleteChoiceIconIndex, node.Description, null);
                            choice.SetHasMembers(true);
                            choices.Add(choice);
                        }
                    }
                    // External nodes are offered by instance name with no visibility test. A blank
                    // or whitespace description is replaced by a default text naming the instance.
                    foreach (ExternalNode externalNode in this.GetObjects())
                    {
                        string description = externalNode.Description;
                        if (string.IsNullOrWhiteSpace(externalNode.Description))
                            description = string.Format(ResourceStrings.NodeDefaultDescription(), (object)externalNode.InstanceName);
                        AutoCompleteChoice choice = new AutoCompleteChoice(externalNode.InstanceName, AutoCompleteChoiceType.NodeReference, 21, description, null);
                        choice.SetHasMembers(true);
                        choices.Add(choice);
                    }
                    foreach (Element member in this.Elements3)
                    {
                        if ((member.Owner?.GetProperty() as ObjectReferenceProperty)?.GetCreationState() != BreakpointScope.Element || options.HasFlag(AutoCompleteOptions.Member12))
                        {
                            // In this branch a member is offered only if its definition is an
                            // ElementDefinitionBase reporting statistics or functions. A
                            // definition of any other type gives null, which fails the == true
                            // test.
                            if ((member.IsPublic() || options.HasFlag(AutoCompleteOptions.Member11)) && ((member.definition as ElementDefinitionBase)?.HasStatisticsOrFunctions() == true))
                            {
                                AutoCompleteChoice choice = new AutoCompleteChoice(member.Name, member.AutoCompleteChoiceType, (int)member.AutoCompleteChoiceIconIndex, member.Description, null);
                                choice.SetHasMembers(true);
                                choices.Add(choice);
                            }
                        }
                    }
                    // Member5 gates both definition lists. Member1 adds the definitions that are
                    // IHighLevelObject and Member2 those that are ISimProcess, each named by the
                    // registry's reference name.
                    if (options.HasFlag(AutoCompleteOptions.Member5))
                    {
                        if (options.HasFlag(AutoCompleteOptions.Member1))
                        {
                            foreach (FacilityModel definition in this.CollectNamedMembers((Func<FacilityModel, bool>)(model => model is IHighLevelObject)))
                            {
                                string referenceNameForDefinition = this.GetDefinitionRegistry().GetReferenceNameForDefinition(definition);
                                string description = definition.Description();
                                if (!string.IsNullOrEmpty(description))
                                    description += "\n\n";
                                description += string.Format(ResourceStrings.DefinitionReferenceHint(), (object)referenceNameForDefinition);
                                AutoCompleteChoice choice = new AutoCompleteChoice(referenceNameForDefinition, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, description, null);
                                choice.SetHasMembers(true);
                                choices.Add(choice);
                            }
                        }
                        if (options.HasFlag(AutoCompleteOptions.Member2))
                        {
                            foreach (FacilityModel definition in this.CollectNamedMembers((Func<FacilityModel, bool>)(model => model is ISimProcess)))
                            {
                                string referenceNameForDefinition = this.GetDefinitionRegistry().GetReferenceNameForDefinition(definition);
                                AutoCompleteChoice choice = new AutoCompleteChoice(referenceNameForDefinition, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, definition.Description(), null);
                                choice.SetHasMembers(true);
                                choices.Add(choice);
                            }
                        }
                    }
                    // Here tables appear only if their owner definition is accessible; the second
                    // branch adds every table.
                    foreach (Table2 table in this.GetTables())
                    {
                        if (table.GetScopeContext().GetOwnerDefinition().IsAccessible())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(table.Name, AutoCompleteChoiceType.Table, 12, table.Description, null);
                            choice.SetHasMembers(true);
                            choices.Add(choice);
                        }
                    }
                    // Member0 adds the Math namespace as a single choice.
                    if (options.HasFlag(AutoCompleteOptions.Member0))
                    {
                        AutoCompleteChoice choice = new AutoCompleteChoice(NamespaceObject.GetInstance().GetName(), AutoCompleteChoiceType.Namespace, 3, NamespaceObject.GetInstance().GetDescription(), null);
                        choice.SetHasMembers(true);
                        choices.Add(choice);
                    }
                }
            }
            else
            {
                // Second branch: model items are marked as expression items, and unlike the first
                // branch the function choices are added as well.
                if (!options.HasFlag(AutoCompleteOptions.Member7))
                {
                    foreach (AttachedObjectType element in this.Elements2)
                    {
                        if (!((element.Owner?.GetProperty() as ObjectReferenceProperty)?.GetCreationState() == BreakpointScope.Element) || options.HasFlag(AutoCompleteOptions.Member12))
                        {
                            if (element.IsPublic() || options.HasFlag(AutoCompleteOptions.Member11))
                            {
                                string description = element.Description;
                                if (element is AgentInstance agentInstance && (agentInstance.AbsolutePathReferencingSet() || agentInstance.RelativePathReferencingSet()))
                                {
                                    if (!string.IsNullOrEmpty(description))
                                        description += "\n\n";
                                    description += string.Format(ResourceStrings.AgentReferenceHint(), (object)element.InstanceName);
                                }
                                AutoCompleteChoice choice = new AutoCompleteChoice(element.Name, element.AutoCompleteChoiceType, (int)element.AutoCompleteChoiceIconIndex, description, null);
                                choice.SetHasMembers(true);
                                choice.SetIsExpressionItem(true);
                                choices.Add(choice);
                            }
                        }
                    }
                    // This branch lists Connectors where the first branch lists GetProcesses, with
                    // the same Element-scope and visibility tests.
                    foreach (FacilityNode node in this.Connectors)
                    {
                        if (((node.Owner?.GetProperty() as ObjectReferenceProperty)?.GetCreationState() == BreakpointScope.Element || (node.AttachedTo?.Owner?.GetProperty() as ObjectReferenceProperty)?.GetCreationState() == BreakpointScope.Element) && !options.HasFlag(AutoCompleteOptions.Member12))
                            continue;

                        if (node.IsPublic() || options.HasFlag(AutoCompleteOptions.Member11))
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(node.Name, node.AutoCompleteChoiceType, (int)node.AutoCompleteChoiceIconIndex, node.Description, null);
                            choice.SetHasMembers(true);
                            choice.SetIsExpressionItem(true);
                            choices.Add(choice);
                        }
                    }
                    if (options.HasFlag(AutoCompleteOptions.Member1))
                    {
                        foreach (FacilityModel definition in this.CollectNamedMembers((Func<FacilityModel, bool>)(model => model is IHighLevelObject)))
                        {
                            string referenceNameForDefinition = this.GetDefinitionRegistry().GetReferenceNameForDefinition(definition);
                            string description = definition.Description();
                            if (!string.IsNullOrEmpty(description))
                                description += "\n\n";
                            description += string.Format(ResourceStrings.DefinitionReferenceHint(), (object)referenceNameForDefinition);
                            AutoCompleteChoice choice = new AutoCompleteChoice(referenceNameForDefinition, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, description, null);
                            choice.SetHasMembers(true);
                            choice.SetIsExpressionItem(true);
                            choices.Add(choice);
                        }
                    }
                    if (options.HasFlag(AutoCompleteOptions.Member2))
                    {
                        foreach (FacilityModel definition in this.CollectNamedMembers((Func<FacilityModel, bool>)(model => model is ISimProcess)))
                        {
                            string referenceNameForDefinition = this.GetDefinitionRegistry().GetReferenceNameForDefinition(definition);
                            AutoCompleteChoice choice = new AutoCompleteChoice(referenceNameForDefinition, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, definition.Description(), null);
                            choice.SetHasMembers(true);
                            choice.SetIsExpressionItem(true);
                            choices.Add(choice);
                        }
                    }
                    // Unlike the first branch, no statistics-or-functions test is applied here.
                    foreach (Element member in this.Elements3)
                    {
                        if ((member.Owner?.GetProperty() as ObjectReferenceProperty)?.GetCreationState() != BreakpointScope.Element || options.HasFlag(AutoCompleteOptions.Member12))
                        {
                            if (member.IsPublic() || options.HasFlag(AutoCompleteOptions.Member11))
                            {
                                AutoCompleteChoice choice = new AutoCompleteChoice(member.Name, member.AutoCompleteChoiceType, (int)member.AutoCompleteChoiceIconIndex, member.Description, null);
                                choice.SetHasMembers(true);
                                choice.SetIsExpressionItem(true);
                                choices.Add(choice);
                            }
                        }
                    }
                    // Offers processes that are not interface processes (negative index) or that
                    // are overrides; a plain interface process is left out.
                    foreach (ProcessElement process in this.Experiments2)
                    {
                        if (process.interfaceProcessIndex < 0 || process.isOverride)
                        {
                            if (process.IsPublic() || options.HasFlag(AutoCompleteOptions.Member11))
                            {
                                AutoCompleteChoice choice = new AutoCompleteChoice(process.Name, process.AutoCompleteChoiceType, (int)process.AutoCompleteChoiceIconIndex, process.Description, null);
                                choice.SetHasMembers(true);
                                choice.SetIsExpressionItem(true);
                                choices.Add(choice);
                            }
                        }
                    }
                    // Member6 adds the keyword that GetAutoCompleteObject resolves to a new
                    // CandidateProvider.
                    if (options.HasFlag(AutoCompleteOptions.Member6))
                    {
                        AutoCompleteChoice choice = new AutoCompleteChoice(CandidateProvider.GetName(), AutoCompleteChoiceType.Keyword, 46, CandidateProvider.GetDescription(), null);
                        choice.SetHasMembers(true);
                        choices.Add(choice);
                    }
                    foreach (Table2 table in this.GetTables())
                    {
                        AutoCompleteChoice choice = new AutoCompleteChoice(table.Name, AutoCompleteChoiceType.Table, 12, table.Description, null);
                        choice.SetHasMembers(true);
                        choices.Add(choice);
                    }
                    // Member3 adds value-like items. Changeover matrices and lookup tables show
                    // their indexing pattern in the name, so a matrix M appears as M[row,col], and
                    // they are marked as having no members.
                    if (options.HasFlag(AutoCompleteOptions.Member3))
                    {
                        foreach (ChangeoverMatrix2 changeoverMatrix in this.GetChangeoverMatrices())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(changeoverMatrix.Name + "[row,col]", AutoCompleteChoiceType.ChangeoverMatrix, 24, changeoverMatrix.Description, null);
                            choice.SetHasMembers(false);
                            choice.SetIsExpressionItem(true);
                            choices.Add(choice);
                        }
                        foreach (UserFunctionTable lookupTable in this.GetLookupTables())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(lookupTable.Name + "[x]", AutoCompleteChoiceType.LookupTable, 13, lookupTable.Description, null);
                            choice.SetHasMembers(false);
                            choice.SetIsExpressionItem(true);
                            choices.Add(choice);
                        }
                        foreach (App.Experimentation.WorkSchedule workSchedule in (IEnumerable<IWorkSchedule>)this.WorkSchedules)
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(workSchedule.Name, AutoCompleteChoiceType.Schedule, 22, workSchedule.Description, null);
                            choice.SetHasMembers(true);
                            choices.Add(choice);
                        }
                        foreach (TableSchedule daySchedule in this.GetEnvironment().GetSchedules())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(daySchedule.Name, AutoCompleteChoiceType.Schedule, 22, daySchedule.Summary, null);
                            choice.SetHasMembers(true);
                            choices.Add(choice);
                        }
                        foreach (InputParameter2 inputParameter in this.GetInputParameters())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(inputParameter.Name, AutoCompleteChoiceType.InputParameter, 23, inputParameter.Description, null);
                            choice.SetHasMembers(false);
                            choice.SetIsExpressionItem(true);
                            choices.Add(choice);
                        }
                    }
                    // Lists are offered only when at least one exists, followed by the List
                    // keyword, which GetAutoCompleteObject resolves to GetLists().
                    if (options.HasFlag(AutoCompleteOptions.Member4) && this.GetLists().Count > 0)
                    {
                        foreach (ListDefinition list in this.GetLists())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(list.Name, list.AutoCompleteChoiceType, (int)list.AutoCompleteChoiceIconIndex, list.Description, null);
                            choice.SetHasMembers(false);
                            choice.SetIsExpressionItem(true);
                            choices.Add(choice);
                        }
                        AutoCompleteChoice listChoice = new AutoCompleteChoice("List", AutoCompleteChoiceType.Keyword, 14, ResourceStrings.ListKeywordDescription(), null);
                        listChoice.SetHasMembers(true);
                        choices.Add(listChoice);
                    }
                    // Under Member5 the default token comes first, described by
                    // TokenDefinition.Resolve for the project, followed by each defined token.
                    if (options.HasFlag(AutoCompleteOptions.Member5))
                    {
                        AutoCompleteChoice defaultTokenChoice = new AutoCompleteChoice(TokenDefinition.DefaultTokenName, AutoCompleteChoiceType.TokenReference, 16, TokenDefinition.Resolve(this.Project).Description, null);
                        defaultTokenChoice.SetHasMembers(true);
                        defaultTokenChoice.SetIsExpressionItem(true);
                        choices.Add(defaultTokenChoice);
                        foreach (TokenDefinition token in this.GetTokenDefinitions())
                        {
                            AutoCompleteChoice tokenChoice = new AutoCompleteChoice(token.Name, AutoCompleteChoiceType.TokenReference, 16, token.Description, null);
                            tokenChoice.SetHasMembers(true);
                            tokenChoice.SetIsExpressionItem(true);
                            choices.Add(tokenChoice);
                        }
                    }
                    foreach (ExternalNode externalNode in this.GetObjects())
                    {
                        string description = externalNode.Description;
                        if (string.IsNullOrWhiteSpace(externalNode.Description))
                            description = string.Format(ResourceStrings.NodeDefaultDescription(), (object)externalNode.InstanceName);
                        AutoCompleteChoice choice = new AutoCompleteChoice(externalNode.InstanceName, AutoCompleteChoiceType.NodeReference, 21, description, null);
                        choice.SetHasMembers(true);
                        choice.SetIsExpressionItem(true);
                        choices.Add(choice);
                    }
                    // Member0 appends the static object, standard and token choices in that order.
                    if (options.HasFlag(AutoCompleteOptions.Member0))
                    {
                        choices.AddRange(FacilityModel.GetObjectChoices());
                        choices.AddRange(FacilityModel.GetStandardChoices());
                        choices.AddRange(FacilityModel.GetTokenChoices());
                    }
                }
                // Function and namespace choices are added even when Member7 is set, because this
                // call sits outside that test.
                this.AddFunctionChoices(choices);
            }
            // Runs for both branches and every flag combination.
            base.GetAutoCompleteChoices(choices, options, context);
        }

        /// <summary>
        /// Returns the names of public expression functions. With a prefix, it keeps the names that
        /// start with it, ignoring case, and strips it, so the prefix "Ns." turns "Ns.Func" into
        /// "Func". The query is deferred, so the function collection is walked again each time the
        /// result is enumerated.
        /// </summary>
        private IEnumerable<string> GetFunctionNames(string prefix)
        {
            IEnumerable<string> names = this.GetExpressionFunctions().Where(function => function.IsPublic).Select(function => function.Name);
            if (!string.IsNullOrEmpty(prefix))
                names = names.Where(name => name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).Select(name => name.Substring(prefix.Length));
            return names;
        }

        /// <summary>
        /// Names without a dot, which are the functions outside any namespace.
        /// </summary>
        private IEnumerable<string> GetVisibleFunctionNames(string prefix)
        {
            return this.GetFunctionNames(prefix).Where(name => !name.Contains("."));
        }

        /// <summary>
        /// The part of each dotted name before its first dot, with duplicates removed, so "A.B" and
        /// "A.C.D" both give "A".
        /// </summary>
        private IEnumerable<string> GetNamespaceNames(string prefix)
        {
            return this.GetFunctionNames(prefix).Where(name => name.Contains(".")).Select(name => name.Substring(0, name.IndexOf('.'))).Distinct<string>();
        }

        /// <summary>
        /// Adds a choice for each top-level function, then one for each namespace. Functions whose
        /// result type is Any or ElementReference are marked as having members, matching
        /// ResolveAutoCompleteObject, which gives member lookups only for those types.
        /// </summary>
        private void AddFunctionChoices(List<AutoCompleteChoice> choices)
        {
            IEnumerable<string> functionNames = this.GetVisibleFunctionNames((string)null);
            foreach (string functionName in functionNames)
            {
                string description = (string)null;
                // Find may return null; the description then stays null and the choice is marked
                // as having no members.
                ExpressionFunctionItem function = this.GetExpressionFunctions().Find(functionName);
                if (function != null)
                    description = function.Description;
                bool returnsReference = function?.GetResultType() == ExpressionResultType.Any || function?.GetResultType() == ExpressionResultType.ElementReference;
                AutoCompleteChoice choice = new AutoCompleteChoice(functionName, AutoCompleteChoiceType.Function, 2, description, null);
                choice.SetIsExpressionItem(true);
                choice.SetHasMembers(returnsReference);
                choices.Add(choice);
            }
            foreach (string namespaceName in this.GetNamespaceNames((string)null))
            {
                // When a namespace shares its name with a top-level function, no second choice is
                // added. Instead, the first choice in the whole list with that Id, which may come
                // from an earlier section, is marked as having members. functionNames is evaluated
                // again for each check.
                if (functionNames.Contains(namespaceName))
                {
                    AutoCompleteChoice existing = choices.Find((Predicate<AutoCompleteChoice>)(item => object.Equals(item.Id, namespaceName)));
                    if (existing != null)
                        existing.SetHasMembers(true);
                }
                else
                {
                    // A namespace with no function of the same name gets its own entry, with an
                    // empty description.
                    AutoCompleteChoice choice = new AutoCompleteChoice(namespaceName, AutoCompleteChoiceType.Namespace, -1, "", null);
                    choice.SetHasMembers(true);
                    choices.Add(choice);
                }
            }
        }

        /// <summary>
        /// Resolves typed text to a function namespace, to a function that returns a reference, or
        /// to both at once.
        /// </summary>
        private IAutoCompleteSource ResolveAutoCompleteObject(string text, FacilityModel context)
        {
            IAutoCompleteSource namespaceSource = (IAutoCompleteSource)null;
            IAutoCompleteSource functionSource = (IAutoCompleteSource)null;
            foreach (string namespaceName in this.GetNamespaceNames((string)null))
            {
                // Every namespace is checked, so if several compare equal to the text, the last
                // one wins.
                if (NameComparer.NamesEqual(text, namespaceName))
                    namespaceSource = (IAutoCompleteSource)new AutoCompleteProvider(this, namespaceName);
            }
            string functionName = text;
            // Everything from the first parenthesis on is cut off, so a call typed as "F(1, 2)" is
            // looked up as "F".
            int parenthesisIndex = functionName.IndexOf('(');
            if (parenthesisIndex != -1)
                functionName = functionName.Substring(0, parenthesisIndex);
            ExpressionFunctionItem function = this.GetExpressionFunctions().Find(functionName);
            // Only functions returning Any or ElementReference have members to offer.
            if (function != null && (function.GetResultType() == ExpressionResultType.Any || function.GetResultType() == ExpressionResultType.ElementReference))
                functionSource = (IAutoCompleteSource)new ExpressionAutoComplete(function);
            // If both are found, the result is a CompositeObject over the two sources, namespace
            // first. If only one is found, that one is returned; if neither, null.
            return namespaceSource == null || functionSource == null ? (namespaceSource == null ? (functionSource == null ? (IAutoCompleteSource)null : functionSource) : namespaceSource) : (IAutoCompleteSource)new CompositeObject(new IAutoCompleteSource[] { namespaceSource, functionSource });
        }

        /// <summary>
        /// Resolves a name to the source of its members. The checks run in a fixed order and the
        /// first match returns, so an element, node or definition named like a keyword shadows that
        /// keyword.
        /// </summary>
        public override IAutoCompleteSource GetAutoCompleteObject(string name, AutoCompleteOptions options, FacilityModel context)
        {
            foreach (AttachedObjectType element in this.Elements2)
            {
                if (NameComparer.NamesEqual(element.Name, name))
                    return (IAutoCompleteSource)element;
            }
            foreach (FacilityNode node in this.Connectors)
            {
                if (NameComparer.NamesEqual(node.Name, name))
                    return (IAutoCompleteSource)node;
            }
            // Definitions are matched on ExpressionIdentifier rather than on Name.
            foreach (FacilityModel definition in this.CollectNamedMembers((Func<FacilityModel, bool>)null))
            {
                if (NameComparer.NamesEqual(definition.ExpressionIdentifier, name))
                    return (IAutoCompleteSource)definition;
            }
            // The candidate and owner keywords yield a new provider bound to this model on every
            // call.
            if (NameComparer.KeywordEquals(name, CandidateProvider.GetName()))
                return (IAutoCompleteSource)new CandidateProvider(this);
            if (NameComparer.KeywordEquals(name, OwnerProvider.GetName()))
                return (IAutoCompleteSource)new OwnerProvider(this);
            foreach (Element member in this.Elements3)
            {
                if (NameComparer.NamesEqual(member.Name, name))
                    return (IAutoCompleteSource)member;
            }
            foreach (ProcessElement process in this.Experiments2)
            {
                if (NameComparer.NamesEqual(process.Name, name))
                    return (IAutoCompleteSource)process;
            }
            foreach (Table2 table in this.GetTables())
            {
                if (NameComparer.NamesEqual(table.Name, name))
                    return (IAutoCompleteSource)table;
            }
            foreach (App.Experimentation.WorkSchedule workSchedule in (IEnumerable<IWorkSchedule>)this.WorkSchedules)
            {
                if (NameComparer.NamesEqual(workSchedule.Name, name))
                    return (IAutoCompleteSource)workSchedule;
            }
            foreach (TableSchedule daySchedule in this.GetEnvironment().GetSchedules())
            {
                if (NameComparer.NamesEqual(daySchedule.Name, name))
                    return (IAutoCompleteSource)daySchedule;
            }
            // The default token name is tested as a keyword before the named tokens.
            if (NameComparer.KeywordEquals(TokenDefinition.DefaultTokenName, name))
                return (IAutoCompleteSource)TokenDefinition.Resolve(this.Project);
            foreach (TokenDefinition token in this.GetTokenDefinitions())
            {
                if (NameComparer.NamesEqual(token.Name, name))
                    return (IAutoCompleteSource)token;
            }
            foreach (ExternalNode externalNode in this.GetObjects())
            {
                // For an external node, its NodeClassName is returned rather than the node itself.
                if (NameComparer.NamesEqual(externalNode.InstanceName, name))
                    return (IAutoCompleteSource)externalNode.NodeClassName;
            }
            // Matches the List keyword choice added by GetAutoCompleteChoices.
            if (NameComparer.KeywordEquals("List", name))
                return (IAutoCompleteSource)this.GetLists();
            // The namespace singletons are compared by their GetName, so changing a name in its
            // class changes the keyword recognized here.
            if (NameComparer.KeywordEquals(EnumProvider.GetInstance().GetName(), name))
                return (IAutoCompleteSource)EnumProvider.GetInstance();
            if (NameComparer.KeywordEquals(NamespaceProvider.GetInstance().GetName(), name))
                return (IAutoCompleteSource)NamespaceProvider.GetInstance();
            if (NameComparer.KeywordEquals(NamespaceObject.GetInstance().GetName(), name))
                return (IAutoCompleteSource)NamespaceObject.GetInstance();
            if (NameComparer.KeywordEquals(KeywordProvider.GetInstance().GetName(), name))
                return (IAutoCompleteSource)KeywordProvider.GetInstance();
            if (NameComparer.KeywordEquals(FunctionProvider.GetInstance().GetName(), name))
                return (IAutoCompleteSource)FunctionProvider.GetInstance();
            if (NameComparer.KeywordEquals(SymbolProvider.GetInstance().GetName(), name))
                return (IAutoCompleteSource)SymbolProvider.GetInstance();
            if (NameComparer.KeywordEquals(LocationProvider.GetInstance().GetName(), name))
                return (IAutoCompleteSource)LocationProvider.GetInstance();
            if (NameComparer.KeywordEquals(RequirementProvider.GetInstance().GetName(), name))
                return (IAutoCompleteSource)RequirementProvider.GetInstance();
            if (NameComparer.KeywordEquals(ModelObjectReference.GetName(), name))
                return (IAutoCompleteSource)new ModelObjectReference(this);
            if (NameComparer.KeywordEquals(ParentObjectProvider.GetName(), name))
                return (IAutoCompleteSource)new ParentObjectProvider();
            // Function namespaces and reference-returning functions are tried only after every
            // named item, and the base class comes last.
            IAutoCompleteSource source = this.ResolveAutoCompleteObject(name, context);
            if (source != null)
                return source;
            return base.GetAutoCompleteObject(name, options, context);
        }

        /// <summary>
        /// Resource-related choices follow the ResourceLogic flag alone.
        /// </summary>
        public override bool CanShowResourceRelatedAutoCompleteChoices => this.ResourceLogic;

        /// <summary>
        /// Workstation choices also need facility view support and at least one object in
        /// GetObjects.
        /// </summary>
        public override bool CanShowWorkstationRelatedAutoCompleteChoices => this.ResourceLogic && this.SupportsFacilityView && this.GetObjects().Count > 0;

        /// <summary>
        /// The allocation queue and CurrentCapacity states are shown only when resource choices
        /// are. TraceFlag is never shown, and any other state is left to the base class.
        /// </summary>
        public override bool CanShowStateAutoCompleteChoice(StateVariable2 state)
        {
            if (NameComparer.NamesEqual(state.Name, AllocationQueueName) || NameComparer.NamesEqual(state.Name, "CurrentCapacity"))
                return this.CanShowResourceRelatedAutoCompleteChoices;
            return !NameComparer.NamesEqual(state.Name, "TraceFlag") && base.CanShowStateAutoCompleteChoice(state);
        }

        public override AutoCompleteChoiceType AutoCompleteChoiceType => AutoCompleteChoiceType.ObjectReference;

        public override ColorIndex AutoCompleteChoiceIconIndex => ColorIndex.Member7;
    }
}
namespace AutoCompleteProviders
{
	/// <summary>
	/// A namespace of expressions whose functions the expression compiler resolves by name: it offers
	/// those functions and has no members of its own, so lookups on it always return null.
	/// </summary>
	internal abstract class FunctionNamespaceSource : IAutoCompleteSource
	{
		/// <summary>
		/// Returned by GetName; FacilityModel compares it as a keyword and uses it as the choice
		/// text.
		/// </summary>
		private readonly string name;

		/// <summary>
		/// Offered in this order; the array is held as passed, not copied.
		/// </summary>
		private readonly string[] functionNames;

		/// <summary>
		/// Stores the caller's array reference; each derived singleton passes its own array
		/// literal.
		/// </summary>
		protected FunctionNamespaceSource(string name, string[] functionNames)
		{
			this.name = name;
			this.functionNames = functionNames;
		}

		public string GetName()
		{
			return this.name;
		}

		public abstract string GetDescription();

		/// <summary>
		/// Adds one function choice per name only when Member10 is clear. So when FacilityModel
		/// offers the Math entry under Member10, looking into it here yields no choices.
		/// </summary>
		public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel ctx)
		{
			if (!flags.HasFlag(AutoCompleteOptions.Member10))
			{
				foreach (string functionName in this.functionNames)
				{
					// Each name is added as written, so a dotted entry such as RegEx.Contains
					// appears as one choice.
					AutoCompleteChoice choice = new AutoCompleteChoice(functionName, AutoCompleteChoiceType.Function, 2, null);
					choice.A(true);
					choices.Add(choice);
				}
			}
		}

		public IAutoCompleteSource GetAutoCompleteObject(string identifier, AutoCompleteOptions flags, FacilityModel ctx)
		{
			return null;
		}
	}

	/// <summary>
	/// The String namespace of expressions. It offers the String functions: those registered under NamedInstructionNamespace.String and the RegEx and Json members the expression compiler resolves by name. It has no members of its own, so
	/// lookups on it always return null.
	/// </summary>
	internal sealed class NamespaceProvider : FunctionNamespaceSource
	{
		/// <summary>
		/// One shared instance is built when the type is initialized; the private constructor
		/// leaves GetInstance as the only way to reach it.
		/// </summary>
		private static readonly NamespaceProvider Instance = new NamespaceProvider();

		/// <summary>
		/// "String" is the keyword GetAutoCompleteObject matches for this namespace.
		/// </summary>
		private NamespaceProvider() : base("String", new string[]
		{
			"Compare",
			"CompareIgnoreCase",
			"CompareSequenceNumbers",
			"Contains",
			"Empty",
			"Format",
			"FromDateTime",
			"FromList",
			"FromReal",
			"IndexOf",
			"Length",
			"NewLine",
			"Replace",
			"Substring",
			"ToDateTime",
			"ToLower",
			"ToReal",
			"ToUpper",
			"Trim",
			"RegEx.Contains",
			"RegEx.Replace",
			"Json.Count",
			"Json.Value"
		})
		{
		}

		public static NamespaceProvider GetInstance()
		{
			return NamespaceProvider.Instance;
		}

		/// <summary>
		/// The description text comes from the resource strings.
		/// </summary>
		public override string GetDescription()
		{
			return ResourceStrings.StringNamespaceDescription();
		}
	}

	/// <summary>
	/// The Math namespace of expressions. It offers the Math functions: those registered under NamedInstructionNamespace.Math and If, SumOfSamples and ExpectedValue, which the expression compiler resolves by name. It has no members of its own, so
	/// lookups on it always return null.
	/// </summary>
	internal sealed class NamespaceObject : FunctionNamespaceSource
	{
		/// <summary>
		/// Same single-instance pattern; FacilityModel also offers this instance directly as a
		/// choice under Member0.
		/// </summary>
		private static readonly NamespaceObject Instance = new NamespaceObject();

		/// <summary>
		/// "Math" is both the keyword matched and the text of the namespace choice.
		/// </summary>
		private NamespaceObject() : base("Math", new string[]
		{
			"Abs",
			"ACos",
			"AlmostEqual",
			"ASin",
			"ATan",
			"Ceiling",
			"Cos",
			"Equal",
			"Exp",
			"ExpectedValue",
			"Floor",
			"GreaterThan",
			"GreaterThanOrEqual",
			"If",
			"IsNaN",
			"LessThan",
			"LessThanOrEqual",
			"Log",
			"Max",
			"Min",
			"Pow",
			"Remainder",
			"Round",
			"Sin",
			"Sqrt",
			"SumOfSamples",
			"Tan"
		})
		{
		}

		public static NamespaceObject GetInstance()
		{
			return NamespaceObject.Instance;
		}

		public override string GetDescription()
		{
			return ResourceStrings.MathNamespaceDescription();
		}
	}

	/// <summary>
	/// The Random namespace of expressions. It offers the Random distributions registered under NamedInstructionNamespace.Random. It has no members of its own, so
	/// lookups on it always return null.
	/// </summary>
	internal sealed class KeywordProvider : FunctionNamespaceSource
	{
		/// <summary>
		/// Same single-instance pattern as the String namespace.
		/// </summary>
		private static readonly KeywordProvider Instance = new KeywordProvider();

		/// <summary>
		/// "Random" is the keyword GetAutoCompleteObject matches for this namespace.
		/// </summary>
		private KeywordProvider() : base("Random", new string[]
		{
			"Bernoulli",
			"Beta",
			"Binomial",
			"Boolean",
			"Continuous",
			"Discrete",
			"Erlang",
			"Exponential",
			"Gamma",
			"Geometric",
			"JohnsonSB",
			"JohnsonSU",
			"LogLogistic",
			"LogNormal",
			"NegativeBinomial",
			"Normal",
			"PearsonVI",
			"Pert",
			"Poisson",
			"Triangular",
			"Uniform",
			"Weibull"
		})
		{
		}

		public static KeywordProvider GetInstance()
		{
			return KeywordProvider.Instance;
		}

		public override string GetDescription()
		{
			return ResourceStrings.RandomNamespaceDescription();
		}
	}

	/// <summary>
	/// The Run namespace of expressions. It offers the Run values registered under NamedInstructionNamespace.Run. It has no members of its own, so
	/// lookups on it always return null.
	/// </summary>
	internal sealed class FunctionProvider : FunctionNamespaceSource
	{
		/// <summary>
		/// Same single-instance pattern as the String namespace.
		/// </summary>
		private static readonly FunctionProvider Instance = new FunctionProvider();

		/// <summary>
		/// "Run" is the keyword GetAutoCompleteObject matches for this namespace.
		/// </summary>
		private FunctionProvider() : base("Run", new string[]
		{
			"EndingTime",
			"ExperimentName",
			"FreezePeriod",
			"Mode",
			"ModelName",
			"ProjectName",
			"RandomnessDisabled",
			"RealTimeClock",
			"ReplicationNumber",
			"ReplicationsRequired",
			"ResultSetId",
			"ResultSetTimeStampUtcString",
			"RunNumber",
			"ScenarioName",
			"TimeNow",
			"TimeNowUtc",
			"TimeNowUtcOffset",
			"UpdateInterval",
			"WarmUpPeriod"
		})
		{
		}

		public static FunctionProvider GetInstance()
		{
			return FunctionProvider.Instance;
		}

		public override string GetDescription()
		{
			return ResourceStrings.RunNamespaceDescription();
		}
	}

	/// <summary>
	/// The DateTime namespace of expressions. It offers the DateTime functions registered under NamedInstructionNamespace.DateTime. It has no members of its own, so
	/// lookups on it always return null.
	/// </summary>
	internal sealed class SymbolProvider : FunctionNamespaceSource
	{
		/// <summary>
		/// Same single-instance pattern as the String namespace.
		/// </summary>
		private static readonly SymbolProvider Instance = new SymbolProvider();

		/// <summary>
		/// "DateTime" is the keyword GetAutoCompleteObject matches for this namespace.
		/// </summary>
		private SymbolProvider() : base("DateTime", new string[]
		{
			"DayOfMonth",
			"DayOfWeek",
			"DayOfYear",
			"DaysInMonth",
			"FromString",
			"Hour",
			"Minute",
			"Month",
			"Second",
			"SystemNow",
			"SystemNowUtc",
			"ToString",
			"Year"
		})
		{
		}

		public static SymbolProvider GetInstance()
		{
			return SymbolProvider.Instance;
		}

		public override string GetDescription()
		{
			return ResourceStrings.DateTimeNamespaceDescription();
		}
	}
}
