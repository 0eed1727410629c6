namespace PropertyGrid
{
    using System;
    using System.Collections.Generic;
    using Dorvetec;

    /// <summary>
    /// One row of the property grid: a property (name, value and default, how it is edited, the
    /// object that gets and sets the value) or a category that groups the rows under it.
    /// </summary>
    internal class PropertyGridItem
    {
        private PropertyGridItem parent;
        private bool expanded = true;
        private bool readOnly;
        private bool generatedChild;
        private bool header;
        private bool dynamic;
        private bool bolded;
        private bool allowReset = true;
        private bool showAsDeprecated;
        private PropertyGridItem linkedItem;
        private bool nested;
        private bool alwaysVisible;
        private bool hideWhenDeprecated;
        private bool editableWhenNotOwned;

        public PropertyGridItem(string name, PropertyGridItem parent, object value, object defaultValue, PropertyGridFeel feel, string description, object gridProperty)
            : this(name, parent, value, defaultValue, feel, null, description, gridProperty)
        {
        }

        public PropertyGridItem(string name, PropertyGridItem parent, object value, object defaultValue, PropertyGridFeel feel, string displayName, string description, object gridProperty)
        {
            Name = name ?? string.Empty;
            this.parent = parent;
            InitialValue = value;
            DefaultValue = defaultValue;
            Feel = feel;
            DisplayName = string.IsNullOrEmpty(displayName) ? Name : displayName;
            Description = description ?? string.Empty;
            GridProperty = gridProperty;
        }

        public PropertyGridItem(string name, string category, object value, object defaultValue, PropertyGridFeel feel, string description, object gridProperty)
            : this(name, category, value, defaultValue, feel, null, description, gridProperty)
        {
        }

        public PropertyGridItem(string name, string category, object value, object defaultValue, PropertyGridFeel feel, string displayName, string description, object gridProperty)
            : this(name, (PropertyGridItem)null, value, defaultValue, feel, displayName, description, gridProperty)
        {
            CategoryName = category;
        }

        /// <summary>A category row (no value): properties are put under it by naming it as their parent.</summary>
        public static PropertyGridItem A(string name, string displayName = null, PropertyGridItem parent = null, string description = null, bool expanded = true)
        {
            var category = new PropertyGridItem(name, parent, null, null, default(PropertyGridFeel), displayName, description, null)
            {
                IsCategory = true,
            };
            category.expanded = expanded;
            return category;
        }

        public static PropertyGridItem CreateCategory(string name, string displayName, PropertyGridItem parent, string description, bool expanded) => A(name, displayName, parent, description, expanded);

        public static PropertyGridItem Create(string name, string displayName, PropertyGridItem parent, string description, bool expanded) => A(name, displayName, parent, description, expanded);

        public static PropertyGridItem Category(string name, string displayName, PropertyGridItem parent, string description, bool expanded) => A(name, displayName, parent, description, expanded);

        public string Name { get; }

        /// <summary>The label the grid shows; the name unless set otherwise.</summary>
        public string DisplayName { get; set; }

        public string HtD
        {
            get => DisplayName;
            set => DisplayName = value;
        }

        public string Description { get; set; }

        public object InitialValue { get; }

        public object DefaultValue { get; }

        public PropertyGridFeel Feel { get; }

        /// <summary>The object the grid gets and sets the value through.</summary>
        public object GridProperty { get; private set; }

        public string PropertyName => Name;

        public string Identifier => Name;

        public string Cmf => Name;

        public object Cmg => InitialValue;

        public object CmH => DefaultValue;

        public string Cmi => Description;

        public bool IsCategory { get; private set; }

        /// <summary>The category named by text when the item was made without a parent item.</summary>
        public string CategoryName { get; }

        public string myCategory => CategoryName;

        public string B() => CategoryName;

        /// <summary>The category this item is under: its parent's name, or the category named at construction.</summary>
        public string GetCategoryName() => parent != null ? parent.Name : CategoryName ?? string.Empty;

        /// <summary>The path of names from the top category down to this item ("General\Size\Width").</summary>
        public string Path => parent == null ? Name : parent.Path + "\\" + Name;

        public string HtE => Path;

        public IGridProperty GetGridProperty() => F();

        /// <summary>The object that gets and sets the row's value, where it is one (a category has none).</summary>
        public IGridProperty F() => GridProperty as IGridProperty;

        /// <summary>Puts another object in the place of the one the row gets and sets its value through (a read-only wrapper of it).</summary>
        public void A(IGridProperty gridProperty) => GridProperty = gridProperty;

        public Type ValueType => F()?.ValueType;

        /// <summary>The error text of the row's value, as its grid property reports it.</summary>
        public string g() => F()?.ErrorText;

        public string GetError() => g();

        /// <summary>The object behind the row (the property value itself where a value gives its own row).</summary>
        public object Source => GridProperty;

        public object GetValueSource() => GridProperty;

        public PropertyGridFeel GetGridFeel() => Feel;

        public PropertyGridFeel a() => Feel;

        public PropertyGridItem GetParent() => parent;

        public PropertyGridItem d() => parent;

        /// <summary>The items above this one, from its parent up to the top category.</summary>
        public IEnumerable<PropertyGridItem> Ancestors
        {
            get
            {
                for (PropertyGridItem ancestor = parent; ancestor != null; ancestor = ancestor.parent)
                    yield return ancestor;
            }
        }

        public void SetParent(PropertyGridItem value)
        {
            for (PropertyGridItem ancestor = value; ancestor != null; ancestor = ancestor.parent)
            {
                if (ReferenceEquals(ancestor, this))
                    throw new ArgumentException("An item cannot be put under itself.", nameof(value));
            }
            parent = value;
        }

        public void SetCategory(PropertyGridItem value) => SetParent(value);

        public void A(PropertyGridItem value) => SetParent(value);

        /// <summary>True for a primary property placed under its category, which heads the rows below it (a sub-property sits directly under another item).</summary>
        public bool IsHeader() => header;

        public void SetHeader(bool value)
        {
            header = value;
        }

        public bool IsExpanded() => expanded;

        public void SetExpanded(bool value)
        {
            expanded = value;
        }

        public void SetExpandedState(bool value) => SetExpanded(value);

        public void A(bool value) => SetExpanded(value);

        /// <summary>Read-only when set on the item or on any category above it.</summary>
        public bool IsReadOnly() => readOnly || (parent != null && parent.IsReadOnly());

        public void SetReadOnly(bool value)
        {
            readOnly = value;
        }

        /// <summary>Read-only as set on the item itself (not through a category above it).</summary>
        public bool IsOwnReadOnly() => readOnly;

        /// <summary>True when the other item stands for the same row (the same path), though it may be another instance.</summary>
        public bool IsSameRow(PropertyGridItem other) => other != null && other.Path == Path;

        /// <summary>Marks a row whose shown value or state is read again through its delegates each time (a button counting rows, the name of an attached instance).</summary>
        public void SetDynamic(bool value)
        {
            dynamic = value;
        }

        public bool IsDynamic() => dynamic;

        public void SetBoldedState(bool value)
        {
            bolded = value;
        }

        /// <summary>Whether the grid offers to reset the value to its default (it does unless told otherwise).</summary>
        public void SetAllowReset(bool value)
        {
            allowReset = value;
        }

        public void SetShowAsDeprecated(bool value)
        {
            showAsDeprecated = value;
        }

        public bool IsDeprecated() => showAsDeprecated;

        /// <summary>The row this one goes with (a units row with its value row).</summary>
        public void SetLinkedItem(PropertyGridItem value)
        {
            linkedItem = value;
        }

        /// <summary>The caption shown for the linked part of the row (the back or text colour of a header).</summary>
        public string LinkedCaption { get; set; }

        /// <summary>True for items the grid made itself under another item (not saved as the user's own).</summary>
        public bool IsGeneratedChild() => generatedChild;

        public void SetGeneratedChild(bool value)
        {
            generatedChild = value;
        }

        public string GetName() => Name;

        /// <summary>True for an item put under the category its category name matches (not under a parent it names itself); the grid may move such an item under the item that provides it.</summary>
        public bool J() => nested;

        public bool InheritsParent() => J();

        public void SetIsNested(bool value)
        {
            nested = value;
        }

        /// <summary>A category shown even when no row under it is visible.</summary>
        public bool IsAlwaysVisible() => alwaysVisible;

        /// <summary>A deprecated row the grid leaves out rather than showing it marked deprecated.</summary>
        public bool HideWhenDeprecated() => hideWhenDeprecated;

        /// <summary>A row that stays editable on an object the user does not own.</summary>
        public bool IsEditableWhenNotOwned() => editableWhenNotOwned;

        /// <summary>The editor the grid edits the row's value with; null for the grid's own editor for the value type.</summary>
        public object Editor { get; set; }

        /// <summary>The kind of property the row shows, as its name tells it.</summary>
        public string Kind => Name;

        public override string ToString() => Path;
    }
}
