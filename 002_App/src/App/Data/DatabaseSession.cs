/*
 * Groups one provider, one connection and one transaction into a single database session object.
 */
using System.Data;
using System.Data.Common;
using App.Providers;

namespace App.Data
{
    /// <summary>
    /// 此连接管理实例涵盖数据库管理系统的连接功能。
    /// </summary>
    public class DatabaseSession
    {
        private readonly ProviderBase _provider;

        private readonly IDbConnection _connection;

        /// <summary>
        /// Readonly, so it is set only during construction.
        /// </summary>
        private readonly IDbTransaction _transaction;
    }
}
