/*
 * Declares a disposable object with a Touch method, so it can be used in a using statement.
 */
namespace Configuration;
using System;
internal interface ITouchable : IDisposable
{
    void Touch();
}
