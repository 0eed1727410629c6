/*
 * Turns an exception from evaluating an object's expression into a runtime warning on the given
 * run space; a null run space drops it.
 */
using System;
using App.Diagnostics;
using App.Facility;

namespace Presentation
{
    class WarningReporter
    {
        internal static void ReportRuntimeWarning(
System.Exception ex, string objectReferenceText, string pName, ObjectRunSpace runspace)
        {
            if (null != runspace)
            {
                // The message holds the exception text and a blank line, then formatted lines for
                // the run space's hierarchical name, the object text and pName.
                string message = string.Format("{0}\n\n", ex.Message);
                message += string.Format(BitmapFactory.ca(), runspace.HierarchicalName) + "\n";
                message += string.Format(BitmapFactory.cA(), objectReferenceText) + "\n";
                message += string.Format(BitmapFactory.cB(), pName);

                runspace.runtimeWarningHandler(
                    runspace,
                    new RuntimeWarning(pName),
                    null,
                    BitmapFactory.cb(),
                    message,
                    null);
            }
        }
    }
}
