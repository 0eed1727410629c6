/*
 * Event data holding the binding list for the content type shown before a change and the one for
 * the newly selected type, both fixed when the event is raised.
 */
using System;
using System.ComponentModel;

namespace App.ResourceLogs
{
	internal class OutputChangedEventArgs : EventArgs
	{
		private readonly IBindingList m_PreviousBinding;

		private readonly IBindingList m_CurrentBinding;

		public IBindingList PreviousItems
		{
			get
			{
				return m_PreviousBinding;
			}
		}

		public IBindingList CurrentItems
		{
			get
			{
				return m_CurrentBinding;
			}
		}

		public OutputChangedEventArgs(IBindingList previous, IBindingList current)
		{
			m_PreviousBinding = previous;
			m_CurrentBinding = current;
		}
	}
}
