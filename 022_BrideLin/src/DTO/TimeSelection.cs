namespace BrideLin.DTO;
/// <summary>
/// The unit to which the current time is rounded down when a run starts at "now" instead of a specific time.
/// </summary>
public enum TimeSelection { Day, Hour, Minute, Second, Week, Month, Year };
