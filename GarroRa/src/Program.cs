/*
 * Starts the desktop client. It reads siteUrl and projectId from configuration, requests the login
 * session from the server, then builds a command bus, registers every handler and form on it and
 * runs the main form. Registration follows a set order because some steps send commands at once:
 * global settings are requested right after the API handlers are registered, and the decimal point
 * is set once the settings handlers exist. Errors during start-up are logged and shown in a
 * message box. After start-up, UI-thread exceptions are routed through the bus to be shown to the
 * user.
 */
using BraroRia.Commands.Jians;
using BraroRia.Handlers;
using BraroRia.Models;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.AppSettings;
using GarroRa.Commands.Links;
using GarroRa.Commands.Mains;
using GarroRa.Forms;
using GarroRa.Handlers;
using GarroRa.Models;
using GarroRa.Utils;
using NY.Common.Bus;
using NY.Common.Extensions;
using NY.Common.Logging;
using NYAppCommon.Forms.Centers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace GarroRa
{
    static class Program
    {
        /// <summary>
        /// 程序入口：读取配置，取得登录会话，组装各处理器与窗体，显示主窗体。<br />
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // CatchException makes UI-thread exceptions raise Application.ThreadException, which
            // Run subscribes to, instead of ending the process.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            string siteUrl = ConfigUtils.GetConfig("siteUrl");
            long projectId = long.Parse(ConfigUtils.GetConfig("projectId"));
            var logFactory = new LogFactory(Path.Combine(PathUtils.RootPath, "logs", "client.log"));
            // Any exception from sign-in or composition ends start-up; it is logged under the
            // MainForm logger and its message is shown.
            try
            {
                var session = SignIn(siteUrl, projectId);
                var bus = Compose(session, siteUrl, ConfigUtils.GetConfig("tbSiteUrl"), logFactory, out var mainForm);
                Run(bus, mainForm);
            }
            catch (Exception e)
            {
                logFactory.Create<MainForm>().Error("start", e);
                MessageBox.Show(e.Message, "云上资料编制软件", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 运行主窗体：界面线程上未处理的异常（如处理器抛出的 BizException）交给主窗体提示，程序继续运行。<br />
        /// </summary>
        internal static void Run(ICommandSender bus, MainForm mainForm)
        {
            // Subscribed before Application.Run so that exceptions from the first message-loop
            // pass are already caught; the handler sends a command instead of showing anything
            // itself.
            Application.ThreadException += (s, e) => bus.Send(new TipsExceptionCommand { Exception = e.Exception });
            Application.Run(mainForm);
        }

        /// <summary>
        /// 登录会话（由服务端的登录页给出）。<br />
        /// </summary>
        internal class SessionModel
        {
            public string Token { get; set; }
            public long ProjectId { get; set; }
            public string ProjectName { get; set; }
            public string ProjectInformationType { get; set; }
            /// <summary>
            /// These flags are copied into the static ClientLoginType by Compose.
            /// </summary>
            public LoginTypeModel LoginType { get; set; }
            public List<UnitProjectSessionModel> UnitProjects { get; set; }
            public string BuyPageUrl { get; set; }
            public bool OnTrial { get; set; }
            public int TrialTimes { get; set; }
            public bool GongLuEnabled { get; set; }

            public class LoginTypeModel
            {
                public bool ReadOnly { get; set; }
                public bool IsEnterpriseMode { get; set; }
                public bool IsManager { get; set; }
                public bool AllowStructed { get; set; }
                public bool IsEditableLimit { get; set; }
                public bool IsOutputExcel { get; set; }
                public long ProjectStationId { get; set; }
                public int ProvinceFilterConfig { get; set; }
            }

            /// <summary>
            /// Adds the link settings, so the first unit project can be opened at start without
            /// another request.
            /// </summary>
            public class UnitProjectSessionModel : UnitProjectModel
            {
                public Dictionary<string, string> LinkSettings { get; set; }
            }
        }

        /// <summary>
        /// 取得登录会话。<br />
        /// </summary>
        internal static SessionModel SignIn(string siteUrl, long projectId)
        {
            // No token exists before sign-in, so the header is sent empty; with projectId 12 the
            // request goes to siteUrl + "/clientApi/session?projectId=12".
            return new ApiRequest(null).Get<SessionModel>(siteUrl + "/clientApi/session",
                new Dictionary<string, string> { { "projectId", projectId.ToString() } });
        }

        /// <summary>
        /// 组装：填写登录标志，创建总线，创建并注册各处理器和窗体，返回总线与主窗体（未显示）。<br />
        /// </summary>
        internal static Bus Compose(SessionModel session, string siteUrl, string tbSiteUrl, ILogFactory logFactory, out MainForm mainForm)
        {
            // Static login flags are set first, so everything created below, such as the
            // CenterForm reading IsManager, sees the session's values.
            ClientLoginType.ReadOnly = session.LoginType.ReadOnly;
            ClientLoginType.IsEnterpriseMode = session.LoginType.IsEnterpriseMode;
            ClientLoginType.IsManager = session.LoginType.IsManager;
            ClientLoginType.AllowStructed = session.LoginType.AllowStructed;
            ClientLoginType.IsEditableLimit = session.LoginType.IsEditableLimit;
            ClientLoginType.IsOutputExcel = session.LoginType.IsOutputExcel;
            ClientLoginType.ProjectStationId = session.LoginType.ProjectStationId;
            ClientLoginType.ProvinceFilterConfig = session.LoginType.ProvinceFilterConfig;

            long projectId = session.ProjectId;
            var bus = new Bus();
            // These two are registered first because the next step sends GetGlobalSettingsCommand,
            // and a command needs a registered handler when it is sent.
            bus.Register(new ApiHandlers(projectId, bus, bus, logFactory, siteUrl, session.Token));
            bus.Register(new MasterApiHandlers(bus, bus, logFactory, siteUrl, session.Token, projectId));
            var settings = bus.SendAndGetResult<GetGlobalSettingsCommand.GetGlobalSettingsModel, GetGlobalSettingsCommand>(
                new GetGlobalSettingsCommand(), m => m.ReturnSettings);
            // Converts each server link to LinkNodeModel, casting Type to the LinkNodeType enum;
            // the same list backs LinkHandlers and the lookup given to LinkCommandHandlers.
            var links = settings.Links.Mapping(m => new LinkNodeModel
            {
                Id = m.Id,
                ParentId = m.ParentId,
                Name = m.Name,
                Type = (LinkNodeType)m.Type,
                Data = m.Data
            });

            bus.Register(new AppSettingHandlers(bus, bus, logFactory));
            bus.Register(new AppDataHandlers());
            bus.Register(new InfoCellHandlers());
            bus.Register(new InfoChangedCellHandlers(bus, bus, logFactory, projectId));
            bus.Register(new LinkHandlers(links));
            bus.Register(new MbCellHandlers());
            bus.Register(new PageUrlHandlers(projectId, siteUrl, tbSiteUrl));
            bus.Register(new SelfMbCellHandlers());
            bus.Register(new BaoYanDanMbCellHandlers());
            // The original-record and inspection-form tables come from the global settings fetched
            // above.
            bus.Register(new SystemTableHandlers(settings.YuanShiTables, settings.BaoYanTables));

            bus.Register(new CommonHandlers());
            bus.Register(new CollectHandlers());
            bus.Register(new GongLuHandlers());
            bus.Register(new JianV41CommandHanlders(bus, logFactory));
            // 按保存的小数位数初始化合格率精度
            bus.Send(new InitialDecimalPoint { DecimalPoint = bus.SendAndGetResult(new GetSettingsCommand(), m => m.ReturnSetting).DecimalPoint });
            bus.Register(new JianTFCommandHanlders());
            // Resolves a link code by searching the list mapped above.
            bus.Register(new LinkCommandHandlers(code => links.XFind(m => m.Id == code)));
            bus.Register(new OtherHandlers(bus));
            bus.Register(new YuanHandlers());

            // CenterForm receives delegates rather than data, so it asks the bus for the links and
            // path strings each time it calls them.
            var centerForm = new CenterForm(ClientLoginType.IsManager, bus, bus, logFactory,
                () => bus.SendAndGetResult<List<LinkNodeModel>, GetLinksCommand>(new GetLinksCommand(), m => m.ReturnLinks),
                code => bus.SendAndGetResult<string, GetLinkPathStringCommand>(new GetLinkPathStringCommand { LinkId = code, SplitChar = "/" }, m => m.ReturnPathString));
            bus.Register(centerForm);

            var mbForm = new MbForm(bus, bus, logFactory);
            bus.Register(mbForm);
            var tablePackageForm = new TablePackageForm(bus, bus, logFactory);
            bus.Register(tablePackageForm);

            // The list is upcast to UnitProjectModel, while the first entry keeps its LinkSettings
            // so it can be opened at start; with no unit projects, both the first project and its
            // settings are null.
            var unitProjects = session.UnitProjects.Mapping(m => (UnitProjectModel)m);
            var firstUnitProject = session.UnitProjects.FirstOrDefault();
            var unitProjectForm = new UnitProjectForm(bus, bus, logFactory, projectId, session.ProjectInformationType,
                firstUnitProject, firstUnitProject?.LinkSettings, unitProjects,
                session.BuyPageUrl, session.OnTrial, session.TrialTimes, session.GongLuEnabled);
            bus.Register(unitProjectForm);
            var nodeInfoForm = new NodeInfoForm(bus, bus, logFactory);
            bus.Register(nodeInfoForm);

            // The main form receives the child forms already registered; it is registered last and
            // returned through the out parameter without being shown.
            mainForm = new MainForm(bus, bus, logFactory, session.ProjectName, mbForm, tablePackageForm, unitProjectForm, centerForm, nodeInfoForm);
            bus.Register(mainForm);
            return bus;
        }
    }
}
