namespace App.Collections
{
	/// <summary>
	/// Base type for object pools.
	/// </summary>
	internal abstract class PoolBase
	{
		/// <summary>
		/// Abstract base for the pools; holds no state of its own.
		/// </summary>
		protected PoolBase()
		{
		}
	}
}
