/*
 * Keeps the settings for one dashboard chart item as a pair of axis objects and moves them to and
 * from XML. DashboardChartItem writes nothing when both axes still have IsDefault set. Otherwise
 * it writes the chart item name and then each axis in an element named after the XAxis or YAxis
 * property. When reading, its body callback offers the content first to XAxis and then to YAxis,
 * and each axis reads its own settings by property name. Range bounds are held as object and are
 * kept only when they are a double, an int or a DateTime.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Parsing;

namespace Dorvetec.Containers
{

    /// <summary>
    /// Holds the axis settings of a dashboard chart item and stores them as XML
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DashboardChartItem
    {
        /// <summary>
        /// Tag for XML element to be written
        /// </summary>
        private const string DASHBOARDCHARTITEMAXIS_XML_ELEMENT = "DashboardChartItem";

        [Display(GroupName = "{Tabs}/X-Axis/<XAxis|>")]
        public DashboardChartItemAxis XAxis { get; set; }
        
        [Display(GroupName = "{Tabs}/Y-Axis/<YAxis|>")]
        public DashboardChartItemAxis YAxis { get; set; }


        /// <summary>
        /// Constructor for <see cref="DashboardChartItem"/>
        /// </summary>
        public DashboardChartItem()
        {
           // Both axes start as new default objects. WriteToXML and ReadFromXML use them without
           // null checks, so if a caller assigns null to either property, those methods throw
           // NullReferenceException.
           this.XAxis = new DashboardChartItemAxis();
           this.YAxis = new DashboardChartItemAxis();
        }

        /// <summary>
        /// Writes the dashboard chart item to XML 
        /// </summary>
        public void WriteToXML(XmlWriter writer, string chartName)
        {
            // An item whose two axes both report IsDefault produces no element at all, so nothing
            // is stored under that chart name.
            if (this.XAxis.IsDefault && this.YAxis.IsDefault)
                return;

            writer.WriteStartElement(DASHBOARDCHARTITEMAXIS_XML_ELEMENT);
            // The chart name is written before the axes, and ReadFromXML hands it back through
            // chartItemName.
            XmlHelper.B(writer, "ChartItemName", chartName);
            // Element names come from nameof, so renaming XAxis or YAxis changes the names written
            // here and looked for in ReadFromXML, and XML written under the old names would no
            // longer match.
            this.XAxis.WriteToXML(writer, nameof(XAxis));
            this.YAxis.WriteToXML(writer, nameof(YAxis));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the Dashboard Chart Item from XML
        /// </summary>
        public bool ReadFromXML(XmlReader reader, out string chartItemName)
        {
            // If the ChartItemName callback is never invoked, name keeps this value, so
            // chartItemName comes back as the empty string rather than null.
            string name = string.Empty;
            bool read = XmlHelper.A(reader, DASHBOARDCHARTITEMAXIS_XML_ELEMENT, 
                attr =>
                {
                    // This callback is the only place that sets name, so if it fires more than
                    // once, the last value wins.
                    XmlHelper.A(reader, "ChartItemName", s =>
                    {
                        name = s;
                    });
                    return;
                },
                body =>
                {
                    // Content is offered to XAxis first and then to YAxis. The lambda returns true
                    // when either axis reports that it read the content, and false when neither
                    // does.
                    if (XAxis.ReadFromXML(body, nameof(XAxis)))
                        return true;
                    if (YAxis.ReadFromXML(body, nameof(YAxis)))
                        return true;

                    return false;
                });

            chartItemName = name;
            return read;
        }
    }

    [Obfuscation(Exclude = true)]
    internal class DashboardChartItemAxis
    {
        /// <summary>
        /// IsDefault starts true and is excluded from generated fields. Neither axis's WriteToXML
        /// nor its ReadFromXML touches it, so reading leaves it at its current value.
        /// </summary>
        [Display(GroupName = "<Default>", Order = 1, Name = "Is Default", AutoGenerateField = false)]
        public bool IsDefault { get; set; } = true;

        [Display(GroupName = "<Pane>", Order = 1, Name = "Pane")]
        public string PaneName { get; set; }

        /// <summary>
        /// Each range pairs an Auto flag with Min and Max bounds typed as object, so one property
        /// can hold a number or a date. The Order values run from 1 to 14 across all the groups.
        /// </summary>
        [Display(GroupName = "<Range->/Whole Range", Order = 1, Name = "Auto")]
        public bool WholeRangeAuto { get; set; } = true;
        [Display(GroupName = "<Range->/Whole Range", Order = 2, Name = "Min")]
        public object MinWholeRange { get; set; }
        [Display(GroupName = "<Range->/Whole Range", Order = 3, Name = "Max")]
        public object MaxWholeRange { get; set; }

        [Display(GroupName = "<Range->/Visual Range", Order = 4, Name = "Auto")]
        public bool VisualRangeAuto { get; set; } = true;
        [Display(GroupName = "<Range->/Visual Range", Order = 5, Name = "Min")]
        public object MinVisualRange { get; set; }
        [Display(GroupName = "<Range->/Visual Range", Order = 6, Name = "Max")]
        public object MaxVisualRange { get; set; }

        [Display(GroupName = "<Ticks->/Minor Ticks", Order = 7, Name = "Show Minor Ticks")]
        public bool MinorTicks { get; set; } = true;
        /// <summary>
        /// The DefaultValue of 2 matches the property initializer.
        /// </summary>
        [Display(GroupName = "<Ticks->/Minor Ticks", Order = 8, Name = "Length")]
        [System.ComponentModel.DefaultValue(2)]
        public int MinorLength { get; set; } = 2;
        [Display(GroupName = "<Ticks->/Minor Ticks", Order = 9, Name = "Thickness")]
        public int MinorThickness { get; set; } = 1;
        /// <summary>
        /// Through nameof, this exact casing is also the stored XML name, so renaming the property
        /// changes the name written and read.
        /// </summary>
        [Display(GroupName = "<Ticks->/Minor Ticks", Order = 10, Name = "Count")]
        public int Minorcount { get; set; } = 2;

        [Display(GroupName = "<Ticks->/Major Ticks", Order = 11, Name = "Show Major Ticks")]
        public bool MajorTicks { get; set; } = true;
        [Display(GroupName = "<Ticks->/Major Ticks", Order = 12, Name = "Length")]
        public int MajorLength { get; set; } = 5;
        [Display(GroupName = "<Ticks->/Major Ticks", Order = 13, Name = "Thickness")]
        public int MajorThickness { get; set; } = 1;

        /// <summary>
        /// CrossAxis has no initializer, so it starts false.
        /// </summary>
        [Display(GroupName = "<Crossaxis|>", Order = 14, Name = "Crossaxis")]
        public bool CrossAxis { get; set; }

        public void WriteToXML(XmlWriter writer, string axisName)
        {
            // Each axis becomes one element named by axisName. Its values are written in the same
            // order ReadFromXML reads them: pane, major ticks, minor ticks, whole range, visual
            // range and then cross axis.
            writer.WriteStartElement(axisName);
            XmlHelper.a(writer, nameof(PaneName), PaneName);

            //Write Ticks
            XmlHelper.a(writer, nameof(MajorTicks), MajorTicks);
            // Booleans go to XmlHelper.a and integers to XmlHelper.A, each under the property's
            // own name.
            XmlHelper.A(writer, nameof(MajorLength), MajorLength);
            XmlHelper.A(writer, nameof(MajorThickness), MajorThickness);

            XmlHelper.a(writer, nameof(MinorTicks), MinorTicks);
            XmlHelper.A(writer, nameof(MinorLength), MinorLength);
            XmlHelper.A(writer, nameof(MinorThickness), MinorThickness);
            XmlHelper.A(writer, nameof(Minorcount), Minorcount);

            //Write Whole Range
            XmlHelper.a(writer, nameof(WholeRangeAuto), WholeRangeAuto);
            // A bound is written only when its runtime type is double, int or DateTime. A null
            // bound, or one of any other type, writes nothing under that name, so reading the XML
            // back leaves that property at whatever value it already held.
            if (MinWholeRange is double)
                XmlHelper.A(writer, nameof(MinWholeRange), Convert.ToDouble(MinWholeRange), 0.0);
            else if (MinWholeRange is int)
                XmlHelper.A(writer, nameof(MinWholeRange), Convert.ToInt32(MinWholeRange));
            else if (MinWholeRange is DateTime)
                XmlHelper.A(writer, nameof(MinWholeRange), Convert.ToDateTime(MinWholeRange));
            if (MaxWholeRange is double)
                XmlHelper.A(writer, nameof(MaxWholeRange), Convert.ToDouble(MaxWholeRange), 0.0);
            else if (MaxWholeRange is int)
                XmlHelper.A(writer, nameof(MaxWholeRange), Convert.ToInt32(MaxWholeRange));
            else if (MaxWholeRange is DateTime)
                XmlHelper.A(writer, nameof(MaxWholeRange), Convert.ToDateTime(MaxWholeRange));

            //Write Visual Range
            XmlHelper.a(writer, nameof(VisualRangeAuto), VisualRangeAuto);
            if (MinVisualRange is double)
                XmlHelper.A(writer,nameof(MinVisualRange), Convert.ToDouble(MinVisualRange), 0.0);
            else if (MinVisualRange is int)
                XmlHelper.A(writer, nameof(MinVisualRange), Convert.ToInt32(MinVisualRange));
            else if (MinVisualRange is DateTime)
                XmlHelper.A(writer, nameof(MinVisualRange), Convert.ToDateTime(MinVisualRange));
            if (MaxVisualRange is double)
                XmlHelper.A(writer, nameof(MaxVisualRange), Convert.ToDouble(MaxVisualRange), 0.0);
            else if (MaxVisualRange is int)
                XmlHelper.A(writer, nameof(MaxVisualRange), Convert.ToInt32(MaxVisualRange));
            else if (MaxVisualRange is DateTime)
                XmlHelper.A(writer, nameof(MaxVisualRange), Convert.ToDateTime(MaxVisualRange));

            XmlHelper.a(writer, nameof(CrossAxis), CrossAxis);

            writer.WriteEndElement();
        }

        public bool ReadFromXML(XmlReader reader, string axisName)
        {
            // Every assignment happens inside a callback, so a property whose callback is never
            // invoked keeps its current value, including an initializer default.
            bool read = XmlHelper.A(reader, axisName,
                attr =>
                {
                    XmlHelper.A(reader, nameof(PaneName), r => 
                    {
                        PaneName = r;
                    });

                    //Ticks
                    XmlHelper.A(reader, nameof(MajorTicks), r =>
                    {
                        MajorTicks = r;
                    });
                    XmlHelper.A(reader, nameof(MajorLength), r =>
                    {
                        MajorLength = r;
                    });
                    XmlHelper.A(reader, nameof(MajorThickness), r =>
                    {
                        MajorThickness = r;
                    });

                    XmlHelper.A(reader, nameof(MinorTicks), r =>
                    {
                        MinorTicks = r;
                    });
                    XmlHelper.A(reader, nameof(MinorLength), r =>
                    {
                        MinorLength = r;
                    });
                    XmlHelper.A(reader, nameof(MinorThickness), r =>
                    {
                        MinorThickness = r;
                    });
                    XmlHelper.A(reader, nameof(Minorcount), r =>
                    {
                        Minorcount = r;
                    });

                    //Whole Range
                    XmlHelper.A(reader, nameof(WholeRangeAuto), r =>
                    {
                        this.WholeRangeAuto = r;
                    });
                    {
                        // Each bound is read into a string scoped to its own block, so the same
                        // local name can be used for all four bounds.
                        string stringValueFromXml = string.Empty;
                        XmlHelper.A(reader, nameof(MinWholeRange), r =>
                        {
                            stringValueFromXml = r;
                        });

                        // The text is tried as an invariant-culture double first, then as an int,
                        // then as a DateTime in the current culture. Text such as 5 therefore
                        // comes back as the double 5.0 rather than an int, and text that none of
                        // the three accepts leaves MinWholeRange unchanged.
                        if (!string.IsNullOrEmpty(stringValueFromXml))
                        {
                            if (double.TryParse(stringValueFromXml, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                            {
                                MinWholeRange = d;
                            }
                            else if (Int32.TryParse(stringValueFromXml, out int i))
                            {
                                MinWholeRange = i;
                            }
                            else if (DateTime.TryParse(stringValueFromXml, out DateTime dt))
                            {
                                MinWholeRange = dt;
                            }
                        }
                    }
                    {
                        string stringValueFromXml = string.Empty;
                        XmlHelper.A(reader, nameof(MaxWholeRange), r =>
                        {
                            stringValueFromXml = r;
                        });
                        // MaxWholeRange is parsed the same way: double first, then int, then
                        // DateTime. Empty or unparseable text keeps the current value.
                        if (!string.IsNullOrEmpty(stringValueFromXml))
                        {
                            if (double.TryParse(stringValueFromXml, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                            {
                                MaxWholeRange = d;
                            }
                            else if (Int32.TryParse(stringValueFromXml, out int i))
                            {
                                MaxWholeRange = i;
                            }
                            else if (DateTime.TryParse(stringValueFromXml, out DateTime dt))
                            {
                                MaxWholeRange = dt;
                            }
                        }
                    }

                    //Visual Range
                    XmlHelper.A(reader, nameof(VisualRangeAuto), r =>
                    {
                        VisualRangeAuto = r;
                    });
                    {
                        string stringValueFromXml = string.Empty;
                        XmlHelper.A(reader, nameof(MinVisualRange), r =>
                        {
                            stringValueFromXml = r;
                        });
                        // MinVisualRange is parsed with the same order and fallbacks as the
                        // whole-range bounds.
                        if (!string.IsNullOrEmpty(stringValueFromXml))
                        {
                            if (double.TryParse(stringValueFromXml, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                            {
                                MinVisualRange = d;
                            }
                            else if (Int32.TryParse(stringValueFromXml, out int i))
                            {
                                MinVisualRange = i;
                            }
                            else if (DateTime.TryParse(stringValueFromXml, out DateTime dt))
                            {
                                MinVisualRange = dt;
                            }
                        }
                    }
                    {
                        string stringValueFromXml = string.Empty;
                        XmlHelper.A(reader, nameof(MaxVisualRange), r =>
                        {
                            stringValueFromXml = r;
                        });
                        // MaxVisualRange is parsed with the same order and fallbacks as the other
                        // three bounds.
                        if (!string.IsNullOrEmpty(stringValueFromXml))
                        {
                            if (double.TryParse(stringValueFromXml, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                            {
                                MaxVisualRange = d;
                            }
                            else if (Int32.TryParse(stringValueFromXml, out int i))
                            {
                                MaxVisualRange = i;
                            }
                            else if (DateTime.TryParse(stringValueFromXml, out DateTime dt))
                            {
                                MaxVisualRange = dt;
                            }
                        }
                    }

                    // CrossAxis is read last, matching its position in WriteToXML.
                    XmlHelper.A(reader, nameof(CrossAxis), r =>
                    {
                        CrossAxis = r;
                    });
                    return;
                },
                null);
            return read;
        }
    }
}
