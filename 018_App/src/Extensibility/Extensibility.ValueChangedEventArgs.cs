/*
 * Event data pairing a changed Domain.ChangeItem with an integer position, both set at
 * construction and read back through methods.
 */
using System;

namespace Extensibility
{
	public class ValueChangedEventArgs: EventArgs
	{
		private Domain.ChangeItem item;
		private int position;

        /// <summary>
        /// Internal, so only this assembly can create these arguments.
        /// </summary>
        internal ValueChangedEventArgs(Domain.ChangeItem changedItem, int changedPosition)
		{
			item = changedItem;
			position = changedPosition;

        }

        public Domain.ChangeItem Item()
		{
			return item;
        }
		public int Position()
		{
			return position;
        }
    }
}
