/*
 * Runs an unbatch step: it resolves a parent entity, works out how many batch members to take off
 * it, then walks the parent's member queue from the front or the back. Each member that passes an
 * optional match condition is detached, until the count is reached or the index reaches the end of
 * the queue. Property items are bound by name once in BindToPropertyInstances, kept in private
 * fields and read through the getters during Execute. Load hooks map older property names and
 * defaults onto them. A detached member can get its own token sent through the alternate exit, and
 * on every path the original token leaves once through the primary exit.
 */
using System;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using App.Tables;
using App.Tokens;
using AddInContexts;
using AddInLoader;
using AgentStatistics;
using Csv;
using Dorvetec.DorvetecEnums;
using WorkDays;
using AutoCompleteProviders;
namespace Steps
{
	internal class UnBatchInstance : DefinitionBase<UnBatchStep>
	{
		/// <summary>
		/// These fields are written only by the private setters that BindToPropertyInstances calls,
		/// so they are null until binding has run; the `as` casts also leave a field null when the
		/// item found is of another type.
		/// </summary>
		private EnumPropertyItem parentEntityType;
		private ObjectReferenceProperty parentEntityObject;
		private ExpressionProperty desiredQuantity;
		private EnumPropertyItem removalOrder;
		private ExpressionProperty matchCondition;
		private EnumPropertyItem tokenWaitAction;
		private BooleanProperty onEnteredFreeSpaceProcess;
		public UnBatchInstance(string name, ModelContext context) : base(name, context)
		{
		}
		/// <summary>
		/// The name strings matched here must equal the property names that UnBatchStep declares,
		/// because each field is found only by an exact Name comparison; the base binding runs
		/// after all seven are set.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			this.SetParentEntityType(propertyGroup.A(p => p.Name == "ParentEntityType", RuleOrigin.Cod) as EnumPropertyItem);
			this.SetParentEntityObject(propertyGroup.A(p => p.Name == "ParentEntityObject", RuleOrigin.Cod) as ObjectReferenceProperty);
			this.SetDesiredQuantity(propertyGroup.A(p => p.Name == "DesiredQuantity", RuleOrigin.Cod) as ExpressionProperty);
			this.SetRemovalOrder(propertyGroup.A(p => p.Name == "RemovalOrder", RuleOrigin.Cod) as EnumPropertyItem);
			this.SetMatchCondition(propertyGroup.A(p => p.Name == "MatchCondition", RuleOrigin.Cod) as ExpressionProperty);
			this.SetOnEnteredFreeSpaceProcess(propertyGroup.A(p => p.Name == "OnEnteredFreeSpaceProcess", RuleOrigin.Cod) as BooleanProperty);
			this.SetTokenWaitAction(propertyGroup.A(p => p.Name == "TokenWaitAction", RuleOrigin.Cod) as EnumPropertyItem);
			base.BindToPropertyInstances();
		}
		public EnumPropertyItem GetParentEntityType()
		{
			return this.parentEntityType;
		}
		private void SetParentEntityType(EnumPropertyItem value)
		{
			this.parentEntityType = value;
		}
		public ObjectReferenceProperty GetParentEntityObject()
		{
			return this.parentEntityObject;
		}
		private void SetParentEntityObject(ObjectReferenceProperty value)
		{
			this.parentEntityObject = value;
		}
		public ExpressionProperty GetDesiredQuantity()
		{
			return this.desiredQuantity;
		}
		private void SetDesiredQuantity(ExpressionProperty value)
		{
			this.desiredQuantity = value;
		}
		public EnumPropertyItem GetRemovalOrder()
		{
			return this.removalOrder;
		}
		private void SetRemovalOrder(EnumPropertyItem value)
		{
			this.removalOrder = value;
		}
		public ExpressionProperty GetMatchCondition()
		{
			return this.matchCondition;
		}
		private void SetMatchCondition(ExpressionProperty value)
		{
			this.matchCondition = value;
		}
		public EnumPropertyItem GetTokenWaitAction()
		{
			return this.tokenWaitAction;
		}
		private void SetTokenWaitAction(EnumPropertyItem value)
		{
			this.tokenWaitAction = value;
		}
		public BooleanProperty GetOnEnteredFreeSpaceProcess()
		{
			return this.onEnteredFreeSpaceProcess;
		}
		private void SetOnEnteredFreeSpaceProcess(BooleanProperty value)
		{
			this.onEnteredFreeSpaceProcess = value;
		}
		/// <summary>
		/// When context.L() is below 110, the older names Quantity, EntityType and EntityObject
		/// load into DesiredQuantity, ParentEntityType and ParentEntityObject; at 110 or above, or
		/// for any other name, the base lookup decides.
		/// </summary>
		public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
		{
			if (context.L() < 110)
			{
				if (NameComparer.a(name, "Quantity"))
				{
					return this.GetDesiredQuantity();
				}
				if (NameComparer.a(name, "EntityType"))
				{
					return this.GetParentEntityType();
				}
				if (NameComparer.a(name, "EntityObject"))
				{
					return this.GetParentEntityObject();
				}
			}
			return base.GetPropertyForLoad(name, context);
		}
		/// <summary>
		/// For content whose context.L() is below 171, the OnEnteredFreeSpaceProcess item gets
		/// bool.TrueString ("True") in HXJ before the base hook runs.
		/// </summary>
		public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
		{
			if (context.L() < 171)
			{
				this.GetOnEnteredFreeSpaceProcess().HXJ = bool.TrueString;
			}
			base.LoadOldDefaultValuesForLoadFrom(context);
		}
		public override void Execute(TokenRunSpace token)
		{
			// The two false flags are passed as given; when no entity resolves, all removal is
			// skipped and control falls through to the primary exit at the end.
			TravelingEntity parentEntity = ElementResolver.ResolveElementFromObject<TravelingEntity>((IRunSpaceContext)token, this.GetParentEntityType(), (PropertyInstance)this.GetParentEntityObject(), false, false);
			if (parentEntity != null)
			{
				// The quantity expression is floored, so 2.7 allows at most 2 removals, while 0.9
				// becomes 0 and is rejected just below, together with any negative value.
				double quantity = Math.Floor((double)this.GetDesiredQuantity().F(token, token.ParentObjectRunSpace2));
				// Below one nothing is removed: the token is traced if tracing is on, then leaves
				// by the primary exit and the method returns.
				if (quantity < 1.0)
				{
					if (token.TraceFlag)
					{
						string message = string.Format(ResourceStrings.avt(), quantity.ToString(), parentEntity.HierarchicalName);
						token.traceMethod(token, ExperimentPhase.Member0, message);
					}
					this.PrimaryExit.A(token, false);
					return;
				}
				// These settings are read once, before the loop, so every member in this pass uses
				// the same order, filter flag, free-space flag and wait action.
				UnBatchRemovalOrder order = (UnBatchRemovalOrder)this.GetRemovalOrder().GetEnumValue((IRunSpaceContext)token, token.ParentObjectRunSpace2);
				// A zero result here turns filtering off, and every member qualifies; a nonzero
				// result makes the condition be evaluated again against each member inside the
				// loop.
				bool hasMatchCondition = this.GetMatchCondition().A((IRunSpaceContext)token, token.ParentObjectRunSpace2) != 0.0;
				// Any positive value counts as true; zero or a negative value passes false to
				// LeaveBatchParent.
				bool enterFreeSpace = (double)this.GetOnEnteredFreeSpaceProcess().F(token, token.ParentObjectRunSpace2) > 0.0;
				UnBatchTokenWaitAction waitAction = (UnBatchTokenWaitAction)this.GetTokenWaitAction().GetEnumValue((IRunSpaceContext)token, token.ParentObjectRunSpace2);
				if (token.TraceFlag)
				{
					string message = string.Format(ResourceStrings.avV(), quantity.ToString(), parentEntity.HierarchicalName);
					token.traceMethod(token, ExperimentPhase.Member0, message);
				}
				// index counts members the filter skipped, and removedCount counts members taken;
				// removedCount is compared with quantity to stop early.
				int index = 0;
				int removedCount = 0;
				// NumberInQueue is read again on every pass rather than cached, so the bound
				// follows the queue as members leave it.
				while (index < parentEntity.GetElementData().NumberInQueue)
				{
					// Order value 0 reads from the front and any other value reads from the back:
					// with 5 queued, index 0 takes position 4 and index 1 takes position 3.
					TravelingEntity member = parentEntity.GetElementData().GetItemList().GetAt((order == (UnBatchRemovalOrder)0) ? index : (parentEntity.GetElementData().NumberInQueue - 1 - index)).E();
					// Each member is passed as the last argument of the condition, and only a
					// positive result selects it when filtering is on.
					if (!hasMatchCondition || (double)this.GetMatchCondition().A((IRunSpaceContext)token, token.ParentObjectRunSpace2, (ElementRunSpace)null, (ElementRunSpace)member) > 0.0)
					{
						if (token.TraceFlag)
						{
							string message = string.Format(ResourceStrings.avu(), member.HierarchicalName, parentEntity.HierarchicalName);
							token.traceMethod(token, ExperimentPhase.Member0, message);
						}
						// The member is enqueued against the running token first and only then
						// detached from the parent with the free-space flag.
						member.EnqueueEntity(token);
						member.LeaveBatchParent(parentEntity, enterFreeSpace);
						// A separate token is created for the member only when bI() on the
						// alternate exit returns true; otherwise the member is detached without a
						// token of its own.
						if (this.AlternateExit.bI())
						{
							// The new token carries the member as its object and reuses the
							// current token's link, entity, active resource and table rows.
							TokenRunSpace memberToken = token.GetProcessFlow().A(token, (StepBase)this, (ObjectRunSpace)member, token.ParentLink, token.GetEntity(), token.ActiveResource, token.TableRows);
							switch (waitAction)
							{
							// Value 0 traces, then sends the member token through the alternate
							// exit with no context check.
							case (UnBatchTokenWaitAction)0:
								if (token.TraceFlag)
								{
									string message = string.Format(ResourceStrings.avv(), memberToken.HierarchicalName, member.HierarchicalName);
									token.traceMethod(token, ExperimentPhase.Member0, message);
								}
								this.AlternateExit.A(memberToken);
								break;
							// Values 1 and 2 send the member token only when the current token has
							// no run space context or that context reports CanContinue; value 2
							// also subscribes the current token to the member token, with a null
							// handler, before sending. Any other value sends nothing.
							case (UnBatchTokenWaitAction)1:
								if (((ElementRunSpace)token).GetRunSpaceContext() == null || ((ElementRunSpace)token).GetRunSpaceContext().CanContinue())
								{
									this.AlternateExit.A(memberToken, true);
								}
								break;
							case (UnBatchTokenWaitAction)2:
								if (((ElementRunSpace)token).GetRunSpaceContext() == null || ((ElementRunSpace)token).GetRunSpaceContext().CanContinue())
								{
									token.Subscribe(memberToken, (EventHandler<ElementEventArgs>)null);
									this.AlternateExit.A(memberToken, true);
								}
								break;
							}
						}
						// Every selected member is counted, whether or not a token was sent; with
						// quantity 3 the loop stops right after the third removal, even if more
						// members would match.
						removedCount++;
						if (removedCount == quantity)
						{
							break;
						}
					}
					else
					{
						// Only a skipped member advances the index; after a removal, the same
						// index is read again on the next pass.
						index++;
					}
				}
				// The reported count can be below quantity when the index reaches the end of the
				// queue first.
				if (token.TraceFlag)
				{
					string message = string.Format(ResourceStrings.avU(), removedCount.ToString(), parentEntity.HierarchicalName);
					token.traceMethod(token, ExperimentPhase.Member0, message);
				}
			}
			// This line is reached both when no parent resolved and after the loop.
			this.PrimaryExit.A(token, false);
		}
	}
}
