/*
 * A saved, named pivot-grid layout that holds a name, a public/private flag, a ViewState and a set
 * of column-visibility flags. ApplyTo captures the host's current layout into the view, and can
 * show the view's stored columns on the host while it does so. WriteXml and ReadNamedView/ReadXml
 * store the name, the privacy flag and the layout as a NamedView element. Validate rejects a blank
 * name.
 */
using App.Support2;
using App.ViewStates;
using Parsing;
using Resources;
using Dorvetec;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using IInputValidator = LibraryServices.IPromptValidator;

namespace App.Caching
{
	internal class NamedView : IInputValidator
	{
		private NamedViewsHolder owner;

		private string name;

		private bool isPrivate;

		private ViewState viewState;

		/// <summary>
		/// Creates an empty ViewState and, when a host is given, captures the host's layout at
		/// once. With a null host the view stays empty.
		/// </summary>
		internal NamedView(string name, NamedViewsHolder owner, INamedViewHost host, bool useStoredVisibility)
			: this(owner)
		{
			this.name = name;
			viewState = new ViewState();
			if (host != null)
			{
				ApplyTo(host, useStoredVisibility);
			}
		}

		/// <summary>
		/// Starts as DefaultForExperimentsPivotGrids, which is 47 =
		/// Average|Minimum|Maximum|HalfWidth|ScenarioName. WriteXml does not write this field.
		/// </summary>
		[Browsable(false)]
		public ColumnVisibilityFlags columnVisibility = ColumnVisibilityFlags.DefaultForExperimentsPivotGrids;

		/// <summary>
		/// Used by ReadNamedView. The name and viewState stay unset until ReadXml fills them in.
		/// </summary>
		private NamedView(NamedViewsHolder owner)
		{
			this.owner = owner;
		}

		internal NamedViewsHolder GetOwner()
		{
			return owner;
		}

		[Obfuscation(Exclude = true)]
		[Description("The name of this named view")]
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
		[Description("Allows this named view to be used by other pivot grid windows in this model or its experiments")]
		[DefaultValue(true)]
		public bool Public
		{
			get
			{
				return !isPrivate;
			}
			set
			{
				isPrivate = !value;
			}
		}

		[Browsable(false)]
		public ViewState ViewState
		{
			get
			{
				return viewState;
			}
			set
			{
				viewState = value;
			}
		}

		/// <summary>
		/// The host's own columns are saved first because the next step may overwrite them. With
		/// useStoredVisibility, the layout is captured while the host shows this view's columns,
		/// and then the host's columns are put back. Otherwise the view takes on whatever columns
		/// the host shows.
		/// </summary>
		internal void ApplyTo(INamedViewHost host, bool useStoredVisibility)
		{
			ColumnVisibilityFlags currentVisibility = host.GetColumnVisibility();
			if (useStoredVisibility)
			{
				host.SetColumnVisibility(columnVisibility);
			}
			host.GetViewState(viewState);
			if (useStoredVisibility)
			{
				host.SetColumnVisibility(currentVisibility);
			}
			else
			{
				columnVisibility = host.GetColumnVisibility();
			}
		}

		public override string ToString()
		{
			// Private views get a formatted heading, while public views show the bare name.
			if (!Public)
			{
				return string.Format(LocalizedStrings.NamedPivotViewHeadingWithPrivate(), name);
			}
			return name;
		}

		public string GetDisplayName(bool includeOrigin)
		{
			if (includeOrigin)
			{
				// A null owner gives an empty origin in the heading.
				return string.Format(LocalizedStrings.NamedPivotViewHeadingWithOrigin(), name, owner?.DisplayName ?? string.Empty);
			}
			return name;
		}

		public bool Validate(string propertyName, string value, ref string errorText, ref object promptDecisionCache)
		{
			// Only the Name property is checked. A null, empty or whitespace name fails and sets
			// errorText, and every other property passes.
			if (propertyName == PropertyNameResolver<NamedView>.A((NamedView view) => view.Name) && string.IsNullOrWhiteSpace(value))
			{
				errorText = LocalizedStrings.NameForNamedViewError();
				return false;
			}
			return true;
		}

		internal void WriteXml(XmlWriter writer)
		{
			// Writes Name and Private, then the layout element. ViewState.WriteXml writes nothing
			// when the layout is blank.
			writer.WriteStartElement("NamedView");
			XmlHelper.B(writer, "Name", name);
			XmlHelper.A(writer, "Private", isPrivate);
			viewState.WriteXml(writer);
			writer.WriteEndElement();
		}

		internal static NamedView ReadNamedView(XmlReader reader, NamedViewsHolder owner)
		{
			// Returns null when the reader is not on a NamedView element or when ReadXml reports
			// failure.
			if (reader.Name == "NamedView")
			{
				NamedView view = new NamedView(owner);
				if (view.ReadXml(reader))
				{
					return view;
				}
			}
			return null;
		}

		internal bool ReadXml(XmlReader reader)
		{
			// The first delegate reads the Name and Private values. The second handles a child
			// element by replacing viewState with a fresh instance and reading the layout into it.
			return XmlHelper.A(reader, "NamedView", new XmlHelper.ElementReadAction(delegate(XmlReader element)
			{
				XmlHelper.A(reader, "Name", delegate(string value)
				{
					name = value;
				});
				XmlHelper.A(reader, "Private", delegate(bool value)
				{
					isPrivate = value;
				});
			}), new XmlHelper.ElementHandler(delegate(XmlReader element)
			{
				viewState = new ViewState();
				return viewState.ReadXml(element);
			}));
		}

		/// <summary>
		/// Bit flags whose named combinations are sums of bits. DefaultForInteractivePivotGrids has
		/// the same value as Average. ExperimentSpecificColumns (62) is
		/// Minimum|Maximum|HalfWidth|StandardDeviation|ScenarioName, which leaves out Average and
		/// TimePeriod.
		/// </summary>
		[Flags]
		[Obfuscation(Exclude = true)]
		public enum ColumnVisibilityFlags
		{
			None = 0,
			Average = 1,
			Minimum = 2,
			Maximum = 4,
			HalfWidth = 8,
			StandardDeviation = 16,
			ScenarioName = 32,
			TimePeriod = 64,
			DefaultForInteractivePivotGrids = 1,
			DefaultForExperimentsPivotGrids = 47,
			ExperimentSpecificColumns = 62
		}
	}
}
