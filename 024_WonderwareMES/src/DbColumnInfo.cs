using System;

namespace WonderwareMES
{
    /// <summary>
    /// The name and value type of one column of an MES table, view or stored procedure result.
    /// </summary>
    internal class DbColumnInfo
    {
        public string Name { get; set; }

        public Type Type { get; set; }
    }
}
