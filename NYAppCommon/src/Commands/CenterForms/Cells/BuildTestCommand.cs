/*
 * Declares an empty bus command type that carries no data.
 */
using NY.Common.Bus;

namespace NYAppCommon.Commands.CenterForms.Cells
{
    public class BuildTestCommand : Command
    {
    }
}
