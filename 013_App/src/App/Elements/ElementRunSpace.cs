/*
 * Holds one element's state during a simulation run, inside a parent object run space. The
 * constructor creates one StateRunSpace per element state and one ElementEvent per event binding,
 * in the element's order. Initialize, Clear and GetReportedStatistics walk those arrays. Trace,
 * warning and error calls are forwarded to the SimulationRun, stamped with the run clock's current
 * time when no time is given. Names and statistics labels are built by climbing
 * ParentObjectRunSpace2, which Detach can cut.
 */
namespace App.Elements
{
    using AddInRegistry;
    using AgentStatistics;
    using App.Definitions;
    using App.Diagnostics;
    using App.Expressions3;
    using App.Facility;
    using App.Model;
    using App.Tokens;
    using AutoCompleteProviders;
    using Constraints;
    using Engine;
    using GalteZa;
    using Dorvetec.DorvetecEnums;
    using System;
    using System.Runtime.CompilerServices;

    internal abstract class ElementRunSpace : ITraceSink, IDataSourceInfoProvider, IRunSpaceContext
    {
        /// <summary>
        /// Cleared by Detach. Afterwards IsRoot is true and hierarchical names drop their prefix.
        /// </summary>
        private ObjectRunSpace parentObjectRunSpace;

        public StateRunSpace[] StateRunSpaces;

        public ElementEvent[] EventRunSpaces;

        public readonly RefSetCache TableRows;

        public readonly Element Definition;

        /// <summary>The element the run space runs, as the execution contexts made over it take it for their instance (ElementExecutionContext passes Definition).</summary>
        public Element csT => Definition;
        private readonly SimulationRun simulationRun;
        private readonly CalendarCore timeSource;
        /// <summary>
        /// Reset to -1 by every Clear call.
        /// </summary>
        public int ActiveIndex = -1;
        public CalendarCore GetTimeSource()
        {
            return this.timeSource;
        }
        public CalendarCore r() => GetTimeSource();

        /// <summary>
        /// The counts of the element's states and events size the arrays, and empty lists share
        /// Array.Empty. The clock is taken from the simulation run once and kept for time-stamping.
        /// </summary>
        public ElementRunSpace(ObjectRunSpace parentObjectRunSpace, SimulationRun simOptions, Element definition)
        {
            this.TableRows = new RefSetCache(simOptions, this);
            this.StateRunSpaces = ((definition.States.Count <= 0) ? Array.Empty<StateRunSpace>() : new StateRunSpace[definition.States.Count]);
            this.EventRunSpaces = ((definition.Events.Count <= 0) ? Array.Empty<ElementEvent>() : new ElementEvent[definition.Events.Count]);
            this.parentObjectRunSpace = parentObjectRunSpace;
            this.Definition = definition;
            this.simulationRun = simOptions;
            this.timeSource = this.simulationRun.GetRunClock();
            int num = 0;
            foreach (StateValueProperty item in definition.States)
            {
                this.StateRunSpaces[num++] = item.CreateStateRunSpace(this);
            }
            num = 0;
            foreach (EventDefinitionBinding item2 in definition.Events)
            {
                this.EventRunSpaces[num++] = new ElementEvent(item2, this);
            }
        }

        public void Detach()
        {
            this.parentObjectRunSpace = null;
        }

        [SpecialName]
        public SimulationRun GetRunSpaceContext()
        {
            return this.simulationRun;
        }

        public SimulationRun aS()
        {
            return GetRunSpaceContext();
        }

        [SpecialName]
        public string GetDescription()
        {
            return this.Definition.Description;
        }

        [SpecialName]
        public string GetDisplayTitle()
        {
            if (string.IsNullOrWhiteSpace(this.GetDescription()))
            {
                return this.Definition.definition.Name;
            }
            return this.GetDescription();
        }

        /// <summary>
        /// Reporting is controlled by the element's boolean property, evaluated against the parent
        /// run space.
        /// </summary>
        public bool IsReportable()
        {
            return this.Definition.IsTrueFor(this.ParentObjectRunSpace2);
        }

        /// <summary>
        /// Nothing is reported when the element is not reportable. Otherwise each state reports
        /// when ReportStateStatistics allows it, which by default is every state.
        /// </summary>
        public virtual void GetReportedStatistics(IStatisticsArchive archive)
        {
            if (!this.IsReportable())
            {
                return;
            }
            StateRunSpace[] array = this.StateRunSpaces;
            foreach (StateRunSpace yv in array)
            {
                if (this.ReportStateStatistics(yv))
                {
                    yv.GetReportedStatistics(archive);
                }
            }
        }

        public virtual bool ReportStateStatistics(StateRunSpace state)
        {
            return true;
        }

        public override string ToString()
        {
            return this.Name;
        }

        public virtual UnitType DynamicUnits
        {
            get { return (UnitType)0; }
        }

        public virtual bool IsAgentPopulationMember
        {
            get { return false; }
        }

        public virtual bool IsAgentPopulationMemberOnFreeList
        {
            get { return false; }
        }

        public virtual bool IsAgentPopulationStaticParent
        {
            get { return false; }
        }

        public virtual bool IsAgentPopulationMemberOfStaticParent(ElementRunSpace other)
        {
            return false;
        }

        public virtual ElementRunSpace AgentParent
        {
            get { return null; }
        }

        public virtual bool IsDestroyable
        {
            get { return false; }
        }

        /// <summary>
        /// With doPositioning, every state is reinitialized. With calledDuringRuntimeAdded,
        /// statistics are initialized, and before that a state is reset if positioning is off, its
        /// element auto-resets when statistics are cleared and this run space is not destroyable.
        /// With both flags false nothing happens.
        /// </summary>
        public virtual void Initialize(bool doPositioning, bool calledDuringRuntimeAdded)
        {
            StateRunSpace[] array = this.StateRunSpaces;
            foreach (StateRunSpace yv in array)
            {
                if (doPositioning)
                {
                    yv.Reinitialize();
                }
                if (calledDuringRuntimeAdded)
                {
                    if (!doPositioning && yv.GetElementState().Element.AutoResetWhenStatisticsCleared && !this.IsDestroyable)
                    {
                        this.ResetState(yv);
                    }
                    yv.InitializeStatistics();
                }
            }
        }

        protected virtual void ResetState(StateRunSpace state)
        {
            state.ResetState();
        }

        public virtual void AfterInitialize()
        {
        }

        /// <summary>
        /// A kind of 0 clears no state or event, but ActiveIndex is still reset.
        /// </summary>
        public virtual void Clear(ResultKind kind)
        {
            if (kind != 0)
            {
                StateRunSpace[] array = this.StateRunSpaces;
                for (int i = 0; i < array.Length; i++)
                {
                    array[i].ClearState(kind);
                }
                ElementEvent[] array2 = this.EventRunSpaces;
                foreach (ElementEvent eventRunSpace in array2)
                {
                    eventRunSpace.Reset(kind);
                }
            }
            this.ActiveIndex = -1;
        }

        public virtual bool CanSkipWaitingForEvent(TokenRunSpace tokenRunSpace, ElementEvent eventEntry)
        {
            return false;
        }

        public virtual void NotifyReferenceAdded()
        {
        }

        public virtual void NotifyReferenceRemoved()
        {
        }

        public virtual string Name
        {
            get { return this.Definition.InstanceName; }
        }

        public virtual string HierarchicalName
        {
            get
            {
                // Example: an element "Queue" under "Srv1" under the root gives "Srv1.Queue",
                // because the root adds no prefix.
                if (this.ParentObjectRunSpace2 == null || ((ElementRunSpace)this.ParentObjectRunSpace2).IsRoot())
                {
                    return this.Name;
                }
                return this.ParentObjectRunSpace2.HierarchicalName + "." + this.Name;
            }
        }

        public virtual string DisplayName
        {
            get { return this.Name; }
        }

        [SpecialName]
        public virtual string GetHierarchicalDisplayName()
        {
            if (this.ParentObjectRunSpace2 == null || ((ElementRunSpace)this.ParentObjectRunSpace2).IsRoot())
            {
                return this.DisplayName;
            }
            return ((ElementRunSpace)this.ParentObjectRunSpace2).GetHierarchicalDisplayName() + "." + this.DisplayName;
        }

        [SpecialName]
        public string GetNameWithDisplay()
        {
            string text = this.Name;
            string text2 = this.DisplayName;
            // The cast comparison holds only when text2 is non-null. So a differing display name
            // gives "Display (Name)", for example "Server 1 (Srv1)"; otherwise just the name.
            if (text != text2 && (object)(text2 ?? "") == text2)
            {
                return $"{text2} ({text})";
            }
            return text;
        }

        [SpecialName]
        public string GetHierarchicalNameWithDisplay()
        {
            string text = this.HierarchicalName;
            string text2 = this.GetHierarchicalDisplayName();
            if (text != text2 && (object)(text2 ?? "") == text2)
            {
                return $"{text2} ({text})";
            }
            return text;
        }

        public virtual bool ValidateVolumeRateChange(double currentVolumeRate)
        {
            return true;
        }

        public virtual bool ValidateWeightRateChange(double currentVolumeRate)
        {
            return true;
        }

        public virtual bool TraceFlag
        {
            get { return this.GetRunSpaceContext().TraceFlag; }
        }

        /// <summary>
        /// Overloads without a time use the run clock's current time from d().
        /// </summary>
        public void traceMethod(TokenRunSpace tokenRunSpace, ExperimentPhase phase, string message)
        {
            this.traceMethod(this.GetTimeSource().d(), tokenRunSpace, phase, message);
        }

        public void traceMethod(double simulationTime, TokenRunSpace tokenRunSpace, ExperimentPhase phase, string message)
        {
            this.GetRunSpaceContext().traceMethod(simulationTime, tokenRunSpace, phase, message);
        }

        public void runtimeWarningHandler(ObjectRunSpace objectRunSpace, RuntimeWarning warning, TokenRunSpace tokenRunSpace, string reason, string recommendation, string details)
        {
            this.runtimeWarningHandler(objectRunSpace, warning, this.GetTimeSource().d(), tokenRunSpace, reason, recommendation, details);
        }

        public void runtimeWarningHandler(ObjectRunSpace objectRunSpace, RuntimeWarning warning, double simTime, TokenRunSpace tokenRunSpace, string reason, string recommendation, string details)
        {
            this.GetRunSpaceContext().runtimeWarningHandler(objectRunSpace, warning, simTime, tokenRunSpace, reason, recommendation, details);
        }

        public void runtimeErrorHandler(IRunSpaceContext runSpaceContext, ObjectInstance state, PropertyInstance pro, string message, ElementRunSpace fileItem)
        {
            this.runtimeErrorHandler(this.GetTimeSource().d(), runSpaceContext, state, pro, message, fileItem);
        }

        public void runtimeErrorHandler(double simTime, IRunSpaceContext runSpaceContext, ObjectInstance state, PropertyInstance pro, string message, ElementRunSpace fileItem)
        {
            this.GetRunSpaceContext().runtimeErrorHandler(simTime, runSpaceContext, state, pro, message, fileItem);
        }

        /// <summary>
        /// Labels a statistic by its owning object run space. A top-level owner gives its type name
        /// and display name; a nested owner gives its name and, unless this is a static parent, its
        /// display name. The loop then climbs ancestors that have parents. Example: Queue in Srv1
        /// in Line1 in the root gives text "Srv1.Queue"; the loop then sets Title "Srv1.Queue",
        /// Description "Line1" and Units to Line1's definition name, and stops at the root.
        /// </summary>
        public virtual DataSourceInfo GetStatisticsDataSourceInfo(string suffix)
        {
            DataSourceInfo result = default;
            ObjectRunSpace statisticsDataSourceIntelligentObject = this.GetStatisticsDataSourceIntelligentObject();
            // A missing owner yields "None" and, further down, "Unknown" units.
            if (statisticsDataSourceIntelligentObject?.ParentObjectRunSpace2 == null)
            {
                string instanceType = statisticsDataSourceIntelligentObject?.Definition.ParentName;
                result.Description = instanceType ?? "None";
                result.Group = statisticsDataSourceIntelligentObject?.Definition.DisplayName;
            }
            else
            {
                string name = statisticsDataSourceIntelligentObject?.Name;
                result.Description = name ?? "None";
                result.Group = (this.IsAgentPopulationStaticParent ? null : statisticsDataSourceIntelligentObject?.DisplayName);
            }
            string text = null;
            if (suffix != null)
            {
                if (statisticsDataSourceIntelligentObject?.ParentObjectRunSpace2 != null)
                {
                    text = statisticsDataSourceIntelligentObject.Name + " " + suffix;
                }
                else
                {
                    text = suffix;
                }
                result.Title = suffix;
            }
            else
            {
                if (statisticsDataSourceIntelligentObject != statisticsDataSourceIntelligentObject?.ParentObjectRunSpace2 && statisticsDataSourceIntelligentObject?.ParentObjectRunSpace2 != null)
                {
                    text = statisticsDataSourceIntelligentObject.Name + "." + this.Name;
                }
                else
                {
                    text = this.Name;
                }
                result.Title = this.Name;
            }
            string text2 = statisticsDataSourceIntelligentObject?.Definition.definition.Name;
            result.Units = text2 ?? "Unknown";
            ObjectRunSpace ancestor;
            if (statisticsDataSourceIntelligentObject?.ParentObjectRunSpace2 != null)
            {
                ancestor = statisticsDataSourceIntelligentObject.ParentObjectRunSpace2;
            }
            else
            {
                ancestor = statisticsDataSourceIntelligentObject;
            }
            if (ancestor != statisticsDataSourceIntelligentObject)
            {
                while (ancestor != null && ancestor.ParentObjectRunSpace2 != null)
                {
                    result.Title = text;
                    result.Description = ancestor.Name;
                    result.Units = ancestor.Definition.definition.Name;
                    text = result.Description + "." + text;
                    ancestor = ancestor.ParentObjectRunSpace2;
                }
            }
            return result;
        }

        public virtual ObjectRunSpace GetStatisticsDataSourceIntelligentObject()
        {
            if (this.ParentObjectRunSpace2 == null)
            {
                return null;
            }
            return this.ParentObjectRunSpace2;
        }

        public virtual ObjectRunSpace ContextObjectRunSpace { get { return this.ParentObjectRunSpace2; } }

        public ObjectRunSpace Parent { get { return this.ContextObjectRunSpace; } }

        public virtual ElementRunSpace ContextElementRunSpace { get { return this.ContextObjectRunSpace; } }

        public virtual ObjectRunSpace ParentObjectRunSpace { get { return this.ParentObjectRunSpace2; } }

        public ElementRunSpace ParentAlias { get { return this.Parent; } }

        public virtual ObjectRunSpace AssociatedObjectRunSpace { get { return null; } set { } }

        public ObjectRunSpace ParentLink { get { return this.AssociatedObjectRunSpace; } set { this.AssociatedObjectRunSpace = value; } }

        /// <summary>
        /// The parent accessors above all route through this property, so overriding it changes all
        /// of them.
        /// </summary>
        public virtual ObjectRunSpace ParentObjectRunSpace2 { get { return this.parentObjectRunSpace; } }

        public virtual Element MyElementInstance { get { return this.Definition; } }

        public virtual RefSetCache GetTableRowReferences()
        {
            return this.TableRows;
        }

        [SpecialName]
        public bool IsRoot()
        {
            return this.ParentObjectRunSpace2 == null;
        }

        /// <summary>
        /// Recurses up the parent chain and compares by reference.
        /// </summary>
        public bool IsDescendantOf(ObjectRunSpace parentObjectRunSpace)
        {
            if (this.ParentObjectRunSpace2 != null)
            {
                if (this.ParentObjectRunSpace2 == parentObjectRunSpace)
                {
                    return true;
                }
                return this.ParentObjectRunSpace2.IsDescendantOf(parentObjectRunSpace);
            }
            return false;
        }

        private IElementData elementData;

        protected virtual IElementData CreateElementData()
        {
            return new ElementDataAdapter(this);
        }

        /// <summary>
        /// Created on the first call through the overridable CreateElementData and reused
        /// afterwards.
        /// </summary>
        [SpecialName]
        public IElementData GetElementData()
        {
            if (this.elementData == null)
            {
                this.elementData = this.CreateElementData();
            }
            return this.elementData;
        }
    }
}
