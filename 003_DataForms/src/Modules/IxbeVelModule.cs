/*
 * Registers the IxbeVel module with the client starter. Register asks the starter to register its
 * process handlers, and RegisterEntities maps a view name built from the module name to
 * EntityDataExportProcess. The load, start and unload hooks do nothing.
 */
using System.Windows.Forms;
using VCLib.Client;
using VCLib.Common;
using VCLib.Expressions;
using Workflow;

namespace Modules
{
    public class IxbeVelModule : ModuleBase
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="starter">Стартер пакетов.</param>
        public IxbeVelModule(ClientModuleStarter starter)
            : base(starter) { }

        #region ModuleBase implementation

        /// <summary>
        /// Возвращает имя отрасли, к которой относится модуль.
        /// </summary>
        /// <returns>Имя отрасли.</returns>
        public override string ModuleName { get { return "IxbeVel"; } }

        public override void Register()
        {
            this.m_Starter.RegisterProcessHandlers();
        }

        public override void RegisterEntities()
        {
            // The key is built from ModuleName, so changing that name also changes the key under
            // which the export process is registered.
            this.m_Starter.RegisterViewType(ViewName.Combine(this.ModuleName, "EntityDataExportClientModule"), typeof(EntityDataExportProcess));
        }

        public override void OnLoad() { }

        public override void OnStart() { }

        public override void OnUnload() { }

        #endregion
    }
}
