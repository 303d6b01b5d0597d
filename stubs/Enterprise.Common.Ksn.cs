// Stand-in for the product's shared library (Enterprise.Common.Ksn): the product's test-mode failures.
using System;

namespace Enterprise.Common.Ksn
{
    public static class TestProductFailuresCreator
    {
        public static bool IsTestModeOn { get; set; }

        public static void CreateFailureOnRequestIfTestModeIsOn()
        {
            if (IsTestModeOn)
            {
                throw new InvalidOperationException("A product failure was made on request in test mode.");
            }
        }
    }
}
