// Stand-in for the VCLib framework's query model: expressions, table and entity queries, evaluated
// over the in-memory entity store. It is not the framework: it keeps only what the project's files call.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VCLib.AccessLayer;
using VCLib.Common;
using VCLib.Entities;
using VCLib.ExpressionsEx;

namespace VCLib.Expressions
{
    public enum ComparisonOperator { Equal, LessThan, In }

    public enum GroupOperator { And, Or }

    public enum SessionParameters { CurrentUserId }

    /// <summary>A record while a query runs: with the row of the query around it and, when grouped, its group.</summary>
    internal class Row
    {
        internal Data Data;
        internal Row Outer;
        internal Apartment Apartment;
        internal List<Row> Group;
    }

    public abstract class QueryExpression
    {
        internal abstract object Evaluate(Row row);
    }

    /// <summary>One step of a path: a field, or a cast to a type.</summary>
    public abstract class PathElement : QueryExpression
    {
        internal abstract object Step(Data data);

        internal override object Evaluate(Row row) => Step(row.Data);
    }

    /// <summary>A field of the record by name, or a computed column over an expression.</summary>
    public class Column : PathElement
    {
        readonly string name;
        readonly QueryExpression expression;

        public Column(string name) { this.name = name; }
        public Column(QueryExpression expression) { this.expression = expression; }

        internal override object Step(Data data) => data.Get(name);

        internal override object Evaluate(Row row) => expression == null ? base.Evaluate(row) : expression.Evaluate(row);
    }

    /// <summary>The record itself when it is of the given type (or derives from it), else nothing.</summary>
    public class TypeCast : PathElement
    {
        readonly string typeName;

        public TypeCast(string typeName) { this.typeName = typeName; }

        internal override object Step(Data data) => EntityType.Find(typeName).IsCompatible(data.Type, true) ? data : null;
    }

    /// <summary>A path through references from the record, or from a record of a query around it (OuterLevel).</summary>
    public class ColumnExpression : QueryExpression
    {
        readonly PathElement[] path;

        public ColumnExpression(params PathElement[] path) { this.path = path; }

        public int OuterLevel { get; set; }

        internal override object Evaluate(Row row)
        {
            for (var level = 0; level < OuterLevel; level++) row = row.Outer;
            object current = row.Data;
            foreach (var element in path)
            {
                var data = current as Data ?? (current == null ? null : row.Apartment.Manager.Get(current));
                if (data == null) return null;
                current = element.Step(data);
            }
            return current;
        }
    }

    /// <summary>The first of its elements that has a value; a type cast among them stops it on a record of another type.</summary>
    public class PathExpression : QueryExpression
    {
        readonly QueryExpression[] elements;

        public PathExpression(params QueryExpression[] elements) { this.elements = elements; }

        internal override object Evaluate(Row row)
        {
            foreach (var element in elements)
            {
                var value = element.Evaluate(row);
                if (element is TypeCast)
                {
                    if (value == null) return null;
                }
                else if (value != null) return value;
            }
            return null;
        }
    }

    public class Constant : QueryExpression
    {
        readonly object value;

        public Constant(object value) { this.value = value; }

        internal override object Evaluate(Row row) => value;
    }

    /// <summary>A session parameter; the one there is, CurrentUserId, is the current user's id.</summary>
    public class Parameter : QueryExpression
    {
        public Parameter(SessionParameters parameter) { }

        internal override object Evaluate(Row row) => row.Apartment.Session.UserId;
    }

    public class ValueList : QueryExpression
    {
        readonly QueryExpression[] items;

        public ValueList(params QueryExpression[] items) { this.items = items; }

        internal override object Evaluate(Row row) => items.Select(i => i.Evaluate(row)).ToArray();
    }

    /// <summary>The greatest value of a column over the rows of a group.</summary>
    public class Aggregate : QueryExpression
    {
        readonly QueryExpression column;

        public Aggregate(QueryExpression column) { this.column = column; }

        internal override object Evaluate(Row row) =>
            (row.Group ?? new List<Row> { row }).Select(column.Evaluate).Where(v => v != null).OrderBy(v => v, Comparer<object>.Create(Values.Compare)).LastOrDefault();
    }

    public class Condition : QueryExpression
    {
        readonly QueryExpression left, right;
        readonly ComparisonOperator op;

        public Condition(QueryExpression left, QueryExpression right, ComparisonOperator op)
        {
            this.left = left;
            this.right = right;
            this.op = op;
        }

        internal override object Evaluate(Row row)
        {
            var a = left.Evaluate(row);
            var b = right.Evaluate(row);
            if (a == null || b == null) return false;
            switch (op)
            {
                case ComparisonOperator.LessThan: return Values.Compare(a, b) < 0;
                case ComparisonOperator.In: return ((object[])b).Any(v => v != null && Values.Compare(a, v) == 0);
                default: return Values.Compare(a, b) == 0;
            }
        }
    }

    public class ConditionGroup : QueryExpression
    {
        readonly GroupOperator op;
        readonly List<QueryExpression> conditions = new List<QueryExpression>();

        public ConditionGroup(GroupOperator op) { this.op = op; }

        public void Add(QueryExpression condition) => conditions.Add(condition);

        internal override object Evaluate(Row row) =>
            op == GroupOperator.And ? conditions.All(c => (bool)c.Evaluate(row)) : conditions.Any(c => (bool)c.Evaluate(row));
    }

    public class SelectList : QueryExpression
    {
        internal readonly List<QueryExpression> Items = new List<QueryExpression>();

        public void Add(QueryExpression item) => Items.Add(item);

        internal override object Evaluate(Row row) => Items[0].Evaluate(row);
    }

    public static class SystemFields
    {
        /// <summary>The id of the record's entity type.</summary>
        public static readonly QueryExpression TypeId = new TypeIdExpression();

        class TypeIdExpression : QueryExpression
        {
            internal override object Evaluate(Row row) => row.Data.Type.Id;
        }
    }

    /// <summary>The records of a type and the types derived from it, filtered, sorted and paged.</summary>
    public abstract class Query : QueryExpression
    {
        readonly List<KeyValuePair<QueryExpression, bool>> order = new List<KeyValuePair<QueryExpression, bool>>();

        public string TableName { get; set; }
        public QueryExpression Where { get; set; }
        public int Top { get; set; }
        public int Skip { get; set; }

        public void OrderBy(QueryExpression expression, bool descending = false) =>
            order.Add(new KeyValuePair<QueryExpression, bool>(expression, descending));

        internal List<Row> Rows(Apartment apartment, Row outer)
        {
            var type = EntityType.Find(TableName);
            return apartment.Manager.Records.Where(d => type.IsCompatible(d.Type, true))
                .Select(d => new Row { Data = d, Outer = outer, Apartment = apartment })
                .Where(r => Where == null || (bool)Where.Evaluate(r)).ToList();
        }

        /// <summary>A query as a column of another: its first value for the row around it.</summary>
        internal override object Evaluate(Row row) => Run(row.Apartment, row).FirstOrDefault()?[0];

        internal abstract List<object[]> Run(Apartment apartment, Row outer);

        internal IEnumerable<Row> Page(IEnumerable<Row> rows)
        {
            var comparer = Comparer<object>.Create(Values.Compare);
            var sorted = rows.OrderBy(r => 0);
            foreach (var pair in order)
            {
                var expression = pair.Key;
                sorted = pair.Value ? sorted.ThenByDescending(expression.Evaluate, comparer) : sorted.ThenBy(expression.Evaluate, comparer);
            }
            var page = sorted.Skip(Skip);
            return Top > 0 ? page.Take(Top) : page;
        }
    }

    public class TableQuery : Query
    {
        readonly List<QueryExpression> groupBy = new List<QueryExpression>();

        public TableQuery() { }

        public TableQuery(string tableName, QueryExpression where)
        {
            TableName = tableName;
            Where = where;
        }

        public QueryExpression Select { get; set; }

        public void GroupBy(QueryExpression expression) => groupBy.Add(expression);

        public List<object[]> ExecuteRows() => Run(Apartment.Current, null);

        internal override List<object[]> Run(Apartment apartment, Row outer)
        {
            IEnumerable<Row> rows = Rows(apartment, outer);
            if (groupBy.Count > 0)
                rows = rows.GroupBy(r => string.Join("|", groupBy.Select(g => g.Evaluate(r))))
                    .Select(g => new Row { Data = g.First().Data, Outer = outer, Apartment = apartment, Group = g.ToList() });
            var items = Select is SelectList list ? list.Items : new List<QueryExpression> { Select };
            return Page(rows).Select(r => items.Select(i => i.Evaluate(r)).ToArray()).ToList();
        }
    }

    public class EntityQuery : Query
    {
        public LoadOptions LoadOptions { get; set; }

        internal override List<object[]> Run(Apartment apartment, Row outer) =>
            Page(Rows(apartment, outer)).Select(r => new object[] { r.Data.Key }).ToList();

        public EntityReader Execute()
        {
            var apartment = Apartment.Current;
            var reader = new EntityReader();
            reader.AddRange(Run(apartment, null).Select(r => BaseClass.Load(TableName, r[0])));
            return reader;
        }
    }

    /// <summary>The fields an entity query loads with its records; the store always holds them all.</summary>
    public class LoadOptions
    {
        public LoadOptions(Column column) { }

        public void Include(ColumnExpression path) { }
    }

    public class EntityReader : List<BaseClass> { }

    public class QueryCommand : IDisposable
    {
        readonly TableQuery query;

        public QueryCommand(TableQuery query) { this.query = query; }

        public IDataReader ExecuteReader()
        {
            var rows = query.Run(Apartment.Current, null);
            var table = new DataTable();
            var width = query.Select is SelectList list ? list.Items.Count : 1;
            for (var i = 0; i < width; i++) table.Columns.Add("c" + i, typeof(object));
            foreach (var row in rows) table.Rows.Add(row.Select(v => v ?? DBNull.Value).ToArray());
            return table.CreateDataReader();
        }

        public void Dispose() { }
    }
}
