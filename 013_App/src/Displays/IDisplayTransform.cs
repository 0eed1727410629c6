namespace Displays
{
    using AldaLix;
    using App.ModelHelper;

    /// <summary>
    /// A group of drawing elements under one scene node: the elements added to it follow the group
    /// when it is moved, turned or scaled, and destroying the group destroys them with it. A group is
    /// itself a drawing element, so one group can hold another.
    /// </summary>
    internal interface IDisplayTransform : IDrawingElement
    {
        void Add(IDrawingElement element);

        void DestroyChild(IDrawingElement element);

        void SetScale(Vector3 scale);

        void SetDirection(Quaternion direction);

        /// <summary>The group's orientation in the scene, its parents' turns included.</summary>
        Quaternion WorldOrientation { get; }

        /// <summary>Marks the group as moving (animated) or standing still, which the scene draws differently.</summary>
        void SetDynamic(bool dynamic);
    }
}
