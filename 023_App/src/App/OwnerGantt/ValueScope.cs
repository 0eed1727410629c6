using System;

namespace App.OwnerGantt
{
	/// <summary>
	/// Provides a way to handle 'using' patterns for a 'before' action where the value capture is done newly at 'using' creation time, and 
	/// an 'after' action to execute on 'using' disposal. Supply a method that will be called with { target, prev, current } before and after 
	/// using context.
	/// </summary>
	internal static class ValueScope
	{
		#region Private Classes
		/// <summary>
		/// Applies prev on creation and current on disposal. Despite the names, the caller chooses
		/// which value is active inside the scope.
		/// </summary>
		private class ValueScopeImpl<T, P> : IDisposable
        {
			private readonly T target;
			private readonly P currentValue;
			private readonly Action<T, P> setValue;
			private readonly Action<T> disposedAction;

            #region Constructors
            public ValueScopeImpl(T target, P prev, P current, Action<T, P> setValue, Action<T> disposedAction)
            {
                this.target = target;
                currentValue = current;
                this.setValue = setValue;
                this.disposedAction = disposedAction;
                // The setter runs in the constructor, so the value changes as soon as the scope is
                // created, before the using block begins.
                this.setValue(this.target, prev);
            }
            #endregion

            #region Public Methods
            /// <summary>
            /// Nothing guards against a second call, so disposing twice runs the setter and the
            /// action again.
            /// </summary>
            public void Dispose()
            {
                // The value is set before disposedAction runs, so the action observes the restored
                // value.
                setValue(target, currentValue);
                if (disposedAction != null)
                    disposedAction(target);
            }
            #endregion Public Methods
        }
		#endregion

		#region Public Static Methods
		/// <summary>
		/// setValue must not be null; the constructor invokes it immediately.
		/// </summary>
		public static IDisposable CreateScope<T, P>(T target, P prev, P current, Action<T, P> setValue, Action<T> disposedAction = null)
		{
			return new ValueScopeImpl<T, P>(target, prev, current, setValue, disposedAction);
		}
		#endregion Public Static Methods
	}
}
