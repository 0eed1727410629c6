using System;

namespace App.OwnerGantt
{
    /// <summary>
    /// Provides a way to handle 'using' patterns for the purposes of safely executing some 'after' action. Allowing the use
    ///  {  using (ActionScope.CreateScope(MyTarget, "Y", (t, v) => { .. }))  }
    /// </summary>
	internal static class ActionScope
	{
		/// <summary>
		/// Unlike ValueScope, nothing happens at creation. The value is applied only on disposal,
		/// and then disposedAction runs.
		/// </summary>
		public static IDisposable CreateScope<T, P>(T target, P value, Action<T, P> setValue, Action<T> disposedAction = null)
		{
			return new ActionScopeImpl<T, P>(target, value, setValue, disposedAction);
		}

		private class ActionScopeImpl<T, P> : IDisposable
		{
			private readonly T target;
			private readonly P value;
			private readonly Action<T, P> setValue;
			private readonly Action<T> disposedAction;

			public ActionScopeImpl(T target, P curr, Action<T, P> setValue, Action<T> disposedAction)
			{
				this.target = target;
				value = curr;
				this.setValue = setValue;
				this.disposedAction = disposedAction;
			}

			/// <summary>
			/// A second Dispose repeats both calls.
			/// </summary>
			public void Dispose()
			{
				setValue(target, value);
				if (disposedAction != null)
					disposedAction(target);
			}
		}
	}
}
