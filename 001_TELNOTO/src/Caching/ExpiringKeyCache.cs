/*
 * Declares a SignalWorker subclass whose state is a time-sorted set of Guid-array lists, a lag
 * timestamp, a last-access timestamp and two overflow counters.
 */
using System;
using System.Collections.Generic;
using VCLib.Common.Data;
using VCLib.Server.Services;
using VCLib.Expressions;
using VCLib.Common.Query;
using System.ServiceModel.Security;
using System.ServiceModel.Description;
using System.Collections;
using System.ServiceModel;
using System.Xml.XPath;
using VCLib.Entities;
using VCLib.SDProcessing;
using IxbeVel.Server;
using TELNOTO.Server;
using SignalWorkers;

namespace Caching
{
    public class ExpiringKeyCache : SignalWorker
    {
        /// <summary>
        /// SortedList keeps keys in ascending DateTime order and throws on a duplicate key.
        /// </summary>
        SortedList<DateTime, List<Guid[]>> __idset;
        /// <summary>
        /// MinValue is earlier than any real timestamp.
        /// </summary>
        DateTime __idsetlag = DateTime.MinValue;
        DateTime __lastAccess;
        int __queryOverflow;
		int __approveOverflow;
    }
}
