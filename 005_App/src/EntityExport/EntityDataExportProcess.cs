using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GEst.Common;
using VCLib.Common;
using VCLib.Expressions;
using VCLib.Server;
using IxbeVel.Entities;
using Core = App.Core;

namespace EntityExport
{
    /// <summary>
    /// Process holder that exports records matching the requested filters as an indented XML
    /// data-load document.
    /// </summary>
    public sealed class EntityDataExportProcess : ProcessHolder
    {
        /// <summary>
        /// Extends the base process list with the export process so it can be called by name.
        /// </summary>
        public override List<ProcessInfo> GetProcesses()
        {
            var services = Core.ProcessList.GetBase(this);
            services.Add(Core.ProcessInfoFactory.Create("EntityDataExportProcess", null));
            return services;
        }

        public override void Execute(Process p, ProcessOutput output)
        {
            // Only the export process is handled here; every other name falls through to the base
            // implementation.
            if (Core.SessionStore.AreEqual(Core.SecurityProvider.GetName(p), "EntityDataExportProcess"))
            {
                var filters = (List<EntityFilter>)Core.StatusReporter.GetData(p);
                // An empty filter list produces no output at all, not an empty document.
                if (filters.Count > 0)

                {
                    var entityTypes = filters.Select(x => Core.EntityTypeLookup.Find(x.GetTypeName())).Distinct().ToList();

                    // Folds the filter types into one query type: each pair keeps the first type
                    // when the compatibility check passes, otherwise the second.
                    var _t = entityTypes.Aggregate((f, s) => Core.TypeComparer.IsCompatible(f, s, true) ? f : s);

                    // Only persistent, non-computed properties of a supported value type are
                    // exported, each once though several types inherit it; their order fixes the
                    // column order read back below.
                    var props = entityTypes.SelectMany(f => Core.PropertyLookup.GetProperties(f)).Distinct()
                        .Where(f => !Core.ResponseBuilder.IsComputed(f) && Core.ResponseBuilder.IsPersistent(f) && Core.ErrorTranslator.IsSupported(Core.PropertyTypeReader.GetValueType(f)))
                        .ToList();

                    var q = Core.ValueListFactory.Create(filters.Select(f => Core.ConstantFactory.Create(Core.FileLoader.GetValue(f.Value)))
                        .ToArray());

                    // Selects records of the common type whose key is in the list of filter
                    // values.
                    var filter = Core.QueryFilterFactory.Create(Core.TokenValidator.GetName(_t), Core.ConditionFactory.Create(Core.FieldExpressionFactory.Create(Core.PipelineStage.GetName(Core.MessageDispatcher.GetKeyProperty(_t))), q, ComparisonOperator.In));

                    var result = Core.FieldListFactory.Create();
                    // The type id goes first, so column 0 of every row is the type and property i
                    // sits at column i + 1.
                    Core.FieldListWriter.Add(result, SystemFields.TypeId);
                    foreach (var prop in props)
                    {
                        QueryExpression expression;
                        // Properties declared on another type are reached through a path from
                        // their owner type.
                        if (Core.OwnerLookup.GetOwner(prop) == _t)
                        {
                            expression = (Core.FieldExpressionFactory.Create(Core.PipelineStage.GetName(prop)));
                        }
                        else
                        {
                            expression = Core.PathExpressionFactory.Create(new QueryExpression[]
                            {
                                Core.SourceExpressionFactory.Create(Core.TokenValidator.GetName(Core.OwnerLookup.GetOwner(prop))),
                                (Core.FieldExpressionFactory.Create(Core.PipelineStage.GetName(prop)))
                            });
                        }

                        Core.FieldListWriter.Add(result, expression);
                    }
                    filter.Select = result;
                    using (var command = Core.QueryRunner.Prepare(filter))

                    using (var memory = Core.WorkItemQueue.CreateStream())
                    {
                        var stream = memory;
                        var settings = Core.EndpointRegistry.CreateSettings();
                        Core.DataMapper.SetEncoding(settings, Core.AddressBook.GetEncoding());
                        Core.DiagnosticLogger.SetIndent(settings, true);
                        using (var writer = Core.FileSystemWatcherAdapter.CreateWriter(stream, settings))
                        {

                            Core.ValidationRule.WriteStartElement(writer, "EntityDataLoad");
                            using (var reader = Core.HeartbeatTimer.ExecuteReader(command))
                            {
                                while (Core.ChunkWriter.Read(reader))
                                {
                                    // One slot for the type id plus one per exported property,
                                    // matching the field list built above.
                                    object[] vals = new object[props.Count + 1];

                                    Core.RouteTable.GetValues(reader, vals);
                                    var id = Core.EntityTypeIds.FromId((int)vals[0]);
                                    Core.ValidationRule.WriteStartElement(writer, Core.TokenValidator.GetName(id));

                                    for (int i = 0; i < props.Count; i++)
                                    {
                                        var prop = props[i];
                                        // Null columns and properties whose owner is not
                                        // compatible with the row's actual type are left out, so
                                        // each element carries only attributes that apply to it.
                                        if (!(vals[i + 1] is DBNull) && Core.TypeComparer.IsCompatible(Core.OwnerLookup.GetOwner(prop), id, false))
                                        {
                                            object v = vals[i + 1];
                                            // References to the entity-type table are written as
                                            // the type name instead of the numeric id.
                                            if (prop as ReferenceProperty != null && Core.SessionStore.AreEqual(Core.TokenValidator.GetName(Core.ReferenceTarget.GetTargetType((ReferenceProperty)prop)), "VCLib.ENTITIES"))
                                            {
                                                v = Core.TokenValidator.GetName(Core.EntityTypeIds.FromId((int)v));
                                            }
                                            else if (prop as ValueProperty != null
                                                && Core.ChannelFactory.GetDataType(((ValueProperty)prop)) == GEst.Common.DataType.Date)
                                            {

                                                // Dates are written as year, month and day with no
                                                // separators, e.g. 2024-03-07 becomes 20240307; the
                                                // time part is dropped.
                                                v = ((DateTime)v).ToString("yyyyMMdd");
                                            }

                                            Core.RetryScheduler.WriteAttribute(writer, Core.PipelineStage.GetName(prop), string.Format("{0}", v));
                                        }
                                    }
                                    Core.TaskScheduler.WriteEndElement(writer);

                                }
                            }
                            // Closes the root element; the writer is disposed before the stream is
                            // copied so buffered output is flushed.
                            Core.TaskScheduler.WriteEndElement(writer);
                        }
                        Core.ResponseCache.SetResult(output, p, Core.AddressResolver.ToArray(stream));

                    }
                }
            }
            else
            {
                Core.PayloadSerializer.ExecuteBase(this, p, output);
            }
        }
    }
}
