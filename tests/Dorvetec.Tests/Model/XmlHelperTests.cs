extern alias DorvetecApp;

using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using DorvetecApp::Parsing;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class XmlHelperTests
    {
        private static string Write(Action<XmlWriter> write)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, XmlSettings.FragmentWriterSettings))
            {
                write(writer);
            }
            return text.ToString();
        }

        private static XmlReader ReaderOn(string xml)
        {
            XmlReaderSettings settings = XmlSettings.ReaderSettings.Clone();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            var reader = XmlReader.Create(new StringReader(xml), settings);
            reader.MoveToContent();
            return reader;
        }

        [Fact]
        public void Values_written_in_any_culture_read_back_and_absent_attributes_keep_their_defaults()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var created = new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Utc);
                string xml = Write(writer =>
                {
                    writer.WriteStartElement("Item");
                    XmlHelper.a(writer, "Name", "Belt 1");
                    XmlHelper.A(writer, "Speed", 2.5, 0.0);
                    XmlHelper.A(writer, "Count", 0, 0);
                    XmlHelper.A(writer, "Visible", true);
                    XmlHelper.A(writer, "Created", created);
                    XmlHelper.A(writer, "Color", Color.FromArgb(128, 10, 20, 30));
                    XmlHelper.A(writer, "Kind", DayOfWeek.Friday);
                    XmlHelper.B(writer, "Description", null);
                    writer.WriteStartElement("Note");
                    writer.WriteString("first");
                    writer.WriteEndElement();
                    writer.WriteStartElement("Unknown");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
                Assert.Contains("Speed=\"2.5\"", xml);
                Assert.DoesNotContain("Count", xml);
                Assert.DoesNotContain("Description", xml);

                string name = null, note = null, description = "unchanged";
                double speed = 0;
                int count = 7;
                bool visible = false, hasDescription = true;
                DateTime read = default;
                Color color = Color.Empty;
                DayOfWeek kind = DayOfWeek.Monday;
                XmlReader reader = ReaderOn(xml + "<After />");
                bool matched = XmlHelper.A(reader, "Item", r =>
                {
                    XmlHelper.A(r, "Name", (string value) => name = value);
                    XmlHelper.A(r, "Speed", (double value) => speed = value);
                    XmlHelper.A(r, "Count", (int value) => count = value);
                    XmlHelper.A(r, "Visible", (bool value) => visible = value);
                    XmlHelper.A(r, "Created", (DateTime value) => read = value);
                    XmlHelper.A(r, "Color", (Color value) => color = value);
                    XmlHelper.A(r, "Kind", (DayOfWeek value) => kind = value);
                    hasDescription = XmlHelper.A(r, "Description", (string value) => description = value);
                }, child => XmlHelper.A(child, "Note", null, text => XmlHelper.ReadContent(text, value => note = value)));

                Assert.True(matched);
                Assert.Equal("Belt 1", name);
                Assert.Equal(2.5, speed);
                Assert.Equal(7, count);
                Assert.True(visible);
                Assert.Equal(created, read);
                Assert.Equal(DateTimeKind.Utc, read.Kind);
                Assert.Equal(Color.FromArgb(128, 10, 20, 30).ToArgb(), color.ToArgb());
                Assert.Equal(DayOfWeek.Friday, kind);
                Assert.False(hasDescription);
                Assert.Equal("unchanged", description);
                Assert.Equal("first", note);
                Assert.Equal("After", reader.Name);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        [Fact]
        public void Another_element_is_left_unread_and_text_that_does_not_convert_keeps_the_default()
        {
            XmlReader reader = ReaderOn("<Other Speed=\"fast\" Visible=\"1\" Kind=\"Someday\" />");
            Assert.False(XmlHelper.A(reader, "Item", null, (XmlHelper.ElementHandler)null));
            Assert.Equal("Other", reader.Name);

            double speed = 1;
            bool visible = false;
            DayOfWeek kind = DayOfWeek.Monday;
            Assert.False(XmlHelper.A(reader, "Speed", (double value) => speed = value));
            Assert.True(XmlHelper.A(reader, "Visible", (bool value) => visible = value));
            Assert.False(XmlHelper.A(reader, "Kind", (DayOfWeek value) => kind = value));
            Assert.Equal(1, speed);
            Assert.True(visible);
            Assert.Equal(DayOfWeek.Monday, kind);
        }
    }
}
