using AgentPopulations;
using AgentStatistics;
using App.Adapters;
using Displays;
using AldaLix;

namespace App.Drawing
{
    /// <summary>
    /// An instance of a symbol definition placed at a point of a graphics container (an object's
    /// look, a symbol on a drawing, the symbol shown in the symbol editor).
    /// </summary>
    internal class IStaticSymbol : IDisplayContainer, IPositionedObject, IXmlPersistable
    {
        private readonly ChangeKind owner;
        private readonly ModelContext context;
        private Vector3 center;
        private SymbolDefinition symbol;

        public IStaticSymbol(Vector3 center, SymbolDefinition symbol, ChangeKind owner, ModelContext context)
        {
            this.center = center;
            this.symbol = symbol;
            this.owner = owner;
            this.context = context;
        }

        /// <summary>The symbol definition this instance shows; null for an instance with no symbol yet.</summary>
        public SymbolDefinition Symbol
        {
            get
            {
                return symbol;
            }
        }

        /// <summary>The symbol definition under its short name.</summary>
        public SymbolDefinition Hzm
        {
            get
            {
                return symbol;
            }
        }

        /// <summary>Makes the instance show <paramref name="newSymbol"/>; the owner is told the instance changed.</summary>
        public void B(SymbolDefinition newSymbol)
        {
            symbol = newSymbol;
            owner.NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
        }

        public void Offset(Vector3 delta, SymbolAlignment alignment)
        {
            center += delta;
            owner.NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
        }

        public Vector3 Position
        {
            get
            {
                return center;
            }
        }
    }
}
