namespace Commands {
	/// <summary>
	/// The design add-ins that were loaded, by position; the menu of design add-ins is built
	/// from it and runs the one at the chosen index.
	/// </summary>
	internal interface IAddInCollection {
		int Count { get; }

		GalteZa.Extensions.IDesignAddIn this[int index] { get; }
	}
}
