/*
 * Declares this part of MbForm, a Windows Forms form that signs up as handler for the listed
 * command types and event types through the interfaces from NY.Common.Bus. It also defines two
 * private enums with fixed numeric values.
 */
using NY.Common.Bus;
using GarroRa.Commands.Mbs;
using GarroRa.Events.Mains;
using GarroRa.Events.UnitProjects;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    public partial class MbForm : Form,
        ICommandHandler<GetMbNodeCellDataCommand>,
        ICommandHandler<ShowMbSelectCommand>,
        ICommandHandler<ShowSelectMbManagerTypeFormCommand>,
        ICommandHandler<GetMbNodeInfoCommand>,
        ICommandHandler<GetOfficialMbNodeCommand>,
        ICommandHandler<GetFbfxNameCommand>,
        ICommandHandler<GetFbfxPathCommand>,
        ICommandHandler<GetChildMbsCommand>,
        ICommandHandler<GetMbCellDataCommand>,
        ICommandHandler<GetOpendMbsCommand>,
        ICommandHandler<GetOpenedMbNodesCommand>,
        ICommandHandler<GetOpenedSelfMbNodesCommand>,
        ICommandHandler<GetMbIdsCommand>,
        ICommandHandler<ClearMbNodeInfoBufferCommand>,
        ICommandHandler<Commands.Mbs.RefreshDataCommand>,
        ICommandHandler<ReloadSelfMbCommand>,
        ICommandHandler<GetMbHasTableCommand>,
        ICommandHandler<GetMbInfoCommand>,
        ICommandHandler<GetUserProvinceInfoForBYDCommand>,
        ICommandHandler<ShowMbNodeByIdCommand>,
        ICommandHandler<SearchMbCommand>,
        ICommandHandler<StartAddingMbCommand>,
        IEventHandler<ChangeMbUsedCountEvent>,
        IEventHandler<RefreshDataEvent>,
        IEventHandler<OpenUnitProjectEvent>,
        IEventHandler<OpenSearchFormEvent>
    {
        /// <summary>
        /// The numbering starts at zero, so an unset or default FillType field holds Keywords.
        /// </summary>
        private enum FillType
        {
            Keywords = 0,
            HadTable = 1,
            All = 2
        }

        /// <summary>
        /// The numbering starts at one, so default(Manager) is zero and matches none of the named
        /// members; a cast or a default field can therefore hold a value with no name.
        /// </summary>
        private enum Manager
        {
            UserTableMbManager = 1,
            BaoYanDanMbManager = 2,
            OriginalRecordMbManager = 3
        }
    }
}
