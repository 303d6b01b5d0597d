// Stand-in for the product's shared library (Enterprise.Common.Patterns.ObjectsPooling): a working object pool,
// and the base of the adapters that hand each call to a pooled object.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using Enterprise.Common.Logging;
using Enterprise.Common.Services.ServiceProcessManagement;

namespace Enterprise.Common.Patterns.ObjectsPooling
{
    public interface IObjectsPool<T>
    {
        T Acquire(TimeSpan timeout);
        void Release(T pooledObject);
    }

    public sealed class ObjectsPool<T> : IObjectsPool<T>
    {
        private readonly ConcurrentQueue<T> _freeObjects;
        private readonly SemaphoreSlim _freeObjectsCount;

        public ObjectsPool(IEnumerable<T> objects)
        {
            _freeObjects = new ConcurrentQueue<T>(objects);
            _freeObjectsCount = new SemaphoreSlim(_freeObjects.Count);
        }

        public T Acquire(TimeSpan timeout)
        {
            if (!_freeObjectsCount.Wait(timeout))
            {
                throw new TimeoutException("No pooled object was free in time.");
            }

            _freeObjects.TryDequeue(out T pooledObject);
            return pooledObject;
        }

        public void Release(T pooledObject)
        {
            _freeObjects.Enqueue(pooledObject);
            _freeObjectsCount.Release();
        }
    }

    public abstract class TolerantToShutdownObjectsPoolAdapterBase<T>
    {
        private readonly IObjectsPool<T> _objectsPool;
        private readonly IOutprocControllerStateProvider _outprocControllerStateProvider;
        private readonly ISupportInformationLogger _supportInformationLogger;

        protected TolerantToShutdownObjectsPoolAdapterBase(
            IObjectsPool<T> objectsPool,
            IOutprocControllerStateProvider outprocControllerStateProvider,
            ISupportInformationLogger supportInformationLogger)
        {
            _objectsPool = objectsPool;
            _outprocControllerStateProvider = outprocControllerStateProvider;
            _supportInformationLogger = supportInformationLogger;
        }

        protected TResult Execute<TResult>(
            Func<T, TimeSpan, TResult> action,
            TimeSpan timeout,
            TimeSpan infrastructureTimeout,
            TResult errorResult,
            TResult timedOutResult)
        {
            try
            {
                Stopwatch waitForObject = Stopwatch.StartNew();
                T adaptee = _objectsPool.Acquire(timeout);
                TimeSpan remainingTime = TimeSpan.FromTicks(Math.Max(0, (timeout - waitForObject.Elapsed).Ticks));

                Task<TResult> call = Task.Run(() => CallAndRelease(adaptee, pooled => action(pooled, remainingTime)));
                if (!call.Wait(remainingTime + infrastructureTimeout))
                {
                    throw new TimeoutException("The pooled object has not answered in time.");
                }

                return call.Result;
            }
            catch (Exception exception)
            {
                Exception failure = (exception as AggregateException)?.InnerException ?? exception;
                ReportFailure(failure);
                return failure is TimeoutException ? timedOutResult : errorResult;
            }
        }

        protected TResult Execute<TResult>(Func<T, TResult> action, TResult defaultResult)
        {
            try
            {
                return CallAndRelease(_objectsPool.Acquire(Timeout.InfiniteTimeSpan), action);
            }
            catch (Exception exception)
            {
                ReportFailure(exception);
                return defaultResult;
            }
        }

        private TResult CallAndRelease<TResult>(T adaptee, Func<T, TResult> action)
        {
            try
            {
                return action(adaptee);
            }
            finally
            {
                _objectsPool.Release(adaptee);
            }
        }

        private void ReportFailure(Exception exception)
        {
            if (!_outprocControllerStateProvider.IsStopping)
            {
                _supportInformationLogger.WriteException(exception);
            }
        }
    }
}
