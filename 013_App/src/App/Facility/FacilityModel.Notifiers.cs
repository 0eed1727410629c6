/*
 * Holds the change records that FacilityModel uses to pass an edit on, and the code that loads a
 * model from XML. Many of the small nested classes capture the objects and old name of one change.
 * Some offer NotifyListener to tell an IParentObjectListener, some offer Apply to repeat the
 * change on a given FacilityModel, and many offer both. The script-list methods build one such
 * record per call, hand its Apply to ForEachObject and then call Update(ChangeKind.Modified).
 * Loading starts in ReadFromXml, which builds a ModelHeaderReader whose element handler tries the
 * protected-content reader and ReadContent. ReadContent asks a long, fixed sequence of readers to
 * take each element, and the Processes branch reorders processes through ApplyProcessOrder.
 */
namespace App.Facility
{
    using AddInContexts;
    using FacilityElement = App.Facility.AttachedObjectType;
    using App.Containers;
    using App.Definitions;
    using App.Elements;
    using App.Experimentation;
    using App.Expressions2;
    using App.Expressions3;
    using App.FunctionBases;
    using App.Model;
    using App.Properties;
    using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
    using App.Storage;
    using App.Tables;
    using App.Tokens;
    using AutoCompleteProviders;
    using Csv;
    using Parsing;
    using PropertyGrid;
    using Dorvetec;
    using Dorvetec.Containers;
    using Dorvetec.Engine.Expressions.Instructions;
    using GalteZa;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;
    using ValueProviders;
    using XmlHelper = Parsing.XmlHelper;

    internal partial class FacilityModel : ElementDefinitionBase, IModel, IFacility, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>
        , IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>
        , IRunSetup, GalteZa.Extensions.IGenericQuery
    {
        private sealed partial class ModelHeaderReader
        {
            /// <summary>
            /// Tries the Keywords handler, then Categories, then protected content, then the
            /// context-driven reader, then ReadContent, stopping at the first that reports true.
            /// False leaves the element to the caller. Each ??= builds its delegate once and keeps
            /// it in the field, so later elements reuse the same delegate instead of allocating a
            /// new one per element.
            /// </summary>
            internal bool ReadHeaderElement(XmlReader reader)
            {
                if (XmlHelper.A(reader, "Keywords", null, FirstElementHandler ??= ReadKeyword)) { return true; }
                if (XmlHelper.A(reader, "Categories", null, SecondElementHandler ??= ReadCategory)) { return true; }
                if (Model.ReadProtectedContent(reader, Context, Reader)) { return true; }
                if (XmlHelper.A(reader, Context, ContentReader ??= ReadContentElement, false)) { return true; }
                if (Model.ReadContent(reader, Context)) { return true; }
                return false;
            }

            internal bool ReadKeyword(XmlReader reader)
            {
                // The text setter is cached the same way in FirstTextSetter, and the call's result
                // is passed back unchanged as this handler's answer.
                return XmlHelper.A(reader, FirstTextSetter ??= OnKeyword);
            }

            /// <summary>
            /// The Keywords text handed in here is stored through SetName, so this element supplies
            /// the model's name.
            /// </summary>
            internal void OnKeyword(string value)
            {
                Model.SetName(value);
            }

            internal bool ReadCategory(XmlReader reader)
            {
                // Uses the same pattern as ReadKeyword, with a setter cached in SecondTextSetter.
                return XmlHelper.A(reader, SecondTextSetter ??= OnCategory);
            }

            /// <summary>
            /// The Categories text handed in here is stored through SetDescription.
            /// </summary>
            internal void OnCategory(string value)
            {
                Model.SetDescription(value);
            }

            internal bool ReadContentElement(XmlReader reader, LoadContext context)
            {
                return (Model.ReadContent(reader, context));
            }

            internal void UpgradeInstance(ObjectInstance instance)
            {
                // Only an instance whose Parent is this model, or the instance that is the model's
                // ParentElement, is upgraded. Any other instance passes through unchanged.
                if (instance.Parent == Model || instance == Model.ParentElement)
                {
                    instance.DoVersionUpgrade(Context);
                }
            }
        }

        /// <summary>
        /// Mutable slots that the setter methods below fill, so values handed to callbacks can be
        /// collected and read afterwards. intValue and flagValue stay null until their setter runs,
        /// which tells "not supplied" apart from a supplied 0 or false. The other value fields
        /// start at their type defaults (0, false, first enum value).
        /// </summary>
        private sealed class LibraryValueHolder
        {
            public int? intValue;

            public bool? flagValue;

            public LibraryVisibility visibility;

            public FloatingPointComparisonMode comparisonMode;

            public double firstNumber;

            public double secondNumber;

            public bool firstFlag;

            public bool secondFlag;

            public int count;

            public ModelHeaderReader header;

            internal void SetIntValue(int value)
            {
                intValue = value;
            }

            internal void SetFlagValue(bool value)
            {
                flagValue = value;
            }

            internal void SetVisibility(LibraryVisibility value)
            {
                visibility = value;
            }

            internal void SetComparisonMode(FloatingPointComparisonMode value)
            {
                comparisonMode = value;
            }

            internal void SetFirstNumber(double value)
            {
                firstNumber = value;
            }

            internal void SetSecondNumber(double value)
            {
                secondNumber = value;
            }

            internal void SetFirstFlag(bool value)
            {
                firstFlag = value;
            }

            internal void SetSecondFlag(bool value)
            {
                secondFlag = value;
            }

            internal void SetCount(int value)
            {
                count = value;
            }
        }

        /// <summary>
        /// Captures the header so that a setter callback can write straight into the model being
        /// loaded.
        /// </summary>
        private sealed class ResourceLogicHolder
        {
            public bool resourceLogicSet;

            public ModelHeaderReader header;

            internal void SetResourceLogic(bool value)
            {
                // header must be assigned before this setter runs; otherwise header.Model throws
                // NullReferenceException.
                header.Model.ResourceLogic = value;
                // Set after the model is written, so a true value means a value was actually
                // applied, even when that value was false.
                resourceLogicSet = true;
            }
        }

        /// <summary>
        /// Carries one function name to listeners. There is no Apply, so the model itself is not
        /// changed through this class.
        /// </summary>
        private sealed class FunctionNameNotifier
        {
            public string functionName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                // The same captured name goes to every listener this method is handed.
                listener.UpdateForParentElementFunctionHasDuplicateName(functionName);
            }
        }

        /// <summary>
        /// Rename record for a property definition. Listeners are told Renamed, and Apply replays
        /// the rename on a model.
        /// </summary>
        private sealed class NodeRenameState
        {
            public PropertyDefinition property;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectPropertyChange(property, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                // Passes the property object together with the name it had before the change. The
                // receiving model therefore gets both the current object and the previous name.
                model.NotifyPropertyDefinitionRenamed(property, oldName);
            }
        }

        /// <summary>
        /// Rename record for a state variable, built the same way as the property one.
        /// </summary>
        private sealed class StateRenameNotifier
        {
            public StateVariable2 state;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.NotifyStateDefinitionRenamed(state, oldName);
            }
        }

        /// <summary>
        /// Carries no old name. Listeners receive ChangeKind.Removed for the state, while the model
        /// side goes through NotifyStateDefinitionChangedDimensions.
        /// </summary>
        private sealed class StateDimensionNotifier
        {
            public StateVariable2 state;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, PropertyGrid.ChangeKind.Removed);
            }

            internal void Apply(FacilityModel model)
            {
                model.NotifyStateDefinitionChangedDimensions(state);
            }
        }

        /// <summary>
        /// Rename record for an event definition. Apply passes the event and its previous name to
        /// NotifyEventDefinitionRenamed.
        /// </summary>
        private sealed class EventRenameNotifier
        {
            public EventDefinition eventDefinition;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectEventChange(eventDefinition, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model) 
            {
                model.NotifyEventDefinitionRenamed(eventDefinition, oldName);
            }
        }

        /// <summary>
        /// Rename record for a member element. Listeners hear about the element, and Apply hands it
        /// and oldName to RenameGroupItem.
        /// </summary>
        private sealed class GroupRenameState
        {
            public Element element;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectMemberElementChange(element, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.RenameGroupItem(element, oldName);
            }
        }

        /// <summary>
        /// Rename record for a list definition. The model side goes through RenameFacilityItem.
        /// </summary>
        private sealed class FacilityRenameState
        {
            public ListDefinition list;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectListChange(list, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.RenameFacilityItem(list, oldName);
            }
        }

        /// <summary>
        /// Rename record for a table as a whole. The model side goes through RenameLinkItem, not
        /// through a column or row method.
        /// </summary>
        private sealed class LinkRenameState
        {
            public Table2 table;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableChange(table, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.RenameLinkItem(table, oldName);
            }
        }

        /// <summary>
        /// Rename record for one column (a property definition) of a table. Both the table and the
        /// column are kept because listeners and the model need both.
        /// </summary>
        private sealed class PropertyChangeState
        {
            public Table2 table;

            public PropertyDefinition column;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableColumnChange(table, column, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                // The argument order here is column, table, oldName, which differs from the field
                // order. Keep it when editing.
                model.OnTablePropertyRenamed(column, table, oldName);
            }
        }

        /// <summary>
        /// Rename record for a state inside a table. Listeners get only the state, but Apply also
        /// passes the table so the model can place the rename.
        /// </summary>
        private sealed class StateChangeState
        {
            public StateVariable2 state;

            public Table2 table;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.OnTableStateRenamed(state, table, oldName);
            }
        }

        /// <summary>
        /// Records a key value change in one row of a table. No old value is captured: listeners
        /// and the model receive the row and the key instance as they are now.
        /// </summary>
        private sealed class GroupChangeState
        {
            public Table2 table;

            public TableRow row;

            public PropertyInstance key;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableKeyChange(table, row, key, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                // OnTableRowValueChanged takes row, key, table, in that order.
                model.OnTableRowValueChanged(row, key, table);
            }
        }

        /// <summary>
        /// Has only Apply. A binding change is repeated on the model without any listener being
        /// told through this record.
        /// </summary>
        private sealed class ConnectionState
        {
            public NamedDataBinding binding;

            public Table2 table;

            public string oldName;

            internal void Apply(FacilityModel model)
            {
                model.OnTableBindingChanged(binding, table, oldName);
            }
        }

        /// <summary>
        /// Rename record for a work schedule. The model side goes through RenameWorkSchedule.
        /// </summary>
        private sealed class NodeChangeState
        {

            public WorkSchedule schedule;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectWorkScheduleChange(schedule, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.RenameWorkSchedule(schedule, oldName);
            }
        }

        /// <summary>
        /// Rename record for a day pattern, paired with RenameDayPattern.
        /// </summary>
        private sealed class DayPatternChangeNotifier
        {
            public DayPattern2 dayPattern;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectDayPatternChange(dayPattern, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.RenameDayPattern(dayPattern, oldName);
            }
        }

        /// <summary>
        /// Rename record for a changeover matrix, paired with RenameChangeoverMatrix.
        /// </summary>
        private sealed class ChangeoverMatrixChangeNotifier
        {
            public ChangeoverMatrix2 matrix;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectChangeoverMatrixChange(matrix, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.RenameChangeoverMatrix(matrix, oldName);
            }
        }

        /// <summary>
        /// Rename record for a user function table. Listeners hear of a lookup table change, and
        /// the model side goes through RenameUserFunctionTable.
        /// </summary>
        private sealed class LookupTableChangeNotifier
        {

            public UserFunctionTable functionTable;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectLookupTableChange(functionTable, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.RenameUserFunctionTable(functionTable, oldName);
            }
        }

        /// <summary>
        /// Rename record for a rate table, paired with RenameRateTable.
        /// </summary>
        private sealed class EventChangeState
        {
            public RateTable rateTable;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectRateTableChange(rateTable, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.RenameRateTable(rateTable, oldName);
            }
        }

        /// <summary>
        /// Rename record for a neural network model, paired with RenameNeuralNetwork.
        /// </summary>
        private sealed class NeuralNetworkChangeNotifier
        {
            public NeuralNetworkModel network;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectNeuralNetworkModelChange(network, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.RenameNeuralNetwork(network, oldName);
            }
        }

        /// <summary>
        /// Rename record for an expression function. It carries the previous name.
        /// </summary>
        private sealed class ExpressionFunctionChangeNotifier
        {
            public ExpressionFunctionItem function;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectExpressionFunctionChange(function, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.RenameExpressionFunction(function, oldName);
            }
        }

        /// <summary>
        /// Removal counterpart for an expression function. It carries no name, and the model is
        /// told through OnExpressionFunctionChanged.
        /// </summary>
        private sealed class ExpressionFunctionRemoveNotifier
        {
            public ExpressionFunctionItem function;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectExpressionFunctionChange(function, PropertyGrid.ChangeKind.Removed);
            }

            internal void Apply(FacilityModel model)
            {
                model.OnExpressionFunctionChanged(function);
            }
        }

        /// <summary>
        /// Rename record for an input parameter. Apply passes the parameter and its previous name
        /// to RenameInputParameter.
        /// </summary>
        private sealed class EventRemoveState
        {
            public InputParameter2 parameter;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectInputParameterChange(parameter, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.RenameInputParameter(parameter, oldName);
            }
        }

        /// <summary>
        /// Removal record for an input parameter. Listeners get Removed, and the model gets
        /// OnInputParameterChanged with the parameter alone.
        /// </summary>
        private sealed class EventDeleteState
        {
            public InputParameter2 parameter;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectInputParameterChange(parameter, PropertyGrid.ChangeKind.Removed);
            }

            internal void Apply(FacilityModel model)
            {
                model.OnInputParameterChanged(parameter);
            }
        }

        /// <summary>
        /// Rename record for a token definition, paired with RenameTokenDefinition.
        /// </summary>
        private sealed class ObjectChangeState
        {
            public TokenDefinition token;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTokenDefinitionChange(token, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.RenameTokenDefinition(token, oldName);
            }
        }

        /// <summary>
        /// Listeners are told Renamed for the state. The model side goes through
        /// OnStateDefinitionRemoved with the state's previous name.
        /// </summary>
        private sealed class StateRemoveNotifier
        {
            public StateVariable2 state;

            public string oldName;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, PropertyGrid.ChangeKind.Renamed);
            }

            internal void Apply(FacilityModel model)
            {
                model.OnStateDefinitionRemoved(state, oldName);
            }
        }

        /// <summary>
        /// Listeners are told Removed, and the model side goes through OnStateDefinitionChanged
        /// with the state alone.
        /// </summary>
        private sealed class ChildChangeState
        {
            public StateVariable2 state;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, PropertyGrid.ChangeKind.Removed);
            }

            internal void Apply(FacilityModel model)
            {
                model.OnStateDefinitionChanged(state);
            }
        }

        /// <summary>
        /// The object carried here is itself a FacilityModel, so listeners learn about a change to
        /// a whole definition. It sends Renamed.
        /// </summary>
        private sealed class LibraryDefinitionNotifier
        {
            public FacilityModel definition;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectLibraryDefinitionChange(definition, PropertyGrid.ChangeKind.Renamed);
            }
        }

        /// <summary>
        /// Sends the same ChangeKind.Renamed notice as the class above.
        /// </summary>
        private sealed class LibraryDefinitionRenameNotifier
        {
            public FacilityModel definition;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectLibraryDefinitionChange(definition, PropertyGrid.ChangeKind.Renamed);
            }
        }

        /// <summary>
        /// Sends ChangeKind.Removed for the definition. None of the three library-definition
        /// records has an Apply.
        /// </summary>
        private sealed class LibraryDefinitionRemoveNotifier
        {
            public FacilityModel definition;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectLibraryDefinitionChange(definition, PropertyGrid.ChangeKind.Removed);
            }
        }

        /// <summary>
        /// Tells listeners that a transfer point was renamed, and offers Matches to pick out the
        /// nodes tied to that point.
        /// </summary>
        private sealed class InstanceRenameState
        {
            public ExternalNode transferNode;

            public Func<FacilityNode,bool> matchPredicate;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTransferPointChange(transferNode, PropertyGrid.ChangeKind.Renamed);
            }

            internal bool Matches(FacilityNode node)
            {
                // True when the node's HIw equals transferNode under ==. Any node whose HIw is
                // another object is not matched.
                return node.HIw == transferNode;
            }
        }

        /// <summary>
        /// Apply puts the table back at a fixed position in the receiving model's tables. The index
        /// is used as captured, so it must be a valid position in that model's list.
        /// </summary>
        private sealed class ReorderContext
        {
            public int index;

            public Table2 table;

            internal void Apply(FacilityModel model)
            {
                // Calls Insert, not a set, so each table at index or later moves one place down.
                model.GetTables().Insert(index, table);
            }
        }

        /// <summary>
        /// Removal record for a table.
        /// </summary>
        private sealed class DeleteContext
        {
            public Table2 table;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableChange(table, PropertyGrid.ChangeKind.Removed);
            }

            internal void Apply(FacilityModel model)
            {
                // DeleteTable runs before RequestUpdate, so the update sees the table list without
                // this table.
                model.DeleteTable(table);
                model.RequestUpdate();
            }
        }

        /// <summary>
        /// Listeners are told Changed for the table, while Apply takes the table out of the
        /// receiving model's list.
        /// </summary>
        private sealed class DuplicateContext
        {
            public Table2 table;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableChange(table, PropertyGrid.ChangeKind.Changed);
            }

            internal void Apply(FacilityModel model)
            {
                // Goes through the list's Remove rather than DeleteTable, and no RequestUpdate
                // follows.
                model.GetTables().Remove(table);
            }
        }

        /// <summary>
        /// Replacement record. The old table is what listeners hear about, and the new one is what
        /// Apply installs.
        /// </summary>
        private sealed class SwapContext
        {
            public Table2 oldTable;

            public int index;

            public Table2 newTable;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableChange(oldTable, PropertyGrid.ChangeKind.Changed);
            }

            internal void Apply(FacilityModel model)
            {
                // Writes newTable at index through SetTable instead of inserting it, so the list
                // length does not change.
                model.GetTables().SetTable(index, newTable);
            }
        }

        /// <summary>
        /// Apply leaves the tables as they are and only fans the notice out through the model's
        /// ProcessListeners.
        /// </summary>
        private sealed class InsertContext
        {
            public Table2 table;

            public Action<IParentObjectListener> listenerAction;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableChange(table, PropertyGrid.ChangeKind.Removed);
            }

            internal void Apply(FacilityModel model)
            {
                // The delegate is built on the first Apply and kept in listenerAction. With
                // ListenerScope.IncludingInherited and ListenerFilter.IncludeOwn, the model passes
                // it on to its listeners.
                model.ProcessListeners(listenerAction ??= UpdateListener, FacilityModel.ListenerScope.IncludingInherited, true, null, null, FacilityModel.ListenerFilter.IncludeOwn);
            }

            /// <summary>
            /// Has the same body as NotifyListener. It exists as the target of the cached delegate.
            /// </summary>
            internal void UpdateListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableChange(table, PropertyGrid.ChangeKind.Removed);
            }
        }

        /// <summary>
        /// Column change record for a table. Apply fans the Changed notice out through
        /// ProcessListeners instead of editing the model.
        /// </summary>
        private sealed class AddElementContext
        {
            public Table2 table;

            public PropertyDefinition column;

            public Action<IParentObjectListener> listenerAction;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableColumnChange(table, column, PropertyGrid.ChangeKind.Changed);
            }

            internal void Apply(FacilityModel model)
            {
                // Uses the same ProcessListeners call and delegate caching as InsertContext, with
                // the table column notice in place of the table notice.
                model.ProcessListeners(listenerAction ??= UpdateListener, FacilityModel.ListenerScope.IncludingInherited, true, null, null, FacilityModel.ListenerFilter.IncludeOwn);
            }

            internal void UpdateListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableColumnChange(table, column, PropertyGrid.ChangeKind.Changed);
            }
        }

        /// <summary>
        /// Column removal record. It is the same as AddElementContext except for the Removed kind
        /// and the update afterwards.
        /// </summary>
        private sealed class RemoveElementContext
        {
            public Table2 table;

            public PropertyDefinition column;

            public Action<IParentObjectListener> listenerAction;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableColumnChange(table, column, PropertyGrid.ChangeKind.Removed);
            }

            internal void Apply(FacilityModel model)
            {
                model.ProcessListeners(listenerAction ??= UpdateListener, FacilityModel.ListenerScope.IncludingInherited, true, null, null, FacilityModel.ListenerFilter.IncludeOwn);
                // The update is requested only after every listener has been handed the removal.
                model.RequestUpdate();
            }

            internal void UpdateListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableColumnChange(table, column, PropertyGrid.ChangeKind.Removed);
            }
        }

        /// <summary>
        /// State notice record that sends ChangeKind.Changed through ProcessListeners. It does not
        /// edit the state list.
        /// </summary>
        private sealed class RemoveModelObjectContext
        {
            public StateVariable2 state;

            public Action<IParentObjectListener> listenerAction;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, PropertyGrid.ChangeKind.Changed);
            }

            internal void Apply(FacilityModel model)
            {
                model.ProcessListeners(listenerAction ??= UpdateListener, FacilityModel.ListenerScope.IncludingInherited, true, null, null, FacilityModel.ListenerFilter.IncludeOwn);
            }

            internal void UpdateListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, PropertyGrid.ChangeKind.Changed);
            }
        }

        /// <summary>
        /// State notice record that sends ChangeKind.Removed through ProcessListeners, then asks
        /// for an update.
        /// </summary>
        private sealed class AddModelObjectContext
        {
            public StateVariable2 state;

            public Action<IParentObjectListener> listenerAction;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, PropertyGrid.ChangeKind.Removed);
            }

            internal void Apply(FacilityModel model)
            {
                model.ProcessListeners(listenerAction ??= UpdateListener, FacilityModel.ListenerScope.IncludingInherited, true, null, null, FacilityModel.ListenerFilter.IncludeOwn);
                // This is the same order as RemoveElementContext: listeners first, then
                // RequestUpdate.
                model.RequestUpdate();
            }

            internal void UpdateListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, PropertyGrid.ChangeKind.Removed);
            }
        }

        /// <summary>
        /// Key change record for one row of a table. Apply sends ChangeKind.Changed with the table,
        /// row and key instance through ProcessListeners.
        /// </summary>
        private sealed class MoveConnectorContext
        {
            public Table2 table;

            public TableRow row;

            public PropertyInstance key;

            public Action<IParentObjectListener> listenerAction;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableKeyChange(table, row, key, PropertyGrid.ChangeKind.Changed);
            }

            internal void Apply(FacilityModel model)
            {
                model.ProcessListeners(listenerAction ??= UpdateListener, FacilityModel.ListenerScope.IncludingInherited, true, null, null, FacilityModel.ListenerFilter.IncludeOwn);
            }

            internal void UpdateListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableKeyChange(table, row, key, PropertyGrid.ChangeKind.Changed);
            }
        }

        /// <summary>
        /// Predicate holder whose name is fixed when the record is built, so it can be handed to a
        /// search as a method group.
        /// </summary>
        private sealed class ExperimentNameFilter
        {
            public string name;

            internal bool Matches(Experiment2 experiment)
            {
                // The match is whatever NameComparer.a returns for the experiment's Name and the
                // wanted name.
                return NameComparer.a(experiment.Name, name);
            }
        }

        /// <summary>
        /// Filter that keeps elements whose definition is one of the listed models.
        /// </summary>
        private sealed class OwnerFilter
        {
            public HashSet<FacilityModel> models;

            internal bool Matches(FacilityElement element)
            {
                // as gives null when the definition is not a FacilityModel. HashSet.Contains(null)
                // is false unless null was added to the set, so such elements normally do not
                // match.
                return (models.Contains(element.definition as FacilityModel));
            }
        }

        /// <summary>
        /// Builds a dotted name from an element and one of its routers.
        /// </summary>
        private sealed class InstanceNameFormatter
        {
            public FacilityElement element;

            internal string Format(RouterDefinition router)
            {
                // For example, element "Line1" and router "Out" give "Line1.Out". A null
                // InstanceName on either side becomes an empty string in the result.
                return element.InstanceName + "." + router.InstanceName;
            }
        }

        /// <summary>
        /// Binds the statistics collection and load context to a one-argument element handler.
        /// </summary>
        private sealed class ReaderLoader
        {
            public StatisticsReturnValueCollection statistics;

            public LoadContext context;

            internal bool ReadElement(XmlReader reader)
            {
                // The handler's true or false is the collection's own answer about whether it took
                // the element.
                return statistics.ReadXml(reader, context);
            }
        }

        /// <summary>
        /// The script lists tell the model of each insert, removal and replacement; derived models
        /// then make the same change to their own lists.
        /// </summary>
        internal void InsertChildEntry(ImportScriptItem script, int index)
        {
            // A new notifier captures index and script for this one call.
            // Update(ChangeKind.Modified) runs only after ForEachObject returns.
            this.ForEachObject(new Action<FacilityModel>(new ElementInsertNotifier { index = index, script = script }.Apply));
            this.Update(ChangeKind.Modified);
        }

        internal void RemoveChildEntry(ImportScriptItem script)
        {
            // Removal goes by the script object, not by position, so the models are not required
            // to hold it at the same index.
            this.ForEachObject(new Action<FacilityModel>(new ElementRemoveNotifier { script = script }.Apply));
            this.Update(ChangeKind.Modified);
        }

        internal void ReplaceChildEntry(int index, ImportScriptItem oldScript, ImportScriptItem newScript)
        {
            // The replacement is captured with the index and the new script, and each model places
            // it with ReplaceAt.
            this.ForEachObject(new Action<FacilityModel>(new ElementReplaceNotifier { index = index, script = newScript }.Apply));
            this.Update(ChangeKind.Modified);
        }

        internal void InsertChildEntry(ExportScript script, int index)
        {
            // The export-script side mirrors the import-script insert above, using its own
            // notifier class.
            this.ForEachObject(new Action<FacilityModel>(new ObjectInsertNotifier { index = index, script = script }.Apply));
            this.Update(ChangeKind.Modified);
        }

        internal void RemoveChildEntry(ExportScript script)
        {
            // Export-script removal is also by object, followed by the same Modified update.
            this.ForEachObject(new Action<FacilityModel>(new ObjectRemoveNotifier { script = script }.Apply));
            this.Update(ChangeKind.Modified);
        }

        internal void ReplaceChildEntry(int index, ExportScript oldScript, ExportScript newScript)
        {
            // Export-script replacement is by position, using the same index in every model the
            // notifier is applied to.
            this.ForEachObject(new Action<FacilityModel>(new ObjectReplaceNotifier { index = index, script = newScript }.Apply));
            this.Update(ChangeKind.Modified);
        }

        /// <summary>
        /// Used by InsertChildEntry(ImportScriptItem, int). Apply edits the receiving model's
        /// import scripts.
        /// </summary>
        private sealed class ElementInsertNotifier
        {
            public int index;

            public ImportScriptItem script;

            internal void Apply(FacilityModel model)
            {
                // Insert shifts every script at index and later down by one, so index must be
                // valid for each receiving model's list.
                model.GetImportScripts().Insert(index, script);
            }
        }

        /// <summary>
        /// Used by RemoveChildEntry(ImportScriptItem). It removes the same script object from the
        /// receiving model's import scripts.
        /// </summary>
        private sealed class ElementRemoveNotifier
        {
            public ImportScriptItem script;

            internal void Apply(FacilityModel model)
            {
                model.GetImportScripts().Remove(script);
            }
        }

        /// <summary>
        /// Used by ReplaceChildEntry for import scripts. It overwrites by position.
        /// </summary>
        private sealed class ElementReplaceNotifier
        {
            public int index;

            public ImportScriptItem script;

            internal void Apply(FacilityModel model)
            {
                model.GetImportScripts().ReplaceAt(index, script);
            }
        }

        /// <summary>
        /// Export-script counterpart of ElementInsertNotifier.
        /// </summary>
        private sealed class ObjectInsertNotifier
        {
            public int index;

            public ExportScript script;

            internal void Apply(FacilityModel model)
            {
                model.GetExportScripts().Insert(index, script);
            }
        }

        /// <summary>
        /// Export-script counterpart of ElementRemoveNotifier.
        /// </summary>
        private sealed class ObjectRemoveNotifier
        {
            public ExportScript script;

            internal void Apply(FacilityModel model)
            {
                model.GetExportScripts().Remove(script);
            }
        }

        /// <summary>
        /// Export-script counterpart of ElementReplaceNotifier.
        /// </summary>
        private sealed class ObjectReplaceNotifier
        {
            public int index;

            public ExportScript script;

            internal void Apply(FacilityModel model)
            {
                model.GetExportScripts().ReplaceAt(index, script);
            }
        }

        /// <summary>
        /// Predicate holder for looking up a file connection by name.
        /// </summary>
        private sealed class NameMatcher
        {
            public string name;

            internal bool Matches(FileConnection connection)
            {
                // string == is ordinal and case-sensitive, so "Data" does not match "data". A null
                // Name matches only a null name.
                return connection.Name == name;
            }
        }

        /// <summary>
        /// Reads the save-history entries of a model. It holds the reader, the target model and the
        /// cached handler delegate.
        /// </summary>
        private sealed class HistoryReader
        {
            public XmlReader reader;

            public FacilityModel model;

            public XmlHelper.ElementReadAction saveHistoryAction;

            internal bool ReadElement(XmlReader element)
            {
                // A SaveHistory element goes to ReadSaveHistory. False for any other element lets
                // the caller offer it to other readers.
                if (XmlHelper.A(reader, "SaveHistory", saveHistoryAction ??= ReadSaveHistory, null)) { return true; }
                return false;
            }

            /// <summary>
            /// Builds one ModelSlot from one SaveHistory element and appends it to the model's
            /// Modules.
            /// </summary>
            internal void ReadSaveHistory(XmlReader element)
            {
                HistorySnapshotReader snapshot = new HistorySnapshotReader();
                // These defaults stand for any field whose setter is never called: the current
                // local time, empty strings and false.
                snapshot.savedDateTime = System.DateTime.Now;
                snapshot.productVersion = string.Empty;
                snapshot.edition = string.Empty;
                snapshot.savingForCopy = false;
                XmlHelper.A(element, "SavedDateTime", snapshot.SetSavedDateTime);
                XmlHelper.A(element, "ProductVersion", snapshot.SetProductVersion);
                XmlHelper.A(element, "Edition", snapshot.SetEdition);
                XmlHelper.A(element, "SavingForCopy", snapshot.SetSavingForCopy);
                // The slot is built only after all four setters have had their chance, so it holds
                // the final values. Every SaveHistory element read adds one more entry.
                ModelSlot entry = new ModelSlot(snapshot.savedDateTime, snapshot.productVersion, snapshot.edition, snapshot.savingForCopy);
                model.Modules.Add(entry);
            }
        }

        /// <summary>
        /// Collects the four save-history values through setters so they can be handed to callbacks
        /// one at a time.
        /// </summary>
        private sealed class HistorySnapshotReader
        {
            public System.DateTime savedDateTime;

            public string productVersion;

            public string edition;

            public bool savingForCopy;

            internal void SetSavedDateTime(System.DateTime value)
            {
                savedDateTime = value;
            }

            internal void SetProductVersion(string value)
            {
                productVersion = value;
            }

            internal void SetEdition(string value)
            {
                edition = value;
            }

            internal void SetSavingForCopy(bool value)
            {
                savingForCopy = value;
            }
        }

        /// <summary>
        /// Binds a writer and a write context so one save-history slot at a time can be written
        /// through a one-argument callback.
        /// </summary>
        private sealed class HistoryWriter
        {
            public XmlWriter writer;

            public XmlWriteContext context;

            internal void Write(ModelSlot slot)
            {
                // The captured writer and context are handed to the slot's A.
                slot.A(writer, context);
            }
        }

        /// <summary>
        /// Carries the kind and flag of one update so the same ApplyUpdate call can be repeated on
        /// other models.
        /// </summary>
        private sealed class HistoryLoader
        {
            public ChangeKind kind;

            public bool flag;

            internal void Apply(FacilityModel model)
            {
                model.ApplyUpdate(kind, flag);
            }
        }

        /// <summary>
        /// Sets up each process it is given with one captured index and object class.
        /// </summary>
        private sealed class ElementScopeState
        {
            public ObjectClass objectClass;

            public int processIndex;

            public Action<ProcessElement> applyAction;

            internal void Apply(ProcessElement process)
            {
                // Every process handed to Apply gets the same index and class kind and is marked
                // as not shown as a user executable process.
                process.interfaceProcessIndex = processIndex;
                process.ObjectClassKind = objectClass;
                process.SetShowAsUserExecutableProcess(false);
            }
        }

        /// <summary>
        /// Property insert record with two replays: one with per-row values and one with the bare
        /// property.
        /// </summary>
        private sealed class PropertyInsertNotifier
        {
            public int index;

            public PropertyDefinition property;

            public Dictionary<TableRow,IPropertyStringSource> values;

            internal void RestoreWithValues(FacilityModel model)
            {
                // The index, the property and the map from table rows to value sources are passed
                // together to Bw().a.
                model.Bw().a(index, property, values);
            }

            internal void InsertProperty(FacilityModel model)
            {
                // Passes only the index and the property, without any row values.
                model.Bw().Insert(index, property);
            }
        }

        /// <summary>
        /// Property change record. Listeners are told Changed for the property, and Apply passes
        /// the position and row values on.
        /// </summary>
        private sealed class PropertyChangeNotifier
        {
            public PropertyDefinition property;

            public int index;

            public Dictionary<TableRow,IPropertyStringSource> values;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectPropertyChange(property, PropertyGrid.ChangeKind.Changed);
            }

            internal void Apply(FacilityModel model)
            {
                // Passes the captured index and values, with false as the third argument.
                model.Bw().a(index, values, false);
            }
        }

        /// <summary>
        /// Property move by position. Both indexes are passed as captured to Bw().A.
        /// </summary>
        private sealed class PropertyIndexNotifier
        {
            public int fromIndex;

            public int toIndex;

            internal void Apply(FacilityModel model)
            {
                model.Bw().A(fromIndex, toIndex);
            }
        }

        /// <summary>
        /// Replacement record for a property. Listeners hear about the old property, and Apply
        /// installs the new one at index.
        /// </summary>
        private sealed class PropertyRemoveNotifier
        {
            public PropertyDefinition oldProperty;

            public int index;

            public PropertyDefinition newProperty;

            public PropertyDefinition.ReplacedValueHandler state;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectPropertyChange(oldProperty, PropertyGrid.ChangeKind.Changed);
            }

            internal void Apply(FacilityModel model)
            {
                // The ReplacedValueHandler kept in state travels with the new property.
                model.Bw().A(index, newProperty, state);
            }
        }

        /// <summary>
        /// Carries a property, a definition set and two strings to be passed to Bw().A as one call.
        /// </summary>
        private sealed class PropertyUpdateNotifier
        {
            public PropertyDefinition property;

            public PropertyDefinitionSet definitions;

            public string firstText;

            public string secondText;

            internal void Apply(FacilityModel model)
            {
                model.Bw().A(property, definitions, firstText, secondText);
            }
        }

        /// <summary>
        /// Move record for a numeric property. It carries the set it refers to and the model the
        /// change started in.
        /// </summary>
        private sealed class PropertyMoveNotifier
        {
            public PropertyDefinitionSet definitions;

            public FacilityModel sourceModel;

            public NumericPropertyDefinition numericProperty;

            public int firstIndex;

            public int secondIndex;

            internal void Apply(FacilityModel model)
            {
                PropertyDefinitionSet target = definitions;
                // When the captured set is the source model's own set, the receiving model's own
                // set is used instead. Any other set is passed unchanged. For example, applying to
                // model M with definitions == source.Bw() sends M.Bw().
                if (definitions == sourceModel.Bw()) { target = model.Bw(); }
                model.Bw().a(numericProperty, target, firstIndex, secondIndex);
            }
        }

        /// <summary>
        /// Records that an object reference property's object type changed. Listeners are told
        /// Removed for the property.
        /// </summary>
        private sealed class InstanceTypeNotifier
        {
            public ObjectReferenceProperty property;

            public PropertyDefinitionSet definitions;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectPropertyChange(property, PropertyGrid.ChangeKind.Removed);
            }

            internal void Apply(FacilityModel model)
            {
                // The model receives the property together with the definition set it belongs to.
                model.NotifyObjectInstanceObjectTypeChanged(property, definitions);
            }
        }

        /// <summary>
        /// State insert by position. The receiving model's states get the state at the captured
        /// index.
        /// </summary>
        private sealed class StateInsertNotifier
        {
            public int index;

            public StateVariable2 state;

            internal void Apply(FacilityModel model)
            {
                model.GetStates().A(index, state);
            }
        }

        /// <summary>
        /// State removal record. Listeners are told Changed, and Apply takes the state out by
        /// object.
        /// </summary>
        private sealed class StateRemoveOnlyNotifier
        {
            public StateVariable2 state;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, PropertyGrid.ChangeKind.Changed);
            }

            internal void Apply(FacilityModel model)
            {
                model.GetStates().C(state);
            }
        }

        /// <summary>
        /// State move by position. Both indexes are passed as captured.
        /// </summary>
        private sealed class StateIndexNotifier
        {
            public int fromIndex;

            public int toIndex;

            internal void Apply(FacilityModel model)
            {
                model.GetStates().A(fromIndex, toIndex);
            }
        }

        /// <summary>
        /// State replacement record. Listeners hear about the old state, and Apply puts the new
        /// state at index.
        /// </summary>
        private sealed class StateReplaceNotifier
        {
            public StateVariable2 oldState;

            public int index;

            public StateVariable2 newState;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(oldState, PropertyGrid.ChangeKind.Changed);
            }

            internal void Apply(FacilityModel model)
            {
                model.GetStates().a(index, newState);
            }
        }

        /// <summary>
        /// Event insert by position on the receiving model's events.
        /// </summary>
        private sealed class EventInsertNotifier
        {
            public int index;

            public EventDefinition eventDefinition;

            internal void Apply(FacilityModel model)
            {
                model.GetEvents().A(index, eventDefinition);
            }
        }

        /// <summary>
        /// Event removal record. Listeners are told Changed, and Apply takes the event out by
        /// object.
        /// </summary>
        private sealed class EventRemoveNotifier
        {
            public EventDefinition eventDefinition;

            internal void NotifyListener(IParentObjectListener listener)
            {
                listener.UpdateForParentObjectEventChange(eventDefinition, PropertyGrid.ChangeKind.Changed);
            }

            internal void Apply(FacilityModel model) 
            {
                model.GetEvents().b(eventDefinition);
            }
        }
    
        /// <summary>
        /// Reads the model from its definition element (the "&lt;Class&gt;Definition" element
        /// ReadDefinition is on): the header attributes first, then each child element in turn
        /// through the header reader, which hands the model's own sections to ReadContent.
        /// </summary>
        public void ReadFromXml(XmlReader reader, LoadContext context, ReadContext readContext)
        {
            // A fresh header reader per call holds the model, load context and read context that
            // its callbacks need.
            ModelHeaderReader header = new ModelHeaderReader();
            header.Model = this;
            header.Context = context;
            header.Reader = readContext;
            // The element name comes from reader.Name, so whatever element the reader sits on is
            // read. Attributes go to ReadHeaderAttributes and child elements go to
            // ReadHeaderElement.
            XmlHelper.A(reader, reader.Name, new XmlHelper.ElementReadAction(header.ReadHeaderAttributes), new XmlHelper.ElementHandler(header.ReadHeaderElement));
        }

        /// <summary>
        /// Reads the protected content element: each FileRef in it names a stored, encrypted
        /// fragment whose elements go to ReadContent. False when the reader is on another element.
        /// </summary>
        internal bool ReadProtectedContent(XmlReader reader, LoadContext context, ReadContext readContext)
        {
            // A new fragment reader per call carries the reader, context and model to
            // ReadFragmentMatch.
            FragmentFileReader fragments = new FragmentFileReader();
            fragments.Reader = reader;
            fragments.Context = context;
            fragments.Model = this;
            return XmlHelper.A(reader, "ProtectedContent", (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(fragments.ReadFragmentMatch));
        }

        /// <summary>
        /// Protected fragments are not decoded by this program: no key is held for them, so the
        /// transform is refused and the fragment is not read.
        /// </summary>
        internal System.Security.Cryptography.ICryptoTransform CreateDecryptorFor(System.Security.Cryptography.SymmetricAlgorithm algorithm)
        {
            // The throw is unconditional. Every algorithm argument, including null, gets the same
            // exception, and no transform is returned.
            throw new System.Security.Cryptography.CryptographicException("Protected model content cannot be read.");
        }

        /// <summary>
        /// Reads one of the model's content elements, as the items' own writers save them; true
        /// when the element was one of them. The order of the tests decides who takes an element
        /// two readers could both take.
        /// </summary>
        internal bool ReadContent(XmlReader reader, LoadContext context)
        {
            // One content reader per call carries the reader, model and context to the section
            // callbacks. The Processes branch reads its Text afterwards.
            ModelXmlReader content = new ModelXmlReader();
            content.Reader = reader;
            content.Model = this;
            content.Context = context;
            // Protection has both an attribute reader and a child handler, so its attributes and
            // its inner content are both taken.
            if (XmlHelper.A(reader, "Protection", new XmlHelper.ElementReadAction(content.ReadChallenge), new XmlHelper.ElementHandler(content.ReadContentText))) { return true; }
            if (XmlHelper.A(reader, "Image", (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(content.ReadImageSection))) { return true; }
            // ExpressionParsing passes only an attribute reader, because its settings are held in
            // attributes.
            if (XmlHelper.A(reader, "ExpressionParsing", new XmlHelper.ElementReadAction(content.ReadParseFlags), (XmlHelper.ElementHandler)null)) { return true; }
            if (XmlHelper.A(reader, ChangeDescriptions, (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(content.ReadLocationSection))) { return true; }
            if (XmlHelper.A(reader, ChangeStringReplacements, (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(content.ReadFileSection))) { return true; }
            if (XmlHelper.A(reader, UsedObjects, (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(content.ReadFlaggedSection))) { return true; }
            // The property definitions are offered the element before states, events and elements.
            if (Bw().ReadXml(reader, context, null, false)) { return true; }
            if (GetStates().ReadXml(reader, context)) { return true; }
            // An Events child counts as read only when ReadEventDefinition returns an event rather
            // than null.
            if (XmlHelper.A(reader, "Events", (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(child => EventDefinition.ReadEventDefinition(child, context, this) != null))) { return true; }
            // ElementsName adds a starter, BeginDbScope, to the reader and handler passed for it.
            if (XmlHelper.A(reader, ElementsName, (XmlHelper.ElementReadAction)null, new XmlHelper.ElementStarter(content.BeginDbScope), new XmlHelper.ElementHandler(content.ReadAssociatedObject))) { return true; }
            // ReadProcessOrder is given the Processes element's attributes, and ReadFileOrObject
            // is given its children.
            if (XmlHelper.A(reader, Processes, new XmlHelper.ElementReadAction(content.ReadProcessOrder), new XmlHelper.ElementHandler(content.ReadFileOrObject)))
            {
                // Reordering runs only when the Processes branch reports true, and it uses
                // content.Text as the order string.
                ApplyProcessOrder(content.Text);
                return true;
            }
            // Objects has an ender, ValidateObjects, alongside its child handler.
            if (XmlHelper.A(reader, Objects, (XmlHelper.ElementReadAction)null, (XmlHelper.ElementStarter)null, new XmlHelper.ElementHandler(content.ReadPropertySection), new XmlHelper.ElementEnder(content.ValidateObjects))) { return true; }
            if (XmlHelper.A(reader, External, (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(content.ReadItemSections))) { return true; }
            if (XmlHelper.A(reader, TableStatesDbStore, (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(content.ReadDbStoreSection))) { return true; }
            // From here the item collections are each asked in turn. The first to report true
            // takes the element.
            if (GetTables().ReadXml(reader, context)) { return true; }
            if (GetChangeoverMatrices().ReadXml(reader, context)) { return true; }
            if (GetUserFunctionTables().ReadXml(reader, context)) { return true; }
            if (GetInputParameters().ReadXml(reader, context)) { return true; }
            if (GetImportDataConnectors().ReadXml(reader, context)) { return true; }
            if (GetGridExporters().ReadExporters(reader, context)) { return true; }
            if (GetFileConnections().ReadXml(reader, context)) { return true; }
            if (ShapeCache.LoadSteps(reader, context, this)) { return true; }
            if (GetImportScripts().ReadFromXml(reader, context)) { return true; }
            if (GetExportScripts().ReadFromXml(reader, context)) { return true; }
            // || stops at the first helper that returns true, so the listed order decides which
            // helper gets an element that several could read.
            if (StateHelper.ReadXml(reader, context) || ScheduleHelper.ReadXml(reader, context) || TokenHelper.ReadXml(reader, context)
                || LinkHelper.ReadXml(reader, context) || ResourceHelper.ReadXml(reader, context) || ConnectorHelper.ReadXml(reader, context)
                || NodeHelper.ReadXml(reader, context) || ExperimentHelper.ReadXml(reader, context) || ViewHelper.ReadXml(reader, context)
                || RunHelper.ReadXml(reader, context) || ReportHelper.ReadXml(reader, context) || ConstraintHelper.ReadXml(reader, context)
                || ProcessHelper.ReadXml(reader, context) || DisplayHelper.ReadXml(reader, context) || EventHelper.ReadXml(reader, context))
            {
                return true;
            }
            // Logs are read against the model's elements, passed through EnumerateElements().
            if (ExportableLogBase.ReadLogs(reader, context, EnumerateElements(), this)) { return true; }
            if (ReadChangeDescriptions(reader)) { return true; }
            if (ReadTaskLogExpressions(reader)) { return true; }
            if (ReadSaveHistories(reader)) { return true; }
            // What the kind of load keeps beside the model (its graphics with their named views).
            if (context.ReadAdditionalInformationFor(reader, this)) { return true; }
            // None of the readers above took the element, so the caller is left to handle it.
            return false;
        }

        /// <summary>
        /// Puts the processes read in the saved order: the Order text names them, comma
        /// separated; a name no process has is passed over, and processes it does not name keep
        /// their places after the named ones.
        /// </summary>
        private void ApplyProcessOrder(string order)
        {
            // A null or empty order leaves the processes untouched.
            if (string.IsNullOrEmpty(order))
            {
                return;
            }
            // position is the next slot for a named process. It advances only when a name is
            // found, so skipped names leave no gaps.
            int position = 0;
            // Each entry is trimmed before it is matched, so "A, B" finds "B". For example,
            // [A,B,C,D] with "C, X, A": C moves to 0 giving [C,A,B,D], X is skipped, and A is
            // moved to slot 1, which is where it already is.
            foreach (string name in order.Split(','))
            {
                // A new matcher per name, because the predicate reads the name held in the
                // matcher.
                NameMatcher2 matcher = new NameMatcher2();
                matcher.Name7 = name.Trim();
                // FindIndex returns the first match, or -1 when none matches.
                int index = Experiments2.FindIndex(new Predicate<ProcessElement>(matcher.MatchesObjectName));
                if (index == -1)
                {
                    continue;
                }
                // The process is taken before RemoveAt, so the later Insert puts the same object
                // back.
                ProcessElement process = Experiments2[index];
                // Removing first shifts later items up by one. If a name is repeated, its second
                // occurrence moves the process already placed, for example "C,C" on [A,B,C] gives
                // [A,C,B].
                Experiments2.RemoveAt(index);
                Experiments2.Insert(position, process);
                position++;
            }
        }
}
}
