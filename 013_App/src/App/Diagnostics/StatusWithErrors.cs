using System.Runtime.CompilerServices;
using GalteZa;

namespace App.Diagnostics;

/// <summary>
/// An experimentation status paired with a flag marking whether errors occurred.
/// </summary>
internal struct StatusWithErrors
{
	public ExperimentationStatus Status;

	public bool HasErrors;

	[SpecialName]
	public ExperimentationStatus GetStatus()
	{
		return Status;
	}

	[SpecialName]
	internal void SetStatus(ExperimentationStatus value)
	{
		Status = value;
	}

	[SpecialName]
	public bool GetHasErrors()
	{
		return HasErrors;
	}

	[SpecialName]
	internal void SetHasErrors(bool value)
	{
		HasErrors = value;
	}

	/// <summary>
	/// For example, a status with errors prints as "&lt;status&gt; (errors)".
	/// </summary>
	public override string ToString()
	{
		string text = GetStatus().ToString();
		if (GetHasErrors())
		{
			text += " (errors)";
		}
		return text;
	}
}
