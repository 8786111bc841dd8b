/*
 * Abstract base for workers holding a name and two manual-reset events; subclasses supply wait
 * times.
 */
using System;
using System.Threading;

namespace SignalWorkers {
public abstract class SignalWorker {
private string name;
private ManualResetEvent stopEvent;
private ManualResetEvent wakeEvent;
protected abstract bool TryWait(out TimeSpan waitTime);
}
}
