/*
 * Declares a disposable sink that receives a message together with a numeric progress value.
 */
namespace Collections;
using System;
public interface IProgressReporter : IDisposable
{
    void OnProgress(string message, double progress);
}
