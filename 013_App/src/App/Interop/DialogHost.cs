/*
 * Holds one shared IWorkbenchServices that dialogs use for notifications; it stays null until
 * SetOwner is called.
 */
using Commands;

namespace App.Interop
{
    internal static class DialogHost
    {
        private static IWorkbenchServices owner;

        public static IWorkbenchServices GetOwner()
        {
            return owner;
        }

        public static void SetOwner(IWorkbenchServices value)
        {
            owner = value;
        }
    }
}
