using System;

namespace Dorvetec.UtilBindings
{
    /// <summary>
    /// A list that reports when changes to its items ran into errors, so a list watching it can
    /// pass the notice on.
    /// </summary>
    internal interface IItemsChangedErrorProvider
    {
        event EventHandler ItemsChangedErrors;
    }
}
