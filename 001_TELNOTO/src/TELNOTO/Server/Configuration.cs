/*
 * Configuration section handler; ConfigurationManager.GetSection calls its Create method. It keeps
 * a static Guid and two static digest strings.
 */
using System;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Web;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace TELNOTO.Server
{
    public partial class Configuration : IConfigurationSectionHandler
    {
        static Guid __guid;
        static string __digest;
        static string __digest_guid;
    }
}
