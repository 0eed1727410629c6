/*
 * Presents a list of ObjectInstance rows as a bound table whose columns come from the property
 * definitions of a PropertyGridContext. SetDataView attaches to the context's definition list and
 * rebuilds descriptorGroups, one descriptor array per slot, which RefreshProperties flattens into
 * the collection GetItemProperties hands out. Changes to that definition list arrive in
 * OnSourceListChanged, which updates the groups and raises PropertyDescriptorAdded, Deleted or
 * Changed notifications for bound views. GetValuesFor supplies drop-down choices, either unit
 * names or a definition's value list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.Properties;
using App.Support2;
using App.Tables;
using Csv;
using ValueProviders;

namespace App.Model
{
	internal sealed class ListViewModel : BindingList<ObjectInstance>, ITypedList, IValueProvider2, System.IDisposable
	{
		private PropertyGridContext context;

		private readonly FacilityModel facility;

		/// <summary>
		/// Slot 0 holds the instance name column; the change handler takes the group for definition
		/// n to be slot n + 1.
		/// </summary>
		private readonly List<PropertyDescriptor[]> descriptorGroups = new List<PropertyDescriptor[]>();

		private PropertyDescriptorCollection properties;

		public ListViewModel(FacilityModel aa)
		{
			facility = aa;
			// Starts empty so GetItemProperties has a collection to return before any context is
			// set.
			properties = new PropertyDescriptorCollection(new PropertyDescriptor[0]);
		}

		public void SetDataView(PropertyGridContext aa)
		{
			// The handler is detached from the old context first so it stops rebuilding this list
			// after a switch.
			if (context != null)
			{
				context.Bw().ListChanged -= OnSourceListChanged;
			}
			context = aa;
			if (context != null)
			{
				context.Bw().ListChanged += OnSourceListChanged;
			}
			RebuildDescriptors();
		}

		private void RebuildDescriptors()
		{
            if (context != null)
			{
                var categories = context.Bw().A().Select((PropertyGroup x) => x.Name);
				var displayCategoriesInOrder = context.AdditionalDisplayCategoriesInOrder;
				if (displayCategoriesInOrder != null)
				{
					categories = categories.Concat(displayCategoriesInOrder);
				}
				// Each category maps to its position, so with groups "General", "Size" and extra
				// category "Notes" the keys get 0, 1 and 2; names must be distinct because
				// ToDictionary throws on a repeated key.
				var dictionary = categories.Select((string catName, int aa) => new CategoryPair<string, int>(catName, aa)).ToDictionary((CategoryPair<string, int> aa) => aa.CategoryStr, (CategoryPair<string, int> aa) => aa.Index);
				var collection = (from aa in context.Bw().OrderBy(delegate(PropertyDefinition definition)
				{
					int value = Int32.MaxValue;
					var str = definition.HXd;
					// A definition whose category is null or unknown sorts after all known ones,
					// and OrderBy keeps such ties in source order.
					if (str != null && dictionary.TryGetValue(str, out value))
					{
						return value;
					}
					return Int32.MaxValue;
				})
					select CreateDescriptors(aa)).ToArray();
				descriptorGroups.Clear();
				descriptorGroups.AddRange(collection);
				descriptorGroups.Insert(0, new PropertyDescriptor[1] {
					new InstanceNameDescriptor()
				});
				if (context.GetType() == typeof(Step2))
				{
					descriptorGroups.Insert(1, new PropertyDescriptor[1] {
						new StepTypeDescriptor()
					});
				}
                var list = context.Bx();
				if (list != null)
				{
                    // Extra descriptors that carry a category go to the end, after the definition
                    // columns.
                    foreach (var current in list.Where((PropertyDescriptor aa) => aa.Attributes.OfType<CategoryAttribute>().Any()))
                    {
                        descriptorGroups.Add(new PropertyDescriptor[1] { current });
                    }
                    // The uncategorized ones are inserted at slot 1 in reverse, so for a then b,
                    // inserting b then a leaves a, b right after the instance name, ahead of the
                    // step type.
                    foreach (var current2 in (from aa in list
						where !aa.Attributes.OfType<CategoryAttribute>().Any()
						select aa).Reverse())
                    {
                        descriptorGroups.Insert(1, new PropertyDescriptor[1] { current2 });
                    }
				}
				RefreshProperties();
				return;
			}
			// With no context, the table shows no columns.
			properties = new PropertyDescriptorCollection(null);
			descriptorGroups.Clear();
		}

		private void RefreshProperties()
		{
			// Definitions that produce no descriptors leave empty groups, which are dropped here.
			properties = new PropertyDescriptorCollection(descriptorGroups.Where((PropertyDescriptor[] group) => group.Length != 0).SelectMany((PropertyDescriptor[] group) => group).ToArray());
		}

        private PropertyDescriptor[] CreateDescriptors(PropertyDefinition aa)
		{
			// A definition that fails this check still gets an empty group so slot positions stay
			// aligned.
			if (!aa.c(context.Bw()))
			{
				return Array.Empty<PropertyDescriptor>();
			}
			// Checked before the exclusion test below, so a numeric definition with a unit type
			// and units formatting gets a value column plus a units column.
			if (aa is NumericPropertyDefinition && ((NumericPropertyDefinition)aa).GetUnitType() != 0 && ((NumericPropertyDefinition)aa).FormatDisplayNameWithUnits)
			{
				return new PropertyDescriptor[2]
				{
					new ExperimentDescriptorBase(aa, aa.Name, true, false, true),
					new App.Bindings.ValueDescriptor((NumericPropertyDefinition)aa, true, true)
				};
			}
			if (aa is EntryPointPropertyDefinition || aa is ExcludedItemB)
			{
				return Array.Empty<PropertyDescriptor>();
			}
			return new PropertyDescriptor[1]
			{
				new ExperimentDescriptorBase(aa, aa.Name, true, true, true)
			};
		}

		private void OnSourceListChanged(object aa, ListChangedEventArgs ab)
		{
			switch (ab.ListChangedType)
			{
			default:
				return;
			case ListChangedType.ItemAdded:
				RebuildDescriptors();
				if (descriptorGroups.Count > 0 && ab.NewIndex + 1 < descriptorGroups.Count)
				{
					var array2 = descriptorGroups[ab.NewIndex + 1];
					foreach (var property3 in array2)
					{
						OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, property3));
					}
					return;
				}
				return;
			case ListChangedType.ItemDeleted:
			{
				// The removed group is captured before the rebuild, which no longer contains it.
				PropertyDescriptor[] array3 = null;
				if (descriptorGroups.Count > 0 && ab.NewIndex + 1 < descriptorGroups.Count)
				{
					array3 = descriptorGroups[ab.NewIndex + 1];
				}
				RebuildDescriptors();
				if (array3 == null)
				{
					return;
				}
				var array2 = array3;
				foreach (var property in array2)
				{
					OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, property));
				}
				return;
			}
			case ListChangedType.ItemChanged:
				break;
			}
			// ItemChanged replaces only the affected group rather than rebuilding all of them.
			if (descriptorGroups.Count <= 0 || ab.NewIndex + 1 >= descriptorGroups.Count)
			{
				return;
			}
			PropertyDescriptor[] array = descriptorGroups[ab.NewIndex + 1];
			PropertyDescriptor[] array5 = CreateDescriptors(context.Bw()[ab.NewIndex]);
			descriptorGroups[ab.NewIndex + 1] = array5;
			RefreshProperties();
			// When the counts match, each new descriptor is reported as changed at its new
			// position in the flat collection.
			if (array.Length == array5.Length)
			{
				var array2 = array5;
				foreach (var property5 in array2)
				{
					OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, properties.IndexOf(property5), property5));
				}
				return;
			}
            if (array.Length > array5.Length)
            {
                // Only the trailing descriptors are reported: going from two columns to one
                // deletes the old second one.
                for (int i = array.Length - 1; i >= array5.Length; i--)
                {
                    OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, array[i]));
                }
                return;
            }
            if (array.Length < array5.Length)
            {
                // Going from one column to two reports the new second one as added.
                for (int i = array5.Length - 1; i >= array.Length; i--)
                {
                    OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, array5[i]));
                }
            }
		}

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] aa)
		{
			// List accessors are ignored; the same flat column set is returned for every request.
			return properties;
		}

		public string GetListName(PropertyDescriptor[] aa)
		{
			return null;
		}

		public IList GetValuesFor(string aa, object ab)
		{
		   // A non-null base name means aa names a units column, so the choices are unit names for
		   // the instance's numeric property, filtered through the facility's event hub.
		   var array = NumericPropertyDefinition.ToBasePropertyName(aa);
			if (array != null)
			{
				var currCat = context.Bw().A(array, RuleOrigin.Cod);
				if (currCat is NumericPropertyDefinition catProp)
				{
					if (ab is ObjectInstance currInstance && catProp.dup < currInstance.propertyGroup.Count)
					{
						return new List<string>(UnitConverter.A((currInstance.propertyGroup[catProp.dup] as NumericProperty).GetUnitType(), (IUnitFilterHolder)facility.GetEventHub(), UnitConverter.lxo.eTW));
					}
				}
			}
			else
			{
				// Otherwise aa is a definition name and its value list is returned, or null if no
				// definition has that name.
				return context.Bw()[aa]?.GetValueList(facility);
			}
			return null;
		}

		public void Dispose()
		{
			// The null check makes a second Dispose call do nothing.
			if (context != null)
			{
				context.Bw().ListChanged -= OnSourceListChanged;
				context = null;
			}
		}
	}
}
