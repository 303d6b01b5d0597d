/*
 * Memberless exception type; a smoke test throwing it doesn't block startup.
 */
using System;

namespace Enterprise.Scanning.Antispam
{
    public class AntispamCompilationArtifactsNotExistsException : Exception
    {
    }
}
