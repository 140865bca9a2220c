/*
 * Command with no payload; its type alone identifies the export request.
 */
using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    public class ExportCommand : Command
    {
    }
}
