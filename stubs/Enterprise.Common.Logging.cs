// Stand-in for the product's shared library (Enterprise.Common.Logging): the logger contracts that this library calls.
using System;

namespace Enterprise.Common.Logging
{
    public enum EventSeverity
    {
        Verbose
    }

    public interface IComponentLogger
    {
        void Write(EventSeverity severity, string message);
        void WriteException(Exception exception);
    }

    public interface ISupportInformationLogger
    {
        void WriteException(Exception exception);
    }
}
