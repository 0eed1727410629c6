/*
 * Error entry naming the object type, object, property, property value and error text.
 */
namespace GalteZa
{
    public interface IError
    {
        string ObjectType { get; }
        string ObjectName { get; }
        string PropertyName { get; }
        string PropertyValue { get; }
        string ErrorText { get; }
    }
}
