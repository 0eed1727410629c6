extern alias DorvetecApp;

using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorvetecApp::App.Support;
using DorvetecApp::Targets;
using GalteZa;
using GalteZa.Extensions;
using Xunit;

namespace Dorvetec.Tests.AddIns
{
    public class AddInSettingsTests
    {
        private sealed class SettingValue : IAddInPropertyValue
        {
            public SettingValue(string name, object value) { Name = name; Value = value; }
            public string Name { get; }
            public object Value { get; }
        }

        private sealed class Values : INamedDorvetecCollection<IAddInPropertyValue>
        {
            private readonly List<IAddInPropertyValue> items;
            public Values(params IAddInPropertyValue[] items) { this.items = items.ToList(); }
            public int Count => items.Count;
            public IAddInPropertyValue this[int index] => items[index];
            public IAddInPropertyValue this[string name] => items.FirstOrDefault(item => item.Name == name);
            public IEnumerator<IAddInPropertyValue> GetEnumerator() => items.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        [Fact]
        public void ListSettingOffersTheHandlersValuesFromTheOtherSettingsElseItsOwn()
        {
            var schema = new GridDataSchema();
            IListAddInProperty fixedList = schema.OverallProperties.AddListProperty("Mode", new[] { "Append", "Replace" });
            IListAddInProperty sheets = schema.OverallProperties.AddListProperty("Sheet", new[] { "Sheet1" });
            sheets.GetValues += (sender, e) => e.Values = new[] { e.OtherProperties["Workbook"].Value + "!A", e.OtherProperties["Workbook"].Value + "!B" };

            var others = new Values(new SettingValue("Workbook", "plan.xlsx"));
            var definitions = schema.GetOverallProperties().GetDefinitions().ToList();

            Assert.Equal(new[] { "Mode", "Sheet" }, definitions.Select(d => d.Name));
            Assert.Equal(new[] { "Append", "Replace" }, ((ListSchemaProperty)fixedList).GetValues(others, null, null, null));
            Assert.Equal(new[] { "plan.xlsx!A", "plan.xlsx!B" }, ((ListSchemaProperty)definitions[1]).A(others, null, null, null));
        }

        [Fact]
        public void FileSettingListsTheFilesBesideItsValueThatMatchTheFilter()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "b.xlsx"), "");
                File.WriteAllText(Path.Combine(folder, "a.csv"), "");
                File.WriteAllText(Path.Combine(folder, "c.txt"), "");
                var schema = new GridDataSchema();
                IFileAddInProperty file = schema.OverallProperties.AddFileProperty("Source");
                var property = (FileSchemaProperty)file;
                file.FileFilter = "Data (*.xlsx;*.csv)|*.xlsx;*.csv";

                var values = new Values(new SettingValue("Source", Path.Combine(folder, "b.xlsx")));
                Assert.Equal(folder, property.GetInitialDirectory(values, null, null, null));
                Assert.Equal(new[] { "a.csv", "b.xlsx" }, property.GetValues(values, null, null, null).Select(Path.GetFileName));
                Assert.Null(property.a(new Values(new SettingValue("Source", Path.Combine(folder, "missing", "x.xlsx"))), null, null, null));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
