using System.Drawing;

namespace GalteZa.Extensions
{
	/// <summary>
	/// An add-in run on demand from the design window.
	/// </summary>
	public interface IDesignAddIn
	{
		string Name { get; }
		string Description { get; }
		Image Icon { get; }
		void Execute(IDesignContext context);
	}
}
