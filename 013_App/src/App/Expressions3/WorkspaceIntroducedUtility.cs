/*
 * Three small immutable value types with no shared state and no required call order: one pairs a
 * StateRunSpace with an integer index, one holds four edge coordinates, a depth and a validity
 * flag, and one holds a name and a title.
 */
using System;
using System.Runtime.CompilerServices;
using App.Model;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec.DorvetecEnums;
using AldaLix;

namespace App.Expressions3;

internal struct ValueSlot {
	private readonly StateRunSpace runSpace;

	private readonly int index;

	public ValueSlot(StateRunSpace runSpace, int index) {
		this.runSpace = runSpace;
		this.index = index;
	}

	public readonly StateRunSpace Value {
		get {
			return runSpace;
		}
	}

	public readonly int Index {
		get {
			return index;
		}
	}
}

internal struct BoxSpec {
	public readonly double Left;

	public readonly double Top;

	public readonly double Right;

	public readonly double Bottom;

	public readonly double Depth;

	public readonly bool IsValid;

	/// <summary>
	/// Unless the caller passes isValid, the spec is built as not valid.
	/// </summary>
	public BoxSpec(double left, double top, double right, double bottom, double depth, bool isValid = false) {
		Left = left;
		Top = top;
		Right = right;
		Bottom = bottom;
		Depth = depth;
		IsValid = isValid;
	}

	/// <summary>
	/// Fields are readonly, so a changed top comes back as a new copy with every other field kept.
	/// </summary>
	public BoxSpec WithTop(double top) {
		return new BoxSpec(Left, top, Right, Bottom, Depth, IsValid);
	}

	internal BoxSpec WithTopAndRight(double top, double right) {
		return new BoxSpec(Left, top, right, Bottom, Depth, IsValid);
	}

	/// <summary>
	/// NaN compares unequal even to itself, so an == check of any of these fields against another
	/// value is false.
	/// </summary>
	public static readonly BoxSpec Empty = new BoxSpec(double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, false);
}

internal struct TextPair {
	public readonly string Name;

	public readonly string Title;

	public TextPair(string name, string title) {
		Name = name;
		Title = title;
	}
}
