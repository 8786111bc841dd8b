/*
 * Holds a database login as public fields: server, database, credentials and integrated-security
 * flag.
 */
namespace App.Models
{
    public class ConnectionSettings
    {
        public string ServerName;
        public string DatabaseName;
        public string UserName;
        public string Password;
        public bool IntegratedSecurity;
    }
}
