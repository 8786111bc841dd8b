/*
 * Declares a GuidStoreBase subclass with a static lock timeout and a Guid-array lock comparer.
 */
using System;
using GuidStores;

namespace ContextStores
{
    internal class ContextGuidStore : Stores.GuidStoreBase
    {
        private static readonly int lockTimeout;
        internal static ArrayLockComparer<Guid> contextIds;
    }
}
