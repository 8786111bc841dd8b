/*
 * Abstract X509CertificateValidator whose subclasses must return the list of trusted certificate
 * thumbprints.
 */
using System.IdentityModel.Selectors;
using System.ServiceModel.Security;
using System.Security.Cryptography.X509Certificates;
using System.IdentityModel.Tokens;
using System.Web;
using System.ServiceModel.Description;
using System.ServiceModel;
using Caching;
using System.Runtime.CompilerServices;


namespace TELNOTO.Server.Services
{
    public abstract class CtlValidator : X509CertificateValidator
    {
        protected abstract string[] GetTrustedThumbprints();
    }
}
