/*
 * Declares the editable properties of a Transfer step and creates its runtime instance. The
 * constructor passes a "Failed" exit name and two resource strings to the base, and renames the
 * primary exit to "OK". It then builds the entity, source, destination, link selection, regulator,
 * path planner, random stream, blocking and wait definitions. Many definitions point their HXa at
 * a controlling enum definition, most often toType, and some add an HXB list of enum names
 * together with a SwitchNumericCondition. CreateInstance returns a TransferStep2.
 */
namespace Steps
{
	using App.Facility;
	using App.Elements;
	using App.Storage;
	using App.Properties;
	using App.Model;
	using AgentStatistics;
	using AddInContexts;
	using StepDefinitions;
	using Dorvetec.DorvetecEnums;
	using Dorvetec.Containers;
	using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;

	/// <summary>
	/// Unlike the Tally step, the category attribute here also names the EndTransferStep type.
	/// </summary>
	[StepCategory("Common Steps", typeof(EndTransferStep))]
	internal class TransferStep : TypedStep<TransferStep>
	{
		public TransferStep(ModelContext context)
			: base("Transfer", context, ("Failed", ResourceStrings.aWL(), ResourceStrings.aWk()))
		{
			n(ResourceStrings.aln());
			//Outputs
			ExitPointItem().Name = "OK";
			ExitPointItem().DisplayName = ResourceStrings.aWQ();
			ExitPointItem().Description = ResourceStrings.aWp();
			//Properties

			var entityType = new EnumPropertyDefinition(
				"EntityType",
				typeof(TransferObjectType))
			{
				DisplayName = ResourceStrings.aWI(),
				Description = ResourceStrings.aWh(),
				CategoryName = ResourceStrings.cP(),
				DefaultString = TransferObjectType.AssociatedObject.ToString()
			};
			// Takes entityType, which defaults to the associated object, as its HXa.
			var entityObject = new ElementReferenceProperty("EntityObject")
			{
				DisplayName = ResourceStrings.aWH(),
				Description = ResourceStrings.aWg(),
				CategoryName = ResourceStrings.cP(),
				DefaultString = string.Empty,
				RequiredValue = false,HXa = entityType
			};
			entityObject.d(2);

			var fromType = new EnumPropertyDefinition("FromType", typeof(TransferFromType))
			{
				DisplayName = ResourceStrings.aWO(),
				Description = ResourceStrings.aWn(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = TransferFromType.CurrentNode.ToString()
			};
			// The destination kind defaults to Node. Its HXa is fromType with a NotEqual
			// SwitchNumericCondition, unlike the dependents below, which use Equal where a
			// condition is set.
			var toType = new EnumPropertyDefinition(
				"ToType",
				typeof(TransferToType))
			{
				DisplayName = ResourceStrings.aWY(),
				Description = ResourceStrings.aWx(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = TransferToType.Node.ToString(),
				HXa = fromType,
				SwitchNumericCondition = SwitchNumericConditions.NotEqual,
			};
			toType.d(3);

			// Each destination reference from here on takes toType as its HXa and is passed its
			// own number through d, such as 2 here, 3 for external nodes and 1 for stations.
			var nodeName = new ContainerElement("NodeName")
			{
				DisplayName = ResourceStrings.aWP(),
				Description = ResourceStrings.aWo(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = string.Empty,
				HXa = toType,
				RequiredValue = false
			};
			nodeName.d(2);

			var externalNodeName = new ExternalNodePropertyDefinition("ExternalNodeName")
			{
				DisplayName = ResourceStrings.aWJ(),
				Description = ResourceStrings.aWi(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = string.Empty,
				HXa = toType,
				RequiredValue = false
			};
			externalNodeName.d(3);

			var stationName = new ElementReferenceProperty("StationName", typeof(StationElement))
			{
				DisplayName = ResourceStrings.aWW(),
				Description = ResourceStrings.aWv(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = string.Empty,
				HXa = toType,
				RequiredValue = false
			};
			stationName.d(1);

			var containerName = new ElementReferenceProperty("ContainerName", typeof(Container2))
			{
				DisplayName = ResourceStrings.aWG(),
				Description = ResourceStrings.aWf(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = string.Empty,
				HXa = toType,
				RequiredValue = false
			};
			containerName.d(6);

			var facilityName = new ObjectReferenceProperty("FacilityName")
			{
				DisplayName = ResourceStrings.aWK(),
				Description = ResourceStrings.aWj(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = string.Empty,
				HXa = toType,
				RequiredValue = false
			};
			facilityName.d(0);

			var outboundLinkPreference = new EnumPropertyDefinition(
				"OutboundLinkPreference",
				typeof(LinkSelectionPreference))
			{
				DisplayName = ResourceStrings.aWS(),
				Description = ResourceStrings.aWr(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = LinkSelectionPreference.None.ToString(),
				HXa = toType
			};
			outboundLinkPreference.d(5);

			// The link rule depends on the link preference rather than on toType. Its HXB lists
			// BasedOnCost and BasedOnProbability joined by a comma, compared with Equal.
			var outboundLinkRule = new EnumPropertyDefinition(
				"OutboundLinkRule",
				typeof(LinkSelectionRule))
			{
				DisplayName = ResourceStrings.aWT(),
				Description = ResourceStrings.aWs(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = LinkSelectionRule.FirstAvailable.ToString(),
				HXa = outboundLinkPreference,
				HXB = LinkSelectionPreference.BasedOnCost.ToString() + "," + LinkSelectionPreference.BasedOnProbability.ToString(),
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};

			var outboundLinkName = new LinkPropertyDefinition("OutboundLinkName")
			{
				DisplayName = ResourceStrings.aWR(),
				Description = ResourceStrings.aWq(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = string.Empty,
				HXa = outboundLinkPreference,
				SwitchNumericCondition = SwitchNumericConditions.Equal,
				RequiredValue = false
			};
			outboundLinkName.d(3);

			// Unlike the other destination fields, the regulator's HXB lists three destination
			// kinds: Container, OutboundLink and ConveyorEntrance.
			var flowRegulatorName = new ElementReferenceProperty("FlowRegulatorName", typeof(RegulatorElement2))
			{
				DisplayName = ResourceStrings.aWN(),
				Description = ResourceStrings.aWm(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = string.Empty,
				HXa = toType,
				HXB = TransferToType.Container.ToString()+","+TransferToType.OutboundLink.ToString()+","+TransferToType.ConveyorEntrance.ToString(),
				SwitchNumericCondition = SwitchNumericConditions.Equal,
				RequiredValue = false
			};

			var pathPlannerName = new ElementReferenceProperty("PathPlannerName", typeof(PathPlannerElement))
			{
				DisplayName = ResourceStrings.aWU(),
				Description = ResourceStrings.aWt(),
				CategoryName = ResourceStrings.cs(),
				DefaultString = string.Empty,
				HXa = toType,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			pathPlannerName.d(5);
			// Set after the initializer, with the same effect as setting it inside the
			// initializer.
			pathPlannerName.RequiredValue = false;

			// The stream expression defaults to "0". It has outboundLinkPreference as its HXa and
			// the same HXb list as the link rule: BasedOnCost and BasedOnProbability.
			var randomNumberStream = new ExpressionPropertyDefinition("RandomNumberStream")
			{
				DisplayName = ResourceStrings.aWV(),
				Description = ResourceStrings.aWu(),
				CategoryName = ResourceStrings.cP(),
				DefaultString = "0",
				HXa = outboundLinkPreference,
				HXB = LinkSelectionPreference.BasedOnCost.ToString() + "," + LinkSelectionPreference.BasedOnProbability.ToString()
			};

			// Uses the BooleanType enum with the default string "False", rather than a boolean
			// definition.
			var failIfBlocked = new EnumPropertyDefinition(
				"FailIfBlocked",
				typeof(BooleanType))
			{
				DisplayName = ResourceStrings.aWM(),
				Description = ResourceStrings.aWl(),
				CategoryName = ResourceStrings.cP(),
				DefaultString = "False"
			};


			var tokenWaitAction = new EnumPropertyDefinition(
				"TokenWaitAction",
				typeof(TransferTokenWaitAction))
			{
				DisplayName = ResourceStrings.aWX(),
				Description = ResourceStrings.aWw(),
				CategoryName = ResourceStrings.cP(),
				DefaultString = TransferTokenWaitAction.NoWait.ToString()
			};
			tokenWaitAction.A(new bool[] { false, true, true });

			// All seventeen definitions go to Bw().Add, with each controlling enum added before
			// the properties that name it as their HXa.
			Bw().Add(entityType);
			Bw().Add(entityObject);
			Bw().Add(fromType);
			Bw().Add(toType);
			Bw().Add(nodeName);
			Bw().Add(externalNodeName);
			Bw().Add(stationName);
			Bw().Add(containerName);
			Bw().Add(facilityName);
			Bw().Add(outboundLinkPreference);
			Bw().Add(outboundLinkRule);
			Bw().Add(outboundLinkName);
			Bw().Add(flowRegulatorName);
			Bw().Add(pathPlannerName);
			Bw().Add(randomNumberStream);
			Bw().Add(failIfBlocked);
			Bw().Add(tokenWaitAction);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			// Builds the TransferStep2 from the instance name and HXo.
			return new TransferStep2(name, HXo);
		}
	}
}
