/*
 * Answers, for each field name, whether that field is editable.
 */
namespace Csv
{
    interface IFieldEditability
    {
        bool FieldIsEditable(string name);
    }
}
