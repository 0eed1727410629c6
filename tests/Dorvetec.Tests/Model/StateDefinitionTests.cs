extern alias DorvetecApp;

using System;
using System.Linq;
using DorvetecApp::App.Model;
using Dorvetec.Tests.Run;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class StateDefinitionTests
    {
        [Fact]
        public void Moving_a_models_state_past_the_last_place_is_refused_and_leaves_the_states_as_they_were()
        {
            StateCollection states = SimulationRunTests.NewModel().GetFacilityModel().GetStates();
            string[] names = states.Cast<StateVariable2>().Select(state => state.StateName).ToArray();

            Assert.IsType<ArgumentException>(Record.Exception(() => states.Move(0, names.Length)));
            Assert.Equal(names, states.Cast<StateVariable2>().Select(state => state.StateName));
        }

        [Fact]
        public void Undoing_a_default_taken_from_an_object_that_names_a_state_without_an_index_keeps_the_default_indices()
        {
            var definitions = new PropertyDefinitionSet("Server");
            var level = new DorvetecApp::App.Facility.StateReferenceProperty("Level");
            definitions.Add(level);
            DefaultIndexCollection indices = level.GetIndexValuesFor(definitions);
            indices.Add(new DefaultIndex(indices) { DefaultIndexValue = "2" });
            var row = new TableRow(definitions, null, null, 0);
            row["Level"].StringValue = "Levels";

            level.RestoreDefaultValue(level.LoadDefaultValueFrom(row["Level"], definitions));

            Assert.Equal(1, indices.Count);
            Assert.Equal("2", indices[0].DefaultIndexValue);
        }

        [Fact]
        public void A_states_dimension_sizes_are_kept_when_its_dimension_count_is_chosen_again()
        {
            var state = new StateVariable2("Levels", false, false);
            state.SetDimensions(2);
            state.SetDimensionSize(0, 5);
            state.SetDimensionSize(1, 7);

            state.SetDimensions(2);

            Assert.Equal(new uint[] { 5, 7 }, new[] { state.GetDimensionSize(0, null), state.GetDimensionSize(1, null) });
        }
    }
}
