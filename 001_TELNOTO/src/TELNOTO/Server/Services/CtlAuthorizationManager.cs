/*
 * Defines two certificate validation modes and an abstract ServiceAuthorizationManager whose
 * subclasses must supply the trusted certificate thumbprints.
 */
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Web;
using Caching;
using System.IdentityModel.Policy;


namespace TELNOTO.Server.Services
{
    public enum ValidationMode
    {
        Issuer,

        EndCertificate
    }

    public abstract class CtlAuthorizationManager : ServiceAuthorizationManager
    {
        /// <summary>
        /// Each subclass returns the thumbprints it accepts.
        /// </summary>
        protected abstract string[] GetTrustedThumbprints();
    }
}
