/*
 * Carries the before and after values of a node input's total queued length and of its
 * length-minus-excess difference, as raised by NodeInput when a watched queue changes.
 */
namespace App.Support
{
    using System;

    internal class NodeInputChangedEventArgs : EventArgs
    {
        public readonly double PreviousLength;
        public readonly double Length;
        public readonly double PreviousDifference;
        public readonly double Difference;

        public NodeInputChangedEventArgs(double previousLength, double length, double previousDifference, double difference)
        {
            this.PreviousLength = previousLength;
            this.Length = length;
            this.PreviousDifference = previousDifference;
            this.Difference = difference;
        }
    }
}
