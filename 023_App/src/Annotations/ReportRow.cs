/*
 * Immutable row of report data holding eleven strings, a GanttRowTree context and three untyped
 * objects, all set once by the constructor and exposed through read-only getters. Nothing is
 * checked or derived, so null arguments pass straight through to the getters.
 */
using GanttRowTree = App.Interop.IGanttControl;
namespace Annotations
{
    class ReportRow
    {
        private readonly string label;
        private readonly string detail;
        private readonly string caption;
        private readonly string note;
        private readonly string status;
        private readonly string remark;
        private readonly string origin;
        private readonly string source;
        private readonly string target;
        private readonly string destination;
        private readonly string summary;
        private readonly GanttRowTree context;
        private readonly object value;
        private readonly object extra;
        private readonly object tag;

        /// <summary>
        /// Parameters map to fields in the order given. Because most of them share the string type,
        /// swapping two arguments still compiles and puts values under the wrong getters.
        /// </summary>
        public ReportRow(string label, string detail, string caption, string note, string status, string remark, string origin, string source, string target, string destination, string summary, GanttRowTree context, object value, object extra, object tag)
        {
            this.label = label;
            this.detail = detail;
            this.caption = caption;
            this.note = note;
            this.status = status;
            this.remark = remark;
            this.origin = origin;
            this.source = source;
            this.target = target;
            this.destination = destination;
            this.summary = summary;
            this.context = context;
            this.value = value;
            this.extra = extra;
            this.tag = tag;
        }

        public string Label => label;

        public string Detail => detail;

        public string Caption => caption;

        public string Note => note;

        public string Status => status;

        public string Remark => remark;

        public string Origin => origin;

        public string Source => source;

        public string Target => target;

        public string Destination => destination;

        public string Summary => summary;

        public GanttRowTree Context => context;

        public object Value => value;

        public object Extra => extra;

        public object Tag => tag;
    }
}
