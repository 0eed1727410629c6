/*
 * Disposable grouping that takes child elements, extents, and an opaque user object.
 */
using System;

namespace App.ModelHelper
{
	internal interface IStaticFormation : IDisposable
	{
		void SetParameters(AldaLix.Vector3 extents);
		void Add(IDrawingElement child);
		object UserData { get; set; }
	}
}
