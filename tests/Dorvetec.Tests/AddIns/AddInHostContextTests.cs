extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorvetecApp::AddInLoader;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Experimentation;
using DorvetecApp::App.Inventory;
using DorvetecApp::App.Elements;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Model;
using DorvetecApp::App.Bindings;
using DorvetecApp::App.Tokens;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Containers;
using DorvetecApp::Dorvetec.DorvetecEnums;
using DorvetecApp::Engine;
using GalteZa;
using GalteZa.Extensions;
using Xunit;

namespace Dorvetec.Tests.AddIns
{
    /// <summary>
    /// The add-ins of 006 and 017, loaded from a copy of the App's UserExtensions folder, in the
    /// definitions the App wraps them in (an add-in step's StepDefinition, a policy's
    /// ReplenishmentPolicyFactory) on a new project's model.
    /// </summary>
    public class AddInHostContextTests : IDisposable
    {
        readonly string userExtensions = Path.Combine(Path.GetTempPath(), "UserExtensions-" + Guid.NewGuid().ToString("N"));
        readonly ModelContext context = new ModelContext();

        public AddInHostContextTests()
        {
            BuiltOutput.CopyUserExtensions(userExtensions);
        }

        public void Dispose()
        {
            Directory.Delete(userExtensions, true);
        }

        T[] AddIns<T>(string name)
        {
            var loaded = AssemblyLoader.LoadTypes(Path.Combine(userExtensions, name, name + ".dll"), null);
            return loaded.Item2.Where(type => typeof(T).IsAssignableFrom(type) && !type.IsAbstract)
                .Select(type => (T)Activator.CreateInstance(type, true)).ToArray();
        }

        [Fact]
        public void The_Relocate_Object_step_run_by_a_models_process_moves_the_object_it_names_to_the_X_Y_Z_given()
        {
            var project = new AddInDataSource(context);
            DorvetecApp::AddInRegistry.ExperimentRunner model = null;
            project.CreateFirstModel(created => model = created);
            var definition = model.GetFacilityModel();
            var box = project.CreateModel(ObjectClass.Fixed, "Box", null).GetFacilityModel();
            var placed = definition.PlaceObject(box, ElementScope.Public, new Location2(0, 0, 0));
            var process = definition.GetOrCreateInterfaceProcess(ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized);

            var step = process.AddStep(new StepDefinition(AddIns<IStepDefinition>("TeleportObject").Single(), context).Factory, "Relocate1");
            process.ConnectStepExitOfType(step, process.BeginStep(), StepExitType.Main);
            step.PrimaryExit.A(process.EndStep());
            step.propertyGroup["ObjectToMove"].HXJ = placed.InstanceName;
            step.propertyGroup["LocationX"].HXJ = "5";
            step.propertyGroup["LocationY"].HXJ = "3";
            step.propertyGroup["LocationZ"].HXJ = "1";
            step.propertyGroup["IncludeAssociatedNodes"].HXJ = "False";
            step.propertyGroup.Bz();

            Assert.True(model.ExecuteRun());
            var moved = ((IIntelligentObjectRuntimeData)((ElementRunSpace)placed.GetRunSpace(model.ActiveModel.GetRootRunSpace())).GetElementData()).Location;
            Assert.Equal(new[] { 5.0, 3.0, 1.0 }, new[] { moved.X, moved.Y, moved.Z });
        }

        // The registrar's policy list with the policies loaded from the add-in's file (its scan
        // refuses unsigned add-ins without a licence; the gate stays, the load below it is the same).
        sealed class LoadedPolicies : ReplenishmentPolicyDefinitionList
        {
            public LoadedPolicies(IEnumerable<IReplenishmentPolicyDefinition> definitions) : base(new string[0], null, null)
            {
                loadedItems.AddRange(definitions.Select(definition => new LoadedItem<IReplenishmentPolicyDefinition>(definition, false)));
            }
        }

        // A model with a material, a site and an inventory of the material at the site, reviewed
        // continuously by the named policy with the values given; returns the inventory element and
        // the policy's parameters.
        (Element inventory, TableRow policy) NewInventory(out DorvetecApp::AddInRegistry.ExperimentRunner model, string policyName, string initialQuantity)
        {
            ReplenishmentPolicyFactory.SetDefinitionList(context, new LoadedPolicies(AddIns<IReplenishmentPolicyDefinition>("DorvetecReplenishmentPolicies")));
            var project = new AddInDataSource(context);
            DorvetecApp::AddInRegistry.ExperimentRunner created = null;
            project.CreateFirstModel(made => created = made);
            model = created;
            var definition = model.GetFacilityModel();
            var site = definition.PlaceObject(project.CreateModel(ObjectClass.Fixed, "Warehouse", null).GetFacilityModel(), ElementScope.Public, new Location2(0, 0, 0));
            Element material = definition.CreateElement(ElementDefinitionBase.GetDefinition<MaterialElement>(context), "Material1", ElementScope.Public);
            material.propertyGroup["LocationBasedInventory"].HXJ = "True";
            material.propertyGroup.Bz();
            Element inventory = definition.CreateElement(ElementDefinitionBase.GetDefinition<InventoryElement2>(context), "Inventory1", ElementScope.Public);
            inventory.propertyGroup["MaterialName"].HXJ = "Material1";
            inventory.propertyGroup["SiteObjectName"].HXJ = site.InstanceName;
            inventory.propertyGroup["InitialQuantity"].HXJ = initialQuantity;
            inventory.propertyGroup["ReviewPeriod"].HXJ = "Continuous";
            inventory.propertyGroup["ReplenishmentPolicy"].HXJ = policyName;
            inventory.propertyGroup.Bz();
            return (inventory, ((ReplenishmentPolicyInstance)inventory.propertyGroup["ReplenishmentPolicy"]).GetPolicy().propertyGroup);
        }

        [Theory]
        [InlineData("Min/Max", "20", "ReorderPoint=20;OrderUpToLevel=100", 80.0)]
        [InlineData("Min/Max", "21", "ReorderPoint=20;OrderUpToLevel=100", 0.0)]
        [InlineData("Order-Up-To", "47", "OrderUpToLevel=50", 3.0)]
        [InlineData("Reorder Point/Reorder Qty", "5", "ReorderPoint=20;ReorderQuantity=10", 20.0)]
        [InlineData("Custom Reorder Condition", "5", "ReorderCondition=Inventory1.InventoryPosition < 10;ReorderQuantity=30", 30.0)]
        [InlineData("Custom Reorder Condition", "15", "ReorderCondition=Inventory1.InventoryPosition < 10;ReorderQuantity=30", 0.0)]
        [InlineData("Demand-Driven MRP", "25", "RedZoneSize=10;YellowZoneSize=20;GreenZoneSize=30;QualifiedSpikeDemand=0", 35.0)]
        public void Each_replenishment_policy_reviewing_an_inventory_in_a_run_orders_what_its_rule_says_for_the_stock_level(string policyName, string stock, string values, double ordered)
        {
            var (inventory, policy) = NewInventory(out var model, policyName, stock);
            foreach (string[] value in values.Split(';').Select(pair => pair.Split('=')))
                policy[value[0]].HXJ = value[1];
            policy.Bz();

            Assert.True(model.ExecuteRun());
            model.RunSilent(() => { });

            var buffer = ((InventoryElementRunSpace2)inventory.GetRunSpace(model.ActiveModel.GetRootRunSpace())).InventoryLogic();
            Assert.Equal(ordered, buffer.NetBackorders);
            Assert.Equal(double.Parse(stock) + ordered, buffer.InventoryPosition());
        }

        [Fact]
        public void An_inventory_lowered_and_raised_in_a_run_reports_its_lowest_and_highest_stock_as_min_and_max()
        {
            var (inventory, policy) = NewInventory(out var model, "Custom Reorder Condition", "20");
            policy["ReorderCondition"].HXJ = "Inventory1.InventoryPosition < 10";
            policy.Bz();
            Assert.True(model.ExecuteRun());

            // As an Assign step sets the inventory's QuantityInStock state.
            var runSpace = (InventoryElementRunSpace2)inventory.GetRunSpace(model.ActiveModel.GetRootRunSpace());
            runSpace.InputPort().SetValue(15);
            runSpace.InputPort().SetValue(30);
            Assert.Equal((15.0, 30.0), (runSpace.InventoryLogic().MinimumQuantityInStock(), runSpace.InventoryLogic().MaximumQuantityInStock()));
        }

        [Fact]
        public void A_policy_value_left_empty_is_refused_by_its_property_s_check_unless_the_policy_leaves_it_optional()
        {
            TableRow minMax = NewInventory(out _, "Min/Max", "0").policy;
            minMax["ReorderPoint"].HXJ = "";
            Assert.Equal("ReorderPoint", minMax.FindFirstError()?.Item1.Name);

            TableRow custom = NewInventory(out _, "Custom Reorder Condition", "0").policy;
            Assert.Equal("", custom["ReorderCondition"].HXJ);
            Assert.Null(custom.FindFirstError());
        }
    }
}
