// Stand-in for the product's shared library (Enterprise.Common.EkaTracer): the flag that the tracer reads.
namespace Enterprise.Common.EkaTracer
{
    public class TraceMessageSuppresser
    {
        public bool DoSuppress { get; set; }
    }
}
