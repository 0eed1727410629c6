/*
 * Abstract root for named log expressions whose data is fetched through a query function supplied
 * by the caller.
 */
using System;
using System.Threading.Tasks;
using BrideLin;

namespace App.Reports
{
    internal abstract class LogExpressionBase
    {
        private readonly string name;

        /// <summary>
        /// Returns object so each subclass chooses its own result shape.
        /// </summary>
        public abstract object GetData(Func<IQuery, QueryResult<object>> query);

        public abstract Task<object> GetDataAsync(Func<IQuery, Task<QueryResult<object>>> query);

        public LogExpressionBase(string name)
        {
            this.name = name;
        }

        public string Name { get { return this.name; } }
    }
}
