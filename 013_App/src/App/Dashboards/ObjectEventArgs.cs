/*
 * Event arguments that carry one untyped payload in a public field.
 */
using System;

namespace App.Dashboards
{
    internal class ObjectEventArgs : EventArgs
    {
        public object Data;
    }
}
