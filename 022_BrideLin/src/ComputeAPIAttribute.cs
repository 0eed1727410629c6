/*
 * Empty marker attribute that carries no data and adds no behaviour.
 */
using System;

namespace BrideLin
{
    public class ComputeAPIAttribute : Attribute
    {
    }
}
