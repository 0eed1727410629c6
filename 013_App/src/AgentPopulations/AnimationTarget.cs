using EvlaRex;

namespace AgentPopulations
{
    /// <summary>
    /// An animation action aimed at an element by index, by name, or neither. The public
    /// constructors never set both Index and Name.
    /// </summary>
    internal struct AnimationTarget
    {
        public readonly int? Index;
        public readonly string Name;
        public readonly DefaultAnimationAction AnimationAction;

        public AnimationTarget(int index, DefaultAnimationAction action) : this(new int?(index), null, action)
        {
        }

        public AnimationTarget(string name, DefaultAnimationAction action) : this(default(int?), name, action)
        {
        }

        public AnimationTarget(DefaultAnimationAction action) : this(default(int?), null, action)
        {
        }

        /// <summary>
        /// Private, so callers cannot supply both an index and a name.
        /// </summary>
        private AnimationTarget(int? index, string name, DefaultAnimationAction action)
        {
            Index = index;
            Name = name;
            AnimationAction = action;
        }

        /// <summary>
        /// No index, no name and the None action.
        /// </summary>
        public static readonly AnimationTarget None = new AnimationTarget(default(int?), null, DefaultAnimationAction.None);
        /// <summary>
        /// The same as None.
        /// </summary>
        public static AnimationTarget Cwa => None;

        /// <summary>
        /// The element's index, if any (the same as Index).
        /// </summary>
        public int? CWZ => Index;

        /// <summary>
        /// The element's name, if any (the same as Name).
        /// </summary>
        public string CWz => Name;

        /// <summary>
        /// The animation action (the same as AnimationAction).
        /// </summary>
        public DefaultAnimationAction CwA => AnimationAction;
    }
}
