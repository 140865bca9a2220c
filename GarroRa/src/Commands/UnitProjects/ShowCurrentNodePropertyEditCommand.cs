/*
 * Payload-free command requesting the current node's property editor.
 */
using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    public class ShowCurrentNodePropertyEditCommand : Command
    {
    }
}
