// Stand-in for the product's shared library (Enterprise.Common.Helpers).
namespace Enterprise.Common.Helpers
{
    public interface IExecutionContextGetter
    {
        string GetCurrentExecutionContext();
    }
}
