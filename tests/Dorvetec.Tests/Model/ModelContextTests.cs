extern alias DorvetecApp;

using DorvetecApp::AgentStatistics;
using DorvetecApp::Engine;
using DorvetecApp::Parsing;
using System.Collections.Generic;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class ModelContextTests
    {
        [Fact]
        public void A_models_shared_value_is_built_once_per_model_by_its_factory()
        {
            int built = 0;
            var first = new ModelContext();
            var second = new ModelContext();

            object a = first.GetOrCreate(ModelContext.ModelKeys.StringList, context => { built++; return new object(); });
            object b = first.A(ModelContext.ModelKeys.StringList, context => { built++; return new object(); });
            object c = second.GetOrCreate(ModelContext.ModelKeys.StringList, context => { built++; return new object(); });

            Assert.Same(a, b);
            Assert.NotSame(a, c);
            Assert.Equal(2, built);
            Assert.Null(first.Get<string>(ModelContext.ModelKeys.StringList));
        }

        [Fact]
        public void A_saved_location_reads_back_and_text_that_is_not_three_numbers_does_not_convert()
        {
            Assert.True(Location2.TryParse("1.5 -2 3e2", out Location2 location));
            Assert.Equal(new Location2(1.5, -2, 300), location);

            Assert.False(Location2.TryParse("1.5 north 3", out Location2 rejected));
            Assert.Equal(Location2.Zero, rejected);
            Assert.False(Location2.TryParse("1 2", out _));
            Assert.True(Location2.Unset == Location2.Unknown);
            Assert.False(Location2.Unset == Location2.Zero);
        }

        [Fact]
        public void A_blank_load_value_gives_no_tokens_and_no_error()
        {
            var tokens = new List<Token2>();

            Assert.Null(Token2.ParseInto("", tokens));
            Assert.Null(Token2.ParseInto("   ", tokens));
            Assert.Empty(tokens);
        }
    }
}
