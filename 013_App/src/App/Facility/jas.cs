namespace App.Facility
{
    /// <summary>
    /// What a query of an element's data asks of its handlers (FacilityModel.DataRecordEventArgs):
    /// in the default kind (0) the handlers are told of the query and nothing is recorded.
    /// </summary>
    internal enum jas
    {
        Default = 0,
    }
}
