/*
 * Runs a referenced process from a token. Execute creates a child token, copies state assignments
 * into it, then either starts it and exits immediately, or subscribes to its completion and runs
 * it. On completion, OnProcessCompleted copies statistics, output values and optionally table rows
 * back to the waiting parent and exits it with true. The completion handler is created once per
 * instance and reused for every subscription.
 */
using System;
using AddInContexts;
using AddInLoader;
using AgentStatistics;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using App.Tables;
using App.Tokens;
using Engine;
using Dorvetec.DorvetecEnums;

namespace ProcessSteps
{
	class ExecuteStepInstance : DefinitionBase<ExecuteStep>
	{
		/// <summary>
		/// Looks up the three declared properties by name; a missing or differently typed property
		/// leaves its field null.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			SetProcessNameProperty(propertyGroup.A(ra => ra.Name == "ProcessName", RuleOrigin.Cod) as ObjectReferenceProperty);
			SetTokenWaitActionProperty(propertyGroup.A(ra => ra.Name == "TokenWaitAction", RuleOrigin.Cod) as EnumPropertyItem);
			SetCopyTableRowReferencesProperty(propertyGroup.A(ra => ra.Name == "CopyTableRowReferencesFromCreatedToken", RuleOrigin.Cod) as BooleanProperty);
			base.BindToPropertyInstances();
		}

		private ObjectReferenceProperty processNameProperty;
		public ObjectReferenceProperty ProcessNameProperty()
		{
			return processNameProperty;
		}
		private void SetProcessNameProperty(ObjectReferenceProperty property)
		{
			processNameProperty = property;
		}

		private EnumPropertyItem tokenWaitActionProperty;
		public EnumPropertyItem TokenWaitActionProperty()
		{
			return tokenWaitActionProperty;
		}
		private void SetTokenWaitActionProperty(EnumPropertyItem property)
		{
			tokenWaitActionProperty = property;
		}

		private BooleanProperty copyTableRowReferencesProperty;
		public BooleanProperty CopyTableRowReferencesProperty()
		{
			return copyTableRowReferencesProperty;
		}
		private void SetCopyTableRowReferencesProperty(BooleanProperty property)
		{
			copyTableRowReferencesProperty = property;
		}

		/// <summary>
		/// Kept in a field so every subscription uses one delegate instance.
		/// </summary>
		private readonly EventHandler<ElementEventArgs> completedHandler;

		public ExecuteStepInstance(string name, ModelContext context) : base(name, context)
		{
			// Declare event handler
			completedHandler = new EventHandler<ElementEventArgs>(OnProcessCompleted);
		}


		/// <summary>
		/// The summary shown for the step is the process reference's HXJ text.
		/// </summary>
		public override string GetSummary()
		{
			return ProcessNameProperty().HXJ;
		}

		public override void Execute(TokenRunSpace token)
		{
			// Get current process 
			ProcessFlow process = ElementResolver.ResolveSpecificElement<ProcessFlow>(token, (PropertyInstance)ProcessNameProperty(), false, false);

			// A process reference that does not resolve exits the token immediately with false.
			if (process == null)
			{
				PrimaryExit.A(token, false);
				return;
			}

			// Get method parameters
			ExecuteStepAction action = (ExecuteStepAction)TokenWaitActionProperty().GetEnumValue(token, token.ParentObjectRunSpace2);

			// The child token's parent object is token.Parent, or ParentObjectRunSpace2 when
			// Parent is null; it receives the entity, active resource and table rows of the
			// calling token.
			TokenRunSpace createdToken = process.CreateToken(token, null, token.ParentLink, token.Parent ?? token.ParentObjectRunSpace2, token.GetEntity(), token.ActiveResource, token.TableRows);
			LabelAndKind[] assignments = ProcessNameProperty().GetStateAssignments(token, token.ParentObjectRunSpace2);
			if (assignments != null)
			{
				process.ApplyStateAssignments(createdToken, assignments);
			}

			// In the waiting case the subscription is made before ExecuteToken, so the handler is
			// attached before the child runs.
			if (action == ExecuteStepAction.WaitUntilProcessCompleted)
			{
				// Subscribe to the completed event of the newly created token
				token.Subscribe(createdToken, completedHandler);

				if (token.TraceFlag)
				{
					string message = String.Format(ResourceStrings.are(), process.HierarchicalName);
					token.traceMethod(token, ExperimentPhase.Member0, message);
				}

				process.ExecuteToken(createdToken);
				// Returning here leaves the calling token without an exit until OnProcessCompleted
				// sends it on.
				return;
			}
			else
			{
				if (token.TraceFlag)
				{
					string message = String.Format(ResourceStrings.arF(), process.HierarchicalName);
					token.traceMethod(token, ExperimentPhase.Member0, message);
				}
				// StartToken launches the child without any subscription, so the parent does not
				// wait for it.
				process.StartToken(createdToken);
			}

			// Only the non-waiting branch completes the step here; a waiting token is completed
			// through the subscription.
			PrimaryExit.A(token, false);
		}

		// Private event handler
		private void OnProcessCompleted(System.Object sender, ElementEventArgs e)
		{
			// Runs when a waited-for token completes. It merges that token's statistics into the
			// parent, copies return values and table rows to the parent, then sends the parent on.
			TokenRunSpace parentToken = e.Token.ParentTokenRunSpace;
			TokenRunSpace completedToken = e.Token;
			ProcessFlow process = e.Token.GetProcessFlow();

			// The parent's statistic is set to the completed token's value, not added to it.
			parentToken.GetStatistics().SetValue(completedToken.GetStatistics().GetValue());
			ExpressionValue[] outputs = process.EvaluateOutputs(completedToken);
			if (outputs != null)
			{
				ObjectRunSpace parentObject = parentToken.ParentObjectRunSpace2;
				// A can replace parentObject through the ref argument, and the replaced object is
				// then used to resolve states.
				ObjectReferenceProperty reference = (ObjectReferenceProperty)ProcessNameProperty().A(parentToken, parentToken.ParentObjectRunSpace2, ref parentObject);
				// Return values are written only if the reference exists, its definition allows
				// process return values, and bT() has a property group.
				if (reference != null && ((ElementReferenceProperty)reference.Bv()).AllowProcessReturnValues && reference.bT() != null)
				{
					for (int i = 0; i < outputs.Length; i++)
					{
						// Outputs are matched to state references by position: output i goes to
						// entry i of bT().propertyGroup.
						StateReference stateReference = (StateReference)reference.bT().propertyGroup[i];
						App.Expressions3.StateReference state = ElementResolver.ResolveStateInParent(parentToken, stateReference, parentObject);
						StateVariableAssigner.Assign(parentToken, new ResolvedSlot<StateReference>(stateReference), state, outputs[i]);
					}
				}
			}

			// The copy flag is evaluated against the parent token and its parent object.
			if (CopyTableRowReferencesProperty().A(parentToken, parentToken.ParentObjectRunSpace2))
			{
				parentToken.TableRows.A(completedToken.TableRows);
			}

			PrimaryExit.A(parentToken, true);
		}

		/// <summary>
		/// Returns MainExit when the process property's A check is true; an exception from that
		/// check is swallowed and the base routing is used.
		/// </summary>
		protected internal override StepBase.ExitRouting GetStaticExitRoutingFor(ObjectRunSpace runSpace)
		{
			try
			{
				if (((PropertyInstance)ProcessNameProperty()).A(runSpace))
				{
					return StepBase.ExitRouting.MainExit;
				}
			}
			catch
			{
				// Do nothing
			}
			return base.GetStaticExitRoutingFor(runSpace);
		}

		public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
		{
			// When context.L() is below 24, a stored property named "Action" loads into
			// TokenWaitAction.
			if (context.L() < 24 && Csv.NameComparer.a(name, "Action"))
			{
				return TokenWaitActionProperty();
			}
			return base.GetPropertyForLoad(name, context);
		}
	}
}
