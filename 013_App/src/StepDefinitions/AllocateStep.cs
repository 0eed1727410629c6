/*
 * Defines a step that tries to allocate a resource object with the executing token and routes the
 * token by the outcome. Through the base constructor's tuple, the definition adds a second exit,
 * and it renames the primary exit to OK. It then declares three properties: how the object is
 * chosen, an explicit object reference, and a flag to clear fixed reservations first. The instance
 * binds these by name, resolves the resource at run time, optionally cancels its fixed
 * reservations and attempts allocation. Success and an unresolved resource both take the primary
 * exit; a failed attempt takes the alternate exit.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using App.Storage;
using App.Tokens;
using Containers;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace StepDefinitions
{
	#region StepDefinition

	/// <summary>
	/// Definition of the Allocate step.
	/// </summary>
	[Dorvetec.Containers.StepCategory("Regular")]
	class AllocateStep : TypedStep<AllocateStep>
	{
		/// <summary>
		/// The tuple supplies the name, display name and description of the extra exit, which is
		/// named Failed.
		/// </summary>
		public AllocateStep(ModelContext context) : base("Allocate", context, (ValueTuple<string, string, string>?) new ValueTuple<string, string, string>("Failed", ResourceStrings.AllocateFailedExitDisplayName(), ResourceStrings.AllocateFailedExitDescription()))
		{
			this.SetDescription(ResourceStrings.AllocateStepDescription());
			this.ExitPointItem().Name = "OK";
			this.ExitPointItem().DisplayName = ResourceStrings.AllocateOkExitDisplayName();
			this.ExitPointItem().Description = ResourceStrings.AllocateOkExitDescription();
			EnumPropertyDefinition rtip;
			ElementReferenceProperty robp;
			EnumPropertyDefinition rwcp;
			rtip = new EnumPropertyDefinition("ResourceType", typeof(DorvetecEnums.ResourceType));
			rtip.DisplayName = ResourceStrings.AllocateResourceTypeDisplayName();
			rtip.Description = ResourceStrings.AllocateResourceTypeDescription();
			rtip.CategoryName = ResourceStrings.CategoryBehavior();
			rtip.DefaultString = DorvetecEnums.ResourceType.AssociatedObject.ToString();
			robp = new ElementReferenceProperty("ResourceObject");
			robp.DisplayName = ResourceStrings.AllocateResourceObjectDisplayName();
			robp.Description = ResourceStrings.AllocateResourceObjectDescription();
			robp.CategoryName = ResourceStrings.CategoryBehavior();
			robp.DefaultString = string.Empty;
			robp.RequiredValue = false;
			// The explicit object reference applies only when ResourceType's numeric value equals
			// 2.0.
			robp.SwitchProperty = (NumericPropertyDefinition) rtip;
			robp.SetSwitchNumericValue(2.0);
			rwcp = new EnumPropertyDefinition("CancelAllReservationsFirst", typeof(DorvetecEnums.BooleanType));
			rwcp.DisplayName = ResourceStrings.CancelAllReservationsFirstDisplayName();
			rwcp.Description = ResourceStrings.CancelAllReservationsFirstDescription();
			rwcp.CategoryName = ResourceStrings.CategoryAdvanced();
			// Stored as the text False. Execute reads the numeric value and cancels reservations
			// only when it is above zero.
			rwcp.DefaultString = "False";
			GetPropertyDefinitions().Add(rtip);
			GetPropertyDefinitions().Add(robp);
			GetPropertyDefinitions().Add(rwcp);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new AllocateStepInstance(name, this.Context);
		}
	}

	#endregion StepDefinition

	#region StepInstance

	class AllocateStepInstance : DefinitionBase<AllocateStep>
	{
		private EnumPropertyItem resourceType;
		private ObjectReferenceProperty resourceObject;
		private EnumPropertyItem cancelAllReservationsFirst;

		public AllocateStepInstance(string instanceName, ModelContext context) : base(instanceName, context)
		{ }

		protected override void BindToPropertyInstances()
		{
			// Each lookup matches the exact name given in the definition. A mismatch leaves the
			// field null because of the as cast.
			resourceType = propertyGroup.FindProperty(p => p.Name == "ResourceType", RuleOrigin.Definition) as EnumPropertyItem;
			resourceObject = propertyGroup.FindProperty(p => p.Name == "ResourceObject", RuleOrigin.Definition) as ObjectReferenceProperty;
			cancelAllReservationsFirst = propertyGroup.FindProperty(p => p.Name == "CancelAllReservationsFirst", RuleOrigin.Definition) as EnumPropertyItem;
			base.BindToPropertyInstances();
		}

		public EnumPropertyItem ResourceType
		{
			get { return resourceType; }
		}

		public ObjectReferenceProperty ResourceObject
		{
			get { return resourceObject; }
		}

		public EnumPropertyItem CancelAllReservationsFirst
		{
			get { return cancelAllReservationsFirst; }
		}

		public override void LoadOldDefaultValuesForLoadFrom(LoadContext loadContext)
		{
			// Files saved below version 38 get ParentObject as the ResourceType before the base
			// loader runs, in place of the AssociatedObject default the definition now declares.
			if (loadContext.GetFileVersion() < 38)
				this.ResourceType.ValueString = DorvetecEnums.ResourceType.ParentObject.ToString();
			base.LoadOldDefaultValuesForLoadFrom(loadContext);
		}

		public override void Execute(TokenRunSpace token)
		{
			ObjectRunSpace resourceObject;
			// The object is picked through ResourceType, and ResourceObject is used only when the
			// type selects it. A null result means there is nothing to allocate, and the token
			// simply continues through the primary exit.
			resourceObject = ElementResolver.ResolveObjectFromProperty<ObjectRunSpace>(token, this.ResourceType, this.ResourceObject, false);
			if (resourceObject != null)
			{
				double safetyFactor;
				string dbgMsg9;
				if (token.TraceFlag)
				{
					string logMsg;
					logMsg = string.Format(ResourceStrings.TraceAttemptingAllocation(), resourceObject.HierarchicalName);
					token.traceMethod(token, ExperimentPhase.Member0, logMsg);
				}
				// The count test runs first, so the flag is evaluated only when at least one fixed
				// reservation exists.
				if (resourceObject.GetResourceState().FixedReservations().Count > 0 && (double) this.CancelAllReservationsFirst.GetNumericValue(token, token.ParentObjectRunSpace2) > 0)
				{
					// Each pass cancels the first entry and rechecks the count. The loop therefore
					// ends only if every CancelReservation call removes that entry from the list.
					while (resourceObject.GetResourceState().FixedReservations().Count > 0)
					{
						TravelRequest fixedResource;
						fixedResource = resourceObject.GetResourceState().FixedReservations()[0];
						resourceObject.GetResourceState().CancelReservation(fixedResource, true, false, false);
					}
				}
				// safetyFactor is filled by the attempt and used only in the success trace.
				if (resourceObject.GetResourceState().TryAllocateWithToken(token, out safetyFactor))
				{
					if (token.TraceFlag)
					{
						string dbgMsg;
						dbgMsg = string.Format(ResourceStrings.TraceAllocated(), safetyFactor.ToString(), resourceObject.HierarchicalName);
						token.traceMethod(token, ExperimentPhase.Member0, dbgMsg);
					}
					this.PrimaryExit.Proceed(token, false);
				}
				else
				{
					if (token.TraceFlag)
					{
						dbgMsg9 = string.Format(ResourceStrings.TraceAllocationFailed(), resourceObject.HierarchicalName);
						token.traceMethod(token, ExperimentPhase.Member0, dbgMsg9);
					}
					// A failed attempt leaves through the alternate exit rather than through OK.
					this.AlternateExit.Proceed(token, false);
				}
			}
			else
				this.PrimaryExit.Proceed(token, false);
		}
	}

	#endregion
}
