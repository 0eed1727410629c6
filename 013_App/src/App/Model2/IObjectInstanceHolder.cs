/*
 * Exposes the AttachedObjectType instance an implementer holds, through a getter only.
 */
using App.Facility;

namespace App.Model2
{
	internal interface IObjectInstanceHolder
	{
		AttachedObjectType ObjectInstance { get; }
	}
}
