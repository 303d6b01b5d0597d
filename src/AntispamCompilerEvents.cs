/*
 * Names three compilation event kinds: started, succeeded and failed.
 */
using Enterprise.Common.Logging;

namespace Enterprise.Scanning.Antispam
{
    public enum AntispamCompilerEvents
    {
        CompilationStarted,
        CompilationSucceeded,
        CompilationFailed
    }
}
