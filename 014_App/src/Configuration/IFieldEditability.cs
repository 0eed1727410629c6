/*
 * Declares a check, by field name, of whether that field may be edited.
 */
namespace Configuration;
internal interface IFieldEditability
{
    bool FieldIsEditable(string fieldName);
}
