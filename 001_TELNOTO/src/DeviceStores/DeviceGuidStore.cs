/*
 * Declares a GuidStoreBase subclass holding one static Guid-array lock comparer for devices.
 */
using System;
using GuidStores;

namespace DeviceStores
{
    internal class DeviceGuidStore : Stores.GuidStoreBase
    {
        private static ArrayLockComparer<Guid> deviceLocks;
    }
}
