/*
 * Views a value-type buffer as a run of TElement values, either as a read-only span of a given
 * length or as a reference to the element at an index.
 */
namespace App.Interop;

internal sealed class UnsafeHelpers
{
    /// <summary>
    /// The span points straight at buffer, so buffer must stay in place while the span is in use.
    /// length counts elements, not bytes.
    /// </summary>
    internal static unsafe System.ReadOnlySpan<TElement> AsReadOnlySpan<TBuffer, TElement>(in TBuffer buffer,
                                                                                  int length) =>
        new System.ReadOnlySpan<TElement>(
            System.Runtime.CompilerServices.Unsafe.AsPointer(
                ref System.Runtime.CompilerServices.Unsafe.AsRef(in buffer)),
            length);
    /// <summary>
    /// index counts elements of TElement from the start of buffer. For example, index 2 refers to
    /// the third element.
    /// </summary>
    internal static ref TElement RefAt<TBuffer, TElement>(ref TBuffer buffer,
                                                          int index) =>
        ref System.Runtime.CompilerServices.Unsafe.Add(
            ref System.Runtime.CompilerServices.Unsafe.As<TBuffer, TElement>(ref buffer), index);
}
