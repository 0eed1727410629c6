/*
 * Models a named camera tour: a CameraSequence has a name, an optional one-character hot key and
 * an ordered list of entries, each naming a named view of the owning chart model with a dwell time
 * and a time to the next view. An entry resolves its view by name through the owner's model
 * whenever its name is set, keeps the typed name when nothing matches, and reports that through
 * IDataErrorInfo. SequenceEntryList lets a grid add entries, offers the model's view names as
 * choices and exposes the entry's properties. Sequences and entries read and write nested
 * CameraSequence, CameraSequenceEntries and CameraSequenceEntry elements, and RebindEntries
 * re-resolves every entry against the current views.
 */
namespace Bindings
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Reflection;
	using System.Xml;
	using Interop;
	using Packaging;
	using XmlHelper = Parsing.XmlHelper;
	using Publishing;

	internal class CameraSequence : IValueValidator
	{
		public class SequenceEntry : IDataErrorInfo
		{
			private readonly CameraSequence owner;
			/// <summary>
			/// namedView is the resolved view and namedViewName the raw name last set; the name is
			/// kept even when no view matches so Error can report it.
			/// </summary>
			private Charts.NamedView namedView;
			private string namedViewName;

			/// <summary>
			/// New entries move on after 2 seconds and stay 5 seconds until edited or read from
			/// XML.
			/// </summary>
			private System.TimeSpan timeToNextView = System.TimeSpan.FromSeconds(2);
			private System.TimeSpan timeToStay = System.TimeSpan.FromSeconds(5);
			private const string EntryElementName = "CameraSequenceEntry";

			public SequenceEntry(CameraSequence owner)
			{
				this.owner = owner;
			}

			[DisplayName("Named View")]
			[Obfuscation(Exclude = true)]
			[Dorvetec.Containers.SpecialEditor(Factories.StatisticField.Minimum)]
			public string NamedViewName
			{
				get
				{
					// A resolved view wins, so if that view is renamed the entry reports the new
					// name.
					if (namedView != null)
					{
						return namedView.Name;
					}
					return namedViewName;
				}
				set
				{
					namedViewName = value;
					// Takes the first view whose Name equals the given name exactly, or null when
					// none does.
					namedView = owner.model.GetNamedViews().FirstOrDefault(MatchesName);
				}
			}

			[Browsable(false)]
			public bool HasNamedView => namedView != null;

			[Browsable(false)]
			public AddInRegistry.CameraView NamedViewCamera
			{
				get
				{
					if (namedView != null)
					{
						return namedView.Camera;
					}
					// Without a resolved view the caller gets an all-default CameraView.
					return default(AddInRegistry.CameraView);
				}
			}

			[Browsable(false)]
			public TimeSpan TimeToStay
			{
				get
				{
					return timeToStay;
				}
				set
				{
					timeToStay = value;
				}
			}

			[DisplayName("Seconds To Stay")]
			[Obfuscation(Exclude = true)]
			public double TimeToStayInSeconds
			{
				get
				{
					return TimeToStay.TotalSeconds;
				}
				set
				{
					// Negative seconds are accepted here and only flagged by Error and the
					// indexer; e.g. 2.5 becomes a TimeSpan of 2.5 seconds.
					TimeToStay = System.TimeSpan.FromSeconds(value);
				}
			}

			[Browsable(false)]
			public TimeSpan TimeToNextView
			{
				get
				{
					return timeToNextView;
				}
				set
				{
					timeToNextView = value;
				}
			}

			[DisplayName("Seconds To Next View")]
			[Obfuscation(Exclude = true)]
			public double TimeToNextViewInSeconds
			{
				get
				{
					return TimeToNextView.TotalSeconds;
				}
				set
				{
					TimeToNextView = System.TimeSpan.FromSeconds(value);
				}
			}

			public void Rebind()
			{
				// Reassigning the name re-runs the lookup: a renamed but still listed view stays
				// bound under its new name, while a view no longer in the model leaves namedView
				// null unless another view has that name.
				NamedViewName = NamedViewName;
			}

			public void WriteXml(XmlWriter writer, ItemWriter context)
			{
				writer.WriteStartElement(EntryElementName);
				XmlHelper.WriteOptionalAttribute(writer, "NamedView", NamedViewName);
				XmlHelper.WriteAttribute(writer, "TimeToStay", TimeToStay);
				XmlHelper.WriteAttribute(writer, "TimeToNextView", TimeToNextView);
				writer.WriteEndElement();
			}

			private bool ReadXml(XmlReader reader, ItemReader context)
			{
				// Only attributes are read; the entry element has no children.
				return XmlHelper.ReadElement(reader, EntryElementName, ReadAttributes, null);
			}

			public static SequenceEntry FromXml(XmlReader reader, ItemReader context, CameraSequence camSequence)
			{
				// Returns null when the reader is not on an entry element so the caller can skip
				// it; the result of ReadXml is not checked.
				if (reader.Name == EntryElementName)
				{
					SequenceEntry entry = new SequenceEntry(camSequence);
					entry.ReadXml(reader, context);
					return entry;
				}
				return null;
			}

			[Browsable(false)]
			public string Error
			{
				get
				{
					// Checks run in order and the first failure is returned; a blank name with no
					// view passes.
					if (namedView == null && !string.IsNullOrWhiteSpace(namedViewName))
					{
						return "No named view defined of this name";
					}
					if (TimeToStay < TimeSpan.Zero)
					{
						return "Seconds To Stay must be greater than or equal to zero.";
					}
					if (TimeToNextView < TimeSpan.Zero)
					{
						return "Seconds To Next View must be greater than or equal to zero.";
					}
					return null;
				}
			}

			public string this[string columnName]
			{
				get
				{
					// Each column name is compared with the property name taken from the lambda,
					// and only that column's rule is checked.
					if (columnName == PropertyNameHelper<SequenceEntry>.GetName<string>((SequenceEntry r) => r.NamedViewName))
					{
						if (namedView == null && !string.IsNullOrWhiteSpace(namedViewName))
						{
							return "No named view defined of this name";
						}
					}
					else if (columnName == PropertyNameHelper<SequenceEntry>.GetName<double>((SequenceEntry r) => r.TimeToStayInSeconds))
					{
						if (TimeToStay < TimeSpan.Zero)
						{
							return "Value must be greater than or equal to zero.";
						}
					}
					else if (columnName == PropertyNameHelper<SequenceEntry>.GetName<double>((SequenceEntry r) => r.TimeToNextViewInSeconds) && TimeToNextView < TimeSpan.Zero)
					{
						return "Value must be greater than or equal to zero.";
					}
					return null;
				}
			}

			private bool MatchesName(Charts.NamedView namedView)
			{
				return namedView.Name == namedViewName;
			}

			private void ReadAttributes(XmlReader reader)
			{
				// The name goes through the NamedViewName setter, so the view is resolved from the
				// model as the entry loads; if it is not found then, the name is kept until
				// Rebind.
				XmlHelper.ReadAttribute(reader, "NamedView", new Action<string>(SetNamedViewName));
				XmlHelper.ReadAttribute(reader, "TimeToStay", new Action<TimeSpan>(SetTimeToStay));
				XmlHelper.ReadAttribute(reader, "TimeToNextView", new Action<TimeSpan>(SetTimeToNextView));
			}

			private void SetNamedViewName(string value)
			{
				NamedViewName = value;
			}

			private void SetTimeToStay(TimeSpan value)
			{
				TimeToStay = value;
			}

			private void SetTimeToNextView(TimeSpan value)
			{
				TimeToNextView = value;
			}
		}

		public class SequenceEntryList : BindingList<SequenceEntry>, IValuesProvider, ITypedList
		{
			/// <summary>
			/// Built once for the type and returned for any listAccessors.
			/// </summary>
			private static readonly PropertyDescriptorCollection ItemProperties = TypeDescriptor.GetProperties(typeof(SequenceEntry));
			private readonly CameraSequence owner;

			public SequenceEntryList(CameraSequence owner)
			{
				this.owner = owner;
				AllowNew = true;
				AllowRemove = true;
				AllowEdit = true;
			}

			protected override object AddNewCore()
			{
				SequenceEntry entry = new SequenceEntry(owner);
				Add(entry);
				return entry;
			}

			public System.Collections.IList GetValuesFor(string propertyName, object item)
			{
				if (propertyName == PropertyNameHelper<SequenceEntry>.GetName<string>((SequenceEntry nvr) => nvr.NamedViewName))
				{
					// Only NamedViewName gets a choice list, the names of all named views in the
					// owner's model; other properties get null.
					return owner.model.GetNamedViews().Select(namedView => namedView.Name).ToList();
				}
				return null;
			}

			public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
			{
				return ItemProperties;
			}

			public string GetListName(PropertyDescriptor[] listAccessors)
			{
				return null;
			}

		}

		private readonly Curves.DataBoundChart model;
		private string hotKey;
		private string name;
		private SequenceEntryList sequenceEntries;

		private const string ElementName = "CameraSequence";
		private const string EntriesElementName = "CameraSequenceEntries";

		/// <summary>
		/// Leaves name and hotKey null until set or read from XML.
		/// </summary>
		internal CameraSequence(Curves.DataBoundChart model)
		{
			this.model = model;
		}

		public CameraSequence(Curves.DataBoundChart model, string name, string hotKey)
			: this(model)
		{
			this.name = name;
			this.hotKey = hotKey;
		}

		[Obfuscation(Exclude = true)]
		[DisplayName("Sequence Name")]
		[Description("The name of this named view sequence")]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		[Obfuscation(Exclude = true)]
		[Description("The key used to go to this named view sequence")]
		public string HotKey
		{
			get
			{
				return hotKey;
			}
			set
			{
				hotKey = value;
			}
		}

		[Obfuscation(Exclude = true)]
		[DisplayName("Views")]
		public SequenceEntryList SequenceEntries
		{
			get
			{
				// The entry list is created on first access and bound to this sequence.
				if (sequenceEntries == null)
				{
					sequenceEntries = new SequenceEntryList(this);
				}
				return sequenceEntries;
			}
		}

		public override string ToString()
		{
			// With name "Tour" and hot key "T" this gives "Tour (T)"; a blank hot key gives just
			// "Tour".
			return string.Format(string.IsNullOrWhiteSpace(hotKey) ? "{0}" : "{0} ({1})", name, hotKey);
		}

		public void RebindEntries()
		{
			foreach (SequenceEntry item in SequenceEntries)
			{
				item.Rebind();
			}
		}

		public void WriteXml(XmlWriter writer, ItemWriter context)
		{
			writer.WriteStartElement(ElementName);
			XmlHelper.WriteOptionalAttribute(writer, "Name", Name);
			XmlHelper.WriteOptionalAttribute(writer, "HotKey", HotKey);
			// The entries wrapper is written only when there is at least one entry.
			if (SequenceEntries.Count > 0)
			{
				writer.WriteStartElement(EntriesElementName);
				foreach (SequenceEntry sequenceEntry in SequenceEntries)
				{
					sequenceEntry.WriteXml(writer, context);
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		public void ReadXml(XmlReader reader, ItemReader context)
		{
			XmlHelper.ReadElement(reader, ElementName, delegate (XmlReader xmlReader)
			{
				XmlHelper.ReadAttribute(reader, "Name", delegate (string v)
				{
					Name = v;
				});
				XmlHelper.ReadAttribute(reader, "HotKey", delegate (string v)
				{
					HotKey = v;
				});
			}, delegate (XmlReader xmlReader)
			{
				return XmlHelper.ReadElement(xmlReader, EntriesElementName, null, delegate (XmlReader xmlReader2)
				{
					// Non-entry children give null, and false is returned without adding anything.
					SequenceEntry entry = SequenceEntry.FromXml(reader, context, this);
					if (entry != null)
					{
						SequenceEntries.Add(entry);
						return true;
					}
					return false;
				});
			});
		}

		public static CameraSequence FromXml(XmlReader reader, ItemReader context, Curves.DataBoundChart model)
		{
			// Returns null unless the reader is on a CameraSequence element.
			if (reader.Name == ElementName)
			{
				CameraSequence sequence = new CameraSequence(model);
				sequence.ReadXml(reader, context);
				return sequence;
			}
			return null;
		}

		public bool Validate(string propertyName, string value, ref string errorText, ref object promptDecisionCache)
		{
			// A blank name is rejected, whatever the hot key.
			if (propertyName == PropertyNameHelper<CameraSequence>.GetName<string>((CameraSequence nv) => nv.Name) && string.IsNullOrWhiteSpace(value))
			{
				errorText = StringProvider.NameRequired();
				return false;
			}
			// A blank hot key is allowed; otherwise it must be one character, e.g. "AB" fails as
			// too long.
			if (propertyName == PropertyNameHelper<CameraSequence>.GetName<string>((CameraSequence nv) => nv.HotKey) && !string.IsNullOrWhiteSpace(value))
			{
				if (value.Length > 1)
				{
					errorText = StringProvider.HotKeyTooLong();
					return false;
				}
				if (model != null)
				{
					// The model returns the error text, and an empty or null text counts as valid;
					// with no model a one-character key is accepted.
					errorText = model.ValidateHotKey(value);
					return string.IsNullOrEmpty(errorText);
				}
			}
			return true;
		}
	}
}
