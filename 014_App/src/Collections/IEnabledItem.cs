/*
 * Declares a named item that reports whether it is enabled and whether it is an interface process.
 */
namespace Collections;
internal interface IEnabledItem
{
    string Name { get; }
    bool Enabled { get; }
    bool IsInterfaceProcess { get; }
}
