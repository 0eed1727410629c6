using GalteZa;
using System;
using System.Drawing;

namespace GalteZa
{
   /// <summary>
   /// Log record of one transporter movement. The ride times are separate from the start and end
   /// times, so the span with a rider can be shorter than the whole record.
   /// </summary>
   public interface ITransporterUsageRecord : IRuntimeLogRecord
   {
      /// <summary>
      /// Start time of the work process step
      /// </summary>
      DateTime StartTime { get; }
      /// <summary>
      /// End time of work process.
      /// </summary>
      DateTime EndTime { get;  }
      /// <summary>
      /// Run-time unique identifier of the transporter
      /// </summary>
      string TransporterId { get;  }
      /// <summary>
      /// Name of the transporter, used in Gantt chart titles.
      /// </summary>
      string TransporterName {get;  }

      /// <summary>
      /// Fill color for the transporter's bar in the Gantt chart.
      /// </summary>
      Color TransporterColor { get; }

      /// <summary>
      /// Run-time unique identifier of the rider if rider present, null otherwise
      /// </summary>
      string RiderId { get;  }
            /// <summary>
      /// Name of the rider, used in Gantt chart titles.
      /// </summary>
      string RiderName {get;  }

      /// <summary>
      /// Fill color for the rider's bar in the Gantt chart.
      /// </summary>
      Color RiderColor { get; }

      /// <summary>
      /// Whether the rider appears in the Gantt chart.
      /// </summary>
      bool ShowRiderInGantt { get; }

      DateTime StartRideTime { get; }

      DateTime EndRideTime { get; }

      /// <summary>
      /// Names of the nodes the transporter travels between.
      /// </summary>
      string FromNodeName { get; }

      string ToNodeName { get; }

    }
}
