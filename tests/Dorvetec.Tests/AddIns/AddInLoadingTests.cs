extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using DorvetecApp::AddInLoader;
using GalteZa.Extensions;
using Xunit;

namespace Dorvetec.Tests.AddIns
{
    /// <summary>
    /// Loads the built add-ins with the App's AssemblyLoader from a copy of the App's UserExtensions
    /// folder, laid out as the build lays it out: UserExtensions/&lt;Name&gt;/&lt;Name&gt;.dll.
    /// </summary>
    public class AddInLoadingTests : IDisposable
    {
        readonly string userExtensions = Path.Combine(Path.GetTempPath(), "UserExtensions-" + Guid.NewGuid().ToString("N"));

        public AddInLoadingTests()
        {
            // The build copies each add-in beside the App: 013_App/bin/<Configuration>/UserExtensions.
            BuiltOutput.CopyUserExtensions(userExtensions);
        }

        public void Dispose()
        {
            Directory.Delete(userExtensions, true);
        }

        string[] AddInTypes<T>(string name)
        {
            var loaded = AssemblyLoader.LoadTypes(Path.Combine(userExtensions, name, name + ".dll"), null);
            Assert.NotNull(loaded);
            return loaded.Item2.Where(type => typeof(T).IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract)
                .Select(type => (Activator.CreateInstance(type, true)).GetType().Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void The_built_add_ins_load_from_their_UserExtensions_folders_with_the_add_in_types_the_host_looks_for()
        {
            Assert.Equal(new[] { "BiPassAddInDefinition", "BiPassWithRinottAddInDefinition" }, AddInTypes<IExperimentationAddInDefinition>("BiPass"));
            Assert.Equal(new[] { "CustomReorderConditionPolicyDefinition", "DemandDrivenMrpPolicyDefinition", "MinMaxPolicyDefinition", "OrderUpToPolicyDefinition", "ReorderPointReorderQuantityPolicyDefinition" },
                AddInTypes<IReplenishmentPolicyDefinition>("DorvetecReplenishmentPolicies"));
            Assert.Equal(new[] { "RelocateObjectStepDefinition" }, AddInTypes<IStepDefinition>("TeleportObject"));
            Assert.Equal(new[] { "AverageDailyUsageCalculatorDefinition", "BufferZoneSizesCalculatorDefinition", "DecoupledLeadTimesCalculatorDefinition", "QualifiedSpikeDemandCalculatorDefinition" },
                AddInTypes<IGridDataImporterDefinition>("DdmrpCalculators"));
        }

        [Fact]
        public void An_add_in_library_without_a_trusted_signature_is_not_trusted()
        {
            Assert.False(AssemblyLoader.IsTrustedAssembly(Path.Combine(userExtensions, "BiPass", "BiPass.dll"), null));
        }
    }
}
