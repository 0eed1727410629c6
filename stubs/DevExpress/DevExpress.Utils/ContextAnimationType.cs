// Stand-in for DevExpress Utils: the animation kinds of context buttons and image loading (kept, not animated).
namespace DevExpress.Utils
{
    public enum ContextAnimationType { Default, None, OpacityAnimation, OutAnimation, SequenceAnimation }

    public enum ImageContentAnimationType { None, Expand, Push, Slide, Fade }
}
