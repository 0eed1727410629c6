/*
 * Declares an editable rectangle defined by width, length, center and rotation, with a read-only
 * context and interaction object.
 */
namespace Collections;
using Charts;
using Display;
using AldaLix;
using DisplayObjectBase = AgentPopulations.ChangeKind;
internal interface IRectangleShape
{
    double Width { get; set; }
    double Length { get; set; }
    Vector3 Center { get; set; }
    double RectangleRotation { get; set; }
    /// <summary>
    /// DisplayObjectBase is an alias for AgentPopulations.ChangeKind.
    /// </summary>
    DisplayObjectBase Context { get; }
    IDisplayObject InteractionObject { get; }
}
