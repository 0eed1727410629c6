/*
 * Sets a WinForms form's title bar text from the command value's ToString result.
 */
using System.Windows.Forms;
using Commands;

namespace App.Grid.TimeEditors
{
    class FormTextBinding : ControlAdapter
    {
        public FormTextBinding()
        {
        }

        public override void SetValue(object instance, object value)
        {
            ((Form)instance).Text = value.ToString();
        }
    }
}
