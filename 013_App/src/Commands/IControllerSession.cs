using System;
using PropertyGrid;

namespace Commands
{
	/// <summary>
	/// Returned by EnterControllerMode. It is disposable, so release it when done.
	/// </summary>
	internal interface IControllerSession : IDisposable
	{
		void Watch(App.ModelHelper.IDrawingElement node, LoadState done, bool suppress, double time);
	}
}
