/*
 * Disposable pair of construction lines whose visibility, position and direction are each set
 * separately.
 */
using System;

namespace App.Model2
{
	internal interface IConstructionLines : IDisposable
	{
		// Update line data.
		void SetXLine(bool isVisible, AldaLix.Vector3 position, AldaLix.Vector3 direction);
		void SetZLine(bool isVisible, AldaLix.Vector3 position, AldaLix.Vector3 direction);
		}

}
