/*
 * Resolves only a blank name: it returns the already-resolved location when that location's target
 * is a TObject. Candidates come from ChildObjectHarvester, and GetName always yields an empty
 * string.
 */
using AgentStatistics;
using s;

namespace Harvesting
{
    internal class ChildObjectSelector<TObject> : Numeric.ValueSelector where TObject : ModelObject
    {
        protected override string GetName(object y) => string.Empty;
        protected override object FindByName(ModelContext y, string z)
        {
            // Resolve stores Localization() before it calls FindByName, so the target can be
            // tested here. Any non-blank name yields null.
            if (string.IsNullOrWhiteSpace(z) && (Localization().a().alx is TObject))
            {
                return Localization().a();
            }
            return null;
        }

        protected override Numeric.NameHarvester ReferenceHarvester => new ChildObjectHarvester<TObject>();
    }
}
