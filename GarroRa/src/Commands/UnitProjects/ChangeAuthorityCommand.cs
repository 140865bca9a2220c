/*
 * Command carrying two permission flags, InfoReadOnly and InfoEditableLimit, both false unless
 * set.
 */
using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    /// <summary>
    /// 修改权限
    /// </summary>
    public class ChangeAuthorityCommand : Command
    {
        public bool InfoReadOnly { get; set; }

        public bool InfoEditableLimit { get; set; }
    }
}
