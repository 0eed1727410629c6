/*
 * Holds three optional settings, a maximum count, a name and an enabled flag, each behind a plain
 * get and set method. Create asks the model context's A for the instance under key dQZ, passing a
 * factory that builds an empty ReleaseOptions.
 */
namespace AgentStatistics
{
    internal class ReleaseOptions
    {
        private int? maxCount;
        private string name;
        private bool? enabled;

        public int? GetMaxCount()
        {
            return this.maxCount;
        }

        public void SetMaxCount(
            int? value)
        {
            this.maxCount = value;
        }

        public string GetName()
        {
            return this.name;
        }

        public void SetName(
            string value)
        {
            this.name = value;
        }

        public bool? GetEnabled()
        {
            return this.enabled;
        }

        public void SetEnabled(
            bool? value)
        {
            this.enabled = value;
        }

        public static ReleaseOptions Create(
            ModelContext context)
        {
            return context.A<ReleaseOptions>(ModelContext.ModelKeys.dQZ, _ => new ReleaseOptions());
        }
    }
}
