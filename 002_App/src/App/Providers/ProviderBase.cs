/*
 * Abstract base for database providers: each subclass supplies its SQL dialect's quoting, literal,
 * date-format, schema-query, paging and parameter strings. It also opens connections, either from
 * a server name alone or from explicit catalog, credential and database arguments. The subclass
 * keeps any per-server settings it needs to do this.
 */
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using App.Models;
using DBUtils;

namespace App.Providers
{
    /// <summary>
    /// 连接策略。
    /// </summary>
    public abstract class ProviderBase
    {
        /// <summary>
        /// Private, so subclasses cannot read it directly; its values are ANSI or Unicode.
        /// </summary>
        private StringDBType _type;

        /// <summary>
        /// 形参格式化 SQL。
        /// </summary>
        [SpecialName]
        public abstract string ParameterMarker();
        /// <summary>
        /// Start and end quotes are separate so a dialect can use a pair such as [ and ] or the
        /// same character twice.
        /// </summary>
        [SpecialName]
        public abstract string IdentifierQuoteStart();

        [SpecialName]
        public abstract string IdentifierQuoteEnd();
        [SpecialName]
        public abstract string LiteralQuote();
        [SpecialName]
        public abstract string BooleanTrueLiteral();
        [SpecialName]
        public abstract string BooleanFalseLiteral();
        [SpecialName]
        public abstract string DateTimeFormat();
        [SpecialName]
        public abstract string SchemaQuery();
        [SpecialName]
        public abstract string PagingClause();
        [SpecialName]
        public abstract string ParameterSeparator();

        /// <summary>
        /// Protected, so only subclasses turn a server name into ConnectionSettings.
        /// </summary>
        protected abstract ConnectionSettings CreateSettings(string serverName);

        public abstract IDbConnection OpenConnection(string serverName);

        /// <summary>
        /// Takes the connection parts explicitly rather than deriving them from a server name;
        /// persist is passed straight to the subclass.
        /// </summary>
        public abstract IDbConnection OpenConnectionDetailed(string catalog,
                                                             string user, string password,
                                                             string databaseName,
                                                             bool persist);
    }
}
