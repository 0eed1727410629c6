using App.Facility;

namespace App.Expressions2
{
    /// <summary>
    /// The event scheduler a model makes for itself when it is created or copied. Nothing in the
    /// program asks anything of it yet beyond holding the model it belongs to.
    /// </summary>
    internal class EventScheduler
    {
        private readonly FacilityModel model;

        public EventScheduler(FacilityModel model)
        {
            this.model = model;
        }
    }
}
