using App.Facility;

namespace AddInContexts;

/// <summary>
/// The path finder a model makes for itself when it is created or copied. Nothing in the program
/// asks anything of it yet beyond holding the model it belongs to.
/// </summary>
internal class PathFinder
{
    /// <summary>
    /// The model the paths are found in
    /// </summary>
    private readonly FacilityModel model;

    public PathFinder(FacilityModel model) { this.model = model; }
}
