/*
 * Holds a window of cached rows, with one fill flag per slot, addressed by absolute row index
 * counted from the current position. Lookups outside the window give null or false, and writes
 * there are dropped. The offset is stored but not used in this mapping.
 */
using System;
using BrideLin.DTO;

namespace Querying
{
	internal class RowSlice
	{
		private readonly BrideLin.DTO.TableRowDataDTO[] rows;
		private readonly bool[] filled;
		private readonly int offset;
		private int position;
		private BrideLin.DTO.TableRowDataDTO[] GetRows() => this.rows;
		private bool[] GetFilled() => this.filled;
		public int GetOffset() => this.offset;
		public int GetPosition() => this.position;
		/// <summary>
		/// Moving the position keeps the cached rows, so they then answer for new absolute indices
		/// unless cleared.
		/// </summary>
		public void SetPosition(int aa) => this.position = aa;
		public RowSlice(BrideLin.DTO.TableRowDataDTO[] aa, bool[] ab, int ac)
		{
			this.rows = aa;
			this.filled = ab;
			this.offset = ac;
		}
		private int ToLocalIndex(int aa)
		{
			// With position 100 and 50 rows, index 120 maps to slot 20, while 99 and 150 map to
			// -1.
			if (aa < this.GetPosition()) return -1;
			if (aa >= this.GetPosition() + this.GetRows().Length) return -1;
			return aa - this.GetPosition();
		}
		public BrideLin.DTO.TableRowDataDTO GetRow(int aa)
		{
			int index = this.ToLocalIndex(aa);
			if (index < 0) return null;
			return this.GetRows()[index];
		}
		public bool IsFilled(int aa)
		{
			int index = this.ToLocalIndex(aa);
			if (index < 0) return false;
			return this.GetFilled()[index];
		}
		public void SetRow(int aa, BrideLin.DTO.TableRowDataDTO ab)
		{
			int index = this.ToLocalIndex(aa);
			if (index < 0) return;
			this.GetRows()[index] = ab;
			this.GetFilled()[index] = true;
		}
		public void Clear()
		{
			Array.Clear(this.GetRows(), 0, this.GetRows().Length);
			Array.Clear(this.GetFilled(), 0, this.GetFilled().Length);
		}
		public bool HasRows() => this.GetRows() != null;
		public int GetEndIndex() => this.GetRows().Length + this.GetPosition();
	}
}
