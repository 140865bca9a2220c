/*
 * Payload-free command; its type alone identifies the summary export request.
 */
using NY.Common.Bus;

namespace GarroRa.Commands.UnitProjects
{
    public class ExportSummaryCommand : Command
    {
    }
}
