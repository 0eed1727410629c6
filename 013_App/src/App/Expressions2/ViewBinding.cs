/*
 * Declares a view over a list property and a table row, handing both to the base constructor.
 */
namespace App.Expressions2;

internal partial class ViewBinding : App.Properties.ViewBase<App.Facility.ListProperty>
{
    public ViewBinding(App.Facility.ListProperty property, App.Model.TableRow row) : base(property, row)
    {

    }


}
