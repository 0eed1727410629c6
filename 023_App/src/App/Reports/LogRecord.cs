/*
 * Describes one logged value: an identifying key, its position, a label, a unit and a description.
 * It also carries a visibility flag, a rank and an open list of display settings.
 */
using System.Collections.Generic;

namespace App.Reports
{
	internal class LogRecord
	{

		private readonly int key;
		private readonly int position;
		private readonly string label;
		private readonly string unit;
		private readonly string description;

		public readonly List<LogSettings> settings = new List<LogSettings>();

		/// <summary>
		/// Key takes entryResultLength, Position takes datasetLength, Label takes responseName,
		/// Unit takes responseDataFormat and Description takes dataCaptureTypeName. Every record
		/// starts visible.
		/// </summary>
		public LogRecord(int entryResultLength, int datasetLength, string responseName, string responseDataFormat, string dataCaptureTypeName)
		{
			this.key = entryResultLength;
			this.position = datasetLength;
			this.label = responseName;
			this.unit = responseDataFormat;
			this.description = dataCaptureTypeName;
			this.IsVisible = true;
		}

		public int Key
		{
			get { return this.key; }
		}

		public int Position
		{
			get { return this.position; }
		}

		public string Label
		{
			get { return this.label; }
		}

		public string Unit
		{
			get { return this.unit; }
		}

		public string Description
		{
			get { return this.description; }
		}

		public bool IsVisible { get; set; }

		internal int Rank { get; set; }
	}
}
