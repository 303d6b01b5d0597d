/*
 * Injects artificial delays or a failure when enabled, driven by markers found in the current
 * execution context string. Each marker is checked on its own in a fixed order. A context holding
 * several markers therefore waits through each matching delay in turn, then throws if the error
 * marker is present. Delays go through ICurrentTimeProvider.Wait.
 */
using System;

using Enterprise.Common;
using Enterprise.Common.Helpers;
using Enterprise.Common.Services;

namespace Enterprise.Scanning.Antispam
{
    public sealed class TestScannerProblemsEmulater
    {
        private readonly IExecutionContextGetter _executionContextGetter;
        private readonly ICurrentTimeProvider _currentTimeProvider;

        public TestScannerProblemsEmulater(IExecutionContextGetter executionContextGetter,
                                           ICurrentTimeProvider currentTimeProvider,
                                           bool enabled)
        {
            _executionContextGetter = executionContextGetter;
            _currentTimeProvider = currentTimeProvider;

            Enabled = enabled;
        }

        /// <summary>
        /// Settable after construction but readable only inside the class; when false,
        /// EmulateProblem returns at once.
        /// </summary>
        public bool Enabled { private get; set; }

        public void EmulateProblem()
        {
            if (!Enabled)
            {
                return;
            }

            // The context is fetched again for each marker. A context containing only "##SLOWER##"
            // waits two minutes, not two minutes plus ten seconds, because "##SLOW##" is not a
            // substring of it.
            if (_executionContextGetter.GetCurrentExecutionContext().Contains("##SLOW##"))
            {
                _currentTimeProvider.Wait(TimeSpan.FromSeconds(10));
            }

            if (_executionContextGetter.GetCurrentExecutionContext().Contains("##SLOWER##"))
            {
                _currentTimeProvider.Wait(TimeSpan.FromMinutes(2));
            }

            if (_executionContextGetter.GetCurrentExecutionContext().Contains("##SUSPEND##"))
            {
                _currentTimeProvider.Wait(TimeSpan.FromDays(1));
            }

            // Checked last, so the exception is thrown only after any delays that were also
            // requested.
            if (_executionContextGetter.GetCurrentExecutionContext().Contains("##ERROR##"))
            {
                throw new Exception("Scanner problems emulation.");
            }
        }
    }
}
