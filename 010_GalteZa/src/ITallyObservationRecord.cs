/*
 * Log record of one tally observation: when it happened, which object and data item it concerns,
 * and its numeric value.
 */
using System;

namespace GalteZa
{
   public interface ITallyObservationRecord : IRuntimeLogRecord
   {
      DateTime Time { get; }
      string ObjectType { get; }
      string ObjectName { get; }
      string DataSource { get; }
      string Category { get; }
      string DataItem { get; }
      double Value { get; }
   }
}
