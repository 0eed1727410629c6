/*
 * Lazily reads transporter usage records as a state-machine iterator. The first MoveNext builds a
 * filter context, starts TableRecordReaders reading from the reader, and keeps that inner
 * enumerator. Each later call yields its next record until it runs out. State -2 means not yet
 * enumerated, 0 ready to start, -3 reading, 1 just yielded, and -1 finished.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using App.Services;
using Helpers;
using BrideLin.DTO;
using Querying;

namespace RecordExport
{
    internal static partial class RecordExporter
    {
        private sealed partial class TransporterUsageRecordReadIterator : IEnumerable<TransporterUsageRecordDTO>, IEnumerable, IEnumerator<TransporterUsageRecordDTO>, IEnumerator, IDisposable
        {
            bool IEnumerator.MoveNext()
            {
                // Stays false if anything throws before a return, so the finally block disposes
                // the iterator.
                bool finished = false;
                try
                {
                    switch (this.currentState)
                    {
                        case 0:
                            // Set to -1 during setup so that an exception leaves the iterator
                            // finished.
                            this.currentState = -1;
                            RecordFilterContext context = new RecordFilterContext();
                            context.ScenarioStartTime = this.startDate;
                            context.Filter = this.filter;
                            context.Converter = new ExportContext();
                            // The setter is stored in the static CallSiteCache, so it is built
                            // once and shared by later iterators.
                            TableRecordReaders.ExpressionValueSetter<TransporterUsageRecordDTO> setter = CallSiteCache.TransporterRecordSite;
                            if (setter == null)
                            {
                                setter = new TableRecordReaders.ExpressionValueSetter<TransporterUsageRecordDTO>(CallSiteCache.Instance.AddTransporterUsageExpressionValue);
                                CallSiteCache.TransporterRecordSite = setter;
                            }
                            // Records are created through context.Create and kept only when
                            // context.Matches accepts them. The writer is passed on to the reader.
                            IEnumerable<TransporterUsageRecordDTO> records = TableRecordReaders.ReadConnectionRecords<TransporterUsageRecordDTO, List<object>>(
                                this.reader,
                                null,
                                new TableRecordReaders.ConnectionFactory<TransporterUsageRecordDTO>(context.Create),
                                null,
                                null,
                                null,
                                setter,
                                new TableRecordReaders.RecordFilter<TransporterUsageRecordDTO>(context.Matches),
                                this.writer);
                            this.enumerator = records.GetEnumerator();
                            // -3 marks that the inner enumerator is live and must be released on
                            // disposal or exhaustion.
                            this.currentState = -3;
                            break;
                        // Resumes after a yielded record by returning to the reading state.
                        case 1:
                            this.currentState = -3;
                            break;
                        // Any other state, such as finished or not yet started through
                        // GetEnumerator, ends the enumeration.
                        default:
                            finished = true;
                            return false;
                    }

                    if (this.enumerator.MoveNext())
                    {
                        this.current = this.enumerator.Current;
                        this.currentState = 1;
                        finished = true;
                        return true;
                    }

                    // Once the records are exhausted, the inner enumerator is disposed and nulled,
                    // and the state drops to -1 so later calls return false.
                    this.ReleaseEnumerator();
                    this.enumerator = null;
                    finished = true;
                    return false;
                }
                finally
                {
                    if (!finished)
                    {
                        ((IDisposable)this).Dispose();
                    }
                }
            }

            private void ReleaseEnumerator()
            {
                // The state is set first, so it reads as finished even when there is no enumerator
                // to dispose.
                this.currentState = -1;
                if (this.enumerator != null)
                {
                    this.enumerator.Dispose();
                }
            }

            TransporterUsageRecordDTO IEnumerator<TransporterUsageRecordDTO>.Current
            {
                get
                {
                    return this.current;
                }
            }

            /// <summary>
            /// Reset is unsupported; a fresh enumeration must come from GetEnumerator.
            /// </summary>
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                get
                {
                    return this.current;
                }
            }

            IEnumerator<TransporterUsageRecordDTO> IEnumerable<TransporterUsageRecordDTO>.GetEnumerator()
            {
                TransporterUsageRecordReadIterator iterator;
                // The instance reuses itself only for the first enumeration on its creating
                // thread. Moving from -2 to 0 prevents a second reuse, and every other case gets a
                // new instance in state 0.
                if (this.currentState == -2 && this.initialThreadId == Environment.CurrentManagedThreadId)
                {
                    this.currentState = 0;
                    iterator = this;
                }
                else
                {
                    iterator = new TransporterUsageRecordReadIterator(0);
                }
                // The inputs are copied from the properties so each enumerator reads with the same
                // reader, start date, filter and writer.
                iterator.reader = this.Reader;
                iterator.startDate = this.StartDate;
                iterator.filter = this.Filter;
                iterator.writer = this.Writer;
                return iterator;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<TransporterUsageRecordDTO>)this).GetEnumerator();
            }
        }
    }
}
