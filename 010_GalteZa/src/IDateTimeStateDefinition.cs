/*
 * Date-time state definition whose initial value may be left null.
 */
using System;

namespace GalteZa
{
    public interface IDateTimeStateDefinition : IStateDefinition
    {
        DateTime? InitialValue { get; set; }
    }
}
