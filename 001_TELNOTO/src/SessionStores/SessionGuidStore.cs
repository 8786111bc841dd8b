/*
 * Declares a GuidStoreBase subclass with static session and pending lock comparers and a separator
 * character set.
 */
using System;
using GuidStores;

namespace SessionStores
{
    internal class SessionGuidStore : Stores.GuidStoreBase
    {
        private static ArrayLockComparer<Guid> sessionLocks;
        private static ArrayLockComparer<Guid> pendingLocks;
        private static readonly char[] separators;
    }
}
