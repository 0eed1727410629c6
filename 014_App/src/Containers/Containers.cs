/*
 * Declares a two-value enum that names a primary and a secondary container slot.
 */
using System;
using System.IO;

namespace Containers
{
    internal enum ContainerSlot
    {
        Primary = 0,
        Secondary = 1,
    }
}
