/*
 * Registers two process holders with the metadata manager: a chat holder whose results are
 * ChatResult, and an entity-data export holder whose results are ExcelResult. The feature flags
 * given to the constructor decide whether each holder is enabled or disabled.
 */
using VCLib;
using VCLib.Metadata;
using VCLib.Server.Metadata;
using IxbeVel.Server;
using static VCLib.Expressions.SyntaxFactory;
using VCLib.Entities;
using IxbeVel.ChatSrv;
using IxbeVel.JSonEntities;
using IxbeVel.Server.EntityDataExportSrv;

namespace Plugins
{
    public class FeatureRegistrar : CodeBasedMetadataManager
    {
        /// <summary>
        /// By default both ManualData and DML are set, so both holders start enabled.
        /// </summary>
        public FeatureRegistrar(MetadataManagerStarter starter, ReadCapabilityFeatures features = ReadCapabilityFeatures.ManualData | ReadCapabilityFeatures.DML) : base(starter)
        {
            _features = features;
        }

        public override string GetLabel()
        {
            return "IxbeVel";
        }


        public override void Initialize()
        {
            VCLib.Expressions.SyntaxFactory.AddAssembly(_namespace);
        }

        public override void RegisterProcessHolders()
        {
            // Only the DML flag controls the chat holder.
            var feature = _features.HasFlag(ReadCapabilityFeatures.DML) ? ProcessHolderState.Enabled : ProcessHolderState.Disabled;
            AddProcessHolder(_namespace, GetLabel() + "ChatProcessHolder", typeof(ChatResult), feature);
            feature = _features.HasFlag(ReadCapabilityFeatures.ManualData) ? ProcessHolderState.Enabled : ProcessHolderState.Disabled;
            // Only the ManualData flag controls the export holder, named
            // "IxbeVelEntityDataExportProcessHolder" from the label.
            AddProcessHolder(_namespace, GetLabel() + "EntityDataExportProcessHolder", typeof(ExcelResult), feature);
        }

        public override void Shutdown()
        {

        }

        public override void Reset()
        {

        }

        public override void Tick()
        {
        }
    }
}
