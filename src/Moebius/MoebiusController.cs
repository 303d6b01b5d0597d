/*
 * Lets only one of the processes sharing a name and temp directory run Moebius, and keeps it
 * running. InterprocessSynchronizer holds an exclusive write handle on a shared temp file.
 * MoebiusController's queued Start blocks until that handle is held, then starts Moebius. A
 * periodic health job retries a failed start or restarts Moebius when it reports it needs a
 * restart. Two flags are guarded by one lock: _isMoebiusActive marks that this process took over
 * Moebius, and _isMoebiusStarted marks that the last start succeeded.
 */
using System;
using System.Diagnostics;
using System.IO;

using Enterprise.Common.EkaTracer;
using Enterprise.Common.Logging;
using Enterprise.Common.Threading;
using Enterprise.Updater.Tasks.UpdaterTransactions;
using Exchange.Scanning.Antispam.Interfaces;

namespace Enterprise.Scanning.Antispam.Moebius {
    /// <summary>
    /// Mutual exclusion across processes comes from keeping a FileShare.None stream open. Only
    /// Dispose closes that stream, so the lock is held until then.
    /// </summary>
    [Concurrent]
    public sealed class InterprocessSynchronizer : IDisposable {
        private readonly object _synchronizationRoot = new object();
        /// <summary>
        /// Pause between attempts to open the shared file while another process holds it.
        /// </summary>
        private readonly TimeSpan _filePollingTimeout = TimeSpan.FromSeconds(5);
        private readonly string _sharedFilePath;
        private FileStream _fileStream;
        private bool _isDisposed;

        public InterprocessSynchronizer() {
            _sharedFilePath = GenerateSharedFilePath();
        }

        public bool TryEnterLock() {
            // Loops until the file opens or the instance is disposed. Once the stream is held,
            // later calls return true without reopening it.
            while (true) {
                try {
                    lock (_synchronizationRoot) {
                        if (_isDisposed) {
                            return false;
                        }

                        if (_fileStream == null) {
                            _fileStream = File.Open(_sharedFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                        }

                        return true;
                    }
                } catch (IOException) {
                }

                // The sleep happens outside the lock, so Dispose can take the lock meanwhile; the
                // next pass then sees _isDisposed and returns false.
                System.Threading.Thread.Sleep(_filePollingTimeout);
            }
        }

        /// <summary>
        /// Closing the stream lets a waiting process open the file; the flag stops any TryEnterLock
        /// loop still retrying here.
        /// </summary>
        public void Dispose() {
            lock (_synchronizationRoot) {
                _fileStream?.Dispose();
                _fileStream = null;
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Temp directory plus the process name and a fixed suffix, so only processes with the same
        /// name contend for the same file.
        /// </summary>
        private static string GenerateSharedFilePath() {
            return Path.Combine(
                Path.GetTempPath(),
                Process.GetCurrentProcess().ProcessName + ".59BF2E6B-C3AB-43DA-B5FA-2A2FD9B464D8");
        }
    }

    [Concurrent]
    public sealed class MoebiusController : IMoebiusController, IDisposable {
        private readonly object _moebiusSyncRoot = new object();
        private readonly IMoebius _moebius;
        private readonly MoebiusInitData _moebiusInitData;
        private readonly IJobExecuter _jobExecuter;
        private readonly IComponentLogger _logger;
        private readonly IBasesSmokeTester _basesSmokeTester;
        /// <summary>
        /// Factory invoked on every successful start, so the resetter is resolved at that moment
        /// rather than at construction.
        /// </summary>
        private readonly Func<IKasSessionPoolResetter> _kasSessionPoolResetter;
        /// <summary>
        /// Switched on only around _moebius.Stop to suppress no-server-selected trace messages
        /// during shutdown.
        /// </summary>
        private readonly TraceMessageSuppresser _noServerSelectedMessageSuppresser;
        private readonly InterprocessSynchronizer _interprocessSynchronizer;
        private readonly ICancelableDelayedJob _checkHealthDelayedJob;
        /// <summary>
        /// Set once this process holds the interprocess lock and has attempted a start; only Stop
        /// clears it.
        /// </summary>
        private volatile bool _isMoebiusActive;
        /// <summary>
        /// Reflects whether the last start attempt succeeded. A KasException during start leaves it
        /// false, so the next health check retries.
        /// </summary>
        private volatile bool _isMoebiusStarted;

        public MoebiusController(
            IMoebius moebius,
            MoebiusInitData moebiusInitData,
            IJobExecuter jobExecuter,
            IDelayedJobExecuter delayedJobExecuter,
            TimeSpan moebiusHealthCheckingPeriod,
            IComponentLogger logger,
            IBasesSmokeTester basesSmokeTester,
            Func<IKasSessionPoolResetter> kasSessionPoolResetter,
            TraceMessageSuppresser noServerSelectedMessageSuppresser) {
            _moebius = moebius;
            _moebiusInitData = moebiusInitData;
            _jobExecuter = jobExecuter;
            _logger = logger;
            _basesSmokeTester = basesSmokeTester;
            _kasSessionPoolResetter = kasSessionPoolResetter;
            _noServerSelectedMessageSuppresser = noServerSelectedMessageSuppresser;
            _interprocessSynchronizer = new InterprocessSynchronizer();
            // Scheduled at construction, before any StartAsync; until Start sets _isMoebiusActive,
            // each run returns without doing anything.
            _checkHealthDelayedJob = delayedJobExecuter.StartPeriodicJob(moebiusHealthCheckingPeriod, CheckMoebiusHealth);
        }

        public void StartAsync() {
            // Queued on the job executer because TryEnterLock may block for as long as another
            // process holds the file.
            _jobExecuter.Add(Start);
        }

        public void Stop() {
            lock (_moebiusSyncRoot) {
                // Stop does nothing when Start never ran. It does not release the interprocess
                // file, so another process cannot take over until Dispose.
                if (!_isMoebiusActive) {
                    return;
                }

                // _moebius.Stop is called only if the last start succeeded, but both flags are
                // cleared either way.
                if (_isMoebiusStarted) {
                    _noServerSelectedMessageSuppresser.DoSuppress = true;
                    ExecuteHandlingKasExceptions(() => _moebius.Stop());
                    _noServerSelectedMessageSuppresser.DoSuppress = false;
                }

                _isMoebiusActive = false;
                _isMoebiusStarted = false;
            }

            LogMoebiusState();
        }

        public void Dispose() {
            // Cancelling the periodic job first, and waiting for it, keeps it from restarting
            // Moebius after Stop. Releasing the file last means another process can start only
            // after this one has stopped.
            _checkHealthDelayedJob.BlockingCancel();
            Stop();
            _interprocessSynchronizer.Dispose();
        }

        private void Start() {
            // False only when the synchronizer was disposed while waiting, in which case nothing
            // starts.
            if (!_interprocessSynchronizer.TryEnterLock()) {
                return;
            }

            lock (_moebiusSyncRoot) {
                // Makes a second queued Start a no-op once this process is active.
                if (_isMoebiusActive) {
                    return;
                }

                StartMoebiusCore();
                // Marked active even when StartMoebiusCore failed, so the health check keeps
                // retrying the start.
                _isMoebiusActive = true;
                LogMoebiusState();
            }
        }

        private void CheckMoebiusHealth() {
            lock (_moebiusSyncRoot) {
                if (!_isMoebiusActive) {
                    return;
                }

                // Not started means the last start failed, so the health check simply tries again.
                if (!_isMoebiusStarted) {
                    StartMoebiusCore();
                } else {
                    // A KasException from NeedRestart, Stop or the restart is logged and leaves
                    // the flags as they were when it was thrown. For example, if _moebius.Stop
                    // throws, _isMoebiusStarted stays true and the next period asks NeedRestart
                    // again.
                    ExecuteHandlingKasExceptions(() => {
                        if (!_moebius.NeedRestart()) {
                            return;
                        }

                        _logger.Write(EventSeverity.Verbose, "Moebius should be restarted");
                        _moebius.Stop();
                        _logger.Write(EventSeverity.Verbose, "Moebius was stopped");
                        // Cleared before restarting so that a failed restart leaves it false and
                        // the next period retries through StartMoebiusCore.
                        _isMoebiusStarted = false;
                        StartMoebiusCore();
                    });
                }
            }

            LogMoebiusState();
        }

        private void StartMoebiusCore() {
            Enterprise.Common.ExceptionHandling.CriticalExceptionSafeHandle(
                () => {
                    // A missing-compilation-artifacts exception from the smoke test is ignored,
                    // and Moebius is started anyway.
                    try {
                        _basesSmokeTester.PerformBasesSmokeTest();
                    } catch (AntispamCompilationArtifactsNotExistsException) {
                    }

                    // The session pool reset runs inside the same handler, so a KasException from
                    // the reset also yields false even though _moebius.Start returned.
                    _isMoebiusStarted = ExecuteHandlingKasExceptions(() => {
                        _moebius.Start(_moebiusInitData);
                        _logger.Write(EventSeverity.Verbose, "Moebius was successfully started");
                        _kasSessionPoolResetter().ResetSessionPool();
                    });
                },
                exception => { throw exception; });
        }

        /// <summary>
        /// Returns true when the action completes and false after logging a KasException; any other
        /// exception propagates.
        /// </summary>
        private bool ExecuteHandlingKasExceptions(Action actionToExecute) {
            try {
                actionToExecute();
                return true;
            } catch (KasException exception) {
                _logger.WriteException(exception);
                return false;
            }
        }

        /// <summary>
        /// Called after the lock is released in Stop and CheckMoebiusHealth, so the logged values
        /// may already have changed.
        /// </summary>
        private void LogMoebiusState() {
            _logger.Write(
                EventSeverity.Verbose,
                string.Format("IsMoebuisActive={0}; IsMoebuisStarted={1}", _isMoebiusActive, _isMoebiusStarted));
        }
    }
}
