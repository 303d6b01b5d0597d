// Stand-in for the product's shared library (Enterprise.Common.Services.ServiceProcessManagement).
namespace Enterprise.Common.Services.ServiceProcessManagement
{
    public interface IOutprocControllerStateProvider
    {
        bool IsStopping { get; }
    }
}
