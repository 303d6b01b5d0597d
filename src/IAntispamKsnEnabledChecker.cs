/*
 * Extends the KSN statistics check with a separate query for whether detection by KSN is enabled.
 */
using Enterprise.Common.EkaTracer;
using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Scanning.Common.Ksn;

namespace Enterprise.Scanning.Antispam
{
    public interface IAntispamKsnEnabledChecker : IKsnStatisticsEnabledChecker
    {
        bool IsDetectByKsnEnabled();
    }
}
