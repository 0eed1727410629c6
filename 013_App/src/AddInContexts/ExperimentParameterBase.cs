/*
 * Holds one named experiment parameter with a type, a source key and label, and a string value,
 * and writes and reads it as a Parameter XML element. ApplyValue accepts text only when it parses
 * as the parameter's type, or, for list parameters, when it matches a value the subclass obtains
 * from the add-in; rejected text leaves the value unchanged. ReadXml drives ReadAttributes, which
 * may rename the parameter and set its type, and ReadContent, which takes the element text as the
 * value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using Csv;
using Parsing;
using GalteZa;
using GalteZa.Extensions;

namespace AddInContexts
{
	internal abstract class ExperimentParameterBase : IExperimentParameter
	{
		public string Name
		{
			get
			{
				return this.name;
			}
		}

		protected ExperimentParameterBase()
		{
		}

		[SpecialName]
		public string GetSourceKey()
		{
			return this.sourceKey;
		}

		[SpecialName]
		public string GetSourceLabel()
		{
			return this.sourceLabel;
		}

		internal void ApplyValue(string text, IExperimentationAddIn addIn)
		{
			switch (this.Type)
			{
			case ExperimentParameterType.Double:
			{
				double num;
				// Parsing uses the invariant culture with NumberStyles.Any, so text such as
				// 1,234.5 is accepted. The text itself is stored, not the parsed number, so its
				// formatting is kept.
				if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out num))
				{
					this.Value = text;
				}
				break;
			}
			case ExperimentParameterType.Int:
			{
				int num2;
				if (int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out num2))
				{
					this.Value = text;
				}
				break;
			}
			case ExperimentParameterType.List:
			{
				IEnumerable<string> parameterListValuesFromAddIn = this.GetParameterListValuesFromAddIn(addIn);
				// A null list from the subclass means no text can be accepted, so the current
				// value is kept.
				if (parameterListValuesFromAddIn == null)
				{
					break;
				}
				foreach (string listValue in parameterListValuesFromAddIn)
				{
					if (NameComparer.a(text, listValue))
					{
						this.Value = text;
						// This break only leaves the foreach; the first matching list value sets
						// the value.
						break;
					}
				}
				break;
			}
			}
		}

		internal void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Parameter");
			XmlHelper.a(writer, "Name", this.Name);
			XmlHelper.a(writer, "ParameterType", this.Type.ToString());
			// The value goes in as element text after the Name and ParameterType attributes, and
			// ReadContent reads it back as text.
			writer.WriteString(this.Value);
			writer.WriteEndElement();
		}

		protected bool ReadXml(XmlReader reader)
		{
			return XmlHelper.A(reader, "Parameter", new XmlHelper.ElementReadAction(this.ReadAttributes), new XmlHelper.ElementHandler(this.ReadContent));
		}

		private void ReadAttributes(XmlReader reader)
		{
			string attribute = reader.GetAttribute("Name");
			// The name is replaced only when the attribute is present, non-empty and
			// NameComparer.a returns false for it and the current name.
			if (!string.IsNullOrEmpty(attribute) && !NameComparer.a(attribute, this.Name))
			{
				this.name = attribute;
			}
			XmlHelper.A<ExperimentParameterType>(reader, "ParameterType", true, new Action<ExperimentParameterType>(this.SetType));
		}

		private void SetType(ExperimentParameterType parameterType)
		{
			this.type = parameterType;
		}

		private bool ReadContent(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Text)
			{
				string text = reader.ReadString();
				// Empty text is ignored, so a value that is already set survives.
				if (!string.IsNullOrEmpty(text))
				{
					this.Value = text;
				}
				return true;
			}
			return false;
		}

		public ExperimentParameterType Type
		{
			get
			{
				return this.type;
			}
		}

		public string Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		protected abstract IEnumerable<string> GetParameterListValuesFromAddIn(IExperimentationAddIn p0);

		protected ExperimentParameterBase(string name, ExperimentParameterType type, string sourceKey, string sourceLabel)
		{
			this.name = name;
			this.type = type;
			this.sourceKey = sourceKey;
			this.sourceLabel = sourceLabel;
		}

		private string name;

		private ExperimentParameterType type;

		private string sourceKey;

		private string sourceLabel;

		private string value;

		protected const string ParameterElementName = "Parameter";
	}
}
