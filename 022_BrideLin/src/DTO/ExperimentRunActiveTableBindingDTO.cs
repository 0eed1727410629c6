/*
 * Names a table and its active binding, with the UTC time of its last import, if there is one.
 */
using System;

namespace BrideLin.DTO
{
    public class ExperimentRunActiveTableBindingDTO
    {
        public string TableName { get; set; }
        public string ActiveBindingName { get; set; }
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? LastTableImport { get; set; }
    }
}
