/*
 * Three adapters expose model objects through interfaces that other libraries consume. Each keeps
 * the wrapped object in a readonly field set by its constructor and reads through to it on every
 * call, so values follow the wrapped object's current state. ObjectDescriptor answers display,
 * capacity, exception-list and kind questions about an attached object, and builds property-grid
 * items from the table rows tied to that object's instance name. TargetResultAdapter forwards a
 * target result's figures, turning a bound into NaN when its expression is blank.
 * ExpressionAdapter presents a resource usage log expression with its name, data format and
 * converted unit type.
 */
using System;
using System.ComponentModel;
using System.Linq;
using AgentModel;
using App.Definitions;
using App.Facility;
using App.Interop;
using App.Model;
using App.ResourceLocations;
using UnitConverter = TransformScopes.UnitConverter;
using App.Tables;
using App.Transporters;
using PropertyGrid;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace App.Adapters2
{
    /// <summary>
    /// Wraps one attached object for scheduling and property-grid use; every member reads the
    /// wrapped object again rather than caching anything.
    /// </summary>
    internal class ObjectDescriptor : IScheduleObject, IGridObject
    {
        private readonly AttachedObjectType subject;
        /// <summary>
        /// Used only to choose edit or browse mode when grid items are built, based on whether its
        /// owner is interactive.
        /// </summary>
        private readonly ModelResultsSource resultsSource;

        public ObjectDescriptor(AttachedObjectType attachedObject, ModelResultsSource modelResultsSource)
        {
            subject = attachedObject;
            resultsSource = modelResultsSource;
        }

        internal AttachedObjectType GetSubject()
        {
            return subject;
        }

        public string DisplayCategory
        {
            get
            {
                // A display category given by reference gets no category, so an empty string is shown.
                if (subject.GetDisplayInfo().IsAReference())
                {
                    return string.Empty;
                }
                return subject.GetDisplayInfo().Category;
            }
        }

        public string ObjectName
        {
            get { return subject.ObjectName; }
        }

        public string StaticDisplayName
        {
            get { return subject.DisplayName; }
        }

        /// <summary>
        /// Although nullable, it only ever yields true or false, by comparing the capacity's
        /// category string with the WorkSchedule enum name.
        /// </summary>
        public bool? CapacityTypeIsWorkSchedule
        {
            get
            {
                var capacity = subject.Capacity();
                return capacity.Category == CapacityType.WorkSchedule.ToString();
            }
        }

        public IBindingList WorkDayExceptions
        {
            get { return subject.WorkDayExceptions().ListData; }
        }

        public IBindingList WorkPeriodExceptions
        {
            get { return subject.WorkPeriodExceptions().ListData; }
        }

        public bool IsResource
        {
            get
            {
                var element = subject.Element;
                var resourceElement = element as FacilityModel;
                // True only when both the element's resource logic is on and the object's grid
                // options ask for expansion in the grid.
                return resourceElement.ResourceLogic && subject.GridOptions().ExpandInGrid();
            }
        }

        public bool IsTransporter
        {
            get { return subject is TransporterInstance; }
        }

        public bool IsAgent
        {
            get { return subject is AgentInstance; }
        }

        /// <summary>
        /// Returns null rather than an empty array when the object is not a BreakpointElement;
        /// otherwise it gives node names in the order of Nodes.
        /// </summary>
        public string[] GetNodeNames()
        {
            var breakpointElement = subject as BreakpointElement;
            return breakpointElement == null ? null : breakpointElement.Nodes.Select(n => n.ObjectName).ToArray();
        }

        public string GetGridObjectClassName()
        {
            return subject.GetGridObjectClassName();
        }

        public string GetGridObjectDescription()
        {
            return subject.GetGridObjectDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return subject.GetGridObjectInstanceName();
        }

        /// <summary>
        /// Appends to the list it is given and returns that same list; when info is not a
        /// FacilityModel, the list comes back untouched.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList itempList, PropertyGridContext info)
        {
            var element = info as FacilityModel;
            if (element != null)
            {
                // Passed by ref to each AddItemToBrowseList call, so each row's call receives
                // whatever value the previous row's call left.
                var categoriseForGrid = 1000;
                // Gathers the table rows bound to this object's instance name, with both optional
                // arguments left null.
                var propertyMappings = element.GetTables().BuildRunSpaceWithModel(subject.InstanceName, null, null);
                // A null row collection is treated as having no rows, and the loop is skipped.
                if (propertyMappings.GetRows() != null)
                {
                    foreach (RowRef propertyMapping in propertyMappings.GetRows())
                    {
                        // Each row's property type adds its own items to the list: EditMode when
                        // the results owner is interactive, BrowseMode otherwise.
                        propertyMapping.Table.PropertyType().AddItemToBrowseList(itempList, info, propertyMapping.Row, null, resultsSource.GetOwner().IsInteractive ? TableGridBinder.ValueMode.EditMode : TableGridBinder.ValueMode.BrowseMode, ref categoriseForGrid);
                    }
                }
            }
            return itempList;
        }
    }

    /// <summary>
    /// Passes the figures of one target result straight through; only the two bounds are reshaped.
    /// </summary>
    internal class TargetResultAdapter : IResultTarget
    {
        private readonly ITargetResult targetResult;

        public TargetResultAdapter(ITargetResult iTargetResult)
        {
            targetResult = iTargetResult;
        }

        public bool IsDateTimeTarget
        {
            get { return targetResult.Target.TargetType == TargetType.DateTime; }
        }

        /// <summary>
        /// Callers can check this before reading the members that go through Target.
        /// </summary>
        public bool IsOk
        {
            get { return targetResult.Target != null; }
        }

        public double LowerBound
        {
            get
            {
                var lowerBoundExpression = targetResult.Target.LowerBoundExpression;
                // NaN stands for "no lower bound": a null, empty or whitespace expression such as
                // "  " gives NaN even when LowerBound holds a number.
                return string.IsNullOrWhiteSpace(lowerBoundExpression) ? double.NaN : targetResult.LowerBound;
            }
        }

        public double LowerPercentile
        {
            get { return targetResult.LowerPercentile; }
        }

        public string Owner
        {
            get { return targetResult.Owner; }
        }

        public string PlanStatus
        {
            get { return targetResult.PlanStatus; }
        }

        public double PlanValue
        {
            get { return targetResult.PlanValue; }
        }

        public double RiskAboveLowerBoundProbability
        {
            get { return targetResult.RiskAboveLowerBoundProbability; }
        }

        public global::System.Drawing.Color RiskAboveLowerBoundProbabilityColor
        {
            get { return targetResult.RiskAboveLowerBoundProbabilityColor; }
        }

        public double RiskAverage
        {
            get { return targetResult.RiskAverage; }
        }

        public double RiskBelowUpperBoundProbability
        {
            get { return targetResult.RiskBelowUpperBoundProbability; }
        }

        public global::System.Drawing.Color RiskBelowUpperBoundProbabilityColor
        {
            get { return targetResult.RiskBelowUpperBoundProbabilityColor; }
        }

        public double RiskWithinBoundsProbability
        {
            get { return targetResult.RiskWithinBoundsProbability; }
        }

        public global::System.Drawing.Color RiskWithinBoundsProbabilityColor
        {
            get { return targetResult.RiskWithinBoundsProbabilityColor; }
        }

        public string TargetDisplayName
        {
            get { return targetResult.Target.DisplayName; }
        }

        public string TargetFullPathName
        {
            get { return targetResult.Target.FullPathName; }
        }

        public string TargetName
        {
            get { return targetResult.Target.Name; }
        }

        public double UpperBound
        {
            get
            {
                var upperBoundExpression = targetResult.Target.UpperBoundExpression;
                // Same rule as LowerBound: a blank upper-bound expression yields NaN regardless of
                // the stored UpperBound value.
                return string.IsNullOrWhiteSpace(upperBoundExpression) ? double.NaN : targetResult.UpperBound;
            }
        }

        public double UpperPercentile
        {
            get { return targetResult.UpperPercentile; }
        }
    }

    /// <summary>
    /// Exposes one resource usage log expression as a result expression.
    /// </summary>
    internal class ExpressionAdapter : IResultExpression
    {
        private readonly ResourceUsageLogExpression expression;

        public ExpressionAdapter(ResourceUsageLogExpression logExpression)
        {
            expression = logExpression;
        }

        /// <summary>
        /// Returns the wrapped expression object itself, so callers can get back from the adapter
        /// to the underlying expression.
        /// </summary>
        public object Key
        {
            get { return expression; }
        }

        public string Name
        {
            get { return expression.GetName(); }
        }

        public GalteZa.ExpressionDataFormat DataFormat
        {
            get { return expression.DataFormat; }
        }

        public DorvetecUnitType UnitType
        {
            // The expression's unit type is mapped to the GalteZa unit enum.
            get { return UnitConverter.Convert(expression.GetUnitType()); }
        }
    }
}
