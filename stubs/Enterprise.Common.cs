// Stand-in for the product's shared library (Enterprise.Common): the members that this library calls.
using System;
using System.Threading;

namespace Enterprise.Common
{
    public interface ICurrentTimeProvider
    {
        void Wait(TimeSpan duration);
    }

    public static class ExceptionHandling
    {
        public static void CriticalExceptionSafeHandle(Action action, Action<Exception> handleException)
        {
            try
            {
                action();
            }
            catch (Exception exception) when (!IsCritical(exception))
            {
                handleException(exception);
            }
        }

        private static bool IsCritical(Exception exception)
        {
            return exception is OutOfMemoryException
                || exception is StackOverflowException
                || exception is AccessViolationException
                || exception is ThreadAbortException;
        }
    }
}
