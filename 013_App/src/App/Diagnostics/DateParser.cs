using System;
using System.Globalization;

using Dorvetec;
using Dorvetec.DorvetecEnums;
using Engine;
using GalteZa;

namespace App.Diagnostics
{
    /// <summary>
    /// A model's run setup: when a run starts and ends, the time zone its current time is read in,
    /// how an interactive run is paced and the run's switches. The experiment runner hands it out
    /// through GetSettings.
    /// </summary>
    internal partial class DateParser
    {
        private DateTime startTime;
        private DateTime endTime;
        private double runLengthHours;
        private RunStartCurrentTimeType runStartCurrentTimeType;
        private string timeZoneId;
        private StatisticConfidenceIntervalType confidenceIntervalType;
        private double latitude;
        private double longitude;
        private double scale;
        private int precision;
        private int distanceDisplayUnits;
        private double valueE;
        private bool enabled2;
        private string statusAreaFlowRateUnits;
        private string statusAreaUnits;
        private string statusLengthUnits;
        private string statusMassFlowRateUnits;
        private string statusMassUnits;
        private string statusRateUnits;
        private string statusTimeUnits;
        private string statusVolumeFlowRateUnits;
        private string statusVolumeUnits;
        private double updateInterval = 1.0;
        private int timeUnitIndex;
        private bool updateEnabled = true;
        private int replicationLimit;
        private int replicationCount;
        private double startOffset;
        private IProjection coordinateSystem;
        private readonly CompatibilitySettings compatibilitySettings = new CompatibilitySettings();

        /// <summary>
        /// The format values are converted with (the model's currency conversions) and the reader
        /// of the model's default currency, both set by the constructor that takes the model's
        /// unit filter.
        /// </summary>
        private readonly global::Csv.IUnitFilterSource unitFormat;
        private readonly Func<int> getDefaultCurrency;

        /// <summary>
        /// The date of a date and time, its time of day dropped.
        /// </summary>
        public static DateTime ToDate(DateTime dateTime)
        {
            return dateTime.Date;
        }

        /// <summary>
        /// The start a time indexed table takes when there are no run settings to seed it from:
        /// today's date.
        /// </summary>
        public static DateTime GetDefaultStartDate() => ToDate(DateTime.Now);

        #region Start and end

        public RunStartType RunStartType { get; set; }

        /// <summary>
        /// The unit the current time is cut down to when the run starts at the current time.
        /// </summary>
        public void SetRunStartCurrentTimeType(RunStartCurrentTimeType value)
        {
            runStartCurrentTimeType = value;
        }

        /// <summary>
        /// The start type as the add-in API names it: Specific, or the current time cut down to
        /// one of the units Second to Year (both enums list the units in the same order).
        /// </summary>
        public RunStartingTimeType GetStartingTimeType()
        {
            if (RunStartType == RunStartType.Specific)
            {
                return RunStartingTimeType.Specific;
            }
            return (RunStartingTimeType)(int)runStartCurrentTimeType;
        }

        public void SetStartingTimeType(RunStartingTimeType value)
        {
            if (value == RunStartingTimeType.Specific)
            {
                RunStartType = RunStartType.Specific;
            }
            else
            {
                RunStartType = RunStartType.UseCurrent;
                runStartCurrentTimeType = (RunStartCurrentTimeType)(int)value;
            }
        }

        /// <summary>
        /// The time zone id the current time is read in; null or empty means the machine's own zone.
        /// </summary>
        public string GetTimeZoneId()
        {
            return timeZoneId;
        }

        public void SetTimeZoneId(string value)
        {
            timeZoneId = value;
        }

        /// <summary>
        /// The run's start: the specific time set, or, when the run starts at the current time,
        /// the current time in the run's time zone cut down to the chosen unit. Setting it sets the
        /// specific time.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                if (RunStartType == RunStartType.UseCurrent)
                {
                    return CutDown(CurrentTime(), runStartCurrentTimeType);
                }
                return startTime;
            }
            set
            {
                startTime = value;
            }
        }

        public DateTime GetStartTime() => StartTime;

        private DateTime CurrentTime()
        {
            TimeZoneInfo zone = !String.IsNullOrEmpty(timeZoneId) ? TimeZoneInfo.FindSystemTimeZoneById(timeZoneId) : TimeZoneInfo.Local;
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zone);
        }

        /// <summary>
        /// The time with every part below the unit dropped; a week starts on the current culture's
        /// first day of the week.
        /// </summary>
        private static DateTime CutDown(DateTime time, RunStartCurrentTimeType unit)
        {
            switch (unit)
            {
                case RunStartCurrentTimeType.Second:
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, time.Kind);
                case RunStartCurrentTimeType.Minute:
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);
                case RunStartCurrentTimeType.Hour:
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, time.Kind);
                case RunStartCurrentTimeType.Day:
                    return time.Date;
                case RunStartCurrentTimeType.Week:
                    int daysIntoWeek = ((int)time.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
                    return time.Date.AddDays(-daysIntoWeek);
                case RunStartCurrentTimeType.Month:
                    return new DateTime(time.Year, time.Month, 1, 0, 0, 0, time.Kind);
                case RunStartCurrentTimeType.Year:
                    return new DateTime(time.Year, 1, 1, 0, 0, 0, time.Kind);
                default:
                    return time;
            }
        }

        public RunEndType RunEndType { get; set; }

        public int EndTimeUnitSubType { get; set; }

        /// <summary>
        /// The run's end: for a run limited by its length, the start plus the run length; else
        /// the ending time set. A run reads this whatever its end type, so it always holds the
        /// time the run would end at.
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                if (RunEndType == RunEndType.RunLength)
                {
                    return StartTime.AddHours(runLengthHours);
                }
                return endTime;
            }
            set
            {
                endTime = value;
            }
        }

        /// <summary>
        /// The run length in hours: for a run ending at a set time, the hours from the start to
        /// it; else the run length set.
        /// </summary>
        public double EndTimeHours
        {
            get
            {
                if (RunEndType == RunEndType.EndingTime)
                {
                    return (endTime - StartTime).TotalHours;
                }
                return runLengthHours;
            }
            set
            {
                runLengthHours = value;
            }
        }

        #endregion

        #region Running

        /// <summary>
        /// The replication an interactive run executes. Replications are numbered from 1.
        /// </summary>
        public int SpecificReplicationNumber { get; set; } = 1;

        public bool RealTimeClock { get; set; }

        public bool StopAtEndOfRun { get; set; }

        public bool DisableRandomness { get; set; }

        public bool LogInteractiveRuntimeData { get; set; }

        public bool GenerateProfileReport { get; set; }

        /// <summary>
        /// Whether the run keeps its constraint and usage reports; a run without a setup keeps them.
        /// </summary>
        public bool ReportsEnabled { get; set; } = true;

        public bool g() => ReportsEnabled;

        /// <summary>
        /// The simulated time between animation frames of an interactive run, in hours: a minute
        /// unless set.
        /// </summary>
        public double FrameInterval { get; set; } = 1.0 / 60;

        /// <summary>
        /// The fewest callbacks an interactive run makes per second; zero or less sets no interval.
        /// </summary>
        public double MinCallbacksPerSecond { get; set; }

        /// <summary>
        /// The events an interactive run takes between its callbacks, where the window takes its
        /// messages and draws: one unless set (a fast run takes 10000).
        /// </summary>
        public int CalendarEventsBetweenCallbacksForInteractiveRun { get; set; } = 1;

        public ModelLoadAction LoadAction { get; set; }

        /// <summary>
        /// The interval between updates, in the time unit at GetTimeUnitIndex.
        /// </summary>
        public double GetUpdateInterval()
        {
            return updateInterval;
        }

        public void SetUpdateInterval(double value)
        {
            updateInterval = value;
        }

        /// <summary>
        /// The index of the time unit the update interval is given in.
        /// </summary>
        public int GetTimeUnitIndex()
        {
            return timeUnitIndex;
        }

        public void SetTimeUnitIndex(int value)
        {
            timeUnitIndex = value;
        }

        public int GetTimeUnits() => GetTimeUnitIndex();

        /// <summary>
        /// The update interval in hours; the time unit index counts the units in TimeUnit's order.
        /// </summary>
        public double GetUpdateIntervalHours()
        {
            switch ((TimeUnit)timeUnitIndex)
            {
                case TimeUnit.Minutes:
                    return updateInterval / 60.0;
                case TimeUnit.Seconds:
                    return updateInterval / 3600.0;
                case TimeUnit.Days:
                    return updateInterval * 24.0;
                case TimeUnit.Weeks:
                    return updateInterval * 168.0;
                default:
                    return updateInterval;
            }
        }

        public bool IsUpdateEnabled()
        {
            return updateEnabled;
        }

        public void SetUpdateEnabled(bool value)
        {
            updateEnabled = value;
        }

        /// <summary>
        /// The most replications run at once; 0 leaves the number to the replication dispatcher.
        /// </summary>
        public int GetReplicationLimit()
        {
            return replicationLimit;
        }

        public void SetReplicationLimit(int value)
        {
            replicationLimit = value;
        }

        public int GetMaxConcurrentReplications() => GetReplicationLimit();

        /// <summary>
        /// Called as a run restarts, between the release of the old run and the build of the new
        /// (the runner's FlushFrames): the run setup keeps nothing from a run, so there is nothing
        /// to let go of.
        /// </summary>
        public void Flush()
        {
        }

        /// <summary>
        /// The replications a risk analysis runs.
        /// </summary>
        public int GetReplicationCount()
        {
            return replicationCount;
        }

        public void SetUnitValue(int value)
        {
            replicationCount = value;
        }

        public double GetStartOffset()
        {
            return startOffset;
        }

        public void SetStartOffset(double value)
        {
            startOffset = value;
        }

        /// <summary>
        /// The run's compatibility settings.
        /// </summary>
        public CompatibilitySettings GetCompatibilitySettings()
        {
            return compatibilitySettings;
        }

        private readonly AnimationOptions animationOptions = new AnimationOptions();

        /// <summary>
        /// The run's animation settings.
        /// </summary>
        public AnimationOptions GetAnimationOptions()
        {
            return animationOptions;
        }

        #endregion

        #region Statistics and location

        public StatisticConfidenceIntervalType GetConfidenceIntervalType()
        {
            return confidenceIntervalType;
        }

        public void SetConfidenceIntervalType(StatisticConfidenceIntervalType value)
        {
            confidenceIntervalType = value;
        }

        public StatisticConfidenceIntervalType GetIntervalType() => GetConfidenceIntervalType();

        public void SetLatitude(double value)
        {
            latitude = value;
        }

        public void SetLongitude(double value)
        {
            longitude = value;
        }

        /// <summary>
        /// Ties the model's space to the earth at the latitude and longitude set here (the model
        /// origin); it reads them as they are when it is used.
        /// </summary>
        public IProjection GetCoordinateSystem()
        {
            return coordinateSystem ?? (coordinateSystem = new OriginProjection(this));
        }

        /// <summary>
        /// The model's space (x east, y up, z south, in meters) laid flat on a sphere of the web
        /// map's radius around the origin: a meter east or south is the angle it spans at the
        /// origin's latitude. Map coordinates and tiles are those of the web map (spherical
        /// Mercator, tile 0,0 at the north-west corner).
        /// </summary>
        private sealed class OriginProjection : IProjection
        {
            private const double EarthRadius = 6378137.0;

            private readonly DateParser setup;

            public OriginProjection(DateParser setup)
            {
                this.setup = setup;
            }

            public double Latitude() => setup.latitude;

            public double Longitude() => setup.longitude;

            private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

            private static double ToDegrees(double radians) => radians * 180.0 / Math.PI;

            public AldaLix.Vector3 GeographicToWorld(AldaLix.GeographicPoint point)
            {
                double east = ToRadians(point.Longitude - setup.longitude) * EarthRadius * Math.Cos(ToRadians(setup.latitude));
                double south = -ToRadians(point.Latitude - setup.latitude) * EarthRadius;
                return new AldaLix.Vector3(east, 0.0, south);
            }

            public AldaLix.Vector3 OffsetOfPoint(AldaLix.GeographicPoint point) => GeographicToWorld(point);

            public AldaLix.GeographicPoint WorldToGeographic(AldaLix.Vector3 world)
            {
                double latitude = setup.latitude - ToDegrees(world.z / EarthRadius);
                double longitude = setup.longitude + ToDegrees(world.x / (EarthRadius * Math.Cos(ToRadians(setup.latitude))));
                return new AldaLix.GeographicPoint(latitude, longitude);
            }

            public AldaLix.GeographicPoint A(AldaLix.Vector3 world) => WorldToGeographic(world);

            /// <summary>
            /// The great-circle distance between two points, in meters.
            /// </summary>
            public double DistanceBetween(AldaLix.GeographicPoint from, AldaLix.GeographicPoint to)
            {
                double latitudeChange = ToRadians(to.Latitude - from.Latitude);
                double longitudeChange = ToRadians(to.Longitude - from.Longitude);
                double h = Math.Sin(latitudeChange / 2) * Math.Sin(latitudeChange / 2)
                    + Math.Cos(ToRadians(from.Latitude)) * Math.Cos(ToRadians(to.Latitude)) * Math.Sin(longitudeChange / 2) * Math.Sin(longitudeChange / 2);
                return 2 * EarthRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(h)));
            }

            public AldaLix.Vector2 WorldToMap(AldaLix.Vector3 world)
            {
                AldaLix.GeographicPoint point = WorldToGeographic(world);
                double x = ToRadians(point.Longitude) * EarthRadius;
                double y = -Math.Log(Math.Tan(Math.PI / 4 + ToRadians(point.Latitude) / 2)) * EarthRadius;
                return new AldaLix.Vector2(x, y);
            }

            public AldaLix.Vector2 GeographicToTile(AldaLix.GeographicPoint point, int zoom)
            {
                double tiles = Math.Pow(2, zoom);
                double latitude = ToRadians(point.Latitude);
                double x = (point.Longitude + 180.0) / 360.0 * tiles;
                double y = (1.0 - Math.Log(Math.Tan(latitude) + 1.0 / Math.Cos(latitude)) / Math.PI) / 2.0 * tiles;
                return new AldaLix.Vector2(x, y);
            }

            public AldaLix.GeographicPoint TileToGeographic(int tileX, int tileY, int zoom)
            {
                double tiles = Math.Pow(2, zoom);
                double longitude = tileX / tiles * 360.0 - 180.0;
                double latitude = ToDegrees(Math.Atan(Math.Sinh(Math.PI * (1.0 - 2.0 * tileY / tiles))));
                return new AldaLix.GeographicPoint(latitude, longitude);
            }
        }

        #endregion

        #region Display

        public double GetScale()
        {
            return scale;
        }

        public void SetScale(double value)
        {
            scale = value;
        }

        public int GetPrecision()
        {
            return precision;
        }

        public void SetPrecision(int value)
        {
            precision = value;
        }

        /// <summary>
        /// The index of the distance unit distances are shown in.
        /// </summary>
        public int GetDistanceDisplayUnits()
        {
            return distanceDisplayUnits;
        }

        public void SetDistanceDisplayUnits(int value)
        {
            distanceDisplayUnits = value;
        }

        public int GetDistanceUnits() => GetDistanceDisplayUnits();

        public double GetValueE()
        {
            return valueE;
        }

        public void SetValueE(double value)
        {
            valueE = value;
        }

        public bool IsEnabled2()
        {
            return enabled2;
        }

        public void SetEnabled2(bool value)
        {
            enabled2 = value;
        }

        /// <summary>
        /// The names of the units the status views show each kind of value in.
        /// </summary>
        public string GetStatusAreaFlowRateUnits()
        {
            return statusAreaFlowRateUnits;
        }

        public void SetStatusAreaFlowRateUnits(string value)
        {
            statusAreaFlowRateUnits = value;
        }

        public string GetStatusAreaUnits()
        {
            return statusAreaUnits;
        }

        public void SetStatusAreaUnits(string value)
        {
            statusAreaUnits = value;
        }

        public string GetStatusLengthUnits()
        {
            return statusLengthUnits;
        }

        public void SetStatusLengthUnits(string value)
        {
            statusLengthUnits = value;
        }

        public string GetStatusMassFlowRateUnits()
        {
            return statusMassFlowRateUnits;
        }

        public void SetStatusMassFlowRateUnits(string value)
        {
            statusMassFlowRateUnits = value;
        }

        public string GetStatusMassUnits()
        {
            return statusMassUnits;
        }

        public void SetStatusMassUnits(string value)
        {
            statusMassUnits = value;
        }

        public string GetStatusRateUnits()
        {
            return statusRateUnits;
        }

        public void SetStatusRateUnits(string value)
        {
            statusRateUnits = value;
        }

        public string GetStatusTimeUnits()
        {
            return statusTimeUnits;
        }

        public void SetStatusTimeUnits(string value)
        {
            statusTimeUnits = value;
        }

        public string GetStatusVolumeFlowRateUnits()
        {
            return statusVolumeFlowRateUnits;
        }

        public void SetStatusVolumeFlowRateUnits(string value)
        {
            statusVolumeFlowRateUnits = value;
        }

        public string GetStatusVolumeUnits()
        {
            return statusVolumeUnits;
        }

        public void SetStatusVolumeUnits(string value)
        {
            statusVolumeUnits = value;
        }

        /// <summary>
        /// The unit ids of the units a run shows values in: a status unit by its name (the base
        /// unit, id 0, when none is set or the name is not known); the currency is the model's
        /// default currency; the travel acceleration and the currency per time unit are built from
        /// the status length or currency and the status time unit.
        /// </summary>
        private static int StatusUnitId(UnitType unitType, string name)
        {
            int unitId = String.IsNullOrEmpty(name) ? 0 : global::Csv.UnitConverter.GetUnitId(unitType, name);
            return unitId < 0 ? 0 : unitId;
        }

        private int CurrencyUnitId() => getDefaultCurrency();

        private int AccelerationUnitId() => global::Csv.UnitConverter.PackUnitIds(StatusUnitId(UnitType.Length, GetStatusLengthUnits()), StatusUnitId(UnitType.Time, GetStatusTimeUnits()));

        private int CurrencyPerTimeUnitId() => global::Csv.UnitConverter.PackUnitIds(CurrencyUnitId(), StatusUnitId(UnitType.Time, GetStatusTimeUnits()));

        /// <summary>
        /// The id of the unit the run shows values of the type in, as the conversions below take
        /// it; 0 (the base unit) for a type with no unit.
        /// </summary>
        public int GetStatusUnitId(UnitType unitType)
        {
            switch (unitType)
            {
                case UnitType.Time:
                    return StatusUnitId(unitType, GetStatusTimeUnits());
                case UnitType.TravelAcceleration:
                    return AccelerationUnitId();
                case UnitType.Length:
                    return StatusUnitId(unitType, GetStatusLengthUnits());
                case UnitType.TravelRate:
                    return StatusUnitId(unitType, GetStatusRateUnits());
                case UnitType.Currency:
                    return CurrencyUnitId();
                case UnitType.CurrencyPerTimeUnit:
                    return CurrencyPerTimeUnitId();
                case UnitType.Area:
                    return StatusUnitId(unitType, GetStatusAreaUnits());
                case UnitType.AreaRate:
                    return StatusUnitId(unitType, GetStatusAreaFlowRateUnits());
                case UnitType.Volume:
                    return StatusUnitId(unitType, GetStatusVolumeUnits());
                case UnitType.VolumeFlowRate:
                    return StatusUnitId(unitType, GetStatusVolumeFlowRateUnits());
                case UnitType.Weight:
                    return StatusUnitId(unitType, GetStatusMassUnits());
                case UnitType.WeightFlowRate:
                    return StatusUnitId(unitType, GetStatusMassFlowRateUnits());
                default:
                    return 0;
            }
        }

        private double FromBase(UnitType unitType, double value) => global::Csv.UnitConverter.ConvertFromBase(unitType, GetStatusUnitId(unitType), unitFormat, value);


        /// <summary>
        /// A value in base units (hours, meters, the base currency, ...) in the units the run
        /// shows, under the short names the run reads them by: B time, b travel acceleration, C
        /// length, c travel rate, D currency, d currency per time unit, E area, e area flow rate,
        /// F volume, f volume flow rate, G mass, g mass flow rate.
        /// </summary>
        public double B(double value) => FromBase(UnitType.Time, value);

        public double b(double value) => FromBase(UnitType.TravelAcceleration, value);

        public double C(double value) => FromBase(UnitType.Length, value);

        public double c(double value) => FromBase(UnitType.TravelRate, value);

        public double D(double value) => FromBase(UnitType.Currency, value);

        public double d(double value) => FromBase(UnitType.CurrencyPerTimeUnit, value);

        public double E(double value) => FromBase(UnitType.Area, value);

        public double e(double value) => FromBase(UnitType.AreaRate, value);

        public double F(double value) => FromBase(UnitType.Volume, value);

        public double f(double value) => FromBase(UnitType.VolumeFlowRate, value);

        public double G(double value) => FromBase(UnitType.Weight, value);

        public double g(double value) => FromBase(UnitType.WeightFlowRate, value);

        /// <summary>
        /// The names of the units with no status setting: Q travel acceleration, r currency, S
        /// currency per time unit.
        /// </summary>
        public string Q() => global::Csv.UnitConverter.GetUnitName(UnitType.TravelAcceleration, AccelerationUnitId());

        public string r() => global::Csv.UnitConverter.GetUnitName(UnitType.Currency, CurrencyUnitId());

        public string S() => global::Csv.UnitConverter.GetUnitName(UnitType.CurrencyPerTimeUnit, CurrencyPerTimeUnitId());

        #endregion
            #region Saving

        /// <summary>
        /// Writes the run setup as one RunSetup element of attributes, in the style the model's
        /// other settings are written; ReadXml reads it back.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer, global::Parsing.XmlWriteContext context)
        {
            writer.WriteStartElement("RunSetup");
            global::Parsing.XmlHelper.WriteAttribute(writer, "StartType", RunStartType);
            global::Parsing.XmlHelper.WriteAttribute(writer, "StartCurrentTimeType", runStartCurrentTimeType);
            global::Parsing.XmlHelper.WriteAttribute(writer, "StartTime", startTime);
            if (!String.IsNullOrEmpty(timeZoneId))
                global::Parsing.XmlHelper.WriteAttribute(writer, "TimeZone", timeZoneId);
            global::Parsing.XmlHelper.WriteAttribute(writer, "EndType", RunEndType);
            global::Parsing.XmlHelper.WriteAttribute(writer, "EndTimeUnitSubType", EndTimeUnitSubType, 0);
            global::Parsing.XmlHelper.WriteAttribute(writer, "EndTime", endTime);
            global::Parsing.XmlHelper.WriteAttribute(writer, "RunLength", runLengthHours, 0.0);
            global::Parsing.XmlHelper.WriteAttribute(writer, "SpecificReplicationNumber", SpecificReplicationNumber, 1);
            global::Parsing.XmlHelper.WriteAttribute(writer, "RealTimeClock", RealTimeClock);
            global::Parsing.XmlHelper.WriteAttribute(writer, "StopAtEndOfRun", StopAtEndOfRun);
            global::Parsing.XmlHelper.WriteAttribute(writer, "DisableRandomness", DisableRandomness);
            global::Parsing.XmlHelper.WriteAttribute(writer, "LogInteractiveRuntimeData", LogInteractiveRuntimeData);
            global::Parsing.XmlHelper.WriteAttribute(writer, "GenerateProfileReport", GenerateProfileReport);
            global::Parsing.XmlHelper.WriteAttribute(writer, "ReportsEnabled", ReportsEnabled);
            global::Parsing.XmlHelper.WriteAttribute(writer, "UpdateInterval", updateInterval, 1.0);
            global::Parsing.XmlHelper.WriteAttribute(writer, "UpdateTimeUnits", timeUnitIndex, 0);
            global::Parsing.XmlHelper.WriteAttribute(writer, "UpdateEnabled", updateEnabled);
            global::Parsing.XmlHelper.WriteAttribute(writer, "ReplicationLimit", replicationLimit, 0);
            global::Parsing.XmlHelper.WriteAttribute(writer, "ReplicationCount", replicationCount, 0);
            global::Parsing.XmlHelper.WriteAttribute(writer, "StartOffset", startOffset, 0.0);
            global::Parsing.XmlHelper.WriteAttribute(writer, "ConfidenceIntervalType", confidenceIntervalType);
            global::Parsing.XmlHelper.WriteAttribute(writer, "Latitude", latitude, 0.0);
            global::Parsing.XmlHelper.WriteAttribute(writer, "Longitude", longitude, 0.0);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the attributes of the RunSetup element WriteXml writes; an absent attribute leaves
        /// its setting as it is.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            global::Parsing.XmlHelper.ReadAttribute(reader, "StartType", (RunStartType value) => RunStartType = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "StartCurrentTimeType", (RunStartCurrentTimeType value) => runStartCurrentTimeType = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "StartTime", (DateTime value) => startTime = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "TimeZone", (string value) => timeZoneId = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "EndType", (RunEndType value) => RunEndType = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "EndTimeUnitSubType", (int value) => EndTimeUnitSubType = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "EndTime", (DateTime value) => endTime = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "RunLength", (double value) => runLengthHours = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "SpecificReplicationNumber", (int value) => SpecificReplicationNumber = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "RealTimeClock", (bool value) => RealTimeClock = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "StopAtEndOfRun", (bool value) => StopAtEndOfRun = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "DisableRandomness", (bool value) => DisableRandomness = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "LogInteractiveRuntimeData", (bool value) => LogInteractiveRuntimeData = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "GenerateProfileReport", (bool value) => GenerateProfileReport = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "ReportsEnabled", (bool value) => ReportsEnabled = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "UpdateInterval", (double value) => updateInterval = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "UpdateTimeUnits", (int value) => timeUnitIndex = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "UpdateEnabled", (bool value) => updateEnabled = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "ReplicationLimit", (int value) => replicationLimit = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "ReplicationCount", (int value) => replicationCount = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "StartOffset", (double value) => startOffset = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "ConfidenceIntervalType", (StatisticConfidenceIntervalType value) => confidenceIntervalType = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "Latitude", (double value) => latitude = value);
            global::Parsing.XmlHelper.ReadAttribute(reader, "Longitude", (double value) => longitude = value);
        }

        #endregion
    }
}
