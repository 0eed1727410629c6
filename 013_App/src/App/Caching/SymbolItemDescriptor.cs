using System;
using System.ComponentModel;
using System.Drawing;
using App.Definitions;
using AgentStatistics;
using Editing;
using Dorvetec;
using App.Support2;

namespace App.Caching
{
	/// <summary>
	/// Adapts a data binding to <see cref="IItemDescriptor"/>.
	/// </summary>
	internal class SymbolItemDescriptor(ModelContext context, NamedDataBinding binding) : IItemDescriptor, INotifyPropertyChanged
	{
		#region Properties
		/// <summary>
		/// Gets the adapted binding.
		/// </summary>
		public NamedDataBinding GetSymbol()
		{
			// Returns the binding passed to the constructor; the other members build on it.
			return binding;
		}
		#endregion

		#region IItemDescriptor Members
		/// <summary>
		/// Gets object item.
		/// </summary>
		public object Item
		{
			// The descriptor itself is the item, so consumers get this adapter rather than the raw
			// binding.
			get { return this; }
		}

		/// <summary>
		/// Gets object name.
		/// </summary>
		public string Name
		{
			get
			{
				// The display name and the data source name are joined by a single space, for
				// example "Speed Agents".
				return GetSymbol().GetDisplayName(context) + " " + GetSymbol().GetDataSource().Name;
			}
		}

		/// <summary>
		/// Gets object group.
		/// </summary>
		public string Group
		{
			// Every adapted binding falls into the same localized group.
			get { return LocalizedStrings.ClassicBindingDescriptorGroup(); }
		}

		/// <summary>
		/// Gets group importance.
		/// </summary>
		public int GroupImportance
		{
			// A fixed importance of 0 gives all these descriptors the same group rank.
			get { return 0; }
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		public string DisplayName
		{
			get { return Name; }
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		public string Description
		{
			get { return String.Empty; }
		}

		/// <summary>
		/// Gets the object type.
		/// </summary>
		public string ObjectType
		{
			get { return LocalizedStrings.ClassicBindingDescriptorType(); }
		}

		/// <summary>
		/// Gets object category name.
		/// </summary>
		public string Category
		{
			get { return String.Empty; }
		}

		/// <summary>
		/// Index of icon to display.
		/// </summary>
		public int IconIndex
		{
			// -1 means no icon index is supplied.
			get { return -1; }
		}

		/// <summary>
		/// Index of state icon to display.
		/// </summary>
		public int StateIconIndex
		{
			get { return -1; }
		}

		/// <summary>
		/// Gets object icon.
		/// </summary>
		public Image Icon
		{
			get { return null; }
		}

		/// <summary>
		/// Gets string summary to display in add-in.
		/// </summary>
		public string Summary
		{
			get { return String.Empty; }
		}

		/// <summary>
		/// Rename to another name. No-op.
		/// </summary>
		/// <param name="newName">New name to change to.</param>
		public void Rename(string newName)
		{
		}

		/// <summary>
		/// Determine if rename is valid.
		/// </summary>
		/// <param name="trialName">Proposed new name.</param>
		/// <param name="errorText">Error to show if rename is invalid.</param>
		/// <returns>False always.</returns>
		public bool CanRenameTo(string trialName, ref string errorText)
		{
			// Renaming through this descriptor is never allowed, matching the no-op Rename.
			return false;
		}

		/// <summary>
		/// Event for when property changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Call to fire off property changed events.
		/// </summary>
		/// <param name="propType">Property that changed.</param>
		public void RaisePropertyChanged(string propType)
		{
			// Nothing is raised when no handler is attached.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propType));
			}
		}
		#endregion
	}
}
