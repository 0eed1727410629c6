/*
 * Defines a queue removal step and the run-time logic it creates. RemoveEntityStep registers six
 * properties: the queue state, how the object is chosen, an object reference, a rank index, what
 * happens to a token made for the removed object, and a state that receives the count.
 * RemoveEntityLogic binds those properties by name. Its Execute resolves the queue, takes out
 * either a resolved object or the item at a rank, and writes the count (0 or 1) to the optional
 * state. When something came out, it starts a new token on the alternate exit, and the original
 * token then leaves through the primary exit.
 */
using System;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using AgentStatistics;
using AddInLoader;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tokens;
using Csv;
using Engine;

namespace ProcessSteps
{
    /// <summary>
    /// Definition class that is used to create RemoveEntityLogic objects at run time.
    /// </summary>
    [StepCategory("Regular")]
    class RemoveEntityStep : TypedStep<RemoveEntityStep>
    {
        #region Public constructors
        /// <summary>
        /// The base call supplies the name Removed and its output texts; the item returned by
        /// ExitPointItem is then renamed Original and given its own display name and description.
        /// </summary>
        public RemoveEntityStep(ModelContext context) : base("Remove", context, ("Removed", ResourceStrings.RemoveFromQueueStepOutputText, ResourceStrings.RemoveFromQueueStepOutputStateText))
        {
            base.n(ResourceStrings.RemoveFromQueueStepElementDefinitionDescription);

            //Deal with original
            ExitPointItem().Name = "Original";
            ExitPointItem().DisplayName = ResourceStrings.RemoveFromQueueStepOriginalObjectPropertyName;
            ExitPointItem().Description = ResourceStrings.RemoveFromQueueStepOriginalObjectPropertyDescription;

            // The queue state is optional; when it resolves to null at run time, Execute removes
            // nothing and only moves the token on through the primary exit.
            StateReferenceProperty queueStateName = new("QueueStateName")
            {
                DisplayName = ResourceStrings.RemoveFromQueueStepStateNamePropertyName,
                Description = ResourceStrings.RemoveFromQueueStepStateNamePropertyDescription,
                CategoryName = ResourceStrings.DorvetecGeneralName,
                DefaultString = string.Empty
            };
            queueStateName.SetReferenceType(StateReferenceType.QueueState);
            queueStateName.RequiredValue = false;

            // Defaults to AssociatedObject. Execute sends enum values 0 to 2 down the
            // object-reference branch and reads RankIndex only for AtRankIndex.
            EnumPropertyDefinition objectType = new("ObjectType", typeof(RemoveObjectType))
            {
                DisplayName = ResourceStrings.RemoveFromQueueStepTokenObjectTypeProperty,
                Description = ResourceStrings.RemoveFromQueueStepTokenObjectTypeDescription,
                CategoryName = ResourceStrings.DorvetecStepLogicName,
                DefaultString = RemoveObjectType.AssociatedObject.ToString()
            };

            // Optional, and read only in Execute's object branch, where ElementResolver combines
            // it with ObjectType to find the candidate to remove.
            ElementReferenceProperty objectReference = new("Object")
            {
                DisplayName = ResourceStrings.RemoveFromQueueStepObjectPropertyName,
                Description = ResourceStrings.RemoveFromQueueStepObjectPropertyDescription,
                CategoryName = ResourceStrings.DorvetecStepLogicName,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            objectReference.HXa = objectType;
            objectReference.d(2.0);

            // Default 1. Execute evaluates it as a double and truncates toward zero, so 2.7 asks
            // for rank 2 and -0.5 asks for rank 0.
            ExpressionPropertyDefinition rankIndex = new("RankIndex")
            {
                DisplayName = ResourceStrings.RemoveFromQueueStepRankIndexPropertyName,
                Description = ResourceStrings.RemoveFromQueueStepRankIndexPropertyDescription,
                CategoryName = ResourceStrings.DorvetecStepLogicName,
                DefaultString = "1"
            };
            rankIndex.HXa = objectType;
            rankIndex.SwitchNumericCondition = SwitchNumericConditions.Equal;
            rankIndex.d(3.0);

            // Default NoWait; it is read only when a token for the removed object is actually
            // created.
            EnumPropertyDefinition tokenWaitAction = new("TokenWaitAction", typeof(RemoveTokenWaitAction))
            {
                DisplayName = ResourceStrings.RemoveFromQueueStepTokenWaitActionPropertyName,
                Description = ResourceStrings.RemoveFromQueueStepTokenWaitActionPropertyDescription,
                CategoryName = ResourceStrings.DorvetecStepLogicName,
                DefaultString = RemoveTokenWaitAction.NoWait.ToString()
            };

            // Optional and assignable. Execute writes the count of removed items into it, and that
            // count is 0 or 1 because every path removes at most one item.
            StateReferenceProperty saveNumberRemoved = new("SaveNumberRemoved")
            {
                DisplayName = ResourceStrings.RemoveFromQueueStepSavedRemovedNumberPropertyName,
                Description = ResourceStrings.RemoveFromQueueStepSavedRemovedNumberPropertyDescription,
                CategoryName = ResourceStrings.DorvetecStepLogicName,
                DefaultString = string.Empty
            };
            saveNumberRemoved.SetReferenceType(StateReferenceType.DiscreteState);
            saveNumberRemoved.RequiredValue = false;
            saveNumberRemoved.SetIsAssignable(true);

            // The names given to these six definitions are the keys
            // RemoveEntityLogic.BindToPropertyInstances searches for, so the two sets of names
            // must be changed together.
            Bw().Add(queueStateName);
            Bw().Add(objectType);
            Bw().Add(objectReference);
            Bw().Add(rankIndex);
            Bw().Add(tokenWaitAction);
            Bw().Add(saveNumberRemoved);
        }
        #endregion

        /// <summary>
        /// This method is called to create a new instance of your custom element.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            // Each call builds a separate RemoveEntityLogic carrying the given name.
            return new RemoveEntityLogic(name, HXo);
        }

    }
    /// <summary>
    /// Run-time counterpart of RemoveEntityStep: it holds the bound property instances and performs
    /// the removal each time a token executes the step.
    /// </summary>
    internal class RemoveEntityLogic : DefinitionBase<RemoveEntityStep>
    {
        #region Private attributes
        /// <summary>
        /// These six fields are set only in BindToPropertyInstances, through the private setters
        /// below, and stay null until that method has run.
        /// </summary>
        private StateReference Context;
        private EnumPropertyItem DefinedRemovalType;
        private ObjectReferenceProperty DefinedObject;
        private ExpressionProperty DefinedRank;
        private EnumPropertyItem DefinedTokenWaitAction;
        private StateReference SaveNumberRemoved;
        #endregion

        #region Public constructors
        public RemoveEntityLogic(string name, ModelContext context) : base(name, context)
        {
        }
        #endregion

        public StateReference QueueStateNameProperty
        {
            get { return Context; }
            private set { Context = value; }
        }

        public EnumPropertyItem ObjectTypeProperty
        {
            get { return DefinedRemovalType; }
            private set { DefinedRemovalType = value; }
        }

        public ObjectReferenceProperty ObjectProperty
        {
            get { return DefinedObject; }
            private set { DefinedObject = value; }
        }

        public ExpressionProperty RankIndexProperty
        {
            get { return DefinedRank; }
            private set { DefinedRank = value; }
        }

        public EnumPropertyItem TokenWaitActionProperty
        {
            get { return DefinedTokenWaitAction; }
            private set { DefinedTokenWaitAction = value; }
        }

        public StateReference SaveNumberRemovedProperty
        {
            get { return SaveNumberRemoved; }
            private set { SaveNumberRemoved = value; }
        }

        protected override void BindToPropertyInstances()
        {
            // Each lookup matches a property instance by the exact name used in RemoveEntityStep,
            // and an as cast gives null if the instance found has another type. The base binding
            // runs only after all six are set.
            QueueStateNameProperty = propertyGroup.A((PropertyInstance property) => property.Name == "QueueStateName", RuleOrigin.Cod) as StateReference;
            ObjectTypeProperty = propertyGroup.A((PropertyInstance property) => property.Name == "ObjectType", RuleOrigin.Cod) as EnumPropertyItem;
            ObjectProperty = propertyGroup.A((PropertyInstance property) => property.Name == "Object", RuleOrigin.Cod) as ObjectReferenceProperty;
            RankIndexProperty = propertyGroup.A((PropertyInstance property) => property.Name == "RankIndex", RuleOrigin.Cod) as ExpressionProperty;
            TokenWaitActionProperty = propertyGroup.A((PropertyInstance property) => property.Name == "TokenWaitAction", RuleOrigin.Cod) as EnumPropertyItem;
            SaveNumberRemovedProperty = propertyGroup.A((PropertyInstance property) => property.Name == "SaveNumberRemoved", RuleOrigin.Cod) as StateReference;
            base.BindToPropertyInstances();
        }

        public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
        {
            // For a load context whose L() is below 78, a stored value named RemovalType is loaded
            // into ObjectTypeProperty. Every other name, and this same name at 78 or above, goes
            // to the base lookup.
            if (context.L() < 78 && NameComparer.a(name, "RemovalType"))
            {
                return ObjectTypeProperty;
            }

            return base.GetPropertyForLoad(name, context);
        }

        #region Execution Methods

        public override void Execute(TokenRunSpace execution)
        {
            // Stays 0 unless a removal succeeds. The save step below writes it even when nothing
            // was removed, provided the queue exists and allows removal.
            int numberRemoved = 0;
            Entity2 queue = ElementResolver.ResolveStateReference(execution, QueueStateNameProperty);
            if (queue != null)
            {
                // When removal is not allowed, an error naming the queue is reported, and neither
                // the removal nor the count save takes place.
                if (queue.CanRemove)
                {
                    RemoveObjectType ro = (RemoveObjectType)ObjectTypeProperty.GetEnumValue(execution, execution.ParentObjectRunSpace2);
                    ObjectRunSpace removed = null;
                    // The cast to uint sends values 0, 1 and 2 to the else branch. Anything
                    // larger, and any negative value that wraps to a large unsigned number, lands
                    // here, where only AtRankIndex does any work and other values remove nothing.
                    if ((uint)ro > 2u)
                    {
                        if (ro == RemoveObjectType.AtRankIndex)
                        {
                            int RankNumber = (int)(double)RankIndexProperty.F(execution, execution.ParentObjectRunSpace2);
                            if (execution.TraceFlag)
                            {
                                execution.traceMethod(execution, ExperimentPhase.Member0, string.Format(ResourceStrings.AskedATokenFromQueueToBeRemovedInQUEUENameNumQueueQueueNameHasTotalNumberOfTokensX, RankNumber.ToString(), queue.GetHierarchicalName()));
                            }

                            // Null means no item came out at that rank. The report then gives how
                            // many items the queue held, or says it was empty, and numberRemoved
                            // stays 0.
                            removed = queue.RemoveQueueItem(execution, RankNumber, true);
                            if (removed == null)
                            {
                                if (queue.NumberInQueue > 0)
                                {
                                    ErrorReporter.Report(execution, RankIndexProperty, string.Format(ResourceStrings.TheStepAskedTheItemWithRankOfXWasRemovedFromQueueQueueNameButTheQueueContainedYItems, RankNumber.ToString(), queue.GetHierarchicalName(), queue.NumberInQueue));
                                }
                                else
                                {
                                    ErrorReporter.Report(execution, RankIndexProperty, string.Format(ResourceStrings.TheStepAskedTheItemWithRankOfXWasRemovedFromQueueQueueNameButTheQueueWasEmpty, RankNumber.ToString(), queue.GetHierarchicalName()));
                                }
                            }
                            else
                            {
                                numberRemoved++;
                            }
                        }
                    }
                    else
                    {
                        // The candidate is resolved from ObjectType and Object. A null result
                        // skips the removal with no report, and a candidate that is not in the
                        // queue only produces a trace line.
                        ObjectRunSpace candidate = ElementResolver.ResolveElementFromObject<ObjectRunSpace>(execution, ObjectTypeProperty, ObjectProperty, false, false);
                        if (candidate != null)
                        {
                            if (execution.TraceFlag)
                            {
                                execution.traceMethod(execution, ExperimentPhase.Member0, string.Format(ResourceStrings.AskedObjectToBeRemovedFromQueueQueueObjectIsObjectQueueIsQUEUENameOrMAX, candidate.HierarchicalName, queue.GetHierarchicalName()));
                            }

                            // removed is set only on success, so the new-token block below sees
                            // null when the candidate was not in the queue.
                            if (queue.RemoveQueueItem(execution, candidate, true))
                            {
                                removed = candidate;
                                numberRemoved++;
                            }
                            else if (execution.TraceFlag)
                            {
                                execution.traceMethod(execution, ExperimentPhase.Member0, string.Format(ResourceStrings.AskedObjectToBeRemovedFromQueueQueueObjectIsObjectQueueIsQUEUENameOrMAXButItIsNotInTheQueue, candidate.HierarchicalName, queue.GetHierarchicalName()));
                            }
                        }
                    }

                    // The state is resolved as a unitless number and is assigned only when its
                    // Kind is 0. The count goes in as a double, for example 1.0 after a successful
                    // removal.
                    App.Expressions3.StateReference state = ElementResolver.ResolveStateOfType(execution, SaveNumberRemovedProperty, ElementResolver.StateValueDataType.UnitlessNumber);
                    if ((int)state.Kind == 0)
                    {
                        StateVariableAssigner.Assign(execution, new ResolvedSlot<StateReference>(SaveNumberRemovedProperty), state, (ExpressionValue)(double)numberRemoved);
                    }

                    // A new token is created for the removed object only when something was
                    // removed and the alternate exit is connected; it carries the original token's link, time
                    // step, active resource and table rows.
                    if (removed != null && AlternateExit.bI())
                    {
                        // The wait action is read only after something was removed. The new token
                        // is built for removed rather than for the original token's object.
                        RemoveTokenWaitAction waitAction = (RemoveTokenWaitAction)TokenWaitActionProperty.GetEnumValue(execution, execution.ParentObjectRunSpace2);
                        TokenRunSpace token = execution.GetProcessFlow().A(execution, this, removed, execution.ParentLink, execution.GetEntity(), execution.ActiveResource, execution.TableRows);
                        switch (waitAction)
                        {
                            // NewTokenExitsFirst passes the token to AlternateExit.A without the
                            // true argument that the other two cases use.
                            case RemoveTokenWaitAction.NewTokenExitsFirst:
                                if (execution.TraceFlag)
                                {
                                    string message = string.Format(ResourceStrings.AskedObjectTokenToContinueAndAskedTokenToWaitForActionToSignalTokenObjectObjectObjectHierarchicalName, token.HierarchicalName, removed.HierarchicalName);
                                    execution.traceMethod(execution, ExperimentPhase.Member0, message);
                                }

                                AlternateExit.A(token);
                                break;
                            case RemoveTokenWaitAction.NoWait:
                                AlternateExit.A(token, true);
                                break;
                            case RemoveTokenWaitAction.WaitUntilNewTokenProcessingCompleted:
                                // This case differs from NoWait only in that the executing token
                                // subscribes to the new one before the new one is released.
                                execution.Subscribe(token, null);
                                AlternateExit.A(token, true);
                                break;
                        }
                    }
                }
                else
                {
                    ErrorReporter.Report(execution, QueueStateNameProperty, string.Format(ResourceStrings.TheElementStepAttemptedToRemoveQueueQueueQueueCannotRemoveObjectsAsQueueCanContainMultipleStreamsOfObjects, queue.GetHierarchicalName()));
                }
            }

            // Reached on every path with false, including a null queue, a queue that refuses
            // removal and a removal that found nothing.
            PrimaryExit.A(execution, false);
        }
        #endregion
    }
}
