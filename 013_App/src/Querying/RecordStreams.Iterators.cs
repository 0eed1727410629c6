/*
 * Gives lazy sequences of task, task-state and transporter-usage records read from binary logs.
 * Each ReadConstraintRecords overload only builds an iterator object in state -2, and no work is
 * done until its enumerator's first MoveNext. The BinaryReader-based iterators build the record
 * callbacks, some of them cached in EnumeratorCache, and enumerate the sequence returned by
 * BinaryLogIO.A. The Stream-based iterators wrap their streams in a BinaryWriter and BinaryReader,
 * then enumerate the matching BinaryReader overload. At the end, or on Dispose, they release the
 * inner enumerator, then the reader, then the writer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Csv;
using Resources;
using BrideLin.DTO;

namespace Querying {
  internal static partial class RecordStreams {
    /// <summary>
    /// Acts as both the sequence and its enumerator. The states are: -2 created and not yet
    /// enumerated, 0 handed out as an enumerator, -1 setting up or finished, -3 inside the inner
    /// enumerator, and 1 paused after yielding a record.
    /// </summary>
    private sealed class TaskRecordIterator : IEnumerable<TaskRecordDTO>, IEnumerable, IEnumerator<TaskRecordDTO>, IEnumerator, IDisposable {
      private int state;
      private TaskRecordDTO current;
      /// <summary>
      /// Thread that built this object. GetEnumerator reuses this instance only when called on that
      /// same thread.
      /// </summary>
      private int threadId;
      private DateTime startTime;
      /// <summary>
      /// The public fields hold the arguments given to ReadConstraintRecords. GetEnumerator copies
      /// them into the private twins, so each enumerator works on its own copy while the sequence
      /// keeps the originals.
      /// </summary>
      public DateTime StartTime;
      private Func<TaskRecordDTO, bool> filter;
      public Func<TaskRecordDTO, bool> Filter;
      private BinaryReader reader;
      public BinaryReader Reader;
      private BinaryWriter writer;
      public BinaryWriter Writer;
      /// <summary>
      /// Enumerator over the sequence from BinaryLogIO.A. It is set during setup and nulled again
      /// at the end of input or on Dispose.
      /// </summary>
      private IEnumerator<TaskRecordDTO> inner;

      [DebuggerHidden]
      public TaskRecordIterator(int initialState) {
        this.state = initialState;
        this.threadId = Environment.CurrentManagedThreadId;
      }

      [DebuggerHidden]
      void IDisposable.Dispose() {
        int currentState = this.state;
        if (currentState == -3 || currentState == 1)
        {
          try {
          }
          finally
          {
            this.DisposeInner();
          }
        }
        this.inner = null;
        this.state = -2;
      }

      /// <summary>
      /// Case 0 does the one-time setup, case 1 resumes after a yielded record, and every other
      /// state returns false. Example: 0 becomes -1 during setup, then -3, then 1 after the first
      /// record. At the end of input DisposeInner leaves the state at -1.
      /// </summary>
      bool IEnumerator.MoveNext() {
        // Stays false only when an exception leaves the try block. The finally block then disposes
        // this enumerator.
        bool completed = false;
        try
        {
          switch (this.state)
          {
            case 0:
              // While the state is -1 during setup, an exception here leaves Dispose nothing to
              // release.
              this.state = -1;
              // The context carries the run start time and the caller's filter. Its Matches method
              // is handed to BinaryLogIO.A as the RecordWriter delegate.
              RecordFilterContext context = new RecordFilterContext();
              context.ScenarioStartTime = this.startTime;
              context.Filter = this.filter;
              context.StringTranslator = new ConversionContext();
              BinaryLogIO.TaskRecordSource<TaskRecordDTO> source = new BinaryLogIO.TaskRecordSource<TaskRecordDTO>(context.CreateTaskRecord);
              // The lookup and buffer delegates are bound to EnumeratorCache.Instance and created
              // only when the static EnumeratorCache field is still null. Later enumerations reuse
              // the stored delegates.
              BinaryLogIO.TaskRecordLookup<TaskRecordDTO> lookup = EnumeratorCache.TaskSelector;
              if (lookup == null)
              {
                lookup = new BinaryLogIO.TaskRecordLookup<TaskRecordDTO>(EnumeratorCache.Instance.AssignStateDetails);
                EnumeratorCache.TaskSelector = lookup;
              }
              BinaryLogIO.RecordBuffer<TaskRecordDTO> buffer = EnumeratorCache.TaskRecordSelector;
              if (buffer == null)
              {
                buffer = new BinaryLogIO.RecordBuffer<TaskRecordDTO>(EnumeratorCache.Instance.AppendExpressionValues);
                EnumeratorCache.TaskRecordSelector = buffer;
              }
              // The cast on the null argument fixes the parameter type for overload resolution.
              // The caller's reader and writer are passed as given.
              IEnumerable<TaskRecordDTO> records = BinaryLogIO.A<TaskRecordDTO>(this.reader, (Action<DateTime>) null, source, lookup, buffer, new BinaryLogIO.RecordWriter<TaskRecordDTO>(context.Matches), this.writer);
              this.inner = records.GetEnumerator();
              // Setting -3 marks the inner enumerator as open, so from here on an exception
              // disposes it through Dispose.
              this.state = -3;
              break;
            case 1:
              // Resuming moves the state back to -3, so an exception thrown inside inner.MoveNext
              // still releases the inner enumerator.
              this.state = -3;
              break;
            default:
              completed = true;
              return false;
          }
          if (this.inner.MoveNext())
          {
            this.current = this.inner.Current;
            this.state = 1;
            completed = true;
            return true;
          }
          // At the end of input, DisposeInner sets the state to -1. Further MoveNext calls then
          // reach the default case and return false.
          this.DisposeInner();
          this.inner = null;
          completed = true;
          return false;
        }
        finally
        {
          // This runs only while an exception is propagating out of MoveNext.
          if (!completed)
            ((IDisposable) this).Dispose();
        }
      }

      /// <summary>
      /// Lowers the state to -1 before disposing. If inner.Dispose throws, a later Dispose call no
      /// longer sees -3 or 1 and does not release the enumerator twice.
      /// </summary>
      private void DisposeInner() {
        this.state = -1;
        if (this.inner == null)
          return;
        this.inner.Dispose();
      }

      /// <summary>
      /// Returns the record stored by the last MoveNext that returned true. It is not cleared when
      /// the sequence ends.
      /// </summary>
      TaskRecordDTO IEnumerator<TaskRecordDTO>.Current {
        [DebuggerHidden] get {
          return this.current;
        }
      }

      [DebuggerHidden]
      void IEnumerator.Reset() {
        // Restarting is not supported. Call GetEnumerator on the sequence instead.
        throw new NotSupportedException();
      }

      object IEnumerator.Current {
        [DebuggerHidden] get {
          return this.current;
        }
      }

      [DebuggerHidden]
      IEnumerator<TaskRecordDTO> IEnumerable<TaskRecordDTO>.GetEnumerator() {
        RecordStreams.TaskRecordIterator iterator;
        if (this.state == -2 && this.threadId == Environment.CurrentManagedThreadId)
        {
          this.state = 0;
          iterator = this;
        }
        else
          iterator = new RecordStreams.TaskRecordIterator(0);
        iterator.reader = this.Reader;
        iterator.startTime = this.StartTime;
        iterator.filter = this.Filter;
        iterator.writer = this.Writer;
        return iterator;
      }

      [DebuggerHidden]
      IEnumerator IEnumerable.GetEnumerator() {
        return ((IEnumerable<TaskRecordDTO>) this).GetEnumerator();
      }
    }

    /// <summary>
    /// Like the reader-based iterators, but it creates and owns a writer and reader over the given
    /// streams. The states are: -3 writer held, -4 writer and reader held, -5 inner enumerator also
    /// held, and 1 paused after a record. States -2, 0 and -1 mean the same as in
    /// TaskRecordIterator.
    /// </summary>
    private sealed class TaskStateStreamIterator : IEnumerable<TaskStateRecordDTO>, IEnumerable, IEnumerator<TaskStateRecordDTO>, IEnumerator, IDisposable {
      private int state;
      private TaskStateRecordDTO current;
      private int threadId;
      /// <summary>
      /// Stream for the BinaryWriter. It may be null, and then no writer is created and
      /// DisposeWriter has nothing to release.
      /// </summary>
      private Stream sourceStream;
      public Stream SourceStream;
      /// <summary>
      /// Stream the BinaryReader is built over. A null value makes the first MoveNext throw while
      /// the reader is being constructed.
      /// </summary>
      private Stream indexStream;
      public Stream IndexStream;
      private DateTime startTime;
      public DateTime StartTime;
      private Func<TaskStateRecordDTO, bool> filter;
      public Func<TaskStateRecordDTO, bool> Filter;
      /// <summary>
      /// Both are created in MoveNext and owned by this enumerator. They are built without
      /// leaveOpen, so disposing them also closes sourceStream and indexStream.
      /// </summary>
      private BinaryWriter writer;
      private BinaryReader reader;
      private IEnumerator<TaskStateRecordDTO> inner;

      [DebuggerHidden]
      public TaskStateStreamIterator(int initialState) {
        this.state = initialState;
        this.threadId = Environment.CurrentManagedThreadId;
      }

      [DebuggerHidden]
      void IDisposable.Dispose() {
        int currentState = this.state;
        if (currentState == -5 || currentState == -4 || currentState == -3 || currentState == 1)
        {
          try
          {
            if (currentState == -5 || currentState == -4 || currentState == 1)
            {
              try
              {
                if (currentState == -5 || currentState == 1)
                  this.DisposeInner();
              }
              finally
              {
                this.DisposeReader();
              }
            }
          }
          finally
          {
            this.DisposeWriter();
          }
        }
        this.writer = null;
        this.reader = null;
        this.inner = null;
        this.state = -2;
      }

      bool IEnumerator.MoveNext() {
        bool completed = false;
        try
        {
          switch (this.state)
          {
            case 0:
              this.state = -1;
              // Each resource is stored before the state advances, so an exception at any step
              // leaves a state whose Dispose releases exactly what exists. Example: if new
              // BinaryReader throws, the state is -3 and only the writer is disposed.
              BinaryWriter copyWriter = null;
              if (this.sourceStream != null)
                copyWriter = new BinaryWriter(this.sourceStream);
              this.writer = copyWriter;
              this.state = -3;
              this.reader = new BinaryReader(this.indexStream);
              this.state = -4;
              // The filter's type selects the BinaryReader overload for TaskStateRecordDTO. The
              // records therefore come from a TaskStateIterator using the reader and writer
              // created just above.
              this.inner = RecordStreams.ReadConstraintRecords(this.reader, this.startTime, this.filter, copyWriter).GetEnumerator();
              this.state = -5;
              break;
            case 1:
              this.state = -5;
              break;
            default:
              completed = true;
              return false;
          }
          if (this.inner.MoveNext())
          {
            this.current = this.inner.Current;
            this.state = 1;
            completed = true;
            return true;
          }
          // At the end of input, all three resources are released in reverse order. DisposeWriter
          // leaves the state at -1, so later MoveNext calls return false.
          this.DisposeInner();
          this.inner = null;
          this.DisposeReader();
          this.reader = null;
          this.DisposeWriter();
          this.writer = null;
          completed = true;
          return false;
        }
        finally
        {
          if (!completed)
            ((IDisposable) this).Dispose();
        }
      }

      /// <summary>
      /// Each release helper first lowers the state to the level below its own resource. A throw
      /// during the release then cannot make Dispose release the same resource again.
      /// </summary>
      private void DisposeWriter() {
        this.state = -1;
        if (this.writer == null)
          return;
        this.writer.Dispose();
      }

      /// <summary>
      /// Setting -3 leaves only the writer for Dispose to release.
      /// </summary>
      private void DisposeReader() {
        this.state = -3;
        if (this.reader == null)
          return;
        this.reader.Dispose();
      }

      /// <summary>
      /// Setting -4 leaves the reader and writer for Dispose to release.
      /// </summary>
      private void DisposeInner() {
        this.state = -4;
        if (this.inner == null)
          return;
        this.inner.Dispose();
      }

      TaskStateRecordDTO IEnumerator<TaskStateRecordDTO>.Current {
        [DebuggerHidden] get {
          return this.current;
        }
      }

      [DebuggerHidden]
      void IEnumerator.Reset() {
        throw new NotSupportedException();
      }

      object IEnumerator.Current {
        [DebuggerHidden] get {
          return this.current;
        }
      }

      [DebuggerHidden]
      IEnumerator<TaskStateRecordDTO> IEnumerable<TaskStateRecordDTO>.GetEnumerator() {
        RecordStreams.TaskStateStreamIterator iterator;
        if (this.state == -2 && this.threadId == Environment.CurrentManagedThreadId)
        {
          this.state = 0;
          iterator = this;
        }
        else
          iterator = new RecordStreams.TaskStateStreamIterator(0);
        iterator.indexStream = this.IndexStream;
        iterator.startTime = this.StartTime;
        iterator.filter = this.Filter;
        iterator.sourceStream = this.SourceStream;
        return iterator;
      }

      [DebuggerHidden]
      IEnumerator IEnumerable.GetEnumerator() {
        return ((IEnumerable<TaskStateRecordDTO>) this).GetEnumerator();
      }
    }

    /// <summary>
    /// Has the same shape and states as TaskRecordIterator but yields task-state records. It never
    /// disposes the reader or writer it was given.
    /// </summary>
    private sealed class TaskStateIterator : IEnumerable<TaskStateRecordDTO>, IEnumerable, IEnumerator<TaskStateRecordDTO>, IEnumerator, IDisposable {
      private int state;
      private TaskStateRecordDTO current;
      private int threadId;
      private DateTime startTime;
      public DateTime StartTime;
      private Func<TaskStateRecordDTO, bool> filter;
      public Func<TaskStateRecordDTO, bool> Filter;
      private BinaryReader reader;
      public BinaryReader Reader;
      private BinaryWriter writer;
      public BinaryWriter Writer;
      private IEnumerator<TaskStateRecordDTO> inner;

      [DebuggerHidden]
      public TaskStateIterator(int initialState) {
        this.state = initialState;
        this.threadId = Environment.CurrentManagedThreadId;
      }

      [DebuggerHidden]
      void IDisposable.Dispose() {
        int currentState = this.state;
        // Only an open inner enumerator is released here. The reader and writer stay with the
        // caller.
        if (currentState == -3 || currentState == 1)
        {
          try {
          }
          finally
          {
            this.DisposeInner();
          }
        }
        this.inner = null;
        this.state = -2;
      }

      bool IEnumerator.MoveNext() {
        bool completed = false;
        try
        {
          switch (this.state)
          {
            case 0:
              this.state = -1;
              // StateFilterContext supplies the record factory and Matches. Only the RecordBuffer
              // delegate is cached in EnumeratorCache on this path.
              StateFilterContext context = new StateFilterContext();
              context.ScenarioStartTime = this.startTime;
              context.Filter = this.filter;
              new ConversionContext();
              BinaryLogIO.TaskStateSource<TaskStateRecordDTO> source = new BinaryLogIO.TaskStateSource<TaskStateRecordDTO>(context.CreateTaskStateRecord);
              BinaryLogIO.RecordBuffer<TaskStateRecordDTO> buffer = EnumeratorCache.TaskStateSelector;
              if (buffer == null)
              {
                buffer = new BinaryLogIO.RecordBuffer<TaskStateRecordDTO>(EnumeratorCache.Instance.AppendExpressionValues);
                EnumeratorCache.TaskStateSelector = buffer;
              }
              // Unlike the task-record path, no TaskRecordLookup argument is passed here.
              IEnumerable<TaskStateRecordDTO> records = BinaryLogIO.A<TaskStateRecordDTO>(this.reader, (Action<DateTime>) null, source, buffer, new BinaryLogIO.RecordWriter<TaskStateRecordDTO>(context.Matches), this.writer);
              this.inner = records.GetEnumerator();
              this.state = -3;
              break;
            case 1:
              this.state = -3;
              break;
            default:
              completed = true;
              return false;
          }
          if (this.inner.MoveNext())
          {
            this.current = this.inner.Current;
            this.state = 1;
            completed = true;
            return true;
          }
          // At the end of input, only the inner enumerator is released and the state becomes -1.
          this.DisposeInner();
          this.inner = null;
          completed = true;
          return false;
        }
        finally
        {
          if (!completed)
            ((IDisposable) this).Dispose();
        }
      }

      private void DisposeInner() {
        this.state = -1;
        if (this.inner == null)
          return;
        this.inner.Dispose();
      }

      TaskStateRecordDTO IEnumerator<TaskStateRecordDTO>.Current {
        [DebuggerHidden] get {
          return this.current;
        }
      }

      [DebuggerHidden]
      void IEnumerator.Reset() {
        throw new NotSupportedException();
      }

      object IEnumerator.Current {
        [DebuggerHidden] get {
          return this.current;
        }
      }

      [DebuggerHidden]
      IEnumerator<TaskStateRecordDTO> IEnumerable<TaskStateRecordDTO>.GetEnumerator() {
        RecordStreams.TaskStateIterator iterator;
        if (this.state == -2 && this.threadId == Environment.CurrentManagedThreadId)
        {
          this.state = 0;
          iterator = this;
        }
        else
          iterator = new RecordStreams.TaskStateIterator(0);
        iterator.reader = this.Reader;
        iterator.startTime = this.StartTime;
        iterator.filter = this.Filter;
        iterator.writer = this.Writer;
        return iterator;
      }

      [DebuggerHidden]
      IEnumerator IEnumerable.GetEnumerator() {
        return ((IEnumerable<TaskStateRecordDTO>) this).GetEnumerator();
      }
    }

    /// <summary>
    /// Stream-owning counterpart for transporter-usage records. Its states and release order match
    /// TaskStateStreamIterator.
    /// </summary>
    private sealed class TransporterUsageStreamIterator : IEnumerable<TransporterUsageRecordDTO>, IEnumerable, IEnumerator<TransporterUsageRecordDTO>, IEnumerator, IDisposable {
      private int state;
      private TransporterUsageRecordDTO current;
      private int threadId;
      private Stream sourceStream;
      public Stream SourceStream;
      private Stream indexStream;
      public Stream IndexStream;
      private DateTime startTime;
      public DateTime StartTime;
      private Func<TransporterUsageRecordDTO, bool> filter;
      public Func<TransporterUsageRecordDTO, bool> Filter;
      private BinaryWriter writer;
      private BinaryReader reader;
      private IEnumerator<TransporterUsageRecordDTO> inner;

      [DebuggerHidden]
      public TransporterUsageStreamIterator(int initialState) {
        this.state = initialState;
        this.threadId = Environment.CurrentManagedThreadId;
      }

      [DebuggerHidden]
      void IDisposable.Dispose() {
        int currentState = this.state;
        // Same nested release as in TaskStateStreamIterator: inner enumerator, then reader, then
        // writer, each guarded by the states that hold it.
        if (currentState == -5 || currentState == -4 || currentState == -3 || currentState == 1)
        {
          try
          {
            if (currentState == -5 || currentState == -4 || currentState == 1)
            {
              try
              {
                if (currentState == -5 || currentState == 1)
                  this.DisposeInner();
              }
              finally
              {
                this.DisposeReader();
              }
            }
          }
          finally
          {
            this.DisposeWriter();
          }
        }
        this.writer = null;
        this.reader = null;
        this.inner = null;
        this.state = -2;
      }

      bool IEnumerator.MoveNext() {
        bool completed = false;
        try
        {
          switch (this.state)
          {
            case 0:
              this.state = -1;
              BinaryWriter copyWriter = null;
              if (this.sourceStream != null)
                copyWriter = new BinaryWriter(this.sourceStream);
              this.writer = copyWriter;
              this.state = -3;
              this.reader = new BinaryReader(this.indexStream);
              this.state = -4;
              // Resolves to the BinaryReader overload for TransporterUsageRecordDTO, which is a
              // TransporterUsageIterator over the reader and writer created just above.
              this.inner = RecordStreams.ReadConstraintRecords(this.reader, this.startTime, this.filter, copyWriter).GetEnumerator();
              this.state = -5;
              break;
            case 1:
              this.state = -5;
              break;
            default:
              completed = true;
              return false;
          }
          if (this.inner.MoveNext())
          {
            this.current = this.inner.Current;
            this.state = 1;
            completed = true;
            return true;
          }
          // At the end of input, the inner enumerator, reader and writer are released in that
          // order, and DisposeWriter leaves the state at -1.
          this.DisposeInner();
          this.inner = null;
          this.DisposeReader();
          this.reader = null;
          this.DisposeWriter();
          this.writer = null;
          completed = true;
          return false;
        }
        finally
        {
          if (!completed)
            ((IDisposable) this).Dispose();
        }
      }

      private void DisposeWriter() {
        this.state = -1;
        if (this.writer == null)
          return;
        this.writer.Dispose();
      }

      private void DisposeReader() {
        this.state = -3;
        if (this.reader == null)
          return;
        this.reader.Dispose();
      }

      private void DisposeInner() {
        this.state = -4;
        if (this.inner == null)
          return;
        this.inner.Dispose();
      }

      TransporterUsageRecordDTO IEnumerator<TransporterUsageRecordDTO>.Current {
        [DebuggerHidden] get {
          return this.current;
        }
      }

      [DebuggerHidden]
      void IEnumerator.Reset() {
        throw new NotSupportedException();
      }

      object IEnumerator.Current {
        [DebuggerHidden] get {
          return this.current;
        }
      }

      [DebuggerHidden]
      IEnumerator<TransporterUsageRecordDTO> IEnumerable<TransporterUsageRecordDTO>.GetEnumerator() {
        RecordStreams.TransporterUsageStreamIterator iterator;
        if (this.state == -2 && this.threadId == Environment.CurrentManagedThreadId)
        {
          this.state = 0;
          iterator = this;
        }
        else
          iterator = new RecordStreams.TransporterUsageStreamIterator(0);
        iterator.indexStream = this.IndexStream;
        iterator.startTime = this.StartTime;
        iterator.filter = this.Filter;
        iterator.sourceStream = this.SourceStream;
        return iterator;
      }

      [DebuggerHidden]
      IEnumerator IEnumerable.GetEnumerator() {
        return ((IEnumerable<TransporterUsageRecordDTO>) this).GetEnumerator();
      }
    }

    /// <summary>
    /// Reads transporter-usage records over a reader and writer owned by the caller. It uses the
    /// same states as TaskRecordIterator.
    /// </summary>
    private sealed class TransporterUsageIterator : IEnumerable<TransporterUsageRecordDTO>, IEnumerable, IEnumerator<TransporterUsageRecordDTO>, IEnumerator, IDisposable {
      private int state;
      private TransporterUsageRecordDTO current;
      private int threadId;
      private DateTime startTime;
      public DateTime StartTime;
      private Func<TransporterUsageRecordDTO, bool> filter;
      public Func<TransporterUsageRecordDTO, bool> Filter;
      private BinaryReader reader;
      public BinaryReader Reader;
      private BinaryWriter writer;
      public BinaryWriter Writer;
      private IEnumerator<TransporterUsageRecordDTO> inner;

      [DebuggerHidden]
      public TransporterUsageIterator(int initialState) {
        this.state = initialState;
        this.threadId = Environment.CurrentManagedThreadId;
      }

      [DebuggerHidden]
      void IDisposable.Dispose() {
        int currentState = this.state;
        if (currentState == -3 || currentState == 1)
        {
          try {
          }
          finally
          {
            this.DisposeInner();
          }
        }
        this.inner = null;
        this.state = -2;
      }

      bool IEnumerator.MoveNext() {
        bool completed = false;
        try
        {
          switch (this.state)
          {
            case 0:
              this.state = -1;
              // The context carries the start time and filter, and also a ConversionContext as
              // StringTranslator.
              TransporterFilterContext context = new TransporterFilterContext();
              context.ScenarioStartTime = this.startTime;
              context.Filter = this.filter;
              context.StringTranslator = new ConversionContext();
              BinaryLogIO.TransporterUsageSource<TransporterUsageRecordDTO> source = new BinaryLogIO.TransporterUsageSource<TransporterUsageRecordDTO>(context.CreateTransporterUsageRecord);
              BinaryLogIO.RecordBuffer<TransporterUsageRecordDTO> buffer = EnumeratorCache.TransporterUsageSelector;
              if (buffer == null)
              {
                buffer = new BinaryLogIO.RecordBuffer<TransporterUsageRecordDTO>(EnumeratorCache.Instance.AppendExpressionValues);
                EnumeratorCache.TransporterUsageSelector = buffer;
              }
              // The casts on the null arguments fix which generic BinaryLogIO.A overload is
              // called. The table-row delegates are passed as null.
              IEnumerable<TransporterUsageRecordDTO> records = BinaryLogIO.A<TransporterUsageRecordDTO, List<object>>(this.reader, (Action<DateTime>) null, source, (BinaryLogIO.TableRowsFactory<TransporterUsageRecordDTO, List<object>>) null, (BinaryLogIO.TableRowAdder<TransporterUsageRecordDTO, List<object>>) null, (BinaryLogIO.TableRowsSetter<TransporterUsageRecordDTO, List<object>>) null, buffer, new BinaryLogIO.RecordWriter<TransporterUsageRecordDTO>(context.Matches), this.writer);
              this.inner = records.GetEnumerator();
              this.state = -3;
              break;
            case 1:
              this.state = -3;
              break;
            default:
              completed = true;
              return false;
          }
          if (this.inner.MoveNext())
          {
            this.current = this.inner.Current;
            this.state = 1;
            completed = true;
            return true;
          }
          // At the end of input, only the inner enumerator is released, leaving state -1.
          this.DisposeInner();
          this.inner = null;
          completed = true;
          return false;
        }
        finally
        {
          if (!completed)
            ((IDisposable) this).Dispose();
        }
      }

      private void DisposeInner() {
        this.state = -1;
        if (this.inner == null)
          return;
        this.inner.Dispose();
      }

      TransporterUsageRecordDTO IEnumerator<TransporterUsageRecordDTO>.Current {
        [DebuggerHidden] get {
          return this.current;
        }
      }

      [DebuggerHidden]
      void IEnumerator.Reset() {
        throw new NotSupportedException();
      }

      object IEnumerator.Current {
        [DebuggerHidden] get {
          return this.current;
        }
      }

      [DebuggerHidden]
      IEnumerator<TransporterUsageRecordDTO> IEnumerable<TransporterUsageRecordDTO>.GetEnumerator() {
        RecordStreams.TransporterUsageIterator iterator;
        if (this.state == -2 && this.threadId == Environment.CurrentManagedThreadId)
        {
          this.state = 0;
          iterator = this;
        }
        else
          iterator = new RecordStreams.TransporterUsageIterator(0);
        iterator.reader = this.Reader;
        iterator.startTime = this.StartTime;
        iterator.filter = this.Filter;
        iterator.writer = this.Writer;
        return iterator;
      }

      [DebuggerHidden]
      IEnumerator IEnumerable.GetEnumerator() {
        return ((IEnumerable<TransporterUsageRecordDTO>) this).GetEnumerator();
      }
    }

    /// <summary>
    /// The readers below hand out the iterators above; nothing is read until enumeration starts.
    /// </summary>
    public static IEnumerable<TaskRecordDTO> ReadConstraintRecords(BinaryReader reader, DateTime runStartTimeUTC, Func<TaskRecordDTO, bool> criteria, BinaryWriter writer) {
      // Each overload only records its arguments, and starting at -2 lets the first GetEnumerator
      // on this thread reuse the object. Here the reader and writer stay owned by the caller.
      return new RecordStreams.TaskRecordIterator(-2) { Reader = reader, StartTime = runStartTimeUTC, Filter = criteria, Writer = writer };
    }

    public static IEnumerable<TaskStateRecordDTO> ReadConstraintRecords(Stream inputStream, DateTime runStartTimeUTC, Func<TaskStateRecordDTO, bool> criteria, Stream outputStream) {
      // Once an enumeration has started, finishing or disposing it closes both streams, because
      // the iterator wraps them in a BinaryReader and BinaryWriter without leaveOpen.
      return new RecordStreams.TaskStateStreamIterator(-2) { IndexStream = inputStream, StartTime = runStartTimeUTC, Filter = criteria, SourceStream = outputStream };
    }

    public static IEnumerable<TaskStateRecordDTO> ReadConstraintRecords(BinaryReader reader, DateTime runStartTimeUTC, Func<TaskStateRecordDTO, bool> criteria, BinaryWriter writer) {
      // The reader and writer are passed on unchanged and are never disposed by the returned
      // sequence.
      return new RecordStreams.TaskStateIterator(-2) { Reader = reader, StartTime = runStartTimeUTC, Filter = criteria, Writer = writer };
    }

    public static IEnumerable<TransporterUsageRecordDTO> ReadConstraintRecords(Stream inputStream, DateTime runStartTimeUTC, Func<TransporterUsageRecordDTO, bool> criteria, Stream outputStream) {
      // Once an enumeration has started, finishing or disposing it closes both streams, as with
      // the task-state stream overload.
      return new RecordStreams.TransporterUsageStreamIterator(-2) { IndexStream = inputStream, StartTime = runStartTimeUTC, Filter = criteria, SourceStream = outputStream };
    }

    public static IEnumerable<TransporterUsageRecordDTO> ReadConstraintRecords(BinaryReader reader, DateTime runStartTimeUTC, Func<TransporterUsageRecordDTO, bool> criteria, BinaryWriter writer) {
      // The reader and writer remain the caller's to dispose.
      return new RecordStreams.TransporterUsageIterator(-2) { Reader = reader, StartTime = runStartTimeUTC, Filter = criteria, Writer = writer };
    }
  }
}
