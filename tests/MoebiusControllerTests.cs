/*
 * Tests MoebiusController by passing the test class itself for each collaborator it takes, so
 * every engine, logger, smoke-test and reset call lands as a string in one log list that the
 * assertions compare in order. Jobs handed to the executer run at once on the calling thread, with
 * any exception kept rather than thrown. The periodic health-check job is only stored, and it runs
 * when a test calls it. Failures are injected by setting exception fields before a call. The last
 * test checks InterprocessSynchronizer directly with real blocking threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Enterprise.Common.EkaTracer;
using Enterprise.Common.Logging;
using Enterprise.Common.Threading;
using Enterprise.Scanning.Antispam.Moebius;
using Enterprise.Updater.Tasks.UpdaterTransactions;
using Exchange.Scanning.Antispam.Interfaces;
using Xunit;

namespace Enterprise.Scanning.Antispam.Tests
{
    // The class is the controller's caller, logging each call. Controllers and synchronizers share one lock file.
    public class MoebiusControllerTests : IMoebius, IJobExecuter, IDelayedJobExecuter, ICancelableDelayedJob,
        IComponentLogger, IBasesSmokeTester, IKasSessionPoolResetter
    {
        /// <summary>
        /// The controller's state report expected after a successful start, and below it the report
        /// expected after a stop.
        /// </summary>
        private const string Active = "IsMoebuisActive=True; IsMoebuisStarted=True";
        private const string Inactive = "IsMoebuisActive=False; IsMoebuisStarted=False";
        /// <summary>
        /// The full log of one successful start: smoke test first, then engine start, success
        /// message, session-pool reset and state report, so the engine is never started before the
        /// smoke test passes.
        /// </summary>
        private static readonly string[] StartedLog =
            { "SmokeTest", "Start", "Moebius was successfully started", "ResetSessionPool", Active };

        private readonly List<string> _log = new List<string>();
        private readonly TraceMessageSuppresser _suppresser = new TraceMessageSuppresser();
        private readonly MoebiusInitData _initData = new MoebiusInitData();
        /// <summary>
        /// Records the init data the controller handed to Start, compared by reference.
        /// </summary>
        private MoebiusInitData _startedWith;
        /// <summary>
        /// Setting one of these two fields makes the matching call throw it; null means success.
        /// </summary>
        private Exception _startFailure;
        private Exception _smokeTestFailure;
        /// <summary>
        /// Exception caught from a job run through the executer, so a test can see a failure that
        /// escaped the controller's job.
        /// </summary>
        private Exception _jobFailure;
        private bool _needsRestart;
        /// <summary>
        /// Health-check job the controller registered; tests invoke it by hand to act as a timer
        /// tick.
        /// </summary>
        private Action _periodicJob;

        void IMoebius.Start(MoebiusInitData initData)
        {
            _log.Add("Start");
            _startedWith = initData;
            Throw(_startFailure);
        }

        /// <summary>
        /// The suppression flag is read at the moment Stop runs, so the log shows whether the
        /// controller had traces suppressed around the engine's stop.
        /// </summary>
        void IMoebius.Stop() => _log.Add(_suppresser.DoSuppress ? "Stop (suppressed)" : "Stop");

        bool IMoebius.NeedRestart() => _needsRestart;

        /// <summary>
        /// Runs the job synchronously, so StartAsync's work is done when it returns; an exception
        /// is stored instead of reaching the test.
        /// </summary>
        void IJobExecuter.Add(Action job)
        {
            try
            {
                job();
            }
            catch (Exception exception)
            {
                _jobFailure = exception;
            }
        }

        /// <summary>
        /// The period is ignored and nothing is scheduled; returning this makes a later cancel log
        /// "Cancel".
        /// </summary>
        ICancelableDelayedJob IDelayedJobExecuter.StartPeriodicJob(TimeSpan period, Action job)
        {
            _periodicJob = job;
            return this;
        }

        void ICancelableDelayedJob.BlockingCancel() => _log.Add("Cancel");

        void IComponentLogger.Write(EventSeverity severity, string message) => _log.Add(message);

        void IComponentLogger.WriteException(Exception exception) => _log.Add("Exception: " + exception.Message);

        void IBasesSmokeTester.PerformBasesSmokeTest()
        {
            _log.Add("SmokeTest");
            Throw(_smokeTestFailure);
        }

        void IKasSessionPoolResetter.ResetSessionPool() => _log.Add("ResetSessionPool");

        [Fact]
        public void StartAsync_StartsMoebiusAfterSmokeTest_AndResetsSessionPool()
        {
            using (MoebiusController controller = CreateController())
            {
                controller.StartAsync();

                // Same reference: the controller must pass the given init data through unchanged.
                Assert.Same(_initData, _startedWith);
                Assert.Equal(StartedLog, _log);
            }
        }

        [Fact]
        public void HealthCheck_StartsMoebiusAfterKasException_AndRestartsItWhenAsked()
        {
            // The first start fails with a KasException; the expected log shows it written through
            // the logger, and the state report shows active but not started.
            _startFailure = new KasException("no server selected");
            using (MoebiusController controller = CreateController())
            {
                controller.StartAsync();
                Assert.Equal(new[] { "SmokeTest", "Start", "Exception: no server selected",
                    "IsMoebuisActive=True; IsMoebuisStarted=False" }, _log);

                _startFailure = null;
                _log.Clear();
                // With the failure cleared, one health-check tick performs the whole start
                // sequence.
                _periodicJob();
                Assert.Equal(StartedLog, _log);

                _needsRestart = true;
                _log.Clear();
                // When the engine asks for a restart, a tick logs the reason, stops it and then
                // runs the whole start again.
                _periodicJob();
                Assert.Equal(new[] { "Moebius should be restarted", "Stop", "Moebius was stopped" }.Concat(StartedLog), _log);
            }
        }

        [Fact]
        public void StartAsync_ToleratesOnlyMissingCompilationArtifactsFromSmokeTest()
        {
            // A smoke-test failure of this type still lets the start finish with the active state
            // report.
            _smokeTestFailure = new AntispamCompilationArtifactsNotExistsException();
            using (MoebiusController controller = CreateController())
            {
                controller.StartAsync();
                Assert.Equal(Active, _log.Last());
            }

            _smokeTestFailure = new InvalidOperationException("broken bases");
            _log.Clear();
            using (MoebiusController controller = CreateController())
            {
                controller.StartAsync();
                // Across StartAsync and one tick, the smoke test runs only once, its exception
                // surfaces from a job run by the executer, and no engine start or state report is
                // logged.
                _periodicJob();

                Assert.Same(_smokeTestFailure, _jobFailure);
                Assert.Equal(new[] { "SmokeTest" }, _log);
            }
        }

        [Fact]
        public void Stop_SuppressesTracesWhileMoebiusStops_AndDisposeCancelsHealthCheckAndStops()
        {
            using (MoebiusController controller = CreateController())
            {
                controller.StartAsync();
                _log.Clear();
                // Stop is expected to log the engine stop while suppression is on, then the
                // inactive state, and to turn suppression off again afterwards.
                controller.Stop();
                Assert.Equal(new[] { "Stop (suppressed)", Inactive }, _log);
                Assert.False(_suppresser.DoSuppress);

                // Started again so that the disposal below has a running engine and a registered
                // health check to cancel.
                controller.StartAsync();
                _log.Clear();
            }

            // Disposal cancels the health check before stopping the engine.
            Assert.Equal(new[] { "Cancel", "Stop (suppressed)", Inactive }, _log);
        }

        [Fact]
        public async Task InterprocessSynchronizer_WaitsWhileAnotherHoldsTheLock()
        {
            var holder = new InterprocessSynchronizer();
            // The holder takes the lock first; the other two synchronizers must block until it is
            // released.
            Assert.True(holder.TryEnterLock());
            using (var waiting = new InterprocessSynchronizer())
            using (var abandoned = new InterprocessSynchronizer())
            {
                // LongRunning gives each blocking TryEnterLock call its own thread.
                Task<bool> waitingEnter = Task.Factory.StartNew(waiting.TryEnterLock, TaskCreationOptions.LongRunning);
                Task<bool> abandonedEnter = Task.Factory.StartNew(abandoned.TryEnterLock, TaskCreationOptions.LongRunning);
                Task timeToTry = Task.Delay(500);
                // Neither attempt finishes within 500 ms, which shows the lock is held across
                // separate instances.
                Assert.Same(timeToTry, await Task.WhenAny(waitingEnter, abandonedEnter, timeToTry));

                // Disposing a waiting synchronizer makes its pending TryEnterLock return false;
                // releasing the holder afterwards lets the other waiter in with true.
                abandoned.Dispose();
                holder.Dispose();

                Assert.False(await abandonedEnter);
                Assert.True(await waitingEnter);
            }
        }

        private static void Throw(Exception failure)
        {
            if (failure != null)
            {
                throw failure;
            }
        }

        private MoebiusController CreateController()
        {
            // The same instance fills every collaborator slot, the factory included, so all calls
            // go to the one log.
            return new MoebiusController(this, _initData, this, this, TimeSpan.FromMinutes(1), this, this, () => this,
                _suppresser);
        }
    }
}
