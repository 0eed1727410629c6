/*
 * Exposes a sequence of ILookPreview items through a getter only.
 */
using System.Collections.Generic;

namespace App.ModelHelper 
{
	internal interface ILookCollection
	{
		IEnumerable<ILookPreview> Looks { get; }
	}
}
