using System;

namespace App.Diagnostics
{
	/// <summary>
	/// A replication's event during an experiment run: the scenario it belongs to, its number and
	/// the state the run sends with it.
	/// </summary>
	internal class ReplicationEventArgs : EventArgs
	{
		private readonly int replication;

		public ReplicationEventArgs(string scenarioName, int replication, object userState)
		{
			ScenarioName = scenarioName;
			this.replication = replication;
			UserState = userState;
		}

		public string ScenarioName { get; }

		public object UserState { get; }

		public string A()
		{
			return ScenarioName;
		}

		public int a()
		{
			return replication;
		}
	}
}
