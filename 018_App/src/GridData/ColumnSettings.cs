/*
 * Settings for one column of a table binding, with an untyped column object as the subject. Add-in
 * settings are looked up through the owning binding, and the column name comes from that binding's
 * data table.
 */
using GalteZa;
using ConfigurationSettings = App.Support.Configuration2;
using GalteZa.Extensions;

namespace GridData
{
    class ColumnSettings : ColumnSettingsBase<object>
    {
        public ColumnSettings(object column, Statistics.TableBinding owner, ConfigurationSettings config, global::App.Model.ObjectInstance settings, bool ignoreConfig = false) : base(column, owner, config, settings, ignoreConfig) {}

        protected override ColumnSettingsCache GetAddInSettingsFor(Statistics.TableBinding owner, object obj)
        {
            return owner.GetAddInSettingsFor(obj);
        }

        /// <summary>
        /// Any null along the chain (binding, data table or the looked-up name) gives an empty
        /// string, so this property never returns null.
        /// </summary>
        public override string ColumnName { get { return this.GetBinding()?.GetDataTable()?.GetColumnName(this.GetSubject()) ?? string.Empty; } }
    }
}
