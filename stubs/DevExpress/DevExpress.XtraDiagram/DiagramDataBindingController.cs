// Stand-in for DevExpress XtraDiagram: DiagramDataBindingController, which makes a diagram's items from a data
// source (an item per object, child items from a collection property, a connector per link object), filling each
// item's bound properties from its object (a property name or a criteria expression).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Diagram.Core;

namespace DevExpress.XtraDiagram
{
    public class DiagramGenerateItemEventArgs : EventArgs
    {
        public DiagramGenerateItemEventArgs(object dataObject, DiagramItem item)
        {
            DataObject = dataObject;
            Item = item;
        }

        public object DataObject { get; }
        public DiagramItem Item { get; set; }
    }

    public delegate void DiagramGenerateItemEventHandler(object sender, DiagramGenerateItemEventArgs e);

    public class DiagramGenerateConnectorEventArgs : EventArgs
    {
        public DiagramGenerateConnectorEventArgs(object dataObject, DiagramConnector connector)
        {
            DataObject = dataObject;
            Connector = connector;
        }

        public object DataObject { get; }
        public DiagramConnector Connector { get; set; }
    }

    public delegate void DiagramGenerateConnectorEventHandler(object sender, DiagramGenerateConnectorEventArgs e);

    public class DiagramItemsGeneratedEventArgs : EventArgs
    {
    }

    public delegate void DiagramItemsGeneratedEventHandler(object sender, DiagramItemsGeneratedEventArgs e);

    public class DiagramDataBindingController : Component, ISupportInitialize
    {
        private object dataSource;
        private object connectorsSource;
        private DiagramControl diagram;
        private bool generationPending;

        public DiagramDataBindingController() { }

        public DiagramDataBindingController(IContainer container) : this()
        {
            container?.Add(this);
        }

        public event DiagramGenerateItemEventHandler GenerateItem;
        public event DiagramGenerateConnectorEventHandler GenerateConnector;
        public event DiagramItemsGeneratedEventHandler ItemsGenerated;

        public DiagramControl TemplateDiagram { get; } = new DiagramControl();
        public IKeySelector KeySelector { get; set; }
        public string KeyMember { get; set; }
        public string ItemsPath { get; set; }
        public string ConnectorFromMember { get; set; }
        public string ConnectorToMember { get; set; }

        public object DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                ScheduleGeneration();
            }
        }

        public object ConnectorsSource
        {
            get => connectorsSource;
            set
            {
                connectorsSource = value;
                ScheduleGeneration();
            }
        }

        public DiagramControl Diagram
        {
            get => diagram;
            set
            {
                diagram = value;
                ScheduleGeneration();
            }
        }

        public void BeginInit() { }

        public void EndInit() => ScheduleGeneration();

        /// <summary>Builds the items now.</summary>
        public void Refresh()
        {
            generationPending = false;
            if (diagram == null)
                return;
            diagram.BeginUpdate();
            diagram.Items.Clear();
            var itemsByKey = new Dictionary<object, DiagramItem>();
            foreach (var dataObject in Enumerate(dataSource))
            {
                var item = CreateItem(dataObject, itemsByKey);
                if (item != null)
                    diagram.Items.Add(item);
            }
            foreach (var link in Enumerate(connectorsSource))
            {
                var from = CriteriaEvaluator.GetPropertyValue(link, ConnectorFromMember);
                var to = CriteriaEvaluator.GetPropertyValue(link, ConnectorToMember);
                if (from == null || to == null || !itemsByKey.TryGetValue(from, out var begin) || !itemsByKey.TryGetValue(to, out var end))
                    continue;
                var args = new DiagramGenerateConnectorEventArgs(link, new DiagramConnector());
                GenerateConnector?.Invoke(this, args);
                if (args.Connector == null)
                    continue;
                args.Connector.BeginItem = begin;
                args.Connector.EndItem = end;
                ApplyBindings(args.Connector, link);
                diagram.Items.Add(args.Connector);
            }
            diagram.EndUpdate();
            ItemsGenerated?.Invoke(this, new DiagramItemsGeneratedEventArgs());
        }

        private DiagramItem CreateItem(object dataObject, Dictionary<object, DiagramItem> itemsByKey)
        {
            var args = new DiagramGenerateItemEventArgs(dataObject, TemplateDiagram.Items.FirstOrDefault()?.CloneItem());
            GenerateItem?.Invoke(this, args);
            var item = args.Item;
            if (item == null)
                return null;
            item.DataContext = dataObject;
            ApplyBindings(item, dataObject);
            var key = KeySelector != null ? KeySelector.GetKey(dataObject) : string.IsNullOrEmpty(KeyMember) ? dataObject : CriteriaEvaluator.GetPropertyValue(dataObject, KeyMember);
            if (key != null)
                itemsByKey[key] = item;
            if (item is DiagramContainer container && !string.IsNullOrEmpty(ItemsPath))
                foreach (var child in Enumerate(CriteriaEvaluator.GetPropertyValue(dataObject, ItemsPath)))
                {
                    var childItem = CreateItem(child, itemsByKey);
                    if (childItem != null)
                        container.Items.Add(childItem);
                }
            return item;
        }

        /// <summary>Sets each bound property of an item (and of a container's template items) from the object.</summary>
        private static void ApplyBindings(DiagramItem item, object dataObject)
        {
            foreach (var binding in item.Bindings)
            {
                var property = TypeDescriptor.GetProperties(item)[binding.PropertyName];
                if (property == null || property.IsReadOnly)
                    continue;
                object value;
                try
                {
                    value = CriteriaEvaluator.Evaluate(CriteriaOperator.Parse(binding.Expression.Contains("(") || binding.Expression.Contains("[") ? binding.Expression : "[" + binding.Expression + "]", out _), dataObject);
                }
                catch (CriteriaParserException)
                {
                    value = CriteriaEvaluator.GetPropertyValue(dataObject, binding.Expression);
                }
                try
                {
                    if (value != null && !property.PropertyType.IsInstanceOfType(value))
                        value = property.PropertyType == typeof(string) ? value.ToString() : Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
                    property.SetValue(item, value);
                }
                catch (Exception)
                {
                    // A value the property cannot take leaves the property as it was.
                }
            }
            if (item is DiagramContainer container)
                foreach (var child in container.Items.Where(c => c.DataContext == null))
                    ApplyBindings(child, dataObject);
        }

        private static IEnumerable<object> Enumerate(object source)
        {
            if (source == null)
                return Enumerable.Empty<object>();
            var list = System.Windows.Forms.ListBindingHelper.GetList(source) as IEnumerable ?? source as IEnumerable;
            return list?.Cast<object>() ?? Enumerable.Empty<object>();
        }

        private void ScheduleGeneration()
        {
            if (diagram == null || dataSource == null || generationPending)
                return;
            generationPending = true;
            if (diagram.IsHandleCreated)
                diagram.BeginInvoke(new Action(Refresh));
            else
            {
                EventHandler created = null;
                created = (sender, e) =>
                {
                    diagram.HandleCreated -= created;
                    Refresh();
                };
                diagram.HandleCreated += created;
            }
        }
    }
}
