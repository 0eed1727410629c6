using Dorvetec.Subdermal;
using System.Drawing;

namespace Commands
{
	/// <summary>
	/// Menu entry. Separators, headers and checkboxes use the same type as commands.
	/// </summary>
	internal interface IMenuItem
	{
		// Everything searchable.
		string Text { get; }
		string Description { get; }
		string ShortDescription { get; }

		// Command.
		DorvetecCommand Command { get; }

		// Retrieve command parameter.
		object CommandParameter { get; }

		// Is a separator
		bool IsSeparator { get; }

		// Is header.
		bool IsHeader { get; }

		// Checkbox information.
		bool IsCheckBox { get; }
		bool Checked { get; }

		// Close menu on click.
		bool CloseMenuOnClick { get; }

		// Image.
		Image Icon { get; }
	}
}
