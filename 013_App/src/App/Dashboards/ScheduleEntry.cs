/*
 * Holds one schedule item: a display name, an optional grouping key, and start and end times,
 * which RecordBuilder reads to group entries and emit records.
 */
namespace App.Dashboards
{
	internal class ScheduleEntry
	{
		public string GetName()
		{
			return this.name;
		}

		public void SetName(string value)
		{
			this.name = value;
		}

		/// <summary>
		/// A null or empty key leaves the entry ungrouped when records are built.
		/// </summary>
		public string Key
		{
			get
			{
				return this.key;
			}
			set
			{
				this.key = value;
			}
		}

		public global::System.DateTime GetStart()
		{
			return this.start;
		}

		public void SetStart(global::System.DateTime value)
		{
			this.start = value;
		}

		public global::System.DateTime GetEnd()
		{
			return this.end;
		}

		public void SetEnd(global::System.DateTime value)
		{
			this.end = value;
		}

		private string name;

		private string key;

		private global::System.DateTime start;

		private global::System.DateTime end;
	}
}
