namespace App.Facility
{
    /// <summary>
    /// What a query of an element's data asks of its handlers (FacilityModel.DataRecordEventArgs):
    /// in the default kind (0) the handlers are told of the query and nothing is recorded; in the
    /// removal kind the values they record are handed back, so a removal record can restore them.
    /// </summary>
    internal enum DataQueryKind
    {
        Default = 0,
        Removal = 1,
    }
}
