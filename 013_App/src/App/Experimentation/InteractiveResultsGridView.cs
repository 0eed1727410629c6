/*
 * Results grid view built on ResultsViewBase with the given command manager. It supplies
 * InteractiveResultsStatus as the command for label updates and applies its localized layout
 * resources between the inherited grid's BeginInit and EndInit calls.
 */
#pragma warning disable CA2213
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Dorvetec.Subdermal;
using App.Grid.TimeEditors;
using Commands;

namespace App.Experimentation;

[SuppressMessage("ReSharper", "InconsistentNaming")]
internal class InteractiveResultsGridView : ResultsViewBase
{
    private IContainer? _components;

    public InteractiveResultsGridView(CommandManager owner) : base(owner)
    {
        InitializeComponent();
    }

    protected override DorvetecCommand LabelUpdateCommand => DorvetecCommand.InteractiveResultsStatus;

    protected override void Dispose(bool disposing)
    {
        if (disposing && _components != null)
        {
            _components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(InteractiveResultsGridView));
        ((ISupportInitialize)ResultsGrid).BeginInit();
        SuspendLayout();
        resources.ApplyResources(this, "$this");
        Name = "InteractiveResultsGridView";
        ((ISupportInitialize)ResultsGrid).EndInit();
        ResumeLayout(false);
    }
}
