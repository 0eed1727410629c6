/*
 * Lazily reads typed records from one file of a plan's results. The constructor derives a relative
 * path from the plan results and picks the first supplied file whose path matches it. Enumeration
 * then opens that file, hands the stream and the plan's start time to the caller's reader, and
 * yields whatever the reader returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrideLin.DTO;

namespace App.Reports
{
    class GanttFileLoader<T0,T1> : IEnumerable<T1> where T1 : class, T0
    {
        public static GanttFileLoader<T0,T1> Create(GanttDataPlanResultsDTO planResults, Func<GanttDataPlanResultsDTO, string> getRelativePath, Func<Stream, DateTime, IEnumerable<T1>> readRecords, FileInfoDTO[] planResultsFiles = null)
        {
            return new GanttFileLoader<T0, T1>(planResults, getRelativePath, readRecords, planResultsFiles);
        }
        /// <summary>
        /// getRelativePath runs once, here. With no file list, or with no matching entry, the
        /// loader has no file and yields nothing.
        /// </summary>
        public GanttFileLoader(GanttDataPlanResultsDTO planResults, Func<GanttDataPlanResultsDTO, string> getRelativePath, Func<Stream, DateTime, IEnumerable<T1>> readRecords, FileInfoDTO[] planResultsFiles = null)
        {
            mpPlanResults = planResults;
            mRelativeFilePath = getRelativePath(mpPlanResults);
            mRecordReader = readRecords;
            mpFile = planResultsFiles == null ? null : planResultsFiles.FirstOrDefault(isForThisFile);
        }
        /// <summary>
        /// Null when no file matched; otherwise each call of the returned delegate opens a new
        /// stream.
        /// </summary>
        public Func<Task<Stream>> OpenReadDelegate { get { return mpFile == null ? (Func<Task<Stream>>)null : ()=> GetStreamAsync(); } }
        Task<Stream> GetStreamAsync() { return mpFile == null ? Task.FromResult((Stream)null) : mpFile.OpenReadAsync(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public IEnumerator<T1> GetEnumerator()
        {
            if(mpFile == null)
                yield break;

            // Waits synchronously for the open. The stream is disposed when enumeration ends or
            // the enumerator is disposed early, and each new enumeration reopens the file.
            using (var stream = GetStreamAsync().GetAwaiter().GetResult())
            {
                if (stream != null)
                {
                    foreach (var record in mRecordReader(stream, mpPlanResults.StartTime))
                        yield return record;
                }
            }
        }

        /// <summary>
        /// String equality here is ordinal and case-sensitive.
        /// </summary>
        bool isForThisFile(FileInfoDTO aFile) { return aFile.RelativePath == mRelativeFilePath; }

        readonly GanttDataPlanResultsDTO mpPlanResults;
        readonly string mRelativeFilePath;
        readonly Func<Stream, DateTime, IEnumerable<T1>> mRecordReader;
        readonly FileInfoDTO mpFile;
    }
}
