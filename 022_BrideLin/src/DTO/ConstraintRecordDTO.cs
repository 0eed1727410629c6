using Dorvetec.DorvetecEnums;
using GalteZa;
using ConstraintType = GalteZa.ConstraintType;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrideLin.DTO
{

	/// <summary>
	/// To explain some property names:  EntityName instead of EntityId.
	/// Implemented intentionally to completely fit the <see cref="IConstraintRecord"/> if needed, 
	/// but the names are chosen in case a client would serialize directly to JSON.
	/// This should make JSON representation of the record exactly fit the interface.
	/// </summary>
	public class ConstraintRecordDTO : IConstraintRecord, IRuntimeLogRecord, ILogExpressionRecord, ILogStartEndTimeRecord<ConstraintRecordDTO>
	{
		/// <summary>
		/// Kept only to compute StartTimeOffset and EndTimeOffset; no property exposes it and it
		/// never changes after construction.
		/// </summary>
		private readonly DateTime _scenarioPlanResultSetStartTime;
		/// <summary>
		/// Typed colours back the explicit IConstraintRecord members, while the string forms are
		/// what the public properties carry.
		/// </summary>
		private Color _constrainedEntityColor;
		private Color _constraintItemColor;
		public ConstraintRecordDTO(DateTime scenarioPlanResultSetStartTime, DateTime startTime, DateTime endTime, string entityId, string entityName, int taskId,
			Color constrainedEntityColor, string constrainedEntityColorString, string facilityLocationName, string stationName, string constraintTypeId, string constraintItemId, string constraintItem,
			Color constrainedItemColor, string? constraintItemColorString, string constraintDescription, bool bShowEntityInGantt)

		{
			_scenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
			StartTime = startTime;
			EndTime = endTime;
			ConstrainedEntityId = entityId;
			EntityName = entityName;
			TaskId = taskId;
			_constrainedEntityColor = constrainedEntityColor;
			ConstrainedEntityColor = constrainedEntityColorString;
			FacilityLocationName = facilityLocationName;

			// Use "[None]" when a Null or Empty value is received for StationName
			StationName = string.IsNullOrWhiteSpace(stationName) ? "[None]" : stationName;
			// The type always starts as Unknown here; only the string id from the caller is
			// stored, in ConstraintTypeString.
			ConstraintType = ConstraintType.Unknown;
			ConstraintTypeString = constraintTypeId;
			ConstraintItemId = constraintItemId;
			ConstraintItem = constraintItem;
			_constraintItemColor = constrainedItemColor;

			// The colour string may be null, so ConstraintItemColor can be null even when the
			// typed colour is set.
			ConstraintItemColor = constraintItemColorString;
			ConstraintDescription = constraintDescription;
			ShowEntityInGantt = bShowEntityInGantt;
		}
		#region Display properties for all Constraint Records
		[Display(Name = "Entity Id")]
		public string ConstrainedEntityId { get; set; }
		[Display(Name = "Entity")]
		public string EntityName { get; set; }
		[JsonIgnore]
		[Browsable(false)]
		public string ConstrainedEntityColor { get; set; }
		[Display(Name = "Task Id")]
		public int TaskId { get; set; }
		[Display(Name = "Facility Location")]
		public string FacilityLocationName { get; set; }
		[Display(Name = "Station")]
		public string StationName { get; set; }
		[Display(Name = "Constraint Type")]
		public string ConstraintTypeString { get; set; }
		[JsonIgnore]
		[Browsable(false)]
		public string ConstraintTypeId => ConstraintTypeString;
		[Display(Name = "Constraint Item Id")]
		public string ConstraintItemId { get; set; }
		[Display(Name = "Constraint Item")]
		public string ConstraintItem { get; set; }
		[JsonIgnore]
		[Browsable(false)]
		public string ConstraintItemColor { get; set; }
		[Display(Name = "Constraint Description")]
		public string ConstraintDescription { get; set; }

		#endregion

		[JsonIgnore]
		[Browsable(false)]
		[ExpectedDateTimeKind(DateTimeKind.Unspecified)]
		public DateTime StartTime { get; set; }
		[JsonIgnore]
		[Browsable(false)]
		[ExpectedDateTimeKind(DateTimeKind.Unspecified)]
		public DateTime EndTime { get; set; }

		[Display(Name = "Start Time")]
		[ExpectedDateTimeKind(DateTimeKind.Unspecified)]
		public DateTime StartTimeDisplay => StartTime;

		[Display(Name = "End Time")]
		[ExpectedDateTimeKind(DateTimeKind.Unspecified)]
		// End Times are currently being sent as (near) MaxValue in the rare instance that a constraint doesn't end
		public DateTime? EndTimeDisplay => (DateTime.MaxValue - EndTime).TotalDays > 1d ? EndTime : (DateTime?)null;
		DateTime? ILogStartEndTimeRecord<ConstraintRecordDTO>.DisplayableEndTime => EndTimeDisplay;

		// timespan in hours
		// Computed duration if we have both start and end time
		[Display(Name = "Duration (Hours)")]
		public double? Duration => (DateTime.MaxValue - EndTime).TotalDays > 1d ? (EndTime - StartTime).TotalHours : (double?)null;

		[ColumnVisibility(Visible = false)]
		public double StartTimeOffset => (StartTime - _scenarioPlanResultSetStartTime).TotalHours;

		[ColumnVisibility(Visible = false)]
		public double EndTimeOffset => (EndTime - _scenarioPlanResultSetStartTime).TotalHours;

		[JsonIgnore]
		[Browsable(false)]
		public string ConstrainedEntityName => EntityName;

		[JsonIgnore]
		[Browsable(false)]
		Color IConstraintRecord.ConstrainedEntityColor => _constrainedEntityColor;

		[JsonIgnore]
		[Browsable(false)]
		Color IConstraintRecord.ConstraintItemColor => _constraintItemColor;

		[JsonIgnore]
		[Browsable(false)]
		public ConstraintType ConstraintType { get; set; }


		[JsonIgnore]
		[Browsable(false)]
		public bool ShowEntityInGantt { get; set; }

		// Expression Values are not visible by default
		[JsonIgnore]
		[Browsable(false)]
		public LogExpressionValueDTO[] ExpressionValues { get; set; }


		/// <summary>
		/// these values are serialized as top-level values in the JSON representation
		/// </summary>
		[JsonExtensionData]
		[Browsable(false)]
		public Dictionary<string, object?> AdditionalExpressions => ExpressionValues?.Where(x => x?.Name != null).ToDictionary(x => x.Name, x => x.Value is Color clr ? JsonDocument.Parse(clr.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement : x.Value)
																			?? new Dictionary<string, object?>();

		/// <summary>
		/// This is an odd fit for this class since it mentions Expression administration elsehwere
		/// </summary>
		/// <param name="columnName"></param>
		/// <returns></returns>
		public object GetLogExpressionValue(string columnName) => null;

		/// <summary>
		/// Returns a copy of this record with the given start and end time.
		/// </summary>
		/// <param name="newStartTime"></param>
		/// <param name="newEndTime"></param>
		/// <returns></returns>
		public ConstraintRecordDTO WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
		{
			// The copy is shallow, so ExpressionValues and the other references are shared with
			// the original record; only the two times differ.
			var newInstance = (ConstraintRecordDTO)MemberwiseClone();
			newInstance.StartTime = newStartTime;
			newInstance.EndTime = newEndTime;
			return newInstance;
		}
	}
}
