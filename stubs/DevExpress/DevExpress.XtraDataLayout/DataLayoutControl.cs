// Stand-in for DevExpress XtraDataLayout: DataLayoutControl, a layout control that makes one captioned editor per
// property of its data source (nested objects' properties as dotted field names) and binds each to its field.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraLayout;

namespace DevExpress.XtraDataLayout
{
    public class FieldRetrievingEventArgs : EventArgs
    {
        public FieldRetrievingEventArgs(string fieldName, Type dataType, Type editorType)
        {
            FieldName = fieldName;
            DataType = dataType;
            EditorType = editorType;
        }

        public string FieldName { get; }
        public Type DataType { get; }
        public Type EditorType { get; set; }
        public bool Visible { get; set; } = true;
        public bool Handled { get; set; }
        public string DataSourceUpdateMode2 { get; set; }
        public string PropertyName { get; set; } = "EditValue";
    }

    public delegate void FieldRetrievingEventHandler(object sender, FieldRetrievingEventArgs e);

    public class FieldRetrievedEventArgs : EventArgs
    {
        public FieldRetrievedEventArgs(string fieldName, BaseEdit control, LayoutControlItem item)
        {
            FieldName = fieldName;
            Control = control;
            Item = item;
        }

        public string FieldName { get; }
        public BaseEdit Control { get; }
        public LayoutControlItem Item { get; }
        public RepositoryItem RepositoryItem => Control?.Properties;
    }

    public delegate void FieldRetrievedEventHandler(object sender, FieldRetrievedEventArgs e);

    public class DataLayoutControl : LayoutControl
    {
        private readonly Dictionary<string, Control> controlsByField = new Dictionary<string, Control>();

        public event FieldRetrievingEventHandler FieldRetrieving;
        public event FieldRetrievedEventHandler FieldRetrieved;

        public object DataSource { get; set; }
        public string DataMember { get; set; } = string.Empty;
        public DefaultBoolean AllowGeneratingCollectionProperties { get; set; }
        public DefaultBoolean AllowGeneratingNestedGroups { get; set; }
        public bool AutoRetrieveFields { get; set; }

        public Control GetControlByFieldName(string fieldName) => controlsByField.TryGetValue(fieldName, out var control) ? control : null;

        /// <summary>Makes the editors of the data source's properties, nested properties in groups of their own.</summary>
        public void RetrieveFields()
        {
            BeginUpdate();
            Root.Clear();
            foreach (var control in controlsByField.Values)
                control.Dispose();
            controlsByField.Clear();
            var item = DataSource is BindingSource source ? (source.Current ?? source.DataSource) : DataSource;
            if (item != null)
                AddFields(Root, item, string.Empty, 0);
            EndUpdate();
        }

        private void AddFields(LayoutGroup group, object owner, string prefix, int depth)
        {
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(owner))
            {
                if (!property.IsBrowsable)
                    continue;
                var fieldName = prefix + property.Name;
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (IsNested(type) && AllowGeneratingNestedGroups == DefaultBoolean.True && depth < 3)
                {
                    var value = property.GetValue(owner);
                    if (value != null)
                    {
                        var nested = group.AddGroup(property.DisplayName);
                        AddFields(nested, value, fieldName + ".", depth + 1);
                    }
                    continue;
                }
                var args = new FieldRetrievingEventArgs(fieldName, property.PropertyType, DefaultEditorType(type));
                FieldRetrieving?.Invoke(this, args);
                if (!args.Visible)
                    continue;
                var editor = (BaseEdit)Activator.CreateInstance(args.EditorType ?? typeof(TextEdit));
                editor.Name = fieldName;
                if (type.IsEnum && editor is ComboBoxEdit combo)
                    combo.Properties.Items.AddRange(Enum.GetValues(type).Cast<object>().ToArray());
                var boundOwner = owner;
                var boundProperty = property;
                editor.EditValue = property.GetValue(owner);
                editor.Properties.ReadOnly = property.IsReadOnly;
                editor.EditValueChanged += (sender, e) =>
                {
                    if (boundProperty.IsReadOnly)
                        return;
                    try
                    {
                        var value = editor.EditValue;
                        var target = Nullable.GetUnderlyingType(boundProperty.PropertyType) ?? boundProperty.PropertyType;
                        if (value != null && !target.IsInstanceOfType(value))
                            value = target.IsEnum ? Enum.Parse(target, value.ToString()) : Convert.ChangeType(value, target);
                        boundProperty.SetValue(boundOwner, value);
                    }
                    catch (Exception)
                    {
                        // A value the field cannot take stays in the editor until it is corrected.
                    }
                };
                var layoutItem = group.AddItem(property.DisplayName, editor);
                controlsByField[fieldName] = editor;
                FieldRetrieved?.Invoke(this, new FieldRetrievedEventArgs(fieldName, editor, layoutItem));
            }
        }

        private static bool IsNested(Type type) => !type.IsPrimitive && !type.IsEnum && type != typeof(string) && type != typeof(decimal) && type != typeof(DateTime) && type != typeof(TimeSpan) && type.IsClass && !typeof(System.Collections.IEnumerable).IsAssignableFrom(type) && type != typeof(System.Drawing.Color);

        private static Type DefaultEditorType(Type type)
        {
            if (type == typeof(bool))
                return typeof(CheckEdit);
            if (type == typeof(DateTime))
                return typeof(DateEdit);
            if (type.IsEnum)
                return typeof(ComboBoxEdit);
            if (type == typeof(int) || type == typeof(double) || type == typeof(decimal) || type == typeof(float) || type == typeof(long))
                return typeof(SpinEdit);
            if (type == typeof(System.Drawing.Color))
                return typeof(ColorEdit);
            return typeof(TextEdit);
        }
    }
}
