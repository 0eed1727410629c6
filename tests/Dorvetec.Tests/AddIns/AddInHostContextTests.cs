extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using DorvetecApp::AddInLoader;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Experimentation;
using DorvetecApp::App.Inventory;
using DorvetecApp::App.Model;
using DorvetecApp::App.Tokens;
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
            var testDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            var root = testDirectory;
            while (!File.Exists(Path.Combine(root.FullName, "Dorvetec.sln")))
                root = root.Parent;
            string built = Path.Combine(root.FullName, "013_App", "bin", testDirectory.Name, "UserExtensions");
            foreach (string file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(userExtensions, file.Substring(built.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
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
        public void The_Relocate_Object_step_joins_a_process_of_a_new_model_with_the_object_and_the_X_Y_Z_it_moves_it_to()
        {
            var project = new AddInDataSource(context);
            DorvetecApp::AddInRegistry.ExperimentRunner model = null;
            project.C(created => model = created);
            var process = model.GetFacilityModel().AddProcess();

            var step = process.AddStep(new StepDefinition(AddIns<IStepDefinition>("TeleportObject").Single(), context).Factory, "Relocate1");
            step.propertyGroup["LocationX"].HXJ = "5";

            Assert.Contains(step, process.Steps());
            Assert.IsAssignableFrom<GalteZa.IIntelligentObjectReferencePropertyReader>(step.propertyGroup["ObjectToMove"]);
            Assert.Equal(new[] { "5", "0.0", "0.0" }, new[] { "LocationX", "LocationY", "LocationZ" }.Select(name => step.propertyGroup[name].HXJ));
            Assert.Null(step.propertyGroup["LocationX"].CompileValue());
        }

        [Fact]
        public void Each_replenishment_policy_makes_its_policy_from_the_values_of_the_App_s_policy_property()
        {
            var adapters = AddIns<IReplenishmentPolicyDefinition>("DorvetecReplenishmentPolicies")
                .ToDictionary(definition => definition.Name, definition => (ReplenishmentPolicyAdapter)new ReplenishmentPolicyFactory(definition, context).CreateInstance("Policy1"));
            Assert.All(adapters.Values, adapter => Assert.NotNull(adapter.GetPolicy()));
        }
    }
}
