/*
 * A disposable object with a single Touch call.
 */
using System;

namespace Csv
{
    internal interface ITouchable : IDisposable
    {
        void Touch();
    }
}
