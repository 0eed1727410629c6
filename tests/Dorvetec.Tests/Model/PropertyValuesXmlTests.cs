extern alias DorvetecApp;

using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DorvetecApp::AddInContexts;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Model;
using DorvetecApp::Parsing;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class PropertyValuesXmlTests
    {
        internal static PropertyDefinitionSet ServerProperties()
        {
            var set = new PropertyDefinitionSet("Server");
            set.Add(new PropertyDefinition("ProcessingTime") { DefaultString = "Random.Triangular(0.1,0.2,0.3)" });
            set.Add(new PropertyDefinition("InitialCapacity") { DefaultString = "1" });
            set.Add(new PropertyDefinition("Description"));
            return set;
        }

        internal static string Save(TableRow row, XmlWriteContext context)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                row.C(writer, context);
            return text.ToString();
        }

        internal static bool Load(TableRow row, string xml, LoadContext context)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                return row.ReadXml(reader, context);
            }
        }

        [Fact]
        public void An_objects_changed_values_come_back_after_saving_and_loading_and_defaults_are_not_saved()
        {
            var definitions = ServerProperties();
            var saved = new TableRow(definitions, null, null, 0);
            saved["InitialCapacity"].StringValue = "3";
            saved["Description"].StringValue = "Night shift <B> & \"C\"";

            string xml = Save(saved, new XmlWriteContext());

            var loaded = new TableRow(definitions, null, null, 0);
            var context = new LoadContext(new ModelContext(), LoadContext.ExperimentFormat.Default);
            Assert.True(Load(loaded, xml, context));
            Assert.Equal("3", loaded["InitialCapacity"].HXJ);
            Assert.Equal("Night shift <B> & \"C\"", loaded["Description"].HXJ);
            Assert.Equal("Random.Triangular(0.1,0.2,0.3)", loaded["ProcessingTime"].HXJ);
            Assert.Empty(context.Messages);
            Assert.Equal(new[] { "InitialCapacity", "Description" },
                XDocumentNames(xml));
        }

        private static string[] XDocumentNames(string xml)
        {
            return System.Xml.Linq.XElement.Parse(xml).Elements("Property").Select(e => (string)e.Attribute("Name")).ToArray();
        }

        [Fact]
        public void Loading_reads_only_a_Properties_element_and_leaves_the_reader_after_it()
        {
            var row = new TableRow(ServerProperties(), null, null, 0);
            var context = new LoadContext(new ModelContext(), LoadContext.ExperimentFormat.Default);
            const string xml = "<Object><Properties><Property Name='InitialCapacity' Value='7'/></Properties><Symbol Name='Next'/></Object>";
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                reader.Read();
                Assert.True(row.ReadXml(reader, context));
                Assert.Equal("Symbol", reader.Name);
                Assert.False(row.ReadXml(reader, context));
                Assert.Equal("Symbol", reader.Name);
            }
            Assert.Equal("7", row["InitialCapacity"].HXJ);
        }

        [Fact]
        public void A_saved_property_the_object_no_longer_has_is_reported_and_the_others_are_still_read()
        {
            var row = new TableRow(ServerProperties(), "Server1", null, 0);
            var context = new LoadContext(new ModelContext(), LoadContext.ExperimentFormat.Default);
            const string xml = "<Properties><Property Name='Capacity' Value='5'><Old/></Property><Property Name='Description' Value='kept'/></Properties>";

            Assert.True(Load(row, xml, context));

            Assert.Equal("kept", row["Description"].HXJ);
            Assert.Equal("1", row["InitialCapacity"].HXJ);
            var message = Assert.Single(context.Messages);
            Assert.Contains("Capacity", message.Text);
            Assert.Equal("Server1", message.Source);
            Assert.False(message.IsError);
            Assert.Null(row["Capacity"]);
        }

        [Fact]
        public void A_network_reference_saved_with_a_translated_no_network_value_before_version_88_loads_as_no_network()
        {
            var network = new DorvetecApp::App.Elements.ElementReferenceProperty("Network", typeof(DorvetecApp::App.Inventory.NetworkElementInstance));
            var context = new LoadContext(new ModelContext(), LoadContext.ExperimentFormat.Default) { FileVersion = 80 };

            Assert.Equal("No Network", network.GetPropertyValueFixup(context, "Pas de réseau (espace libre)"));
        }

        [Fact]
        public void A_renamed_property_is_found_by_its_new_name_and_cannot_take_a_name_in_use()
        {
            var definitions = ServerProperties();
            var row = new TableRow(definitions, null, null, 0);
            row["InitialCapacity"].StringValue = "4";

            definitions["InitialCapacity"].Name = "Capacity";

            Assert.Null(row["InitialCapacity"]);
            Assert.Equal("4", row["capacity"].HXJ);
            Assert.Throws<System.ArgumentException>(() => definitions["Capacity"].Name = "description");
            Assert.Equal("Capacity", definitions[1].Name);
        }

        [Fact]
        public void A_required_value_left_empty_does_not_compile_and_the_row_names_the_first_such_value()
        {
            var definitions = ServerProperties();
            definitions[2].RequiredValue = true;
            var row = new TableRow(definitions, null, null, 0);

            var error = row.FindFirstError();

            Assert.NotNull(error);
            Assert.Same(row["Description"], error.Item1);
            Assert.Contains("Description", error.Item2);
            row["Description"].StringValue = "given";
            Assert.Null(row.FindFirstError());
        }
    }
}
