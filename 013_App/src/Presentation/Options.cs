using System;

namespace Presentation
{
	/// <summary>
	/// How the objects waiting in a queue are placed on its points: kept on the point each held
	/// before (the queue's no-shift setting), or moved up as others leave.
	/// </summary>
	[Flags]
	internal enum Options
	{
		None = 0,
		KeepInPlace = 1,
	}
}
