using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using BrideLin.DTO;
using Newtonsoft.Json;
using Xunit;

namespace Dorvetec.Tests.Portal
{
    /// <summary>
    /// The log records that result queries return: their shown end and duration, their hour
    /// offsets for the Gantt views, re-timed copies, and the expression values they carry.
    /// </summary>
    public class PortalRecordTests
    {
        static readonly DateTime ResultSetStart = new DateTime(2024, 3, 4, 6, 0, 0);
        static readonly DateTime Start = new DateTime(2024, 3, 4, 8, 0, 0);
        static readonly DateTime End = new DateTime(2024, 3, 4, 11, 30, 0);
        static readonly DateTime NoEnd = DateTime.MaxValue.AddHours(-1);

        static ConstraintRecordDTO Constraint(DateTime end, string station = "Station1") =>
            new ConstraintRecordDTO(ResultSetStart, Start, end, "E1", "Entity 1", 3, Color.Red, "Red", "Facility", station, "MaterialAvailability", "M1", "Material 1", Color.Blue, "Blue", "waits for material", true);

        static ResourceUsageRecordDTO ResourceUsage(DateTime end) =>
            new ResourceUsageRecordDTO(ResultSetStart, Start, end, "R1", "Resource 1", "Nodes", "Group", "List", "Input@Server1", "E1", "Entity 1", 3, true, 1, 1, 1, "Red", "Blue", "Black", "Entity 1", Color.Red, Color.Blue, Color.Black, true, "Machines", true);

        static TransporterUsageRecordDTO TransporterUsage(DateTime end) =>
            new TransporterUsageRecordDTO(Start, ResultSetStart, Start, end, end, "T1", "Truck 1", "Red", Color.Red, false, "E1", "Entity 1", "Blue", Color.Blue, 3, "Input@Server1", "Output@Server2", true);

        static TaskRecordDTO TaskRecord(DateTime end) =>
            new TaskRecordDTO(ResultSetStart, Start, end, 3, "E1", "Entity 1", "F1", "Facility", "", "Sequence", "Drill", true);

        static void AssertShownEndAndOffsets<T>(T bounded, T openEnded) where T : ILogStartEndTimeRecord<T>
        {
            Assert.Equal(End, bounded.DisplayableEndTime);
            Assert.Equal(3.5, bounded.Duration);
            Assert.Equal(2.0, bounded.StartTimeOffset);
            Assert.Equal(5.5, bounded.EndTimeOffset);
            Assert.Null(openEnded.DisplayableEndTime);
            Assert.Null(openEnded.Duration);
        }

        [Fact]
        public void Records_show_end_and_duration_only_when_they_end_and_place_times_in_hours_from_the_result_set_start()
        {
            AssertShownEndAndOffsets(Constraint(End), Constraint(NoEnd));
            AssertShownEndAndOffsets(ResourceUsage(End), ResourceUsage(NoEnd));
            AssertShownEndAndOffsets(TransporterUsage(End), TransporterUsage(NoEnd));
            AssertShownEndAndOffsets(TaskRecord(End), TaskRecord(NoEnd));
        }

        [Fact]
        public void A_retimed_record_is_a_copy_measured_from_the_same_result_set_start()
        {
            var original = ResourceUsage(End);
            original.ExpressionValues = new[] { new LogExpressionValueDTO { Name = "Batch", IntValue = 4 } };

            var copy = original.WithStartEndTime(Start.AddHours(1), Start.AddHours(2));

            Assert.NotSame(original, copy);
            Assert.Equal(Start, original.StartTime);
            Assert.Equal(End, original.EndTime);
            Assert.Equal(3.0, copy.StartTimeOffset);
            Assert.Equal(1.0, copy.Duration);
            Assert.Same(original.ExpressionValues, copy.ExpressionValues);
        }

        [Fact]
        public void A_constraint_record_keeps_its_type_as_text_and_names_a_missing_station()
        {
            var record = Constraint(End, station: "  ");

            Assert.Equal("[None]", record.StationName);
            Assert.Equal("MaterialAvailability", record.ConstraintTypeId);
            Assert.Equal(GalteZa.ConstraintType.Unknown, record.ConstraintType);
        }

        [Fact]
        public void Expression_values_come_back_from_json_as_the_type_they_were_sent_as()
        {
            var sent = new[]
            {
                new LogExpressionValueDTO { Name = "Waits", RealValue = 2.5 },
                new LogExpressionValueDTO { Name = "Queue", IntValue = 7 },
                new LogExpressionValueDTO { Name = "Shift", TimeSpanValue = TimeSpan.FromMinutes(90) },
            };

            var json = JsonConvert.SerializeObject(sent);
            var read = JsonConvert.DeserializeObject<LogExpressionValueDTO[]>(json);

            Assert.DoesNotContain("\"Value\"", json);
            Assert.Equal(2.5, read[0].RealValue);
            Assert.Null(read[0].IntValue);
            Assert.Equal(7, read[1].IntValue);
            Assert.Null(read[1].RealValue);
            Assert.Equal(TimeSpan.FromMinutes(90), read[2].Value);
            Assert.Null(read[2].StringValue);
        }

        [Fact]
        public void Expression_values_are_written_as_fields_of_the_record_and_colours_as_argb_numbers()
        {
            var record = TaskRecord(End);
            record.ExpressionValues = new[]
            {
                new LogExpressionValueDTO { Name = "Operator", StringValue = "Ann" },
                new LogExpressionValueDTO { Name = "Colour", ColorValue = Color.FromArgb(255, 0, 128, 0) },
                new LogExpressionValueDTO { RealValue = 1 },
            };

            var json = System.Text.Json.JsonSerializer.Serialize(record);
            using var document = System.Text.Json.JsonDocument.Parse(json);
            var fields = document.RootElement;

            Assert.Equal("Ann", fields.GetProperty("Operator").GetString());
            Assert.Equal(Color.FromArgb(255, 0, 128, 0).ToArgb(), fields.GetProperty("Colour").GetInt32());
            Assert.False(fields.TryGetProperty("ExpressionValues", out _));
            Assert.False(fields.TryGetProperty("AdditionalExpressions", out _));
            Assert.Equal(3.5, fields.GetProperty("Duration").GetDouble());
            Assert.Empty(TaskRecord(End).AdditionalExpressions);
        }

        [Fact]
        public void Colour_expression_values_are_argb_numbers_under_a_culture_with_another_minus_sign()
        {
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NegativeSign = "\u2212";
            var saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = culture;
            try
            {
                var colour = new[] { new LogExpressionValueDTO { Name = "Colour", ColorValue = Color.Red } };
                var review = new InventoryReviewRecordDTO(ResultSetStart, Start, "M1", "S1", "Site 1", 5, 0, 0, 0, 5, null, null, null, null, null, 0) { ExpressionValues = colour };
                var task = TaskRecord(End);
                task.ExpressionValues = colour;

                Assert.Equal(Color.Red.ToArgb(), ((System.Text.Json.JsonElement)review.AdditionalExpressions["Colour"]).GetInt32());
                Assert.Equal(Color.Red.ToArgb(), ((System.Text.Json.JsonElement)task.AdditionalExpressions["Colour"]).GetInt32());
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
