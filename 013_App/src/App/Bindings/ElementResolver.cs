/*
 * Turns a model element's property values into the runtime objects they point to during a run,
 * reporting through ErrorReporter when a reference cannot be resolved or has the wrong kind. The
 * objects include element and object run spaces, nodes, events, lists, states, table sources and
 * other referenced items. Most public methods are thin wrappers. They fix an object type, wrap a
 * single property in a ResolvedSlot with index -1, or choose the reference run space, and then
 * hand off to a private worker for each result kind. The element worker picks a run space by
 * ObjectType, checks it against the requested generic type and unwraps agent population parents;
 * the object worker adds resource-state and population checks on top of it. Failure is signalled
 * by returning null, a default, ListReference2.Empty or, for states, the unbound reference itself,
 * so callers must check what they get back. The isNotificationListener flag only silences reports
 * and does not change what is returned.
 */
using System;
using System.Linq;
using System.Reflection;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Containers;
using App.Definitions;
using App.Elements;
using App.Experimentation;
using App.Expressions2;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ChangeoverMatrix2 = ValueProviders.ChangeoverMatrix2;
using App.Storage;
using App.Tables;
using App.Tokens;
using App.Transporters;
using AutoCompleteProviders;
using Constraints;
using Engine;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using ValueProviders;
using App.Links;

namespace App.Bindings
{
    internal partial class ElementResolver
    {
        /// <summary>
        /// ObjectType values are produced by casting an enum property's integer value (see
        /// ResolveElementFromObject and ResolveElementByProperty). Each member's implicit position,
        /// 0 for ParentObject through 3 for SpecificObjectOrElement, is therefore what a stored
        /// value maps to, and reordering or inserting members changes which source that value
        /// selects. SpecificObject and SpecificObjectOrElement take the same path in the element
        /// worker.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum ObjectType
        {
            ParentObject,
            AssociatedObject,
            SpecificObject,
            SpecificObjectOrElement
        }

        /// <summary>
        /// Expected kind of a resolved state, checked only for scalar states in
        /// IsStateResultIncompatible. Any, like any value not listed in that switch, never causes a
        /// mismatch. Number and UnitlessNumber compare ResultType with the zero value of
        /// ExpressionResultType, and UnitlessNumber also requires the zero value of UnitType.
        /// DateTime looks only at the unit.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum StateValueDataType
        {
            Any,
            Number,
            UnitlessNumber,
            DateTime,
            String,
            ObjectOrElementReference,
            StorageStockReservationReference
        }

        /// <summary>
        /// Resolves with a fixed ObjectType and no specific-reference property, so SpecificObject
        /// or SpecificObjectOrElement yields null without a report. The optional enum property only
        /// supplies the name and model context used in error messages, and -1 is passed as the
        /// index, as in every wrapper that takes a bare property.
        /// </summary>
        public static TElementRunSpace ResolveElement<TElementRunSpace>(IRunSpaceContext executionContext, ObjectType objectType, EnumPropertyItem objectTypePropertyInstance = null, bool isNotificationListener = false, bool allowStaticParent = false)
            where TElementRunSpace : ElementRunSpace
        {
            return GetObjectRunSpace<TElementRunSpace, PropertyInstance>(executionContext, objectType, objectTypePropertyInstance != null ? new ResolvedSlot<EnumPropertyItem>(objectTypePropertyInstance) : ResolvedSlot<EnumPropertyItem>.Empty, ResolvedSlot<PropertyInstance>.Empty, executionContext.ParentObjectRunSpace, -1, isNotificationListener, allowStaticParent);
        }

        /// <summary>
        /// Reads the object type from the enum property itself, evaluated against the context's
        /// parent object, and resolves the reference relative to that same parent.
        /// </summary>
        public static TElementRunSpace ResolveElementFromObject<TElementRunSpace>(IRunSpaceContext executionContext, EnumPropertyItem objectTypePropertyInstance, PropertyInstance specificObjectOrElementPropertyInstance, bool isNotificationListener = false, bool allowStaticParent = false)
            where TElementRunSpace : ElementRunSpace
        {
            var objectType = (ObjectType) objectTypePropertyInstance.GetEnumValue(executionContext, executionContext.ParentObjectRunSpace);
            return GetObjectRunSpace<TElementRunSpace, PropertyInstance>(executionContext, objectType, new ResolvedSlot<EnumPropertyItem>(objectTypePropertyInstance), new ResolvedSlot<PropertyInstance>(specificObjectOrElementPropertyInstance), executionContext.ParentObjectRunSpace, -1, isNotificationListener, allowStaticParent);
        }

        /// <summary>
        /// Always treats the property as a specific object or element reference evaluated against
        /// the context's parent object.
        /// </summary>
        public static TElementRunSpace ResolveSpecificElement<TElementRunSpace>(IRunSpaceContext executionContext, PropertyInstance specificObjectOrElementPropertyInstance, bool isNotificationListener = false, bool allowStaticParent = false)
            where TElementRunSpace : ElementRunSpace
        {
            return GetObjectRunSpace<TElementRunSpace, PropertyInstance>(executionContext, ObjectType.SpecificObjectOrElement, ResolvedSlot<EnumPropertyItem>.Empty, new ResolvedSlot<PropertyInstance>(specificObjectOrElementPropertyInstance), executionContext.ParentObjectRunSpace, -1, isNotificationListener, allowStaticParent);
        }

        /// <summary>
        /// Same as ResolveSpecificElement, but the reference expression is evaluated against
        /// referenceRunSpace, falling back to the context's parent object when it is null.
        /// </summary>
        public static TElementRunSpace ResolveSpecificElementInParent<TElementRunSpace>(IRunSpaceContext executionContext, PropertyInstance specificObjectOrElementPropertyInstance, ObjectRunSpace referenceRunSpace, bool isNotificationListener = false, bool allowStaticParent = false)
            where TElementRunSpace : ElementRunSpace
        {
            return GetObjectRunSpace<TElementRunSpace, PropertyInstance>(executionContext, ObjectType.SpecificObjectOrElement, ResolvedSlot<EnumPropertyItem>.Empty, new ResolvedSlot<PropertyInstance>(specificObjectOrElementPropertyInstance), referenceRunSpace ?? executionContext.ParentObjectRunSpace, -1, isNotificationListener, allowStaticParent);
        }

        /// <summary>
        /// Indexed variant for properties held in ResolvedSlot values. The object type is evaluated
        /// from the enum slot at the same index that is then passed on for the reference slot.
        /// </summary>
        public static TElementRunSpace ResolveElementByProperty<TElementRunSpace, TPropertyInstance>(IRunSpaceContext executionContext, ResolvedSlot<EnumPropertyItem> objectTypePropertyInstance, ResolvedSlot<TPropertyInstance> specificObjectOrElementPropertyInstance, int index, bool isNotificationListener = false, bool allowStaticParent = false)
            where TElementRunSpace : ElementRunSpace
            where TPropertyInstance : PropertyInstance
        {
            var objectType = (ObjectType) objectTypePropertyInstance.EvaluateEnum(executionContext, executionContext.ParentObjectRunSpace, index);
            return GetObjectRunSpace<TElementRunSpace, TPropertyInstance>(executionContext, objectType, objectTypePropertyInstance, specificObjectOrElementPropertyInstance, executionContext.ParentObjectRunSpace, index, isNotificationListener, allowStaticParent);
        }

        /// <summary>
        /// The caller supplies both the object type and the reference run space. Unlike the
        /// single-property InParent wrappers, referenceRunSpace is passed on as given, with no
        /// fallback to the parent object when it is null.
        /// </summary>
        public static TElementRunSpace ResolveElementOfTypeInParent<TElementRunSpace, TPropertyInstance>(IRunSpaceContext executionContext, ObjectType objectType, ResolvedSlot<EnumPropertyItem> objectTypePropertyInstance, ResolvedSlot<TPropertyInstance> specificObjectOrElementPropertyInstance, ObjectRunSpace referenceRunSpace, int index, bool isNotificationListener = false, bool allowStaticParent = false)
            where TElementRunSpace : ElementRunSpace
            where TPropertyInstance : PropertyInstance
        {
            return GetObjectRunSpace<TElementRunSpace, TPropertyInstance>(executionContext, objectType, objectTypePropertyInstance, specificObjectOrElementPropertyInstance, referenceRunSpace, index, isNotificationListener, allowStaticParent);
        }

        /// <summary>
        /// Same as ResolveElementOfTypeInParent, with the context's parent object as the reference
        /// run space.
        /// </summary>
        public static TElementRunSpace ResolveElementOfType<TElementRunSpace, TPropertyInstance>(IRunSpaceContext executionContext, ObjectType objectType, ResolvedSlot<EnumPropertyItem> objectTypePropertyInstance, ResolvedSlot<TPropertyInstance> specificObjectOrElementPropertyInstance, int index, bool isNotificationListener = false, bool allowStaticParent = false)
            where TElementRunSpace : ElementRunSpace
            where TPropertyInstance : PropertyInstance
        {
            return GetObjectRunSpace<TElementRunSpace, TPropertyInstance>(executionContext, objectType, objectTypePropertyInstance, specificObjectOrElementPropertyInstance, executionContext.ParentObjectRunSpace, index, isNotificationListener, allowStaticParent);
        }

        /// <summary>
        /// Indexed counterpart of ResolveSpecificElement for a property held in a ResolvedSlot.
        /// </summary>
        public static TElementRunSpace ResolveSpecificElementProperty<TElementRunSpace, TPropertyInstance>(IRunSpaceContext executionContext, ResolvedSlot<TPropertyInstance> specificObjectOrElementPropertyInstance, int index, bool isNotificationListener = false, bool allowStaticParent = false)
            where TElementRunSpace : ElementRunSpace
            where TPropertyInstance : PropertyInstance
        {
            return GetObjectRunSpace<TElementRunSpace, TPropertyInstance>(executionContext, ObjectType.SpecificObjectOrElement, ResolvedSlot<EnumPropertyItem>.Empty, specificObjectOrElementPropertyInstance, executionContext.ParentObjectRunSpace, index, isNotificationListener, allowStaticParent);
        }

        /// <summary>
        /// Indexed counterpart of ResolveSpecificElementInParent, with the same null fallback to
        /// the parent object.
        /// </summary>
        public static TElementRunSpace ResolveSpecificElementPropertyInParent<TElementRunSpace, TPropertyInstance>(IRunSpaceContext executionContext, ResolvedSlot<TPropertyInstance> specificObjectOrElementPropertyInstance, ObjectRunSpace referenceRunSpace, int index, bool isNotificationListener = false, bool allowStaticParent = false)
            where TElementRunSpace : ElementRunSpace
            where TPropertyInstance : PropertyInstance
        {
            return GetObjectRunSpace<TElementRunSpace, TPropertyInstance>(executionContext, ObjectType.SpecificObjectOrElement, ResolvedSlot<EnumPropertyItem>.Empty, specificObjectOrElementPropertyInstance, referenceRunSpace ?? executionContext.ParentObjectRunSpace, index, isNotificationListener, allowStaticParent);
        }

        /// <summary>
        /// Central element worker. It picks a run space by object type, turns a missing one into
        /// null, rejects a run space that is not a TElementRunSpace and finally unwraps an agent
        /// population's static parent. For example, ParentObject with no parent run space and
        /// isNotificationListener false reports ExpressionNotResolved with the object type and the
        /// enum property's name, then returns null.
        /// </summary>
        private static TElementRunSpace GetObjectRunSpace<TElementRunSpace, TPropertyInstance>(IRunSpaceContext executionContext, ObjectType objectType, ResolvedSlot<EnumPropertyItem> objectTypePropertyInstance, ResolvedSlot<TPropertyInstance> specificObjectOrElementPropertyInstance, ObjectRunSpace referenceRunSpace, int index, bool isNotificationListener, bool allowStaticParent)
            where TElementRunSpace : ElementRunSpace
            where TPropertyInstance : PropertyInstance
        {
            // Stays null when a specific slot is empty or the associated object is missing. The
            // check after the switch turns that into a null result.
            ElementRunSpace objectRunSpace = null;
            switch (objectType)
            {
                case ObjectType.ParentObject:
                    // The parent case returns straight after its report. The associated case below
                    // reports and falls through to the shared null check, so both end with a null
                    // result.
                    objectRunSpace = executionContext.ParentObjectRunSpace;
                    if (objectRunSpace == null)
                    {
                        if (!isNotificationListener)
                        {
                            // The message arguments are the object type and the enum property's
                            // hierarchical name, or "<undefined>" when no enum property was
                            // supplied, as in ResolveElement called without one.
                            ErrorReporter.Report(executionContext, objectTypePropertyInstance.GetValue(), string.Format(ResourceStrings.ExpressionNotResolved(), objectType, objectTypePropertyInstance.HasValue() ? objectTypePropertyInstance.GetValue().GetHierarchicalName() : "<undefined>"));
                        }

                        return default(TElementRunSpace);
                    }

                    break;
                case ObjectType.AssociatedObject:
                    // The associated object comes from the execution context, not from any
                    // property, so referenceRunSpace and index play no part in this case.
                    objectRunSpace = executionContext.AssociatedObjectRunSpace;
                    if (objectRunSpace == null && (!isNotificationListener))
                    {
                        ErrorReporter.Report(executionContext, objectTypePropertyInstance.GetValue(), string.Format(ResourceStrings.ExpressionNotResolved(), objectType, objectTypePropertyInstance.HasValue() ? objectTypePropertyInstance.GetValue().GetHierarchicalName() : "<undefined>"));
                    }

                    break;
                case ObjectType.SpecificObject:
                case ObjectType.SpecificObjectOrElement:
                    // An empty specific slot is not treated as an error here. It leaves the run
                    // space null, and the method returns null without a report.
                    if (specificObjectOrElementPropertyInstance.HasValue())
                    {
                        // The evaluated value is cast directly to ElementRunSpace, so the
                        // expression must yield an element run space or null. Any other type would
                        // raise InvalidCastException rather than reach the type check below.
                        objectRunSpace = (ElementRunSpace)specificObjectOrElementPropertyInstance.Evaluate(executionContext, referenceRunSpace, index);
                        if (objectRunSpace == null)
                        {
                            // The report is gated on TestCondition, so an unresolved reference
                            // whose condition is false quietly resolves to null. The message shows
                            // the expression text from EvaluateText and the property's
                            // hierarchical name.
                            if (specificObjectOrElementPropertyInstance.TestCondition(executionContext, referenceRunSpace, index) && (!isNotificationListener))
                            {
                                ErrorReporter.Report(executionContext, specificObjectOrElementPropertyInstance.GetValue(), string.Format(ResourceStrings.ExpressionNotResolved(), specificObjectOrElementPropertyInstance.EvaluateText(executionContext, referenceRunSpace, index, true, false), specificObjectOrElementPropertyInstance.GetValue().GetHierarchicalName()));
                            }

                            return default(TElementRunSpace);
                        }
                    }

                    break;
                default:
                    // Any integer that is not one of the four members, which is possible because
                    // callers cast enum property values, yields null with no report.
                    return default(TElementRunSpace);
            }

            if (objectRunSpace == null)
            {
                return default(TElementRunSpace);
            }

            // Pattern test against the requested type. On a mismatch the report names the run
            // space found, the property that produced it, and the definition whose RunSpaceType
            // equals TElementRunSpace, or "<undefined>" when GetRunSpaceStaticType finds none.
            if (!(objectRunSpace is TElementRunSpace objectRunSpace2))
            {
                // The model context comes from the enum property when one is present, otherwise
                // from the parent definition of the reference run space. With neither, null is
                // passed to GetRunSpaceStaticType.
                ModelContext modelContext = objectTypePropertyInstance.GetValue()?.ModelContext ?? referenceRunSpace?.Definition.Parent?.ModelContext;
                ElementDefinitionBase expectedRunSpaceType = GetRunSpaceStaticType(typeof(TElementRunSpace), modelContext);
                // The property named in the report is the specific reference for the two Specific
                // types and the enum property otherwise. The same choice is repeated in the
                // population check below and in the object worker.
                PropertyInstance attemptedPropertyInstance = objectType == ObjectType.SpecificObject || objectType == ObjectType.SpecificObjectOrElement ? specificObjectOrElementPropertyInstance.GetValue() : objectTypePropertyInstance.GetValue();
                ErrorReporter.Report(executionContext, attemptedPropertyInstance, string.Format(ResourceStrings.WrongRunSpaceType(), objectRunSpace.HierarchicalName, attemptedPropertyInstance != null ? attemptedPropertyInstance.GetHierarchicalName() : "<undefined>", expectedRunSpaceType != null ? expectedRunSpaceType.Name : "<undefined>"));
                return default(TElementRunSpace);
            }

            // A run space flagged as an agent population's static parent is replaced by its member
            // when possible, unless allowStaticParent lets the parent itself through.
            if (objectRunSpace2.IsAgentPopulationStaticParent && (!allowStaticParent))
            {
                // GetHierarchicalDisplayName on the Agent2 view yields the RunSpaceManager whose
                // RunSpaces list holds the population's members.
                RunSpaceManager runSpaceManager = ((object)objectRunSpace2 as Agent2).GetHierarchicalDisplayName();
                // Substitution happens only when GetShowsFacilityView is false and the manager
                // holds exactly one run space. A population with three members, or one where
                // GetShowsFacilityView is true, is reported as AmbiguousPopulationMember and
                // yields null.
                if (!runSpaceManager.GetShowsFacilityView() && runSpaceManager.RunSpaces.Count == 1)
                {
                    // The as cast yields null, with no report, if that single member is not a
                    // TElementRunSpace.
                    objectRunSpace2 = runSpaceManager.RunSpaces[0] as TElementRunSpace;
                }
                else
                {
                    PropertyInstance attemptedPropertyInstance2 = objectType == ObjectType.SpecificObject || objectType == ObjectType.SpecificObjectOrElement ? specificObjectOrElementPropertyInstance.GetValue() : objectTypePropertyInstance.GetValue();
                    ErrorReporter.Report(executionContext, attemptedPropertyInstance2, string.Format(ResourceStrings.AmbiguousPopulationMember(), objectRunSpace2.HierarchicalName, attemptedPropertyInstance2 != null ? attemptedPropertyInstance2.GetHierarchicalName() : "<undefined>"));
                    return default(TElementRunSpace);
                }
            }

            // Reaching here means the run space is non-null, of the requested type and not an
            // unresolved static parent, unless that was allowed.
            return objectRunSpace2;
        }

        /// <summary>
        /// Object variants go through the object worker below, which adds resource-state and
        /// population checks and never allows a static parent. As with ResolveElement, no
        /// specific-reference slot is given here.
        /// </summary>
        public static TObjectRunSpace ResolveObject<TObjectRunSpace>(IRunSpaceContext executionContext, ObjectType objectType, EnumPropertyItem objectTypePropertyInstance = null, bool isNotificationListener = false)
            where TObjectRunSpace : ObjectRunSpace
        {
            return GetObjectRunSpace<TObjectRunSpace, PropertyInstance>(executionContext, objectType, objectTypePropertyInstance != null ? new ResolvedSlot<EnumPropertyItem>(objectTypePropertyInstance) : ResolvedSlot<EnumPropertyItem>.Empty, ResolvedSlot<PropertyInstance>.Empty, executionContext.ParentObjectRunSpace, -1, isNotificationListener);
        }

        /// <summary>
        /// Enum-selected variant. The second property is evaluated only when the enum evaluates to
        /// SpecificObject or SpecificObjectOrElement.
        /// </summary>
        public static TObjectRunSpace ResolveObjectFromProperty<TObjectRunSpace>(IRunSpaceContext executionContext, EnumPropertyItem objectTypePropertyInstance, PropertyInstance objectInstancePropertyInstance, bool isNotificationListener = false)
            where TObjectRunSpace : ObjectRunSpace
        {
            var objectType = (ObjectType) objectTypePropertyInstance.GetEnumValue(executionContext, executionContext.ParentObjectRunSpace);
            return GetObjectRunSpace<TObjectRunSpace, PropertyInstance>(executionContext, objectType, new ResolvedSlot<EnumPropertyItem>(objectTypePropertyInstance), new ResolvedSlot<PropertyInstance>(objectInstancePropertyInstance), executionContext.ParentObjectRunSpace, -1, isNotificationListener);
        }

        public static TObjectRunSpace ResolveSpecificObject<TObjectRunSpace>(IRunSpaceContext executionContext, PropertyInstance objectInstancePropertyInstance, bool isNotificationListener = false)
            where TObjectRunSpace : ObjectRunSpace
        {
            return GetObjectRunSpace<TObjectRunSpace, PropertyInstance>(executionContext, ObjectType.SpecificObject, ResolvedSlot<EnumPropertyItem>.Empty, new ResolvedSlot<PropertyInstance>(objectInstancePropertyInstance), executionContext.ParentObjectRunSpace, -1, isNotificationListener);
        }

        /// <summary>
        /// The reference is evaluated against referenceRunSpace, or against the context's parent
        /// object when that is null.
        /// </summary>
        public static TObjectRunSpace ResolveSpecificObjectInParent<TObjectRunSpace>(IRunSpaceContext executionContext, PropertyInstance objectInstancePropertyInstance, ObjectRunSpace referenceRunSpace, bool isNotificationListener = false)
            where TObjectRunSpace : ObjectRunSpace
        {
            return GetObjectRunSpace<TObjectRunSpace, PropertyInstance>(executionContext, ObjectType.SpecificObject, ResolvedSlot<EnumPropertyItem>.Empty, new ResolvedSlot<PropertyInstance>(objectInstancePropertyInstance), referenceRunSpace ?? executionContext.ParentObjectRunSpace, -1, isNotificationListener);
        }

        /// <summary>
        /// Indexed form of ResolveSpecificObject for a property held in a ResolvedSlot.
        /// </summary>
        public static TObjectRunSpace ResolveObjectByProperty<TObjectRunSpace, TPropertyInstance>(IRunSpaceContext executionContext, ResolvedSlot<TPropertyInstance> objectInstancePropertyInstance, int index, bool isNotificationListener = false)
            where TObjectRunSpace : ObjectRunSpace
            where TPropertyInstance : PropertyInstance
        {
            return GetObjectRunSpace<TObjectRunSpace, TPropertyInstance>(executionContext, ObjectType.SpecificObject, ResolvedSlot<EnumPropertyItem>.Empty, objectInstancePropertyInstance, executionContext.ParentObjectRunSpace, index, isNotificationListener);
        }

        /// <summary>
        /// Indexed form of ResolveSpecificObjectInParent, keeping the same null fallback to the
        /// parent object.
        /// </summary>
        public static TObjectRunSpace ResolveObjectByPropertyInParent<TObjectRunSpace, TPropertyInstance>(IRunSpaceContext executionContext, ResolvedSlot<TPropertyInstance> objectInstancePropertyInstance, ObjectRunSpace referenceRunSpace, int index, bool isNotificationListener = false)
            where TObjectRunSpace : ObjectRunSpace
            where TPropertyInstance : PropertyInstance
        {
            return GetObjectRunSpace<TObjectRunSpace, TPropertyInstance>(executionContext, ObjectType.SpecificObject, ResolvedSlot<EnumPropertyItem>.Empty, objectInstancePropertyInstance, referenceRunSpace ?? executionContext.ParentObjectRunSpace, index, isNotificationListener);
        }

        /// <summary>
        /// Object worker. It first runs the element worker, then rejects objects without a resource
        /// state and agents whose manager shows the facility view, each with its own report and a
        /// null result.
        /// </summary>
        private static TObjectRunSpace GetObjectRunSpace<TObjectRunSpace, TPropertyInstance>(IRunSpaceContext executionContext, ObjectType objectType, ResolvedSlot<EnumPropertyItem> objectTypePropertyInstance, ResolvedSlot<TPropertyInstance> objectInstancePropertyInstance, ObjectRunSpace referenceRunSpace, int index, bool isNotificationListener)
            where TObjectRunSpace : ObjectRunSpace
            where TPropertyInstance : PropertyInstance
        {
            // The named allowStaticParent argument selects the eight-parameter element worker
            // instead of recursing into this seven-parameter overload. It also forces population
            // static parents to be unwrapped or rejected.
            var objectRunSpace = GetObjectRunSpace<TObjectRunSpace, TPropertyInstance>(executionContext, objectType, objectTypePropertyInstance, objectInstancePropertyInstance, referenceRunSpace, index, isNotificationListener, allowStaticParent: false);
            if (objectRunSpace != null)
            {
                // An object run space with no resource state is reported as
                // ObjectWithoutResourceState and yields null, even though it passed the type
                // check.
                if (objectRunSpace.GetResourceState() == null)
                {
                    PropertyInstance attemptedPropertyInstance = objectType == ObjectType.SpecificObject || objectType == ObjectType.SpecificObjectOrElement ? objectInstancePropertyInstance.GetValue() : objectTypePropertyInstance.GetValue();
                    ErrorReporter.Report(executionContext, attemptedPropertyInstance, string.Format(ResourceStrings.ObjectWithoutResourceState(), objectRunSpace.HierarchicalName, attemptedPropertyInstance != null ? attemptedPropertyInstance.GetHierarchicalName() : "<undefined>"));
                    return default(TObjectRunSpace);
                }

                // An Agent2 whose manager reports GetShowsFacilityView true is rejected with
                // EmptyPopulation. A static parent in that state never gets this far, because the
                // element worker has already reported it as ambiguous.
                if ((object)objectRunSpace is Agent2 agentRunSpace && agentRunSpace.GetHierarchicalDisplayName().GetShowsFacilityView())
                {
                    PropertyInstance attemptedPropertyInstance2 = objectType == ObjectType.SpecificObject || objectType == ObjectType.SpecificObjectOrElement ? objectInstancePropertyInstance.GetValue() : objectTypePropertyInstance.GetValue();
                    ErrorReporter.Report(executionContext, attemptedPropertyInstance2, string.Format(ResourceStrings.EmptyPopulation(), objectRunSpace.HierarchicalName, attemptedPropertyInstance2 != null ? attemptedPropertyInstance2.GetHierarchicalName() : "<undefined>"));
                    return default(TObjectRunSpace);
                }
            }

            // Null here means an earlier report has already been made, unless reports were
            // silenced or the failure was one of the silent cases in the element worker.
            return objectRunSpace;
        }

        /// <summary>
        /// Maps a run-space CLR type to an element definition, used here to name the expected type
        /// in WrongRunSpaceType reports. It first looks for a definition whose RunSpaceType equals
        /// the type exactly, then falls back to a fixed chain covering eight types, and otherwise
        /// returns null.
        /// </summary>
        private static ElementDefinitionBase GetRunSpaceStaticType(Type type, ModelContext modelContext)
        {
            // The comparisons use exact type equality. A subclass of a listed run-space type
            // matches neither stage unless some definition declares that exact RunSpaceType, and
            // then the result is null.
            return ElementDefinitionBase.GetAllDefinitions(modelContext).FirstOrDefault((ElementDefinitionBase rs) => rs.RunSpaceType == type) ?? ((type == typeof(TokenRunSpace)) ? TokenDefinition.Resolve(modelContext) : ((type == typeof(ObjectRunSpace)) ? FacilityModel.Get(modelContext) : ((type == typeof(BreakpointRunSpace)) ? FixedDefinition.GetFromContext(modelContext) : ((type == typeof(LinkRuntime)) ? LinkElement.GetFromContext(modelContext) : ((type == typeof(TransferNode)) ? NodeObject.GetFromContext(modelContext) : ((type == typeof(Agent2)) ? AgentDefinition.GetFromContext(modelContext) : ((type == typeof(TravelingEntity)) ? EntityDefinition.GetFromContext(modelContext) : (type == typeof(TransporterRunSpace)) ? TransporterDefinition.GetFromContext(modelContext) : null)))))));
        }

        /// <summary>
        /// Both ResolveEvent overloads delegate to the event overload of
        /// ResolveChangeoverMatrixByProperty, chosen by the ResolvedSlot&lt;EventNameProperty&gt;
        /// argument type.
        /// </summary>
        public static ElementEvent ResolveEvent(IRunSpaceContext executionContext, EventNameProperty eventPropertyInstance)
        {
            return ResolveChangeoverMatrixByProperty(executionContext, new ResolvedSlot<EventNameProperty>(eventPropertyInstance), -1);
        }

        public static ElementEvent ResolveEvent(IRunSpaceContext executionContext, ResolvedSlot<EventNameProperty> eventPropertyInstance, int index) => ResolveChangeoverMatrixByProperty(executionContext, eventPropertyInstance, index);

        /// <summary>
        /// Looks up the event record relative to the context's parent object. A null result is
        /// reported only when TestCondition holds, and null is returned either way.
        /// </summary>
        public static ElementEvent ResolveChangeoverMatrixByProperty(IRunSpaceContext executionContext, ResolvedSlot<EventNameProperty> eventPropertyInstance, int index)
        {
            ElementEvent eventInstance = eventPropertyInstance.ResolveRecord(executionContext, executionContext.ParentObjectRunSpace, index);
            if (eventInstance == null && eventPropertyInstance.TestCondition(executionContext, executionContext.ParentObjectRunSpace, index))
            {
                ErrorReporter.Report(executionContext, eventPropertyInstance.GetValue(), string.Format(ResourceStrings.ExpressionNotResolved(), eventPropertyInstance.EvaluateText(executionContext, executionContext.ParentObjectRunSpace, index, true, false), eventPropertyInstance.GetValue().GetHierarchicalName()));
            }

            return eventInstance;
        }

        /// <summary>
        /// Overload for node properties, selected by the ResolvedSlot&lt;NodeNameProperty&gt;
        /// argument. It delegates to GetNode relative to the context's parent object.
        /// </summary>
        public static TransferNode ResolveChangeoverMatrixByProperty(IRunSpaceContext executionContext, ResolvedSlot<NodeNameProperty> nodePropertyInstance, int index)
        {
            return GetNode(executionContext, nodePropertyInstance, executionContext.ParentObjectRunSpace, index);
        }

        /// <summary>
        /// The node reference is evaluated against referenceRunSpace, or against the context's
        /// parent object when that is null.
        /// </summary>
        public static TransferNode ResolveNodeInParent(IRunSpaceContext executionContext, ResolvedSlot<NodeNameProperty> nodePropertyInstance, ObjectRunSpace referenceRunSpace, int index)
        {
            return GetNode(executionContext, nodePropertyInstance, referenceRunSpace ?? executionContext.ParentObjectRunSpace, index);
        }

        /// <summary>
        /// Shared node lookup with the same report rule as events: a null node with a true
        /// TestCondition gives ExpressionNotResolved, and the null is still returned to the caller.
        /// </summary>
        private static TransferNode GetNode(IRunSpaceContext executionContext, ResolvedSlot<NodeNameProperty> nodePropertyInstance, ObjectRunSpace referenceRunSpace, int index)
        {
            TransferNode node = nodePropertyInstance.EvaluateReference(executionContext, referenceRunSpace, index);
            if (node == null && nodePropertyInstance.TestCondition(executionContext, referenceRunSpace, index))
            {
                ErrorReporter.Report(executionContext, nodePropertyInstance.GetValue(), string.Format(ResourceStrings.ExpressionNotResolved(), nodePropertyInstance.EvaluateText(executionContext, referenceRunSpace, index, true, false), nodePropertyInstance.GetValue().GetHierarchicalName()));
            }

            return node;
        }

        /// <summary>
        /// The reference run space defaults to the parent object. A report is made only when the
        /// table source is not owned and the property's numeric evaluation is exactly 1.0, so a
        /// value such as 0.0 returns the unowned source silently. The source is returned whether
        /// owned or not, and callers see ownership only through IsOwned.
        /// </summary>
        public static TableSource ResolveConnection(IRunSpaceContext executionContext, CellReferenceEvaluator nodePropertyInstance, ObjectRunSpace referenceRunSpace = null)
        {
            referenceRunSpace = referenceRunSpace ?? executionContext.ParentObjectRunSpace;
            TableSource constraint = nodePropertyInstance.ResolveTableSource(executionContext, referenceRunSpace);
            // Because && short-circuits, EvaluateNumber runs only when the resolved source is not
            // owned.
            if ((!constraint.IsOwned()) && nodePropertyInstance.EvaluateNumber(executionContext, referenceRunSpace) == 1.0)
            {
                ErrorReporter.Report(executionContext, nodePropertyInstance, string.Format(ResourceStrings.ExpressionNotResolved(), nodePropertyInstance.GetExpressionText(executionContext, referenceRunSpace), nodePropertyInstance.GetHierarchicalName()));
            }

            return constraint;
        }

        /// <summary>
        /// Resolves with no template-providing element, so the container is the context's parent
        /// object.
        /// </summary>
        public static TableSource ResolvePath(IRunSpaceContext executionContext, RepeatGroup constraintPropertyInstance)
        {
            return ResolvePathFromElement(executionContext, constraintPropertyInstance, null);
        }

        /// <summary>
        /// Builds a TableSource without reporting anything. The container is the given element's
        /// ParentObjectRunSpace2 when one is supplied, otherwise the context's parent object.
        /// </summary>
        public static TableSource ResolvePathFromElement(IRunSpaceContext executionContext, RepeatGroup constraintPropertyInstance, ElementRunSpace baseContainerRunSpaceProvidingTemplates)
        {
            ObjectRunSpace container = ((baseContainerRunSpaceProvidingTemplates != null) ? baseContainerRunSpaceProvidingTemplates.ParentObjectRunSpace2 : executionContext.ParentObjectRunSpace);
            ObjectRunSpace placedOnContainer = null;
            string fullTemplateHierarchicalName = null;
            // ResolveTable can set placedOnContainer and replace
            // baseContainerRunSpaceProvidingTemplates through ref. The possibly replaced base
            // container is the one stored in the result.
            Table2 template = constraintPropertyInstance.ResolveTable(executionContext, container, ref placedOnContainer, ref baseContainerRunSpaceProvidingTemplates, out fullTemplateHierarchicalName);
            ObjectRunSpace templateContainer = null;
            RepeatGroup constraintPropertyInstance2 = constraintPropertyInstance.ResolveRepeatGroup(container, ref templateContainer);
            // The stored container is placedOnContainer when ResolveTable set one, otherwise
            // templateContainer from ResolveRepeatGroup.
            return new TableSource(template, constraintPropertyInstance2, placedOnContainer ?? templateContainer, baseContainerRunSpaceProvidingTemplates, fullTemplateHierarchicalName);
        }

        /// <summary>
        /// Single-property list lookup with index -1, evaluated against the context's parent
        /// object.
        /// </summary>
        public static ListReference2 ResolveList(IRunSpaceContext executionContext, PropertyInstance listPropertyInstance, ListType expectedListType)
        {
            return GetList(executionContext, new ResolvedSlot<PropertyInstance>(listPropertyInstance), -1, executionContext.ParentObjectRunSpace, expectedListType);
        }

        /// <summary>
        /// Unlike most InParent wrappers, referenceRunSpace is passed to GetList as given, with no
        /// fallback to the parent object when it is null.
        /// </summary>
        public static ListReference2 ResolveListInParent(IRunSpaceContext executionContext, PropertyInstance listPropertyInstance, ObjectRunSpace referenceRunSpace, ListType expectedListType)
        {
            return GetList(executionContext, new ResolvedSlot<PropertyInstance>(listPropertyInstance), -1, referenceRunSpace, expectedListType);
        }

        public static ListReference2 ResolveListByProperty(IRunSpaceContext executionContext, ResolvedSlot<ViewBinding> listPropertyInstance, int index, ListType expectedListType)
        {
            return GetList(executionContext, listPropertyInstance, index, executionContext.ParentObjectRunSpace, expectedListType);
        }

        /// <summary>
        /// Evaluates a list property and returns its list reference only if the result is a list
        /// reference with a known list type that is compatible with the expected one. Every failure
        /// returns ListReference2.Empty rather than null.
        /// </summary>
        private static ListReference2 GetList<TPropertyInstance>(IRunSpaceContext executionContext, ResolvedSlot<TPropertyInstance> listPropertyInstance, int index, ObjectRunSpace referenceRunSpace, ListType expectedListType)
            where TPropertyInstance : PropertyInstance
        {
            // A list property that refers to its own element is reported as
            // ListParameterNotAllowed, naming the slot's target. Resolution continues, because the
            // method does not return here.
            if (listPropertyInstance.IsSameElement(executionContext, referenceRunSpace, index))
            {
                ErrorReporter.Report(executionContext, listPropertyInstance.GetValue(), string.Format(ResourceStrings.ListParameterNotAllowed(), listPropertyInstance.GetTarget().Name, listPropertyInstance.GetValue().GetHierarchicalName()));
            }

            PropertyInstance.PropertyValue result = listPropertyInstance.Evaluate(executionContext, referenceRunSpace, index);
            // A list reference whose ListType has no value is handled like a non-list result.
            ListType? resultListType = result.ExpressionResult.GetListReference().ListType();
            if (result.ExpressionResult.ResultType != ExpressionResultType.ListReference || (!resultListType.HasValue))
            {
                // As elsewhere, the unresolved report depends on TestCondition, while the Empty
                // result does not.
                if (listPropertyInstance.TestCondition(executionContext, referenceRunSpace, index))
                {
                    ErrorReporter.Report(executionContext, listPropertyInstance.GetValue(), string.Format(ResourceStrings.ExpressionNotResolved(), listPropertyInstance.EvaluateText(executionContext, referenceRunSpace, index, true, false), listPropertyInstance.GetValue().GetHierarchicalName()));
                }

                return ListReference2.Empty;
            }

            // Compatibility is decided by ListTypeChecker, not by equality. An incompatible list
            // is reported with its name, the property name and the expected type, then replaced by
            // Empty.
            if (!ListTypeChecker.AreCompatible(resultListType.Value, expectedListType))
            {
                ErrorReporter.Report(executionContext, listPropertyInstance.GetValue(), string.Format(ResourceStrings.IncompatibleListType(), result.ExpressionResult.GetListReference().Name(), listPropertyInstance.GetValue().GetHierarchicalName(), expectedListType));
                return ListReference2.Empty;
            }

            return result.ExpressionResult.GetListReference();
        }

        /// <summary>
        /// The state wrappers pass StateValueDataType.Any and no unit unless their name says
        /// otherwise, so only the unbound and whole-array checks in GetState can report for them.
        /// </summary>
        public static Expressions3.StateReference ResolveState(IRunSpaceContext executionContext, Facility.StateReference statePropertyInstance)
        {
            return GetState(executionContext, new ResolvedSlot<Facility.StateReference>(statePropertyInstance), -1, executionContext.ParentObjectRunSpace, StateValueDataType.Any, null);
        }

        /// <summary>
        /// Like ResolveListInParent, referenceRunSpace is passed on as given, with no fallback to
        /// the parent object.
        /// </summary>
        public static Expressions3.StateReference ResolveStateInParent(IRunSpaceContext executionContext, Facility.StateReference statePropertyInstance, ObjectRunSpace referenceRunSpace)
        {
            return GetState(executionContext, new ResolvedSlot<Facility.StateReference>(statePropertyInstance), -1, referenceRunSpace, StateValueDataType.Any, null);
        }

        public static Expressions3.StateReference ResolveStateOfType(IRunSpaceContext executionContext, Facility.StateReference statePropertyInstance, StateValueDataType expectedDataType)
        {
            return GetState(executionContext, new ResolvedSlot<Facility.StateReference>(statePropertyInstance), -1, executionContext.ParentObjectRunSpace, expectedDataType, null);
        }

        /// <summary>
        /// The state overload of ResolveChangeoverMatrixByProperty, selected by the
        /// ResolvedSlot&lt;Facility.StateReference&gt; argument.
        /// </summary>
        public static Expressions3.StateReference ResolveChangeoverMatrixByProperty(IRunSpaceContext executionContext, ResolvedSlot<Facility.StateReference> statePropertyInstance, int index)
        {
            return GetState(executionContext, statePropertyInstance, index, executionContext.ParentObjectRunSpace, StateValueDataType.Any, null);
        }

        public static Expressions3.StateReference ResolveStateByPropertyOfType(IRunSpaceContext executionContext, ResolvedSlot<Facility.StateReference> statePropertyInstance, int index, StateValueDataType expectedDataType)
        {
            return GetState(executionContext, statePropertyInstance, index, executionContext.ParentObjectRunSpace, expectedDataType, null);
        }

        /// <summary>
        /// The only wrapper that passes an expected unit, which turns on the second compatibility
        /// check in GetState.
        /// </summary>
        public static Expressions3.StateReference ResolveStateWithUnit(IRunSpaceContext executionContext, ResolvedSlot<Facility.StateReference> statePropertyInstance, int index, StateValueDataType expectedDataType, UnitType expectedUnitType)
        {
            return GetState(executionContext, statePropertyInstance, index, executionContext.ParentObjectRunSpace, expectedDataType, expectedUnitType);
        }

        /// <summary>
        /// Evaluates the state reference and reports problems, but always returns the evaluated
        /// state, even when it is unbound or a whole array. Callers must check Kind themselves.
        /// </summary>
        private static Expressions3.StateReference GetState(IRunSpaceContext executionContext, ResolvedSlot<Facility.StateReference> statePropertyInstance, int index, ObjectRunSpace referenceRunSpace, StateValueDataType expectedDataType, UnitType? expectedUnitType)
        {
            Expressions3.StateReference state = statePropertyInstance.EvaluateMode(executionContext, referenceRunSpace, index);
            // An unbound state is reported only when TestCondition holds. A whole array is
            // reported unconditionally, since the reference resolved but was not indexed.
            if (state.Kind == Expressions3.StateReference.IndexKind.Unbound)
            {
                if (statePropertyInstance.TestCondition(executionContext, referenceRunSpace, index))
                {
                    ErrorReporter.Report(executionContext, statePropertyInstance.GetValue(), string.Format(ResourceStrings.ExpressionNotResolved(), statePropertyInstance.EvaluateText(executionContext, referenceRunSpace, index, true, false), statePropertyInstance.GetValue().GetHierarchicalName()));
                }
            }
            else if (state.Kind == Expressions3.StateReference.IndexKind.WholeArray)
            {
                ErrorReporter.Report(executionContext, statePropertyInstance.GetValue(), string.Format(ResourceStrings.StateArrayNotIndexed(), statePropertyInstance.GetValue().GetHierarchicalName()));
            }

            // Both compatibility checks test only scalar states, so an unbound or whole-array
            // state gets at most the one report above. A scalar state can produce both a data-type
            // report and a unit report.
            if (IsStateResultIncompatible(state, expectedDataType))
            {
                ErrorReporter.Report(executionContext, statePropertyInstance.GetValue(), string.Format(ResourceStrings.IncompatibleStateDataType(), state.Name, statePropertyInstance.GetValue().GetHierarchicalName(), expectedDataType));
            }

            if (IsStateResultIncompatible(state, expectedUnitType))
            {
                ErrorReporter.Report(executionContext, statePropertyInstance.GetValue(), string.Format(ResourceStrings.IncompatibleStateUnitType(), state.Name, statePropertyInstance.GetValue().GetHierarchicalName(), expectedUnitType));
            }

            return state;
        }

        /// <summary>
        /// Only scalar states are checked. For DateTime, a scalar state with unit Time passes
        /// whatever its result type, and any other unit fails. A reference-typed expectation
        /// compares only ResultType.
        /// </summary>
        private static bool IsStateResultIncompatible(Expressions3.StateReference state, StateValueDataType expectedDataType)
        {
            if (state.Kind == Expressions3.StateReference.IndexKind.Scalar)
            {
                switch (expectedDataType)
                {
                    case StateValueDataType.Number:
                        return state.ResultType != 0;
                    case StateValueDataType.UnitlessNumber:
                        return state.ResultType != 0 || state.Unit != 0;
                    case StateValueDataType.DateTime:
                        return state.Unit != UnitType.Time;
                    case StateValueDataType.String:
                        return state.ResultType != ExpressionResultType.String;
                    case StateValueDataType.ObjectOrElementReference:
                        return state.ResultType != ExpressionResultType.ElementReference;
                    case StateValueDataType.StorageStockReservationReference:
                        return state.ResultType != ExpressionResultType.StorageStockReservationReference;
                }
            }

            return false;
        }

        /// <summary>
        /// The unit check is skipped when no unit is expected or the state is not scalar.
        /// Otherwise, any unit other than the expected one is a mismatch.
        /// </summary>
        private static bool IsStateResultIncompatible(Expressions3.StateReference state, UnitType? expectedUnitType)
        {
            if (state.Kind == Expressions3.StateReference.IndexKind.Scalar && expectedUnitType.HasValue)
            {
                UnitType unitType = state.Unit;
                UnitType? unitType2 = expectedUnitType;
                // HasValue was already checked, so this lifted comparison reduces to state.Unit !=
                // expectedUnitType.Value.
                return ((unitType == unitType2.GetValueOrDefault()) & unitType2.HasValue) != true;
            }

            return false;
        }

        /// <summary>
        /// Evaluates the property as an element against the parent object and keeps it only if it
        /// is an Entity2. A result of another type becomes null like an unresolved one, and either
        /// case is reported only when the numeric evaluation is exactly 1.0.
        /// </summary>
        public static Entity2 ResolveStateReference(IRunSpaceContext executionContext, Facility.StateReference libraryEntryPropertyInstance)
        {
            Entity2 libraryEntry = libraryEntryPropertyInstance.EvaluateElement(executionContext, executionContext.ParentObjectRunSpace, null) as Entity2;
            if (libraryEntry == null && libraryEntryPropertyInstance.EvaluateNumber(executionContext, executionContext.ParentObjectRunSpace) == 1.0)
            {
                ErrorReporter.Report(executionContext, libraryEntryPropertyInstance, string.Format(ResourceStrings.ExpressionNotResolved(), libraryEntryPropertyInstance.GetExpressionText(executionContext, executionContext.ParentObjectRunSpace), libraryEntryPropertyInstance.GetHierarchicalName()));
            }

            return libraryEntry;
        }

        /// <summary>
        /// Gets the rate table from GetRateTable. A null table is reported only when the property's
        /// numeric evaluation is exactly 1.0, and the null is returned either way.
        /// </summary>
        public static RateTable ResolveReference(IRunSpaceContext executionContext, ReferenceObject enumerationListItemPropertyInstance)
        {
            RateTable enumerationListItem = enumerationListItemPropertyInstance.GetRateTable(executionContext, executionContext.ParentObjectRunSpace);
            if (enumerationListItem == null && enumerationListItemPropertyInstance.EvaluateNumber(executionContext, executionContext.ParentObjectRunSpace) == 1.0)
            {
                ErrorReporter.Report(executionContext, enumerationListItemPropertyInstance, string.Format(ResourceStrings.ExpressionNotResolved(), enumerationListItemPropertyInstance.GetExpressionText(executionContext, executionContext.ParentObjectRunSpace), enumerationListItemPropertyInstance.GetHierarchicalName()));
            }

            return enumerationListItem;
        }

        /// <summary>
        /// Resolves the reference through ResolveSpecificElement, which reports its own failures
        /// and returns null, then requires the result to implement ICostCenter.
        /// </summary>
        public static ICostCenter ResolveEntity(IRunSpaceContext executionContext, ObjectReferenceProperty placeholderPropertyInstance)
        {
            ElementRunSpace objectRunSpace = ResolveSpecificElement<ElementRunSpace>(executionContext, placeholderPropertyInstance, false, false);
            if (objectRunSpace == null)
            {
                return null;
            }

            // The as result is null when the run space is not a cost center, so the mismatch
            // report below is followed by a null return.
            ICostCenter placeholderRunSpace = objectRunSpace as ICostCenter;
            if (!(objectRunSpace is ICostCenter))
            {
                ErrorReporter.Report(executionContext, placeholderPropertyInstance, string.Format(ResourceStrings.WrongRunSpaceType(), objectRunSpace.HierarchicalName, placeholderPropertyInstance.GetHierarchicalName(), CostCenterDefinition.GetDefinition(placeholderPropertyInstance.ModelContext).Name));
            }

            return placeholderRunSpace;
        }

        /// <summary>
        /// Single-property form with index -1. It delegates to the changeover-matrix overload of
        /// ResolveChangeoverMatrixByProperty.
        /// </summary>
        public static ChangeoverMatrix2 ResolveChangeoverMatrix(IRunSpaceContext executionContext, ChangeoverMatrixReference changeoverMatrixPropertyInstance)
        {
            return ResolveChangeoverMatrixByProperty(executionContext, new ResolvedSlot<ChangeoverMatrixReference>(changeoverMatrixPropertyInstance), -1);
        }

        /// <summary>
        /// Selects the matrix relative to the context's parent object. A null result is reported
        /// only when TestCondition holds, and the null is returned either way.
        /// </summary>
        public static ChangeoverMatrix2 ResolveChangeoverMatrixByProperty(IRunSpaceContext executionContext, ResolvedSlot<ChangeoverMatrixReference> changeoverMatrixPropertyInstance, int index)
        {
            ChangeoverMatrix2 changeoverMatrixInstance = changeoverMatrixPropertyInstance.EvaluateSelection(executionContext, executionContext.ParentObjectRunSpace, index);
            if (changeoverMatrixInstance == null && changeoverMatrixPropertyInstance.TestCondition(executionContext, executionContext.ParentObjectRunSpace, index))
            {
                ErrorReporter.Report(executionContext, changeoverMatrixPropertyInstance.GetValue(), string.Format(ResourceStrings.ExpressionNotResolved(), changeoverMatrixPropertyInstance.EvaluateText(executionContext, executionContext.ParentObjectRunSpace, index, true, false), changeoverMatrixPropertyInstance.GetValue().GetHierarchicalName()));
            }

            return changeoverMatrixInstance;
        }

        /// <summary>
        /// The bound object is read without the execution context, which is used only for the
        /// numeric gate and the message text. A bound object that is not a TokenDefinition is
        /// handled like an unbound one, reported only when the evaluation is exactly 1.0.
        /// </summary>
        public static TokenDefinition ResolveBinding(IRunSpaceContext executionContext, BindingReference chartPropertyInstance)
        {
            TokenDefinition chart = chartPropertyInstance.GetBoundObject() as TokenDefinition;
            if (chart == null && chartPropertyInstance.EvaluateNumber(executionContext, executionContext.ParentObjectRunSpace) == 1.0)
            {
                ErrorReporter.Report(executionContext, chartPropertyInstance, string.Format(ResourceStrings.ExpressionNotResolved(), chartPropertyInstance.GetExpressionText(executionContext, executionContext.ParentObjectRunSpace), chartPropertyInstance.GetHierarchicalName()));
            }

            return chart;
        }
    }
}
