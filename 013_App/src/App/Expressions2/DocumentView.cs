/*
 * Specializes ViewBase for DocumentModel, passing the model and table row unchanged to the base
 * constructor.
 */
using App.Properties;
using App.Facility;
using App.Model;
namespace App.Expressions2
{
    internal class DocumentView : App.Properties.ViewBase<DocumentModel>
    {
        public DocumentView(DocumentModel model, TableRow row) : base(model, row)
        { }
    }
}
