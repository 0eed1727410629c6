using System;

namespace App.Model2;

/// <summary>
/// A cell of the process connector grid, by row and column. The coordinate (0, 0) is the one
/// that names no cell: the grid's callers test a coordinate against it before they use it.
/// </summary>
internal struct GridCoord : IEquatable<GridCoord>
{
	/// <summary>
	/// The coordinate that names no cell.
	/// </summary>
	public static readonly GridCoord None = new GridCoord(0, 0);

	/// <summary>
	/// The same coordinate as <see cref="None"/>, under the name the grid returns it by.
	/// </summary>
	public static readonly GridCoord Cxw = None;

	private readonly int row;

	private readonly int column;

	public GridCoord(int row, int column)
	{
		this.row = row;
		this.column = column;
	}

	/// <summary>
	/// The row of the cell.
	/// </summary>
	public int A()
	{
		return row;
	}

	/// <summary>
	/// The column of the cell.
	/// </summary>
	public int a()
	{
		return column;
	}

	public int Row()
	{
		return row;
	}

	public int Column()
	{
		return column;
	}

	public bool Equals(GridCoord other)
	{
		return row == other.row && column == other.column;
	}

	public override bool Equals(object obj)
	{
		return obj is GridCoord other && Equals(other);
	}

	public override int GetHashCode()
	{
		return (row * 397) ^ column;
	}

	public static bool operator ==(GridCoord left, GridCoord right)
	{
		return left.Equals(right);
	}

	public static bool operator !=(GridCoord left, GridCoord right)
	{
		return !left.Equals(right);
	}
}
