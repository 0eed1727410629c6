namespace App.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using AddInContexts;
    using Parsing;

    /// <summary>
    /// The value of one property in one row (an object's property group, a table row): the text the
    /// user entered (HXJ), starting from the definition's default. Kinds of property derive from it
    /// to parse, compile and evaluate that text; the base keeps and saves the text.
    /// </summary>
    internal partial class PropertyInstance
    {
        private readonly PropertyDefinition definition;
        private readonly TableRow row;

        /// <summary>The value as entered (an expression, a number, a name).</summary>
        public string HXJ;

        /// <summary>The value as entered, as token expansion reads it by property name.</summary>
        public string HXj => HXJ;

        /// <summary>The value as entered, read where the value is a choice's name (a capacity type).</summary>
        public string Category => HXJ;

        public PropertyInstance(PropertyDefinition definition, TableRow row)
        {
            this.definition = definition ?? throw new ArgumentNullException(nameof(definition));
            this.row = row;
            HXJ = definition.GetDefaultString(row?.dvo);
        }

        /// <summary>Where an initial value comes from when initial values are gathered or applied.</summary>
        public enum InitialValueSource
        {
            Default,
            DefaultProperty,
            ExportAll,
            fbK,
            fbj,
        }

        /// <summary>How a value is compiled.</summary>
        [Flags]
        public enum PropertyFlags
        {
            Default = 0,
            Compile = 1,
            Boolean = 2,
            IncludeAll = 4,
            fbF = 8,
            AllowReference = fbF,
        }

        /// <summary>Writes and reads the child elements that a kind of property saves inside its element.</summary>
        public interface XmlBodyHandler
        {
            void WriteBodyToXML(XmlWriter writer, XmlWriteContext context);

            bool ReadBodyFromXML(XmlReader reader, LoadContext loader);
        }

        /// <summary>The source of a value change, passed along with the new value to the kinds of property that set it.</summary>
        public sealed class ChangeArgs
        {
            private static readonly ChangeArgs unspecified = new ChangeArgs();

            private ChangeArgs()
            {
            }

            /// <summary>Where the new value comes from.</summary>
            public ChangeSource fbC;

            /// <summary>For a value copied from another property (fbB): the definition of the property it came from.</summary>
            public PropertyDefinition fbc;

            /// <summary>A change with no particular source.</summary>
            public static ChangeArgs A() => unspecified;
        }

        /// <summary>The sources of a value change that ChangeArgs tells apart.</summary>
        public enum ChangeSource
        {
            Unspecified,
            /// <summary>The text is copied from another property's value and is in that property's terms.</summary>
            fbB,
        }

        public static class joy
        {
            public static ChangeArgs a() => ChangeArgs.A();
        }

        public string Name => definition.Name;

        public string DisplayName => definition.GetDisplayName(row?.dvo);

        public string GetDisplayName() => DisplayName;

        public PropertyDefinition GetDefinition() => definition;

        public PropertyDefinition Bv() => definition;

        /// <summary>Whether the property may name objects of other definitions: its definition has a model context to look them up in.</summary>
        public bool SupportsDynamicObjectPropertyReferences => definition.DynamicRoot != null;

        public PropertyDefinition Prop() => definition;

        public TableRow GetRow() => row;

        public TableRow BW() => row;

        /// <summary>Whether a property definition is of the given kind.</summary>
        public static bool IsOfType<T>(PropertyDefinition definition) => definition is T;

        public string GetName() => Name;

        /// <summary>The error shown for this value in the property grid; null when it has none.</summary>
        public string HXi;

        public string ErrorText => HXi;

        /// <summary>Marks the value with an error message for the property grid.</summary>
        public void H(string errorText)
        {
            HXi = errorText;
        }

        public void I(string errorText) => H(errorText);

        protected void ClearStatus() => H(null);

        // What each kind's CompileValue does first: clears what the last compile left (its error),
        // under the names the kinds call it by.
        protected void bc() => ClearStatus();

        protected void Invalidate() => bc();

        protected void ResetCompileState() => bc();

        /// <summary>The value's text; setting it tells the row.</summary>
        public virtual string StringValue
        {
            get => HXJ;
            set => SetStringValue(value, null, ChangeArgs.A());
        }

        /// <summary>Sets the value's text, compiles it (its message, if any, is the value's error) and tells the row; returns the text it replaced (for undo).</summary>
        public virtual object SetStringValue(string value, object instance, ChangeArgs changeSource)
        {
            string previous = HXJ;
            string text = value ?? string.Empty;
            if (string.Equals(text, HXJ, StringComparison.Ordinal))
                return previous;
            HXJ = text;
            Recompile(previous);
            row?.RaisePropertyChanged(this, true, instance, TableRow.ChangeKind.Value, true);
            return previous;
        }

        /// <summary>
        /// Compiles the new text and lets the object owning the row check it against the text it
        /// replaced (a table refuses a key value another row holds); what is left is the value's
        /// error.
        /// </summary>
        protected void Recompile(string previousText)
        {
            string error = CompileValue();
            (row?.Owner as ObjectInstance)?.PostCompileCheck(this, previousText, ref error);
            H(error);
        }

        /// <summary>Tells the row that the value changed though its text stayed (what it stands for changed).</summary>
        protected void NotifyChanged(object instance, ChangeArgs changeSource)
        {
            row?.RaisePropertyChanged(this, false, instance, TableRow.ChangeKind.Value, true);
        }

        /// <summary>The value's text as saved (independent of the user's culture); the base saves the text as entered.</summary>
        public virtual string GetCultureInvariantStringValue()
        {
            return HXJ;
        }

        public virtual void SetCultureInvariantStringValue(string value, ChangeArgs changeSource)
        {
            SetStringValue(value, null, changeSource);
        }

        /// <summary>The value's text as entered (the expression of an expression property).</summary>
        public string ExpressionText => HXJ;

        /// <summary>The value's text as run-time error messages name it (as an expression property names its expression).</summary>
        public string bD() => ExpressionText;

        /// <summary>The stored text itself (a load sets it as read, with no change told).</summary>
        public string RawValue
        {
            get => HXJ;
            set => HXJ = value;
        }

        /// <summary>The value's text as entered, which the kinds of property compile.</summary>
        public string HXF => HXJ;

        /// <summary>The text a compile reads (as HXF) and keeps in its normalized form.</summary>
        protected string CompiledString
        {
            get => RawValue;
            set => RawValue = value;
        }

        /// <summary>
        /// Whether the value is blank: the given text, or the value's own text when none is given
        /// (a compile then has no value to check; only a required value is an error).
        /// </summary>
        protected bool n(string text) => string.IsNullOrWhiteSpace(text ?? HXJ);

        protected bool IsEmptyValue(string text) => n(text);

        protected bool IsEmpty(string text) => n(text);

        /// <summary>A name as compiled and compared: without the blanks around it.</summary>
        protected string o(string text) => text?.Trim();

        protected string NormalizeExpression(string text) => o(text);

        public string Text => StringValue;

        /// <summary>The definition's default as this property holds it, under the given definitions.</summary>
        public virtual string b(PropertyDefinitionSet definitions)
        {
            return definition.GetDefaultString(definitions);
        }

        public string GetDefaultValue(PropertyDefinitionSet definitions) => b(definitions);

        public string GetDisplayValue(PropertyDefinitionSet definitions) => b(definitions);

        /// <summary>A saved (culture-invariant) value as this property holds it; the base holds the text as saved.</summary>
        public virtual string K(string invariantValue)
        {
            return invariantValue;
        }

        public string Value
        {
            get => StringValue;
            set => StringValue = value;
        }

        /// <summary>The value's text; the same as StringValue.</summary>
        public string ValueString
        {
            get => StringValue;
            set => StringValue = value;
        }

        public string DisplayValue
        {
            get => StringValue;
            set => StringValue = value;
        }

        /// <summary>The text as entered; setting it sets the value's text.</summary>
        public string Expression
        {
            get => ExpressionText;
            set => StringValue = value;
        }

        public virtual string ValueText => HXJ;

        public virtual string TooltipText => definition.GetDescription(row?.dvo, true);

        /// <summary>True while the value is still the definition's default.</summary>
        public bool HasDefaultValue => definition.IsDefaultValue(HXJ);

        public virtual object GetNativeObject()
        {
            return HXJ;
        }

        /// <summary>The value as an object (the object a reference names).</summary>
        public object HXK => GetNativeObject();

        /// <summary>
        /// Sets the value from an object (its invariant text). Returns false when the value is not
        /// taken; the base takes every value, kinds of property refuse what they cannot parse.
        /// </summary>
        public virtual bool SetNativeObject(object value)
        {
            SetCultureInvariantStringValue(value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture), ChangeArgs.A());
            return true;
        }

        /// <summary>Checks the value; null when it is good, else the message to show.</summary>
        public virtual string CompileValue()
        {
            if (definition.RequiredValue && string.IsNullOrWhiteSpace(HXJ))
                return string.Format(CultureInfo.CurrentCulture, "A value is required for the property '{0}'.", definition.GetDisplayName(row?.dvo));
            return null;
        }

        /// <summary>Only values that differ from the default are saved.</summary>
        public virtual bool ShouldWriteOutToXMLUnder(PropertyDefinitionSet definitions, XmlWriteContext context)
        {
            return !HasDefaultValue;
        }

        /// <summary>
        /// Writes this property as a Property element of its row's Properties element and adds its
        /// name to the names that element holds so far.
        /// </summary>
        public virtual void WriteToXml(XmlWriter writer, XmlWriteContext context, HashSet<string> writtenNames)
        {
            writer.WriteStartElement("Property");
            writer.WriteAttributeString("Name", definition.Name);
            writer.WriteAttributeString("Value", GetCultureInvariantStringValue() ?? string.Empty);
            WriteAttributesToXML(writer);
            CreateXMLBodyHandler(null)?.WriteBodyToXML(writer, context);
            writer.WriteEndElement();
            writtenNames?.Add(definition.Name);
        }

        /// <summary>Reads this property from its Property element (the reader is on it) and moves past it.</summary>
        public virtual void ReadFromXml(XmlReader reader, LoadContext context)
        {
            SetCultureInvariantStringValue(reader.GetAttribute("Value") ?? definition.DefaultString, ChangeArgs.A());
            ReadAttributesFromXML(reader);
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            XmlBodyHandler body = CreateXMLBodyHandler(context);
            int depth = reader.Depth;
            reader.Read();
            while (!reader.EOF && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element && body != null && body.ReadBodyFromXML(reader, context))
                    continue;
                if (reader.NodeType == XmlNodeType.Element)
                    reader.Skip();
                else
                    reader.Read();
            }
            if (reader.NodeType == XmlNodeType.EndElement)
                reader.Read();
        }

        protected virtual void WriteAttributesToXML(XmlWriter writer)
        {
        }

        protected virtual void ReadAttributesFromXML(XmlReader reader)
        {
        }

        /// <summary>The handler of the child elements this kind of property saves; none for plain values.</summary>
        protected virtual XmlBodyHandler CreateXMLBodyHandler(LoadContext loader)
        {
            return null;
        }

        internal virtual void CopyFrom(PropertyInstance other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            HXJ = other.HXJ;
        }

        /// <summary>Whether a change of the definition's default may change this value's meaning (a kind that reads the default); the base keeps its text.</summary>
        public virtual bool CanChangeValueDueToDefaultChange => false;

        /// <summary>True when the value's text is the given default's text, so the value follows a change of that default.</summary>
        public virtual bool HasEquivalentStringValueToDefaultString(string defaultValueString)
        {
            return string.Equals(HXJ ?? string.Empty, defaultValueString ?? string.Empty, StringComparison.Ordinal);
        }

        /// <summary>
        /// Takes a table import's text as the value, without telling the row (an import sets many
        /// values at once). Kinds of property with an import format parse it unless forceImport is set.
        /// </summary>
        public virtual void SetImportValue(string importValue, bool forceImport = false)
        {
            string previous = HXJ;
            HXJ = importValue ?? string.Empty;
            Recompile(previous);
        }

        /// <summary>A cell's value as a table's text import gives it (see SetImportValue).</summary>
        public string NewCellValue
        {
            get => HXJ;
            set => SetImportValue(value);
        }

        /// <summary>
        /// Whether this value can be copied onto the other property: only onto a property of the
        /// same kind (kinds of property add their own conditions).
        /// </summary>
        internal virtual bool IsEquivalentForCopyTo(PropertyInstance other)
        {
            return other != null && other.GetType() == GetType();
        }

        /// <summary>The value as an object (the text for the base).</summary>
        public virtual object GetObjectValue => GetNativeObject();

        /// <summary>Whether the value compiles again when the property is given a new definition.</summary>
        public virtual bool ShouldRecompileWhenGivenNewDefinition => false;

        /// <summary>Called when the property's definition changed kind or settings; a kind of property re-reads what it cached.</summary>
        public virtual void UpdateForNewPropertyDefinition()
        {
        }

        /// <summary>
        /// Told that the definition of this value (a property of the row's group) was renamed; the
        /// value re-reads what it cached of its definition, as after any change of the definition.
        /// </summary>
        public void RefreshProperty(PropertyDefinition definition)
        {
            UpdateForNewPropertyDefinition();
        }

        /// <summary>Whether the value refers to things that change while a model runs; plain text does not.</summary>
        protected virtual bool HasDynamicReferencesCore => false;

        public bool HasDynamicReferences => HasDynamicReferencesCore;

        /// <summary>
        /// Told when the user set another property of the same row; returns what this property saved
        /// to undo its own adjustment, or null when it made none (the base makes none).
        /// </summary>
        internal virtual object NotifySiblingPropertySetToNewValueByUser(PropertyInstance sibling, object newValue)
        {
            return null;
        }

        /// <summary>Called when the row is torn down.</summary>
        public virtual void DestroyInstance()
        {
        }

        public override string ToString() => definition.Name + " = " + HXJ;
    }
}
