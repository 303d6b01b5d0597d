// Stand-in for the product's shared library (Enterprise.Common.Utilities).
namespace Enterprise.Common.Utilities
{
    public class TemporaryDirectory { }
}
