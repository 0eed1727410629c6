namespace App.Facility
{
    /// <summary>
    /// Visits one item of a facility model's walk (FacilityModel.ForEachOfType and
    /// ForEachPropertyBagOfType); returning true stops the walk.
    /// </summary>
    internal delegate bool ItemVisitor<T>(T item);
}
