/*
 * Lazily yields entities read from one file of a plan's results. The constructor derives the file
 * name from the plan data and picks the FileInfoDTO whose relative path matches it. Each
 * enumeration then opens that file and hands the stream, together with the plan's start time, to a
 * parser supplied by the caller. The file is opened anew on every enumeration and disposed when
 * iteration ends or is abandoned.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrideLin.DTO;

namespace ScriptHost
{
    internal class FilePlanEnumerable<T0, T1> :
        IEnumerable<T1>
        where T1 : class, T0
    {
        private readonly GanttDataPlanResultsDTO _planData;

        private readonly string _fileName;

        private readonly System.Func<System.IO.Stream, System.DateTime, IEnumerable<T1>> _createCollectionFunc;

        private readonly FileInfoDTO _fileInfo;

        public static FilePlanEnumerable<T0, T1> Create(
            GanttDataPlanResultsDTO planData,
            System.Func<GanttDataPlanResultsDTO, string> fileNameFunc,
            System.Func<System.IO.Stream, System.DateTime, IEnumerable<T1>> createCollectionFunc,
            FileInfoDTO[] fileInfos = null)
        {
            return new FilePlanEnumerable<T0, T1>(planData, fileNameFunc, createCollectionFunc, fileInfos);
        }

        // Constructor
        public FilePlanEnumerable(GanttDataPlanResultsDTO planData,
            System.Func<GanttDataPlanResultsDTO, string> fileNameFunc, System.Func<System.IO.Stream, System.DateTime, IEnumerable<T1>> createCollectionFunc,
            FileInfoDTO[] fileInfos = null)
        {
            _planData = planData;

            _fileName = fileNameFunc(_planData);
            _createCollectionFunc = createCollectionFunc;
            // If no file list is given, or no entry's RelativePath equals the derived name,
            // _fileInfo stays null. That makes OpenReader null and every enumeration empty.
            _fileInfo = fileInfos == null ? 
                    null : 
                    System.Linq.Enumerable.FirstOrDefault(fileInfos, new System.Func<FileInfoDTO, bool>(this.predicate));
        }

        bool predicate(FileInfoDTO fileInfo)
        {
            return fileInfo.RelativePath == _fileName;
        }

        public System.Func<Task<System.IO.Stream>> OpenReader
        {
            get
            {
                return _fileInfo == null ? null : new System.Func<Task<System.IO.Stream>>(this.readStream);
            }
        }

        Task<System.IO.Stream> readStream()
        {
            return _fileInfo == null ? Task.FromResult<System.IO.Stream>(null) : _fileInfo.OpenReadAsync();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T1> GetEnumerator()
        {
            if (_fileInfo != null)
            {
                // Blocks on the asynchronous open. The using statement disposes the stream once
                // the parser's results have been fully yielded or the enumerator is disposed
                // early.
                using (System.IO.Stream stream = readStream().GetAwaiter().GetResult())
                {
                    if (stream != null)
                    {
                        // Runs only when MoveNext is first called, since this is an iterator
                        // method; a null stream yields nothing.
                        IEnumerable<T1> entities = _createCollectionFunc(stream, _planData.StartTime);

                        foreach (var item in entities)
                        {
                            yield return item;
                        }
                    }
                }
            }
        }
    }
}
