/*
 * Facility holding intelligent objects that also maps a latitude and longitude to a facility
 * location.
 */
namespace GalteZa
{
    public interface IFacility
    {
        IIntelligentObjects IntelligentObjects { get; }

        FacilityLocation LocationAtGeographic(double latitude, double longitude);
    }
}
