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
            StateCollection states = SimulationRunTests.NewModel().aY().GetStates();
            string[] names = states.Cast<StateVariable2>().Select(state => state.StateName).ToArray();

            Assert.IsType<ArgumentException>(Record.Exception(() => states.Move(0, names.Length)));
            Assert.Equal(names, states.Cast<StateVariable2>().Select(state => state.StateName));
        }
    }
}
