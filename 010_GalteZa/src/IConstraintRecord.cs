/*
 * Read-only log record of a constraint on an entity over a time span: the entity, task, facility
 * location, station and constraining item with their colors, the constraint type and description,
 * and whether the entity shows in the Gantt.
 */
using System;
using System.Drawing;

namespace GalteZa
{
    public interface IConstraintRecord : IRuntimeLogRecord
    {
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        string ConstrainedEntityId { get; }
        string ConstrainedEntityName { get; }
        int TaskId { get; }
        Color ConstrainedEntityColor { get; }
        string FacilityLocationName { get; }
        string StationName { get; }
        [Obsolete("Use ConstraintTypeId instead.")]
        ConstraintType ConstraintType { get; }
        string ConstraintTypeId { get; }
        string ConstraintItemId { get; }
        string ConstraintItem { get; }
        Color ConstraintItemColor { get; }
        string ConstraintDescription { get; }
        bool ShowEntityInGantt { get; }
    }
}
