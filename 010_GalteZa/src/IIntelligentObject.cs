/*
 * Element placed in the facility, with a settable location, size and yaw rotation.
 */
namespace GalteZa
{
    public interface IIntelligentObject : IElementObject
    {
        FacilityLocation Location
        {
            get;
            set;
        }

        FacilitySize Size
        {
            get;
            set;
        }

        double Yaw
        {
            get;
            set;
        }
    }
}
