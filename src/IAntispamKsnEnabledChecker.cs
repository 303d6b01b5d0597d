using Enterprise.Common.ContextHandling;
using Enterprise.Common.EkaTracer;
using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Configuration.Subsets;
using Enterprise.Scanning.Common.Ksn;
using Enterprise.Scanning.Common.WorkingSet;

namespace Enterprise.Scanning.Antispam
{
    public interface IAntispamKsnEnabledChecker : IKsnStatisticsEnabledChecker
    {
        bool IsDetectByKsnEnabled();
    }
}
