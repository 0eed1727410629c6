/*
 * Defines a date-time property and keeps its text forms steady across cultures. Parsed keys and
 * saved default values use the invariant culture, while display text and loaded defaults use the
 * current culture. The save and load transforms undo each other for strings whose meaning changes
 * between the two cultures. It also carries an import format, written to and read from the XML
 * attribute ImportDateTimeFormat and editable in the property grid, plus a show-time flag that
 * picks full or date-only text.
 */
using System;
using System.Globalization;
using System.Xml;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using ValueProviders;
using App.Expressions2;
using App.Facility;
using Parsing;
using AddInContexts;
using PropertyGrid;
using AutoCompleteProviders;
using App.Model;
using App.Properties;

namespace App.Storage
{
    [PropertyDefinitionName("DateTimeProperty")]
    class DateTimePropertyDefinition : NumericPropertyDefinition, IDateTimePropertyDefinition, GalteZa.IDateTimeTableColumn
    {
        /// <summary>
        /// Built once from the current culture when the type is first used, so its text depends on
        /// the process culture at that moment.
        /// </summary>
        public static readonly string DefaultDateValue = new DateTime(2008, 1, 1).ToShortDateString();

        /// <summary>
        /// Holds DateTime.MinValue until SetDateTimeValue is called; IsInfinityInList returns it
        /// unchanged.
        /// </summary>
        private DateTime dateTimeValue;
        private string importDateTimeFormat = null;
        private bool showTime = true;

        public DateTimePropertyDefinition(string stringName) : base(stringName, NumericDataType.None)
        {
            duQ = DefaultDateValue;
            duY = Dorvetec.DataFormat.DateTime;
            dateTimeValue = DateTime.MinValue;
            this.SetUnitType(NumericPropertyUnitType.Time);
        }

        public System.DateTime IsInfinityInList()
        {
            return dateTimeValue;
        }

        public void SetDateTimeValue(System.DateTime value)
        {
            dateTimeValue = value;
        }

        public string ImportDateTimeFormat
        {
            get { return importDateTimeFormat; }
            set { importDateTimeFormat = value; }
        }

        public bool GetShowTime()
        {
            return showTime;
        }

        public void SetShowTime(bool conversionActive)
        {
            showTime = conversionActive;
        }

        public override PropertyInstance CreateInstance(TableRow modelEntity)
        {
            return new ITimeProperty(this, modelEntity);
        }

        public override GridItemList GetGridPropertyItemList(GridItemList parentCategory, PropertyGridContext node)
        {
            GridItemList gridPropertyItemList = ((PropertyDefinition)this).a(parentCategory, node);
            PropertyGridItem sampleCategory = parentCategory.AddCategory(ResourceStrings.cP());
            // The item reads and writes ImportDateTimeFormat through the two lambdas, so an edit
            // in the grid lands on the property at once; it is placed in the category added just
            // above.
            gridPropertyItemList.Add(new PropertyGridItem(ResourceStrings.GL(), sampleCategory, ImportDateTimeFormat, string.Empty, PropertyGridFeel.none, ResourceStrings.Gk(), new GridPropertyBase<string>(() => ImportDateTimeFormat, value => ImportDateTimeFormat = value)));
            return gridPropertyItemList;
        }

        public override bool FormatDisplayNameWithUnits
        {
            get { return false; }
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.Gl();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.GM();
        }

        public override Type NativeObjectType
        {
            get { return typeof(DateTime?); }
        }

        public override bool CanBeReferencedAsSwitchProperty
        {
            get { return false; }
        }

        internal string FormatDateTime(DateTime currentValue)
        {
            // Invariant output gives keys that match on every machine: with time on, the general
            // pattern MM/dd/yyyy HH:mm:ss, and with it off, the short MM/dd/yyyy.
            if (GetShowTime())
                return currentValue.ToString(CultureInfo.InvariantCulture);

            return currentValue.ToString("d", CultureInfo.InvariantCulture);
        }

        internal string FormatDateTimeDisplay(DateTime dateValue)
        {
            // Unlike FormatDateTime this uses the current culture, so it is for showing to the
            // user and not for keys or storage.
            if (GetShowTime())
                return dateValue.ToString();

            return dateValue.ToString("d");
        }

        internal override string ToKeyValue(string value)
        {
            DateTime dateValue;
            // The null check keeps null away from TryParseDate. A parsed value is rewritten in
            // invariant form, so two spellings of the same moment give one key. Text that does not
            // parse falls through to the base class.
            if (value != null && ITimeProperty.TryParseDate(value, out dateValue))
                return this.FormatDateTime(dateValue);

            // Let the base class handle the default case
            return base.ToKeyValue(value);
        }

        public override string TransformDefaultValueForSave(string defaultValue)
        {
            // if default value appears to be a date time value, save it in invariant culture
            DateTime dateValue;
            if (DateTime.TryParse(defaultValue, out dateValue))
            {
                // if the default value doesn't parse in the invariant culture as this same date time value, write it in the invariant culture
                DateTime invariantDateValue;
                // Rewrites only when the string means something else, or nothing, in the invariant
                // culture. A day-first local string with day and month both at most 12 parses
                // invariantly as month-first and so differs. One with a day above 12 fails to
                // parse invariantly. Text that reads the same in both cultures is kept as typed.
                if (!DateTime.TryParse(defaultValue, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out invariantDateValue) || dateValue != invariantDateValue)
                {
                    return dateValue.ToString(CultureInfo.InvariantCulture);
                }
            }

            return defaultValue;
        }

        public override string TransformLoadedDefaultValue(string defaultValue, LoadContext readContext)
        {
            DateTime dateValue;
            // only older versions would ever have tried to store these in the ML's culture, as they were unable to parse it any other way
            const int stringsConvertedToInvariantVersion = 230;
            // Text that doesn't parse invariantly, or comes from a context whose L() is below the
            // threshold, goes straight to the base transform.
            if (readContext.L() >= stringsConvertedToInvariantVersion && DateTime.TryParse(defaultValue, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out dateValue))
            {
                // if default value appears to be a date time value parsed as an invariant culture date time, check to see if we should load it as such
                DateTime otherDateValue;
                // Converts to current-culture text only when the local reading fails or differs,
                // the reverse of TransformDefaultValueForSave; a string both cultures read the
                // same way is left as stored.
                if (!DateTime.TryParse(defaultValue, out otherDateValue) || otherDateValue != dateValue)
                {
                    return dateValue.ToString();
                }
            }

            return base.TransformLoadedDefaultValue(defaultValue, readContext);
        }

        protected override void WriteXmlAttributes(XmlWriter w, XmlWriteContext version, PropertyDefinitionSet filter)
        {
            base.WriteXmlAttributes(w, version, filter);
            // Written after the base attributes under the same name that ReadXmlAttributes looks
            // for; renaming only one side drops the format on reload.
            XmlHelper.B(w, "ImportDateTimeFormat", ImportDateTimeFormat);
        }

        protected override void ReadXmlAttributes(XmlReader reader, LoadContext version, PropertyDefinitionSet filter)
        {
            base.ReadXmlAttributes(reader, version, filter);
            XmlHelper.A(reader, "ImportDateTimeFormat", this.SetImportFormat);
        }

        private void SetImportFormat(string value)
        {
            ImportDateTimeFormat = value;
        }
    }
}
