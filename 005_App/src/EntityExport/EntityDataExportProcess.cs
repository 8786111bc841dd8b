/*
 * Exports entities picked by a list of filters as an XML document that is handed back as UTF-8
 * bytes. GetProcesses adds the export process to those the base holder offers, and Execute handles
 * only that name, passing any other name to the base. Execute queries one type, chosen from the
 * filters' types, for rows whose key is among the filters' values. The query selects the type id
 * and then one column per exported property. Each row becomes an element named after its own type,
 * with one attribute for each non-null value of a property that type carries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using GEst.Common;
using VCLib.Common;
using VCLib.Expressions;
using VCLib.Server;
using IxbeVel.Entities;
using Core = App.Core;

namespace EntityExport
{
    public sealed class EntityDataExportProcess : ProcessHolder
    {
        public override List<ProcessInfo> GetProcesses()
        {
            var services = base.GetProcesses();
            // The name registered here is the one Execute checks before handling a process.
            services.Add(Core.ProcessInfoFactory.Create("EntityDataExportProcess", null));
            return services;
        }

        public override void Execute(Process p, ProcessOutput output)
        {
            if (p.Name == "EntityDataExportProcess")
            {
                // The data is cast straight to a filter list, so any other type throws here; an
                // empty list writes nothing and sets no result.
                var filters = (List<EntityFilter>)p.Data;
                if (filters.Count > 0)

                {
                    var entityTypes = filters.Select(x => EntityType.Find(x.GetTypeName())).Distinct().ToList();

                    // Walks the types left to right, keeping the current one while it is
                    // compatible with the next and otherwise switching to the next; for [A, B], if
                    // A is not compatible with B, B is queried.
                    var queryType = entityTypes.Aggregate((f, s) => f.IsCompatible(s, true) ? f : s);

                    // Only persistent, non-computed properties of a supported value type are
                    // exported, each once though several types inherit it; their order fixes the
                    // column order read back below.
                    var props = entityTypes.SelectMany(f => f.Properties).Distinct()
                        .Where(f => !f.IsComputed && f.IsPersistent && f.ValueType.IsSerializable)
                        .ToList();

                    // Each filter's value becomes a constant in the list matched by the IN
                    // condition on the key below.
                    var keys = Core.ValueListFactory.Create(filters.Select(f => Core.ConstantFactory.Create(f.Value.Value))
                        .ToArray());

                    var query = Core.QueryFilterFactory.Create(queryType.Name, Core.ConditionFactory.Create(Core.FieldExpressionFactory.Create(queryType.KeyProperty.Name), keys, ComparisonOperator.In));

                    var result = Core.FieldListFactory.Create();
                    // The type id goes first, so it is read from index 0 and property i from index
                    // i + 1.
                    Core.FieldListWriter.Add(result, SystemFields.TypeId);
                    foreach (var prop in props)
                    {
                        QueryExpression expression;
                        // Properties declared on the queried type are plain fields; others are
                        // reached through a path that starts at their owner type.
                        if (prop.Owner == queryType)
                        {
                            expression = Core.FieldExpressionFactory.Create(prop.Name);
                        }
                        else
                        {
                            expression = Core.PathExpressionFactory.Create(new QueryExpression[]
                            {
                                Core.SourceExpressionFactory.Create(prop.Owner.Name),
                                Core.FieldExpressionFactory.Create(prop.Name)
                            });
                        }

                        Core.FieldListWriter.Add(result, expression);
                    }
                    query.Select = result;
                    using (var command = Core.CommandFactory.Create(query))

                    using (var stream = new MemoryStream())
                    {
                        var settings = new XmlWriterSettings();
                        settings.Encoding = Encoding.UTF8;
                        settings.Indent = true;
                        using (var writer = XmlWriter.Create(stream, settings))
                        {

                            writer.WriteStartElement("EntityDataLoad");
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // One slot for the type id plus one per property; with 3
                                    // properties the array has 4 slots.
                                    object[] vals = new object[props.Count + 1];

                                    reader.GetValues(vals);
                                    var rowType = EntityType.FromId((int)vals[0]);
                                    writer.WriteStartElement(rowType.Name);

                                    for (int i = 0; i < props.Count; i++)
                                    {
                                        var prop = props[i];
                                        // Skips nulls and any property whose owner does not fit
                                        // this row's type, so columns that belong to one type are
                                        // left off rows of other types.
                                        if (!(vals[i + 1] is DBNull) && prop.Owner.IsCompatible(rowType, false))
                                        {
                                            object v = vals[i + 1];
                                            // References to this target type hold a type id, which
                                            // is written out as the type's name.
                                            if (prop is ReferenceProperty reference && reference.TargetType.Name == "VCLib.ENTITIES")
                                            {
                                                v = EntityType.FromId((int)v).Name;
                                            }
                                            else if (prop is ValueProperty value
                                                && value.DataType == GEst.Common.DataType.Date)
                                            {

                                                // Dates are written as eight digits: year, then
                                                // month, then day.
                                                v = ((DateTime)v).ToString("yyyyMMdd");
                                            }

                                            // Other values go through string.Format, which formats
                                            // them with the current culture.
                                            writer.WriteAttributeString(prop.Name, string.Format("{0}", v));
                                        }
                                    }
                                    writer.WriteEndElement();

                                }
                            }
                            writer.WriteEndElement();
                        }
                        // The bytes are taken after the writer has been disposed, so all of its
                        // buffered output is already in the stream.
                        output.SetResult(p, stream.ToArray());

                    }
                }
            }
            else
            {
                base.Execute(p, output);
            }
        }
    }
}
