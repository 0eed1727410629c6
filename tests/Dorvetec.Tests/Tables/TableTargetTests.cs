extern alias DorvetecApp;

using DorvetecApp::AddInRegistry;
using DorvetecApp::App.Properties;
using DorvetecApp::App.Tables;
using Dorvetec.Tests.Run;
using Xunit;
using NumericDataType = DorvetecApp::Dorvetec.DorvetecEnums.NumericDataType;

namespace Dorvetec.Tests.Tables
{
    /// <summary>A table's target, as the table view adds it, is computed for each row when the model runs (below the licence gate, as the Run tests run it).</summary>
    public class TableTargetTests
    {
        [Fact]
        public void A_target_column_holds_its_expressions_value_for_each_row_after_a_run()
        {
            ExperimentRunner model = SimulationRunTests.NewModel();
            Table2 table = model.GetFacilityModel().AddNewTable();
            table.GetScopeContext().AddPropertyDefinition(new NumericPropertyDefinition("Qty", NumericDataType.Real));
            foreach (string qty in new[] { "3", "5.5" })
                table.GetNameStore().GetRows().AddNew()[0].NewCellValue = qty;
            var target = table.GetScopeContext().CreateTarget(null);
            ((GalteZa.ITarget)target).ValueExpression = table.Name + ".Qty * 2";

            model.RunFast(null);

            Assert.Equal(6.0, table.GetExportTracker().GetResult(0, target).InteractiveValue);
            Assert.Equal(11.0, table.GetExportTracker().GetResult(1, target).InteractiveValue);
        }
    }
}
