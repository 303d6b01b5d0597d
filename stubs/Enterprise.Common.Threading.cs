// Stand-in for the product's shared library (Enterprise.Common.Threading): the job executer contracts.
using System;

namespace Enterprise.Common.Threading
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConcurrentAttribute : Attribute { }

    public interface IJobExecuter
    {
        void Add(Action job);
    }

    public interface IDelayedJobExecuter
    {
        ICancelableDelayedJob StartPeriodicJob(TimeSpan period, Action job);
    }

    public interface ICancelableDelayedJob
    {
        void BlockingCancel();
    }
}
