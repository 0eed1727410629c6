/*
 * Carries one reported warning to event handlers: a time, heading, content, optional details, and
 * an optional run space and context. It can turn its text parts into an XML fragment and back.
 * ToXml writes a Warning element that Parse reads back, but the run space, the context and the
 * handled flag are lost in that round trip. WarningException carries a warning message for
 * throwing and falls back to a resource default.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using App.Tokens;

using AddInContexts;
using Parsing;

// ReSharper disable ConvertToAutoPropertyWhenPossible

namespace App.Diagnostics {
	internal class WarningEventArgs : EventArgs {
		public WarningEventArgs (double time, TokenRunSpace? tokenRunSpace, string heading, string content, string? details) {
			_time = time;
			_runSpace = tokenRunSpace;
			_heading = heading;
			_content = content;
			_details = details;
		}

		public WarningEventArgs (double time, TokenRunSpace? tokenRunSpace, string heading, string content, string? details, RuntimeWarning? context) {
			_time = time;
			_runSpace = tokenRunSpace;
			_heading = heading;
			_content = content;
			_details = details;
			_context = context;
		}

		/// <summary>
		/// Copies every field except the handled flag, so a copy always starts unhandled.
		/// </summary>
		protected WarningEventArgs (WarningEventArgs other) {
			_time = other._time;
			_runSpace = other._runSpace;
			_heading = other._heading;
			_content = other._content;
			_details = other._details;
			_context = other._context;
		}

		public double GetTime () => _time;

		public TokenRunSpace? RunSpace => _runSpace;

		public string GetHeading () => _heading;

		public string GetContent () => _content;

		public string? Details => _details;		// details

		public RuntimeWarning? Context => _context;

		public bool GetHandled () => _handled;

		public void SetHandled (bool handled) => _handled = handled;

		/// <summary>
		/// Any read failure, thrown or reported as false, yields null rather than an exception.
		/// Elements absent from the XML leave heading, content and details as empty strings (never
		/// null) and time as 0. Run space and context are always null here.
		/// </summary>
		public static WarningEventArgs? Parse (string xml) {
			double time = 0d;
			string heading = string.Empty;
			string content = string.Empty;
			string details = string.Empty;

			try {
				using (XmlReader reader = XmlReader.Create(new StringReader(xml), XmlSettings.ReaderSettings)) {
					reader.MoveToContent();
					// The child reader tries Heading, then Content, then Details through
					// short-circuit ||, so each child element is matched against those names in
					// that order.
					if (!XmlHelper.ReadElement(reader, "Warning",
						    r => XmlHelper.ReadAttribute(r, "Time", value => time = value),
						    r => XmlHelper.ReadElement(r, "Heading", null, h => XmlHelper.ReadContent(h, value => heading = value))
						         || XmlHelper.ReadElement(r, "Content", null, c => XmlHelper.ReadContent(c, value => content = value))
						         || XmlHelper.ReadElement(r, "Details", null, d => XmlHelper.ReadContent(d, value => details = value)))) {
						return null;
					}
				}
			}
			catch {
				return null;
			}

			return new WarningEventArgs(time, null, heading, content, details);
		}

		/// <summary>
		/// Returns an XML fragment representing this warning
		/// </summary>
		public string ToXml () {
			StringBuilder sb = new StringBuilder();
			using (XmlWriter xmlWriter = XmlWriter.Create(sb, XmlSettings.FragmentWriterSettings)) {
				xmlWriter.WriteStartElement("Warning");

				XmlHelper.WriteAttribute(xmlWriter, "Time", _time, 0d);
				// Whitespace-only fields are omitted, so parsing the result gives empty strings
				// for them; for example, a heading of three spaces comes back as an empty string.
				if (!string.IsNullOrWhiteSpace(_heading)) {
					xmlWriter.WriteElementString("Heading", _heading);
				}
				if (!string.IsNullOrWhiteSpace(_content)) {
					xmlWriter.WriteElementString("Content", _content);
				}
				if (!string.IsNullOrWhiteSpace(_details)) {
					xmlWriter.WriteElementString("Details", _details);
				}
				xmlWriter.WriteEndElement();
			}

			return sb.ToString();
		}

		private double _time; // time this was reported
		private string _heading;

		private string _content;
		private string? _details;    // optional details
		private bool _handled;
		private TokenRunSpace? _runSpace;									// TokenRunSpace for this warning, may be null!
		private RuntimeWarning? _context;			// warning context, may be null
	}

	internal class WarningException : Exception {
		public WarningException () : this(null) {
		}

		public WarningException (string? message) => _message = message;

		/// <summary>
		/// A null message, as from the parameterless constructor, is replaced by the resource
		/// default each time Message is read.
		/// </summary>
		public override string Message => _message ?? ResourceStrings.DefaultWarningMessage();

		private string? _message;
	}
}
