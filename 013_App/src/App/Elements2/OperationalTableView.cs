using System;
using System.Collections.Generic;
using App.Commands.Tables;
using App.Tables;
using App.ViewStates;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using StepDefinitions;
using App.Support2;

namespace App.Elements2
{
	/// <summary>
	/// A TableView that is used for managing Operational Tables
	/// </summary>
	class OperationalTableView : TableSelectionControllerBase
	{
		#region Construction
		/// <summary>
		/// Construct an instance of OperationalTableView
		/// </summary>
		/// <param name="projectHandler">The currently active DravoTra</param>
		/// <param name="modelHandler">The modelhandler associated with this model window</param>
		public OperationalTableView(ProjectController projectHandler, ExperimentRunner modelHandler)
			: base(projectHandler, modelHandler)
		{
			// Run messages can arrive before a display is attached; Initialized buffers them and
			// SetTableView replays them once the display exists.
			modelHandler.AddReplacementRequested(new EventHandler<ExperimentRunner.MessageEventArgs>(Initialized));
			modelHandler.AddRefreshed(ResetEvent);
		}
		#endregion

		#region TableSelectionControllerBase Overrides
		/// <summary>
		/// See baseclass doc.
		/// Also passes on the messages that arrived before the TableView was set.
		/// </summary>
		public override void SetTableView(ITableViewHost tableView)
		{
			base.SetTableView(tableView);

			// Replay happens only when the new display accepts messages; otherwise the buffer is
			// kept for a later SetTableView call.
			if (TableView is IMessageSink tableDef)
			{
				// RunEvents may have been called before the TableView was created...
				foreach (string msg in m_savedMessages)
				{
					tableDef.AddMessage(msg);
				}
				// Clearing after replay means a second SetTableView call never repeats the same
				// messages.
				m_savedMessages.Clear();
			}
		}
		/// <summary>
		/// See baseclass doc.
		/// </summary>
		public override Table2.ValueSource TableViewType => Table2.ValueSource.Computed;

		protected override LogLevel2 ImportReasonContext => LogLevel2.Member2;
		/// <summary>
		/// See baseclass doc.
		/// </summary>
		public override string EmptyNotification => LocalizedStrings.EmptyOperationalTableViewNotification();
		/// <summary>
		/// This name and ViewStateXmlElementName are separate strings; changing either alters which
		/// saved XML element is written or read.
		/// </summary>
		protected override string XmlViewStateElementName => "OperationalTables";
		/// <summary>
		/// See baseclass doc.
		/// </summary>
		public override string Description => LocalizedStrings.OperationalDataTableViewDescription();

		public override string ViewStateXmlElementName => "OperationalPlanningTables";

		protected override bool DoAppUISelectionOfDefinitionalObjects => false;
		#endregion

		#region Private Methods
		/// <summary>
		/// Messages go straight to the display when it accepts them, else they are appended in
		/// arrival order and replayed in that order later.
		/// </summary>
		private void Initialized(object sender, ExperimentRunner.MessageEventArgs ne)
		{
			if (TableView is IMessageSink tableDef)
			{
				tableDef.AddMessage(ne.Message);
			}
			else
			{
				m_savedMessages.Add(ne.Message); // save until the TableView is created
			}
		}

		/// <summary>
		/// A refresh discards messages: on the display if attached, otherwise in the buffer so
		/// stale messages are never replayed.
		/// </summary>
		private void ResetEvent(object sender, EventArgs ne)
		{
			if (TableView is IMessageSink tableDef)
			{
				tableDef.ClearMessage();
			}
			else
			{
				m_savedMessages.Clear(); // no longer needed
			}
		}
		#endregion

		#region Private/Internal Data
		private readonly System.Collections.Generic.List<string> m_savedMessages = new System.Collections.Generic.List<string>();
		#endregion
	}
}
