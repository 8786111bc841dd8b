/*
 * Wraps the server module's query-model constructors and builder calls in one-expression static
 * methods, so query code composes a query by nesting calls. Columns and constants become
 * expressions, two expressions and an operator become a Condition, and conditions are added to a
 * ConditionGroup. A TableQuery gathers the filter, select list, grouping and order before
 * CommandFactory wraps it in a QueryCommand. Factories return a new object, while builders return
 * nothing and change the query, list or options passed in. Several pairs build the same type from
 * the same arguments and can be swapped freely.
 */
using System;
using App.Chat;
using App.Presence;
using App.Relations;
using VCLib.Expressions;
using VCLib.Server;
using VCLib.Server.Handlers;

namespace App.Core
{
    // One-line forwarders of the server module: the constructors of the query model and its builder calls.
    internal static class AggregateFactory { internal static Aggregate Create(QueryExpression column) => new Aggregate(column); }
    internal static class ChatUserFactory { internal static UserPresence Create() => new UserPresence(); }
    internal static class ColumnExpressionFactory { internal static ColumnExpression Create(Column column) => new ColumnExpression(column); }
    internal static class ColumnFactory { internal static Column FromExpression(QueryExpression expression) => new Column(expression); }
    internal static class CommandFactory { internal static QueryCommand Create(TableQuery query) => new QueryCommand(query); }
    internal static class ComparisonFactory { internal static Condition Create(QueryExpression left, QueryExpression right, ComparisonOperator op) => new Condition(left, right, op); }
    internal static class ConditionFactory
    {
        /// <summary>
        /// Fixes the operator to Equal. Create and ComparisonFactory.Create take the operator as an
        /// argument and are otherwise the same call.
        /// </summary>
        internal static Condition Equal(QueryExpression left, QueryExpression right) => new Condition(left, right, ComparisonOperator.Equal);
        internal static Condition Create(QueryExpression left, QueryExpression right, ComparisonOperator op) => new Condition(left, right, op);
    }
    internal static class ConditionGroupBuilder { internal static void Add(ConditionGroup group, QueryExpression condition) => group.Add(condition); }
    /// <summary>
    /// Always builds an And group, whereas OperatorGroupFactory takes the operator as an argument.
    /// </summary>
    internal static class ConditionGroupFactory { internal static ConditionGroup CreateAnd() => new ConditionGroup(GroupOperator.And); }
    internal static class ConstantFactory { internal static Constant Create(object value) => new Constant(value); }
    internal static class EntityQueryFactory { internal static EntityQuery Create() => new EntityQuery(); }
    /// <summary>
    /// Returns a Column named by the string, the same constructor the entity layer uses for its
    /// field keys, whereas ColumnFactory wraps an expression.
    /// </summary>
    internal static class FieldExpressionFactory { internal static Column Create(string name) => new Column(name); }
    internal static class FieldListFactory { internal static SelectList Create() => new SelectList(); }
    internal static class FieldListWriter { internal static void Add(SelectList list, QueryExpression field) => list.Add(field); }
    /// <summary>
    /// Returns nothing: the grouping lands on the query object passed in, as with the select-list,
    /// order and load-option builders.
    /// </summary>
    internal static class GroupByBuilder { internal static void Add(TableQuery query, QueryExpression expression) => query.GroupBy(expression); }
    internal static class LoadOptionsBuilder { internal static void Include(LoadOptions options, ColumnExpression path) => options.Include(path); }
    internal static class LoadOptionsFactory { internal static LoadOptions Create(Column column) => new LoadOptions(column); }
    internal static class MessageFilterFactory { internal static ChatProcessHandler.MessageFilter Create() => new ChatProcessHandler.MessageFilter(); }
    internal static class OperatorGroupFactory { internal static ConditionGroup Create(GroupOperator op) => new ConditionGroup(op); }
    /// <summary>
    /// Calls the one-argument OrderBy and leaves the direction to the query library's default,
    /// while SortBuilder passes the descending flag explicitly.
    /// </summary>
    internal static class OrderByBuilder { internal static void Add(Query query, QueryExpression expression) => query.OrderBy(expression); }
    internal static class ParameterFactory { internal static Parameter Create(SessionParameters parameter) => new Parameter(parameter); }
    internal static class PathExpressionFactory { internal static PathExpression Create(QueryExpression[] elements) => new PathExpression(elements); }
    /// <summary>
    /// Builds a ColumnExpression from a path of elements, while ColumnExpressionFactory builds one
    /// from a single Column; LoadOptionsBuilder.Include takes either as the path to include.
    /// </summary>
    internal static class PathFactory { internal static ColumnExpression Create(PathElement[] path) => new ColumnExpression(path); }
    internal static class ProcessInfoFactory { internal static ProcessInfo Create(string name, string description) => new ProcessInfo(name, description); }
    internal static class ProcessRegistrationFactory { internal static ProcessRegistration Create(string name, string description) => new ProcessRegistration(name, description); }
    /// <summary>
    /// Uses the same constructor as SubQueryFactory, a table name plus a where expression;
    /// TableQueryFactory gives an empty query for the builders to fill.
    /// </summary>
    internal static class QueryFilterFactory { internal static TableQuery Create(string tableName, QueryExpression where) => new TableQuery(tableName, where); }
    internal static class SelectListBuilder { internal static void Add(SelectList list, QueryExpression item) => list.Add(item); }
    internal static class SelectListFactory { internal static SelectList Create() => new SelectList(); }
    internal static class SortBuilder { internal static void Add(Query query, QueryExpression expression, bool descending) => query.OrderBy(expression, descending); }
    internal static class SourceExpressionFactory { internal static TypeCast Create(string typeName) => new TypeCast(typeName); }
    internal static class SubQueryFactory { internal static TableQuery Create(string tableName, QueryExpression where) => new TableQuery(tableName, where); }
    internal static class TableQueryFactory { internal static TableQuery Create() => new TableQuery(); }
    internal static class TypeCastFactory { internal static TypeCast Create(string typeName) => new TypeCast(typeName); }
    /// <summary>
    /// Keeps the arguments in the order given, from then to, with no reordering of the pair.
    /// </summary>
    internal static class UserPairFactory { internal static UserPair Create(Guid from, Guid to) => new UserPair(from, to); }
    internal static class ValueFactory { internal static Constant Create(object value) => new Constant(value); }
    internal static class ValueListFactory { internal static ValueList Create(QueryExpression[] items) => new ValueList(items); }
}
