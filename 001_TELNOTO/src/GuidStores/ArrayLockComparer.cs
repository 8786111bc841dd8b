/*
 * Equality comparer for arrays that also maps each array key to an AutoResetEvent.
 */
using System.Collections.Generic;
using System.Threading;

namespace GuidStores
{
    public partial class ArrayLockComparer<T> : IEqualityComparer<T[]>
    {
        private readonly Dictionary<T[], AutoResetEvent> locks;
    }
}
