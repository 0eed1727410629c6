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

	/// <summary>The status, as the scenario grid's status colour reads it.</summary>
	public ExperimentationStatus A() => GetStatus();

	/// <summary>Whether errors occurred, as the scenario grid's status colour reads it (red before any status colour).</summary>
	public bool a() => GetHasErrors();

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
