extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using DorvetecApp::AddInLoader;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Experimentation;
using DorvetecApp::App.Inventory;
using DorvetecApp::App.Elements;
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
            project.C(created => model = created);
            var definition = model.GetFacilityModel();
            var box = project.A(ObjectClass.Fixed, "Box", null).GetFacilityModel();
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

        [Fact]
        public void Each_replenishment_policy_makes_its_policy_from_the_values_of_the_App_s_policy_property()
        {
            var definitions = AddIns<IReplenishmentPolicyDefinition>("DorvetecReplenishmentPolicies");
            Assert.Equal(5, definitions.Length);
            Assert.All(definitions, definition => Assert.NotNull(((ReplenishmentPolicyAdapter)new ReplenishmentPolicyFactory(definition, context).CreateInstance("Policy1")).GetPolicy()));
        }
    }
}
