/*
 * Date-time state readable and settable as a plain DateTime or as a nullable one.
 */
namespace GalteZa
{
    public interface IDateTimeState : IState
    {
        System.DateTime Value { get; set; }

        System.DateTime? NullableValue { get; set; }
    }
}
