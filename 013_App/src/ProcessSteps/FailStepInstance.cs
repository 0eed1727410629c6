/*
 * Runs a failure from a token. Execute resolves the referenced failure, reads the wait action and
 * hands both to ArriveFailToken, which then owns the token. An unresolved failure makes the token
 * exit at once.
 */
using AgentStatistics;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using App.Tokens;
using Dorvetec.DorvetecEnums;

namespace ProcessSteps
{
	class FailStepInstance : DefinitionBase<FailStep>
	{
		public FailStepInstance(string name, ModelContext context) : base(name, context)
		{

		}

		/// <summary>
		/// Binds both properties by name; a missing or differently typed property leaves its field
		/// null.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			this.SetFailureNameProperty(propertyGroup.A(ra => ra.Name == "FailureName", RuleOrigin.Cod) as ObjectReferenceProperty);
			this.SetTokenWaitActionProperty(propertyGroup.A(ra => ra.Name == "TokenWaitAction", RuleOrigin.Cod) as EnumPropertyItem);
			base.BindToPropertyInstances();
		}
		
		private ObjectReferenceProperty failureNameProperty;
		public ObjectReferenceProperty FailureNameProperty()
		{
			return failureNameProperty;
		}
		private void SetFailureNameProperty(ObjectReferenceProperty property)
		{
			failureNameProperty = property;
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

		/// <summary>
		/// The summary shown for the step is the failure reference's HXJ text.
		/// </summary>
		public override string GetSummary()
		{
			return FailureNameProperty().HXJ;
		}

		/// <summary>
		/// The token leaves through PrimaryExit only when no failure resolves.
		/// </summary>
		public override void Execute(TokenRunSpace token)
		{
			// Get current failure 
			TokenWaitBehavior failure = ElementResolver.ResolveSpecificElement<TokenWaitBehavior>(token, (PropertyInstance)FailureNameProperty(), false, false);

			// A failure reference that does not resolve exits the token with false and skips the
			// action lookup.
			if (failure == null)
			{
				PrimaryExit.A(token, false);
				return;
			}

			// Get method parameters
			FailTokenWaitAction action = (FailTokenWaitAction)TokenWaitActionProperty().GetEnumValue(token, token.ParentObjectRunSpace2);

			// Completion is left to the failure, so this branch never calls PrimaryExit itself.
			failure.ArriveFailToken(token, action);
		}
	}
}
