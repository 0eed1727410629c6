/*
 * Shows a dialog where the user ticks which experiment controls to combine into generated
 * scenarios, with a live summary of how many scenarios that selection would produce. The grid is
 * bound straight to the caller's BindingList, so ticking Include writes into those models. Every
 * change path (the check editor, a cell change in any registered grid view, and the name option)
 * leads to UpdateSummary. UpdateSummary recomputes the count text, the OK button state and the
 * sample name from the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using App.ViewStates;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace App.Editors;

internal class ScenarioGeneratorForm : XtraForm
{
    /// <summary>
    /// Counts above this limit are still allowed; UpdateSummary only shows them in bold.
    /// </summary>
    private const int MaximumNumberOfScenariosForExecution = 2000;

    private BindingList<ExperimentControlModel> experimentControls;

    private IContainer components;

    private SimpleButton okButton;

    private GridControl gridControl;

    private GridView gridView;

    private BindingSource bindingSource;

    private GridColumn colName;

    private GridColumn colInclude;

    private GridColumn colSummary;

    private RepositoryItemCheckEdit includeCheckEdit;

    private LabelControl numberOfScenariosLabel;

    private CheckEdit generateScenarioNamesCheckEdit;

    private PanelControl optionsPanelControl;

    private LabelControl sampleScenarioNameLabel;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool GenerateScenarioNames
    {
        get
        {
            return generateScenarioNamesCheckEdit.Checked;
        }
        set
        {
            generateScenarioNamesCheckEdit.Checked = value;
        }
    }

    public ScenarioGeneratorForm(BindingList<ExperimentControlModel> controls)
    {
        InitializeComponent();
        experimentControls = controls;
        // Replaces the designer's BindingSource with the caller's list, so edits land on the same
        // model objects the caller holds.
        gridControl.DataSource = controls;
        // Fills the labels and OK state for the initial Include values before the form is shown.
        UpdateSummary();
    }

    private void IncludeCheckEdit_EditValueChanged(object sender, EventArgs e)
    {
        // Commits the check box value to the bound row first; otherwise UpdateSummary would still
        // read the old Include value.
        gridView.PostEditor();
        UpdateSummary();
    }

    private void GenerateScenarioNamesCheckEdit_CheckedChanged(object sender, EventArgs e)
    {
        UpdateSummary();
    }

    private void UpdateSummary()
    {
        // Product of the level counts of the included controls, e.g. levels 3, 4 and 2 give 24,
        // shown with the factors as "3*4*2".
        ulong num = 1uL;
        List<int> list = new List<int>();
        List<string> list2 = new List<string>();
        foreach (ExperimentControlModel item in experimentControls)
        {
            if (item.Include)
            {
                num *= (ulong)item.Levels;
                list.Add(item.Levels);
                list2.Add(item.ExampleValue);
            }
        }
        string text = string.Empty;
        if (list.Count > 0)
        {
            text = string.Format(MessageTexts.ScenarioGeneratorForm_NumberOfScenariosMessage, num, string.Join("*", list));
            if (num > MaximumNumberOfScenariosForExecution)
            {
                // The label has AllowHtmlString set, so this tag renders the count in bold as a
                // warning.
                text = "<b>" + text + "</b>";
            }
        }
        numberOfScenariosLabel.Text = text;
        // With nothing included there is no scenario to generate, so OK stays disabled and the
        // count label is blank.
        okButton.Enabled = list.Count > 0;
        sampleScenarioNameLabel.Visible = generateScenarioNamesCheckEdit.Checked && list.Count > 0;
        // The sample name joins one example value per included control with underscores, in list
        // order.
        sampleScenarioNameLabel.Text = (generateScenarioNamesCheckEdit.Checked ? string.Format(MessageTexts.ScenarioGeneratorForm_ExampleScenarioNameMessage, string.Join("_", list2)) : string.Empty);
    }

    private void GridControl_ViewRegistered(object sender, ViewOperationEventArgs e)
    {
        if (e.View is GridView view)
        {
            // Hooks every grid view the control registers, not just the main view, so edits in any
            // of them refresh the summary.
            view.CellValueChanged += GridView_CellValueChanged;
        }
    }

    private void GridControl_ViewRemoved(object sender, ViewOperationEventArgs e)
    {
        if (e.View is GridView view)
        {
            view.CellValueChanged -= GridView_CellValueChanged;
        }
    }

    private void GridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
    {
        UpdateSummary();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScenarioGeneratorForm));
        okButton = new DevExpress.XtraEditors.SimpleButton();
        gridControl = new DevExpress.XtraGrid.GridControl();
        bindingSource = new System.Windows.Forms.BindingSource(components);
        gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
        colName = new DevExpress.XtraGrid.Columns.GridColumn();
        colInclude = new DevExpress.XtraGrid.Columns.GridColumn();
        includeCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
        colSummary = new DevExpress.XtraGrid.Columns.GridColumn();
        numberOfScenariosLabel = new DevExpress.XtraEditors.LabelControl();
        generateScenarioNamesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
        optionsPanelControl = new DevExpress.XtraEditors.PanelControl();
        sampleScenarioNameLabel = new DevExpress.XtraEditors.LabelControl();
        ((System.ComponentModel.ISupportInitialize)gridControl).BeginInit();
        ((System.ComponentModel.ISupportInitialize)bindingSource).BeginInit();
        ((System.ComponentModel.ISupportInitialize)gridView).BeginInit();
        ((System.ComponentModel.ISupportInitialize)includeCheckEdit).BeginInit();
        ((System.ComponentModel.ISupportInitialize)generateScenarioNamesCheckEdit.Properties).BeginInit();
        ((System.ComponentModel.ISupportInitialize)optionsPanelControl).BeginInit();
        optionsPanelControl.SuspendLayout();
        SuspendLayout();
        resources.ApplyResources(okButton, "okButton");
        okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        okButton.Name = "okButton";
        resources.ApplyResources(gridControl, "gridControl1");
        gridControl.DataSource = bindingSource;
        gridControl.MainView = gridView;
        gridControl.Name = "gridControl1";
        gridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[1] { includeCheckEdit });
        gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[1] { gridView });
        gridControl.ViewRegistered += GridControl_ViewRegistered;
        gridControl.ViewRemoved += GridControl_ViewRemoved;
        bindingSource.DataSource = typeof(ExperimentControlModel);
        gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[3] { colName, colInclude, colSummary });
        gridView.GridControl = gridControl;
        gridView.Name = "gridView1";
        gridView.OptionsDetail.ShowDetailTabs = false;
        gridView.OptionsDetail.SmartDetailExpandButtonMode = DevExpress.XtraGrid.Views.Grid.DetailExpandButtonMode.CheckAllDetails;
        gridView.OptionsView.ShowGroupPanel = false;
        colName.FieldName = "Name";
        colName.Name = "colName";
        colName.OptionsColumn.AllowFocus = false;
        colName.OptionsColumn.ReadOnly = true;
        resources.ApplyResources(colName, "colName");
        colInclude.ColumnEdit = includeCheckEdit;
        colInclude.FieldName = "Include";
        colInclude.Name = "colInclude";
        resources.ApplyResources(colInclude, "colInclude");
        includeCheckEdit.CheckBoxOptions.Style = DevExpress.XtraEditors.Controls.CheckBoxStyle.SvgCheckBox2;
        includeCheckEdit.CheckBoxOptions.SvgColorChecked = System.Drawing.Color.LimeGreen;
        includeCheckEdit.CheckBoxOptions.SvgColorUnchecked = System.Drawing.Color.DarkGray;
        includeCheckEdit.Name = "includeCheckEdit";
        includeCheckEdit.EditValueChanged += IncludeCheckEdit_EditValueChanged;
        colSummary.FieldName = "Summary";
        colSummary.Name = "colSummary";
        colSummary.OptionsColumn.ReadOnly = true;
        resources.ApplyResources(colSummary, "colSummary");
        numberOfScenariosLabel.AllowHtmlString = true;
        resources.ApplyResources(numberOfScenariosLabel, "numberOfScenariosLabel");
        numberOfScenariosLabel.Name = "numberOfScenariosLabel";
        resources.ApplyResources(generateScenarioNamesCheckEdit, "generateScenarioNamesCheckEdit");
        generateScenarioNamesCheckEdit.Name = "generateScenarioNamesCheckEdit";
        generateScenarioNamesCheckEdit.Properties.AutoWidth = true;
        generateScenarioNamesCheckEdit.Properties.Caption = resources.GetString("generateScenarioNamesCheckEdit.Properties.Caption");
        generateScenarioNamesCheckEdit.CheckedChanged += GenerateScenarioNamesCheckEdit_CheckedChanged;
        resources.ApplyResources(optionsPanelControl, "optionsPanelControl");
        optionsPanelControl.Controls.Add(sampleScenarioNameLabel);
        optionsPanelControl.Controls.Add(numberOfScenariosLabel);
        optionsPanelControl.Controls.Add(generateScenarioNamesCheckEdit);
        optionsPanelControl.Name = "optionsPanelControl";
        resources.ApplyResources(sampleScenarioNameLabel, "sampleScenarioNameLabel");
        sampleScenarioNameLabel.Name = "sampleScenarioNameLabel";
        AcceptButton = okButton;
        resources.ApplyResources(this, "$this");
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        Controls.Add(optionsPanelControl);
        Controls.Add(gridControl);
        Controls.Add(okButton);
        IconOptions.ShowIcon = false;
        Name = "ScenarioGeneratorForm";
        ((System.ComponentModel.ISupportInitialize)gridControl).EndInit();
        ((System.ComponentModel.ISupportInitialize)bindingSource).EndInit();
        ((System.ComponentModel.ISupportInitialize)gridView).EndInit();
        ((System.ComponentModel.ISupportInitialize)includeCheckEdit).EndInit();
        ((System.ComponentModel.ISupportInitialize)generateScenarioNamesCheckEdit.Properties).EndInit();
        ((System.ComponentModel.ISupportInitialize)optionsPanelControl).EndInit();
        optionsPanelControl.ResumeLayout(false);
        optionsPanelControl.PerformLayout();
        ResumeLayout(false);
    }
}
