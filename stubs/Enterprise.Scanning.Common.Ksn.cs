// Stand-in for the product's shared scanning library (Enterprise.Scanning.Common.Ksn).
namespace Enterprise.Scanning.Common.Ksn
{
    public interface IKsnStatisticsEnabledChecker { }
}
