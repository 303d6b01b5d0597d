/*
 * Disposable database handle that resets its session pool, reports filter options, database info
 * and engine version, and runs an action against an IKasSession.
 */
using System;
using System.Collections.Generic;

using Exchange.Scanning.Antispam.Interfaces;

namespace Enterprise.Scanning.Antispam
{
    public interface IBlackWhiteListsConfigurationAwareKasDatabase : IDisposable, IKasSessionPoolResetter
    {
        ICollection<DataBaseFilterOption> DataBaseGetFilterOptions();
        DataBaseInfo GetDataBaseInfo();
        void EngineGetVersion(out uint maj, out uint min, out uint build);
        void WithSession(Action<IKasSession> doWithSession);
    }
}
