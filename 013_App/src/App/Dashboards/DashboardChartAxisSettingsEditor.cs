/*
 * Builds a settings panel for the X and Y axes of a dashboard chart item by having a DevExpress
 * DataLayoutControl generate one editor per property of the item, including nested axis
 * properties. FieldRetrieving picks the editor type while fields are generated. FieldRetrieved
 * then configures the editor each field got: pane and range lookups, date masks, and check boxes
 * that enable or disable related fields. Both handlers read the axis from the first segment of the
 * field name and the property from the last, and use the scales and value lists passed to the
 * constructor. RetrieveFields runs only after both handlers are attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Charts.Native;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraDataLayout;
using Dorvetec.Containers;

namespace App.Dashboards
{
    /// <summary>
    /// User control that hosts the generated layout and keeps the chart item whose properties it
    /// edits.
    /// </summary>
    internal class DashboardChartAxisSettingsEditor : XtraUserControl
    {
        #region Fields
        readonly DashboardChartItem chartItem;

        System.ComponentModel.IContainer components = null;
        #endregion

        /// <summary>
        /// The same instance that is bound to the layout, so edits made in the panel land on this
        /// object.
        /// </summary>
        public DashboardChartItem ChartItem => chartItem;

        public DashboardChartAxisSettingsEditor(DashboardChartItem item, List<string> paneNames, Scale xAxisScale, Scale yAxisScale, List<object> xAxisValues, List<object> yAxisValues)
        {
            InitializeComponent();
            chartItem = item;

            // The layout is created in code rather than in InitializeComponent, so it gets its
            // handlers and binding before any field exists.
            DataLayoutControl settingsLayoutControl = new DataLayoutControl();
            var bindingSource = new System.Windows.Forms.BindingSource();
            bindingSource.DataSource = ChartItem;
            settingsLayoutControl.DataSource = bindingSource;
            // Field names are dotted paths such as "YAxis.PaneName": the first segment names the
            // axis and the last names the property.
            settingsLayoutControl.FieldRetrieving += (s, e) =>
            {
                string fieldsOfAxis = e.FieldName.Split('.').First();
                // Any field whose first segment is not "XAxis" falls back to the Y axis scale,
                // including fields that belong to neither axis.
                Scale scaleTypeAxis = fieldsOfAxis == "XAxis" ? xAxisScale : yAxisScale;

                // On the Y axis the pane is picked from a list, while the X axis pane field is
                // hidden entirely.
                if (e.FieldName.Substring(e.FieldName.LastIndexOf('.') + 1) == "PaneName" && fieldsOfAxis == "YAxis")
                {
                    e.EditorType = typeof(LookUpEdit);
                    e.Handled = true;
                }
                else if (e.FieldName.Substring(e.FieldName.LastIndexOf('.') + 1) == "PaneName" && fieldsOfAxis == "XAxis")
                {
                    e.Visible = false;
                    e.Handled = true;
                }

                // This test is a substring match on the whole path, so "XAxis.MinVisualRange"
                // qualifies. For a scale that is neither qualitative nor chronological, both
                // branches are skipped and the default editor stays.
                if (new[] { "MinWholeRange", "MaxWholeRange", "MinVisualRange", "MaxVisualRange" }.Any(s => e.FieldName.Contains(s)))
                {
                    // Qualitative axes have discrete category values, so the bounds are chosen
                    // from a list; chronological axes get a date editor.
                    if (scaleTypeAxis == DevExpress.Charts.Native.Scale.Qualitative)
                    {
                        e.EditorType = typeof(LookUpEdit);
                        e.Handled = true;
                    }
                    else if (scaleTypeAxis == DevExpress.Charts.Native.Scale.Chronological)
                    {
                        e.EditorType = typeof(DateEdit);
                        e.Handled = true;
                    }
                }
            };
            settingsLayoutControl.FieldRetrieved += (s, e) =>
            {
                string fieldsOfAxis = e.FieldName.Split('.').First();
                Scale scaleTypeAxis = fieldsOfAxis == "XAxis" ? xAxisScale : yAxisScale;
                string nameControl = e.FieldName.Substring(e.FieldName.LastIndexOf('.') + 1);

                // The lookup lists paneNames, blocks typing and rejects an empty value, so the
                // user can only pick an existing pane.
                if (nameControl == "PaneName" && fieldsOfAxis == "YAxis")
                {
                    if (e.RepositoryItem is RepositoryItemLookUpEdit editor)
                    {
                        editor.TextEditStyle = TextEditStyles.DisableTextEditor;
                        editor.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
                        editor.DataSource = paneNames;
                    }
                }

                if (nameControl == "WholeRangeAuto")
                {
                    // The handler is attached to the repository item, so it runs for the check box
                    // created from it, and it updates the fields only when the box is toggled. It
                    // relies on a control existing for each field name it builds.
                    if (e.RepositoryItem is RepositoryItemCheckEdit editor)
                    {
                        editor.ValueChecked = true;
                        editor.CheckedChanged += new EventHandler((s, e) =>
                        {
                            if (s is CheckEdit checkEdit)
                            {
                                // The interpolated name rebuilds a full path such as
                                // "XAxis.MinWholeRange". While automatic range is on, the manual
                                // bounds are disabled.
                                settingsLayoutControl.GetControlByFieldName($"{fieldsOfAxis}.{"MinWholeRange"}").Enabled = !checkEdit.Checked;
                                settingsLayoutControl.GetControlByFieldName($"{fieldsOfAxis}.{"MaxWholeRange"}").Enabled = !checkEdit.Checked;
                            }
                        });
                    }
                }
                if (nameControl == "VisualRangeAuto")
                {
                    if (e.RepositoryItem is RepositoryItemCheckEdit editor)
                    {
                        editor.ValueChecked = true;
                        editor.CheckedChanged += new EventHandler((s, e) =>
                        {
                            if (s is CheckEdit checkEdit)
                            {
                                settingsLayoutControl.GetControlByFieldName($"{fieldsOfAxis}.{"MinVisualRange"}").Enabled = !checkEdit.Checked;
                                settingsLayoutControl.GetControlByFieldName($"{fieldsOfAxis}.{"MaxVisualRange"}").Enabled = !checkEdit.Checked;
                            }
                        });

                    }
                }

                // Here the property is matched exactly against the last path segment, whereas
                // FieldRetrieving matched a substring.
                if (nameControl == "MinWholeRange" || nameControl == "MaxWholeRange" || nameControl == "MinVisualRange" || nameControl == "MaxVisualRange")
                {
                    if (scaleTypeAxis == DevExpress.Charts.Native.Scale.Qualitative)
                    {
                        // The type check skips configuration when FieldRetrieving did not actually
                        // supply a lookup for this field.
                        if (e.RepositoryItem is RepositoryItemLookUpEdit editor)
                        {
                            editor.TextEditStyle = TextEditStyles.DisableTextEditor;
                            editor.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
                            // Bounds on a qualitative axis can only be values that already exist
                            // on that axis.
                            editor.DataSource = fieldsOfAxis == "XAxis" ? xAxisValues : yAxisValues;
                        }
                    }

                    else if (scaleTypeAxis == DevExpress.Charts.Native.Scale.Chronological)
                    {
                        if (e.RepositoryItem is RepositoryItemDateEdit editor)
                        {
                            editor.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
                            editor.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.DateTime;
                            editor.CalendarTimeProperties.EditMask = "HH:mm:ss tt";
                            // The same mask is used for input and display, so a bound always shows
                            // as month-day-year with a 12-hour time and AM/PM marker.
                            editor.Mask.EditMask = "MM-dd-yyyy HH:mm:ss tt";
                            editor.Mask.UseMaskAsDisplayFormat = true;
                        }
                    }
                }
                // Unlike the range check boxes, tick check boxes enable their dependent fields
                // when checked rather than disable them.
                if (nameControl == "MinorTicks")
                {
                    if (e.RepositoryItem is RepositoryItemCheckEdit editor)
                    {
                        editor.ValueChecked = true;
                        editor.CheckedChanged += new EventHandler((s, e) =>
                        {
                            if (s is CheckEdit checkEdit)
                            {
                                settingsLayoutControl.GetControlByFieldName($"{fieldsOfAxis}.{"MinorLength"}").Enabled = checkEdit.Checked;
                                settingsLayoutControl.GetControlByFieldName($"{fieldsOfAxis}.{"MinorThickness"}").Enabled = checkEdit.Checked;
                                // The field name is used exactly as the property path the layout
                                // generates.
                                settingsLayoutControl.GetControlByFieldName($"{fieldsOfAxis}.{"Minorcount"}").Enabled = checkEdit.Checked;
                            }
                        });
                    }
                }
                if (nameControl == "MajorTicks")
                {
                    if (e.RepositoryItem is RepositoryItemCheckEdit editor)
                    {
                        editor.ValueChecked = true;
                        editor.CheckedChanged += new EventHandler((s, e) =>
                        {
                            if (s is CheckEdit checkEdit)
                            {
                                settingsLayoutControl.GetControlByFieldName($"{fieldsOfAxis}.{"MajorLength"}").Enabled = checkEdit.Checked;
                                settingsLayoutControl.GetControlByFieldName($"{fieldsOfAxis}.{"MajorThickness"}").Enabled = checkEdit.Checked;
                            }
                        });
                    }
                }
            };
            // Nested groups are needed so the axis sub-objects produce the dotted field names that
            // the handlers parse.
            settingsLayoutControl.AllowGeneratingCollectionProperties = DevExpress.Utils.DefaultBoolean.True;
            settingsLayoutControl.AllowGeneratingNestedGroups = DevExpress.Utils.DefaultBoolean.True;
            // Generates all fields now, raising FieldRetrieving and then FieldRetrieved for each
            // one.
            settingsLayoutControl.RetrieveFields();
            settingsLayoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
            Controls.Add(settingsLayoutControl);
        }

        #region IDispose
        protected override void Dispose(bool disposing)
        {
            // Only designer-owned components are disposed here; the layout control is disposed
            // through the Controls collection by the base class.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DashboardChartAxisSettingsEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DashboardChartAxisSettingsEditor";
            this.Size = new System.Drawing.Size(573, 464);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
