/*
 * A plain WinForms DataGridView with double buffering switched on at construction to reduce
 * flicker while painting.
 */
using App.Dashboards;
using GridControlBase = System.Windows.Forms.DataGridView;

namespace App.Grid.TimeEditors
{
    internal class DoubleBufferedGrid : GridControlBase
    {
        public DoubleBufferedGrid()
        {
            this.DoubleBuffered = true;
        }
    }
}
