using System;
using System.Collections.Generic;

using App.Collections;

namespace App.Views;

/// <summary>
/// Receives the trainer's progress reports on the training thread and appends each to a list.
/// The list itself is the lock, so the reader copies and clears it under the same lock.
/// </summary>
internal class ProgressAdapter : IProgress<TrainingProgressArgs>
{
    private readonly List<TrainingProgressArgs> _progressMessages;

    public ProgressAdapter(List<TrainingProgressArgs> progressMessages)
    {
        _progressMessages = progressMessages;
    }

    public void Report(TrainingProgressArgs value)
    {
        lock (_progressMessages)
        {
            _progressMessages.Add(value);
        }
    }
}
