extern alias DorvetecApp;

using DorvetecApp::App.Model;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class AddInPropertyDefinitionTests
    {
        [Fact]
        public void A_parent_an_add_in_names_through_its_property_definition_is_the_set_property_of_that_name()
        {
            var set = new PropertyDefinitionSet("Policy");
            var reorder = new PropertyDefinition("Reorder");
            var reorderPoint = new PropertyDefinition("ReorderPoint");
            set.Add(reorder);
            set.Add(reorderPoint);

            ((GalteZa.IPropertyDefinition)reorderPoint).ParentPropertyName = "Reorder";

            Assert.Same(reorder, reorderPoint.ParentProperty);
        }
    }
}
