/*
 * COM-visible IUnknown interface that compiles a database from an update directory and a database
 * file path, returning a TemporaryDirectory.
 */
using System.Runtime.InteropServices;

using Enterprise.Common.Logging;
using Enterprise.Common.Utilities;

namespace Enterprise.Scanning.Antispam
{
    [ComVisible(true), Guid("43EE5F33-6B1D-48DD-9A7C-B8556BC43618"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAntispamDataBaseCompiler
    {
        TemporaryDirectory CompileDataBase(string updateDirectory, string dataBaseFilePath);
    }
}
