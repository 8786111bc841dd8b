/*
 * Declares a GuidStoreBase subclass holding eight static readonly strings that name states such as
 * registered, sent, active and archive.
 */
using System.Xml.XPath;
using VCLib.Common.Data;

namespace StateStores
{
    internal class StateGuidStore : Stores.GuidStoreBase
    {
        static readonly string __state_reg;
        static readonly string __state_defreg;
        static readonly string __state_sent;
        static readonly string __state_srcreg;
        static readonly string __state_act;
        static readonly string __state_srcact;
        static readonly string __state_archive;
        static readonly string __state_srcomment;
    }
}
