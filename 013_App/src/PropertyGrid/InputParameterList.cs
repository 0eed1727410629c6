/*
 * A binding list of input parameters tied to one facility model. Each insert, removal or
 * replacement also updates the model's markers and then renumbers the list indices of the
 * parameters that model owns. The accumulator lookup in InputParameter2 relies on these indices.
 * Writing to XML emits only the owned parameters inside one wrapper element, and reading passes
 * each child element to the parameter factory.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Dorvetec.DorvetecEnums;

namespace PropertyGrid;

/// <summary>
/// Used to contain all user specified input parameters of a model.
/// </summary>
class InputParameterList : BindingList<ValueProviders.InputParameter2>
{
	readonly App.Facility.FacilityModel owner ;
	const    string ElementName = "InputParameters";

	public InputParameterList(App.Facility.FacilityModel model)
	{
		owner = model;
	}

	/// <summary>
	/// The index counts every item, owned or not, so an owned parameter's stored index always
	/// matches its position in this list. Items owned by another model keep whatever index they
	/// had.
	/// </summary>
	internal void UpdateIndices()
	{
		var index = 0;

		foreach (var parameter in this)
		{
			if (parameter.IsOwnedBy(owner))
			{
				parameter.SetListIndex(index);
			}

			index++;
		}
	}

	protected override void InsertItem(int index, ValueProviders.InputParameter2 item)
	{
		base.InsertItem(index, item);
		owner.RemoveMarkerAt(item, index);
		UpdateIndices();
	}

	protected override void RemoveItem(int index)
	{
		var item = this[index];

		// Raised before the base removal, so handlers can still see the item at its index.
		OnListChanged(new App.Support2.ListItemChangedArgs(item, index));

		base.RemoveItem(index);
		owner.DeleteMarker(item);

		UpdateIndices();
	}

	public void ReplaceAt(int index, ValueProviders.InputParameter2 parameter)
	{
		var previous = this[index];
		// When the same instance is passed, nothing is assigned and no marker changes, but the
		// indices are still refreshed.
		if (previous != parameter)
		{
			this[index] = parameter;
			owner.ReplaceMarker(index, previous, parameter);
		}

		UpdateIndices();
	}

	/// <summary>
	/// Return, by name, the user defined input parameter
	/// </summary>
	internal ValueProviders.InputParameter2 FindByName(string name)
	{
		// Returns null when no name matches.
		return Items.FirstOrDefault(parameter => Csv.NameComparer.a(parameter.Name, name));
	}

	public IEnumerable<ValueProviders.InputParameter2> FilterByName(string name)
	{
		return this.Where(parameter => Csv.NameComparer.a(name, parameter.Name));
	}

	public IEnumerable<ValueProviders.InputParameter2> FindAllByName(string name) => FilterByName(name);

	internal void WriteXml(XmlWriter writer, Parsing.XmlWriteContext context)
	{
		// An empty list writes no element at all. A list holding only parameters owned by other
		// models still writes an empty wrapper.
		if (Count > 0)
		{
			writer.WriteStartElement(ElementName);
			foreach (ValueProviders.InputParameter2 parameter in Items)
			{
				if (parameter.IsOwnedBy(owner))
				{
					parameter.WriteXml(writer);
				}
			}

			writer.WriteEndElement();
		}
	}

	public bool ReadXml(XmlReader reader, AddInContexts.LoadContext context)
	{
		// The callback reports success only when the factory recognises the element and returns a
		// parameter.
		return Parsing.XmlHelper.A(reader, ElementName, null, (elementReader) => ValueProviders.InputParameter2.ReadInputParameter(reader, context, owner) != null);
	}
}
