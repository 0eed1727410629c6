namespace App.Diagnostics {
	/// <summary>
	/// Something a replication runner reports back while it runs a replication: a replication's
	/// result and status, a data import or export starting or finishing, or a message for the
	/// output window. Runners hand these to the submitter's callback; the receiver tells them
	/// apart by type.
	/// </summary>
	internal abstract class RunnerEvent {
	}
}
