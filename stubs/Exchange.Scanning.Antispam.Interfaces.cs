// Stand-in for the anti-spam engine's managed interface (Exchange.Scanning.Antispam.Interfaces),
// which is not available here: only the types and members that this library uses.
using System;

namespace Exchange.Scanning.Antispam.Interfaces
{
    public class Envelope { }
    public class KasConfiguration { }
    public class FiltrationOptions { }

    public enum KasStatus
    {
        Error,
        NotSpam
    }

    public class KasScanResult
    {
        public KasScanResult(KasStatus status)
        {
            Status = status;
        }

        public KasStatus Status { get; }
    }

    public class DataBaseInfo { }
    public class DataBaseFilterOption { }
    public class MimeParsingResult { }
    public interface IKasSession { }
    public class MoebiusInitData { }

    public interface IMoebius
    {
        void Start(MoebiusInitData initData);
        void Stop();
        bool NeedRestart();
    }

    public class KasException : Exception
    {
        public KasException(string message)
            : base(message)
        {
        }
    }
}
