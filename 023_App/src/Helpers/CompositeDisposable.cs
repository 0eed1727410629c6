/*
 * DisposableGroup disposes a fixed set of objects as one unit, in the reverse of the order they
 * were given, and skips null entries.
 */
namespace Csv
{
    using System;
    using System.Collections.Generic;

    internal sealed class DisposableGroup : IDisposable
    {
        #region 构造函数和析构函数

        public DisposableGroup(params IDisposable[] disposeables)
        {
            _disposables = disposeables;
        }

        #endregion

        #region 公共方法和操作符

        public void Dispose()
        {
            List<Exception> list = null;
            // Walking backwards disposes the item given last first. An exception is caught and
            // kept so that the remaining items are still disposed.
            for (int i = _disposables.Length - 1; i >= 0; i--)
            {
                IDisposable disposable = _disposables[i];
                try
                {
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                catch (Exception item)
                {
                    if (list == null)
                    {
                        list = new List<Exception>();
                    }
                    list.Add(item);
                }
            }
            var collection = list;
            // All failures come out together as one AggregateException, and only after every item
            // has had its turn. With no failures, Dispose returns normally.
            if ((collection != null ? collection.Count : 0) > 0)
            {
                throw new AggregateException(list.ToArray());
            }
        }

        #endregion

        private readonly IDisposable[] _disposables;
    }
}
