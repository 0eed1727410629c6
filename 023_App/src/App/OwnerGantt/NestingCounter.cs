using System;

namespace App.OwnerGantt
{
	/// <summary>
	/// Tracks a nesting depth and executes an action when the outermost scope is exited.
	/// </summary>
	internal class NestingCounter
	{
		#region Structs
		/// <summary>
		/// Object for managing one level of nesting.
		/// </summary>
		public struct NestingScope : IDisposable
		{
			#region Public Static Fields
			/// <summary>
			/// A no-op scope with no counter, used when nesting is not needed.
			/// </summary>
			public static readonly NestingScope Empty = new NestingScope(null);
			#endregion

			#region Constructors
			/// <summary>
			/// Entering happens in the constructor, so the depth rises before the using block runs.
			/// </summary>
			public NestingScope(NestingCounter assist)
			{
				counter = assist;
				if (counter != null)
					counter.Enter();
			}
			#endregion

			#region Public Methods
			/// <summary>
			/// This is a struct, so copies share one counter; disposing each copy exits once per
			/// copy.
			/// </summary>
			public void Dispose()
			{
				if (counter != null)
					counter.Exit();
			}
			#endregion Public Methods

			#region Private Fields
			private readonly NestingCounter counter;
			#endregion Private Fields
		}
		#endregion

		#region Public Static Methods
		/// <summary>
		/// Before runs first. Because each call gets a new counter, the disposed action runs as
		/// soon as this single scope is disposed.
		/// </summary>
		public static IDisposable BeginScope(Action Before, Action disposed)
        {
			Before();

			var assist = new NestingCounter(disposed);
			return assist.CreateScope();
        }
        public NestingCounter(Action disposed = null)
        {
			completedAction = disposed;
        }
        #endregion Public Static Methods

		#region Fields
		private int depth = 0;
		protected Action completedAction = null;
		#endregion Fields
		#region Public Properties
		/// <summary>
		/// This is a context of at least one level deep
		/// </summary>
		public bool IsActive
        {
            get { return depth > 0; }
        }

		/// <summary>
		/// Adjust the context depth increment
		/// </summary>
		public void Enter()
        {
			depth++;
        }

		/// <summary>
		/// Adjust the context depth decrement; if we've transitioned to 0 then execute the 'disposed' method if specified.
		/// </summary>
		public void Exit()
        {
			// Clamping at zero keeps extra Exit calls from going negative. However, each extra
			// call at depth zero runs completedAction again.
			depth = Math.Max(0, depth - 1);

			// This runs on every transition to depth zero, so a counter reused for several outer
			// scopes fires once per outer scope.
			if (!IsActive && completedAction != null)
				completedAction();
		}

		public NestingScope CreateScope()
        {
			return new NestingScope(this);
		}
		#endregion
	}
}
