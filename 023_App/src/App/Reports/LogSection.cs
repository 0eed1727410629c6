/*
 * Is one node in a tree of report sections. It holds records, child sections and cells keyed by
 * column number. Its minimum and maximum come from a chart row, when one was supplied at
 * construction.
 */
using System.Collections.Generic;
using Annotations;

namespace App.Reports
{
	internal class LogSection
	{
		private readonly ChartRow chartRow;
        
		public readonly List<LogRecord> records = new List<LogRecord>();
        
		public readonly List<LogSection> children = new List<LogSection>();
        
		public readonly Dictionary<int, ColorValuePair> cellsByColumn = new Dictionary<int, ColorValuePair>();
        
		/// <summary>
		/// Depth is fixed at construction from entryCount. A section starts expanded, and it is
		/// pinned when isSorted is true.
		/// </summary>
		public LogSection(string name, int entryCount, bool isSorted, object logValueInterface)
		{
			this.Name = name;
			this.Depth = entryCount;
			this.IsExpanded = true;
			this.IsPinned = isSorted;
			// Any object that is not a ChartRow leaves this null, and Minimum and Maximum then
			// return null.
			this.chartRow = (logValueInterface as ChartRow);
			// IsGroup is set only from the object's type here, but it can be changed later through
			// its public setter.
			this.IsGroup = logValueInterface is GroupRow;
		}
        
		public string Name { get; set; }
        
		public int Depth { get; }
        
		public bool IsExpanded { get; set; }
        
		public bool IsPinned { get; set; }
        
		public bool IsGroup { get; set; }
        
		public double? Minimum
		{
			get
			{
				if (this.chartRow != null)
				{
					return this.chartRow.GetMinimum();
				}
				return null;
			}
		}
        
		public double? Maximum
		{
			get
			{
				if (this.chartRow != null)
				{
					return this.chartRow.GetMaximum();
				}
				return null;
			}
		}
	}
}
