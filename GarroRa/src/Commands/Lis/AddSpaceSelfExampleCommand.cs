/*
 * Command carrying a list of InfoModel records in Infos; it returns nothing.
 */
using NY.Common.Bus;
using NY.Common.Delegates;
using GarroRa.Models;
using System.Collections.Generic;

namespace GarroRa.Commands.Lis
{
    internal class AddSpaceSelfExampleCommand : Command
    {
        public List<InfoModel> Infos { get; set; }
    }
}
