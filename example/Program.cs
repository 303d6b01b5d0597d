/*
 * Builds a scan pool and a MIME-parse pool, each holding two separately built chains over the
 * fixed NotSpam engine, and turns the product's test mode on. It then scans each command-line
 * subject, or two default subjects, printing each status and timeout flag, and finishes with one
 * MIME parse through the second pool. Program itself is passed to both adapters as their support
 * log and as their shutdown-state source.
 */
using System;

using Enterprise.Common.Ksn;
using Enterprise.Common.Logging;
using Enterprise.Common.Patterns.ObjectsPooling;
using Enterprise.Common.Services.ServiceProcessManagement;
using Enterprise.Scanning.Antispam;
using Enterprise.Scanning.Antispam.Adapters;
using Exchange.Scanning.Antispam.Interfaces;

namespace Example
{
    // The pools' host: its support log is the console, and it is not stopping.
    public sealed class Program : ISupportInformationLogger, IOutprocControllerStateProvider
    {
        /// <summary>
        /// The adapters are never told the host is stopping, so every failure they report reaches
        /// the console.
        /// </summary>
        public bool IsStopping => false;

        public void WriteException(Exception exception)
        {
            Console.WriteLine("Support log: " + exception.GetType().Name + ": " + exception.Message);
        }

        public static void Main(string[] args)
        {
            TestProductFailuresCreator.IsTestModeOn = true;
            var host = new Program();
            var scanner = new AntispamScannerAdapterForPool(
                new ObjectsPool<IAntispamScanner>(new[] { CreateScanner(), CreateScanner() }), host, host);
            var mimeParser = new MimeParserAdapterForPool(
                new ObjectsPool<IMimeParser>(new IMimeParser[] { CreateTestableEngine(), CreateTestableEngine() }), host, host);

            var settings = new AntispamScanSettings(
                new KasConfiguration(), new FiltrationOptions(), TimeSpan.FromSeconds(5), true, true, Guid.NewGuid());
            // "failure report" is the subject that the test-mode decorator throws on before the
            // engine is reached, since test mode was turned on above.
            foreach (string subject in args.Length > 0 ? args : new[] { "Hello", "failure report" })
            {
                AntispamScanResult result = scanner.Scan(Guid.NewGuid(), new Envelope(), settings, subject);
                Console.WriteLine("{0}: {1}, IsScanTimedOut={2}", subject, result.EngineResult.Status, result.IsScanTimedOut);
            }

            // The parse result is discarded; the message below only shows that the call returned.
            mimeParser.ParseMime(Guid.NewGuid(), settings.StoreObjectIdForMimeParts);
            Console.WriteLine("MIME parsed through the pool.");
        }

        private static IAntispamScanner CreateScanner()
        {
            // Each scan chain is the timeout-mapping layer over the test-mode decorator over the
            // engine, so a TimeoutException from below becomes a timed-out Error result.
            return new TimeoutHandlingAntispamScanner(CreateTestableEngine());
        }

        private static TestableAntispamScannerDecorator CreateTestableEngine()
        {
            return new TestableAntispamScannerDecorator(new AntispamEngineStandIn());
        }
    }
}
