/*
 * Experiment-results variant of the shared results view, with its pivot fields formatted to four
 * decimals during setup.
 */
using App.Grid.TimeEditors;
using Commands;

namespace App.Experimentation
{
    internal partial class ExperimentResultsGridView : ResultsViewBase
    {
        public ExperimentResultsGridView(CommandManager commandManager) : base(commandManager)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Always returns the experiment-results status command, whatever the view's state.
        /// </summary>
        protected override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand
        {
            get
            {
                return Dorvetec.Subdermal.DorvetecCommand.ExperimentResultsStatus;
            }
        }
    }
}
