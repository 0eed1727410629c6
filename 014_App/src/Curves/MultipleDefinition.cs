/*
 * Element definition named "Multiple", built over a given store with a default third base
 * argument; it supplies no default definition and exposes a public AllowDuplicates switch.
 */
using App.Batching;
using SequenceProperties;
using CacheStore = AgentStatistics.ModelContext;
#pragma warning disable IDE0130
namespace Curves {
    [Dorvetec.Containers.StepNotUsed ()]
    internal class MultipleDefinition : ElementDefinition {
        public bool AllowDuplicates;
        #region <<  Constructor  >>
        /// <summary>Initializes a new instance of <see cref="MultipleDefinition" />.</summary>
        internal MultipleDefinition(CacheStore store)
            : base ("Multiple", store, default) {
        }
        #endregion
        #region <<  Properties  >>
        public override ElementDefinition DefaultDefinition => null;
        #endregion
        #region <<  Methods  >>
        /// <summary>
        /// Ignores the name and always returns null, so any caller of CreateInstance on this type
        /// must be ready for no instance.
        /// </summary>
        public override Bindings2.ElementInstance CreateInstance(string name) => null;
        #endregion
    }
}
