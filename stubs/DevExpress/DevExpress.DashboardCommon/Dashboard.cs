// Stand-in for the dashboard library's dashboard (DevExpress.DashboardCommon.Dashboard), a whole engine: here a title,
// data sources, parameters and items, read from and written to an XML layout:
//   <Dashboard><Title Text=""><ImageData/></Title>
//     <DataSources><ObjectDataSource ComponentName="" Name="" Filter=""><DataSource Type=""/></ObjectDataSource>
//       <ExtractFileDataSource ComponentName="" Name="" FileName=""><ExtractSource><ObjectDataSource .../></ExtractSource></ExtractFileDataSource>
//       <FederationDataSource ComponentName="" Name=""><Sources><Source Name="" DataSource=""/></Sources>
//         <Queries><SelectNode Alias=""><SubNodes><JoinElement Condition=""/></SubNodes></SelectNode></Queries></FederationDataSource></DataSources>
//     <Parameters><Parameter Name="" Type="" Value=""/></Parameters>
//     <Items><Chart ComponentName="" Name="" DataSource="" FilterString=""><DataItems><DataItem DataMember=""/></DataItems>
//       <Panes><Pane Name=""/></Panes></Chart> (and Grid, Pie, RangeFilter, ... the same way)</Items></Dashboard>
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.DataAccess.DataFederation;

namespace DevExpress.DashboardCommon
{
    public class DashboardTitle
    {
        public string Text { get; set; } = string.Empty;

        /// <summary>The title image as base-64 text, if any.</summary>
        internal string ImageData { get; set; }
    }

    public class Dashboard : IDisposable
    {
        public static CustomItemMetadataTypeCollection CustomItemMetadataTypes { get; } = new CustomItemMetadataTypeCollection();

        public DashboardTitle Title { get; } = new DashboardTitle();

        public DataSourceCollection DataSources { get; } = new DataSourceCollection();

        public DashboardItemCollection Items { get; } = new DashboardItemCollection();

        public DashboardParameterCollection Parameters { get; } = new DashboardParameterCollection();

        public void SaveToXml(Stream stream)
        {
            SaveToXDocument().Save(stream);
        }

        internal void LoadFromXml(Stream stream)
        {
            LoadFromXDocument(XDocument.Load(stream));
        }

        public XDocument SaveToXDocument()
        {
            var root = new XElement("Dashboard",
                new XElement("Title", new XAttribute("Text", Title.Text), Title.ImageData == null ? null : new XElement("ImageData", Title.ImageData)),
                new XElement("DataSources", DataSources.Select(WriteDataSource)),
                new XElement("Parameters", Parameters.Select(p => new XElement("Parameter",
                    new XAttribute("Name", p.Name), new XAttribute("Type", p.Type.FullName),
                    p.Value == null ? null : new XAttribute("Value", Convert.ToString(p.Value, CultureInfo.InvariantCulture))))),
                new XElement("Items", Items.Select(WriteItem)));
            return new XDocument(root);
        }

        public void LoadFromXDocument(XDocument document)
        {
            XElement root = document.Root;
            if (root == null || root.Name.LocalName != "Dashboard")
                throw new InvalidDataException("The document is not a dashboard layout.");
            XElement title = root.Element("Title");
            Title.Text = (string)title?.Attribute("Text") ?? string.Empty;
            Title.ImageData = (string)title?.Element("ImageData");

            DataSources.BeginUpdate();
            DataSources.Clear();
            foreach (XElement element in root.Elements("DataSources").Elements())
                DataSources.Add(ReadDataSource(element));
            foreach (DashboardFederationDataSource federation in DataSources.OfType<DashboardFederationDataSource>())
                foreach (Source source in federation.Sources)
                    source.DataSource = DataSources.FirstOrDefault(d => d.ComponentName == source.DataSource as string) ?? source.DataSource;
            DataSources.EndUpdate();

            Parameters.Clear();
            foreach (XElement element in root.Elements("Parameters").Elements("Parameter"))
            {
                Type type = Type.GetType((string)element.Attribute("Type") ?? string.Empty) ?? typeof(string);
                string value = (string)element.Attribute("Value");
                Parameters.Add(new DashboardParameter
                {
                    Name = (string)element.Attribute("Name") ?? string.Empty,
                    Type = type,
                    Value = value == null ? null : Convert.ChangeType(value, type, CultureInfo.InvariantCulture),
                });
            }

            Items.Clear();
            foreach (XElement element in root.Elements("Items").Elements())
                Items.Add(ReadItem(element));
        }

        private static XElement WriteDataSource(IDashboardDataSource source)
        {
            switch (source)
            {
                case DashboardExtractDataSource extract:
                    return new XElement("ExtractFileDataSource", Names(extract), new XAttribute("FileName", extract.FileName),
                        new XElement("ExtractSource", WriteDataSource(extract.ExtractSource)));
                case DashboardFederationDataSource federation:
                    return new XElement("FederationDataSource", Names(federation),
                        new XElement("Sources", federation.Sources.Select(s => new XElement("Source", new XAttribute("Name", s.Name),
                            new XAttribute("DataSource", (s.DataSource as IDashboardDataSource)?.ComponentName ?? Convert.ToString(s.DataSource, CultureInfo.InvariantCulture) ?? string.Empty)))),
                        new XElement("Queries", federation.Queries.OfType<SelectNode>().Select(q => new XElement("SelectNode", new XAttribute("Alias", q.Alias),
                            new XElement("SubNodes", q.SubNodes.Select(j => new XElement("JoinElement", new XAttribute("Condition", j.Condition))))))));
                case DashboardObjectDataSource objectSource:
                    return new XElement("ObjectDataSource", Names(objectSource), new XElement("DataSource", new XAttribute("Type", objectSource.DataSourceType)));
                default:
                    return new XElement("ObjectDataSource", Names(source));
            }
        }

        private static object[] Names(IDashboardDataSource source) => new object[]
        {
            new XAttribute("ComponentName", source.ComponentName ?? string.Empty),
            new XAttribute("Name", source.Name ?? string.Empty),
            new XAttribute("Filter", source.Filter ?? string.Empty),
        };

        private static IDashboardDataSource ReadDataSource(XElement element)
        {
            DashboardDataSourceBase source;
            switch (element.Name.LocalName)
            {
                case "ExtractFileDataSource":
                    var extract = new DashboardExtractDataSource { FileName = (string)element.Attribute("FileName") ?? string.Empty };
                    XElement inner = element.Element("ExtractSource")?.Element("ObjectDataSource");
                    if (inner != null)
                        extract.ExtractSource = (DashboardObjectDataSource)ReadDataSource(inner);
                    source = extract;
                    break;
                case "FederationDataSource":
                    var federation = new DashboardFederationDataSource();
                    foreach (XElement item in element.Elements("Sources").Elements("Source"))
                        federation.Sources.Add(new Source { Name = (string)item.Attribute("Name") ?? string.Empty, DataSource = (string)item.Attribute("DataSource") });
                    foreach (XElement item in element.Elements("Queries").Elements("SelectNode"))
                    {
                        var select = new SelectNode { Alias = (string)item.Attribute("Alias") ?? string.Empty };
                        foreach (XElement join in item.Elements("SubNodes").Elements("JoinElement"))
                            select.SubNodes.Add(new JoinElement { Condition = (string)join.Attribute("Condition") ?? string.Empty });
                        federation.Queries.Add(select);
                    }
                    source = federation;
                    break;
                default:
                    source = new DashboardObjectDataSource { DataSourceType = (string)element.Element("DataSource")?.Attribute("Type") ?? typeof(object).AssemblyQualifiedName };
                    break;
            }
            source.ComponentName = (string)element.Attribute("ComponentName") ?? string.Empty;
            source.Name = (string)element.Attribute("Name") ?? source.ComponentName;
            source.Filter = (string)element.Attribute("Filter") ?? string.Empty;
            return source;
        }

        private static XElement WriteItem(DashboardItem item)
        {
            var element = new XElement(item.Kind ?? (item is ChartDashboardItem ? "Chart" : item is RangeFilterDashboardItem ? "RangeFilter" : "Item"),
                new XAttribute("ComponentName", item.ComponentName), new XAttribute("Name", item.Name));
            if (item is DataDashboardItem data)
            {
                element.Add(new XAttribute("DataSource", data.DataSource?.ComponentName ?? string.Empty), new XAttribute("FilterString", data.FilterString ?? string.Empty),
                    new XElement("DataItems", data.DataMembers.Select(m => new XElement("DataItem", new XAttribute("DataMember", m)))));
            }
            if (item is ChartDashboardItem chart)
                element.Add(new XElement("Panes", chart.Panes.Select(p => new XElement("Pane", new XAttribute("Name", p.Name)))));
            return element;
        }

        private DashboardItem ReadItem(XElement element)
        {
            string kind = element.Name.LocalName;
            DashboardItem item;
            if (kind == "Chart")
            {
                var chart = new ChartDashboardItem();
                foreach (XElement pane in element.Elements("Panes").Elements("Pane"))
                    chart.Panes.Add(new ChartPane { Name = (string)pane.Attribute("Name") ?? string.Empty });
                item = chart;
            }
            else if (kind == "RangeFilter")
                item = new RangeFilterDashboardItem();
            else if (element.Attribute("DataSource") != null)
                item = new DataDashboardItem();
            else
                item = new DashboardItem();
            item.Kind = kind;
            item.ComponentName = (string)element.Attribute("ComponentName") ?? string.Empty;
            item.Name = (string)element.Attribute("Name") ?? item.ComponentName;
            if (item is DataDashboardItem data)
            {
                string sourceName = (string)element.Attribute("DataSource");
                data.DataSource = DataSources.FirstOrDefault(d => d.ComponentName == sourceName);
                data.FilterString = (string)element.Attribute("FilterString") ?? string.Empty;
                foreach (XElement dataItem in element.Elements("DataItems").Elements("DataItem"))
                    data.DataMembers.Add((string)dataItem.Attribute("DataMember") ?? string.Empty);
            }
            return item;
        }

        public void Dispose()
        {
            Items.Clear();
            DataSources.Clear();
        }
    }
}
