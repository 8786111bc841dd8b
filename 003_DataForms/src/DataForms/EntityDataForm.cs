using System.Windows.Forms;
using VCLib.Client;

namespace DataForms
{
    /// <summary>
    /// Представление формы данных сущности.
    /// </summary>
    public class EntityDataForm : VCLibDataForm
    {
    }
}
