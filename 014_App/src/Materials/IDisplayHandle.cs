/*
 * Declares a handle that is restorable, positionable and equatable with other handles, and exposes
 * its display object.
 */
namespace Materials;
using System;
using Display;
using Charts;
internal interface IDisplayHandle : IRestorable, IPositionable, IEquatable<IDisplayHandle>
{
    IDisplayObject DisplayObject { get; }
}
