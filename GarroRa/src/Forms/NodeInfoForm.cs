/*
 * Shows a template node's specification page, its example-table list and, in enterprise mode only,
 * a remark page, each filled when the matching load command arrives over the bus. Page loads go
 * through OpenPage, which marshals onto the UI thread. Example lists load on a background worker
 * in LoadLis, which discards a result if a different node was loaded meanwhile. The example-table
 * load command also stores a callback that receives a downloaded table-cell file, and import needs
 * the unit project id taken from OpenUnitProjectEvent. Delete and add requests reload the list for
 * whichever node is current when they finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;
using NY.Common.Bus;
using NY.Common.Exceptions;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Utils;
using NYAppCommon.Forms.Centers;
using GarroRa.Commands.Apis.Common;
using GarroRa.Commands.Apis.Info;
using GarroRa.Commands.Apis.SpaceSelfExample;
using GarroRa.Commands.PageUrls;
using GarroRa.Events.Lis;
using GarroRa.Events.UnitProjects;
using GarroRa.Models;
using GarroRa.Utils;

namespace GarroRa.Forms
{
    /// <summary>
    /// 模板节点的规范、例表、备注三页。MbForm 和 UnitProjectForm 打开节点或资料时发来加载命令，
    /// 节点为空时清空。<br />
    /// </summary>
    public class NodeInfoForm : Form,
        ICommandHandler<Commands.GuiFans.LoadDataCommand>,
        ICommandHandler<Commands.Lis.LoadDataCommand>,
        ICommandHandler<Commands.Lis.AddSpaceSelfExampleCommand>,
        ICommandHandler<Commands.Remark.LoadDataCommand>,
        IEventHandler<OpenUnitProjectEvent>
    {
        private readonly ICommandSender _commandSender;
        private readonly IEventPublisher _eventPublisher;
        private readonly ILog _log;
        private readonly TabControl NodeTab = new TabControl { Dock = DockStyle.Fill };
        private readonly PageForm GuiFanPageForm = new PageForm();
        private readonly PageForm RemarkPageForm = new PageForm();
        private readonly LinkLabel GuiFanLink = new LinkLabel();
        private readonly LinkLabel RemarkLink = new LinkLabel();
        private readonly ListBox LiListBox = new ListBox { Name = "LiListBox", Dock = DockStyle.Fill, DisplayMember = "Title" };
        private readonly ToolStripMenuItem ImportLiMenuItem = new ToolStripMenuItem("导入");
        private readonly ToolStripMenuItem DeleteLiMenuItem = new ToolStripMenuItem("删除");
        /// <summary>
        /// The node whose examples the list should show. The example-table load command sets it,
        /// and LoadLis compares it by reference to drop stale results.
        /// </summary>
        private UniteMbNodeModel _liMbNode;
        /// <summary>
        /// Receives the downloaded table-cell bytes on the UI thread; when it is null, Import is
        /// disabled and ImportLi returns early.
        /// </summary>
        private Action<byte[]> _receiveLiCellAction;
        /// <summary>
        /// Set only by OpenUnitProjectEvent, so it stays 0 until one arrives and import then looks
        /// up infos for project 0.
        /// </summary>
        private long _unitProjectId;

        public NodeInfoForm(ICommandSender commandSender, IEventPublisher eventPublisher, ILogFactory logFactory)
        {
            _commandSender = commandSender;
            _eventPublisher = eventPublisher;
            _log = logFactory.Create<NodeInfoForm>();
            Text = "规范与例表";
            AddPage("规范", GuiFanPageForm, GuiFanLink);
            var liPage = new TabPage("例表");
            liPage.Controls.Add(LiListBox);
            NodeTab.TabPages.Add(liPage);
            // 备注页只在企业模式下有
            if (ClientLoginType.IsEnterpriseMode)
            {
                AddPage("备注", RemarkPageForm, RemarkLink);
            }
            Controls.Add(NodeTab);

            LiListBox.ContextMenuStrip = new ContextMenuStrip();
            LiListBox.ContextMenuStrip.Items.AddRange(new ToolStripItem[] { ImportLiMenuItem, DeleteLiMenuItem });
            // 只有打开的是资料时才能导入；只读登录不能删除
            LiListBox.ContextMenuStrip.Opening += (s, e) =>
            {
                ImportLiMenuItem.Enabled = _receiveLiCellAction != null && LiListBox.SelectedItem != null;
                DeleteLiMenuItem.Enabled = !ClientLoginType.ReadOnly && LiListBox.SelectedItem != null;
            };
            // Double-click bypasses the menu's Enabled state, but ImportLi repeats the same null
            // checks, so nothing happens without a selection and a callback.
            LiListBox.DoubleClick += (s, e) => ImportLi();
            ImportLiMenuItem.Click += (s, e) => ImportLi();
            DeleteLiMenuItem.Click += (s, e) => DeleteLi();
        }

        /// <summary>
        /// 网页页：PageForm 显示页面，上方的链接在浏览器中打开同一地址。<br />
        /// </summary>
        private void AddPage(string text, PageForm pageForm, LinkLabel link)
        {
            var page = new TabPage(text);
            // A Form must have TopLevel false before it can be placed inside a tab page; Show is
            // still needed to make it visible there.
            pageForm.TopLevel = false;
            pageForm.FormBorderStyle = FormBorderStyle.None;
            pageForm.Dock = DockStyle.Fill;
            link.Dock = DockStyle.Top;
            // Opens whatever the link text currently holds with the shell, which is the URL set by
            // the last OpenPage call.
            link.LinkClicked += (s, e) => Process.Start(link.Text);
            page.Controls.Add(pageForm);
            page.Controls.Add(link);
            pageForm.Show();
            NodeTab.TabPages.Add(page);
        }

        private void OpenPage(PageForm pageForm, LinkLabel link, string url)
        {
            this.Invoke(() =>
            {
                // A null url clears both: the link becomes empty and the page shows about:blank.
                link.Text = url ?? "";
                pageForm.OpenUrl(url ?? "about:blank", null);
            });
        }

        /// <summary>
        /// 读取节点的例表并发布 LoadLiEvent；节点为空时清空。其间又打开了别的节点时丢弃结果。<br />
        /// </summary>
        private void LoadLis(UniteMbNodeModel node)
        {
            ThreadUtils.Execute(this, _log, _commandSender, () =>
            {
                // For a null node no request is made, and the list is replaced with an empty one,
                // so clearing also publishes a count of 0.
                var examples = node == null ? null : _commandSender.SendAndGetResult(new GetSpaceSelfExampleListCommand
                {
                    MbNodeId = node.Id
                }, m => m.ReturnExamples);
                examples = examples ?? new List<SpaceSelfExampleModel>();
                // The node is compared by reference. If node A is loaded and then node B before
                // A's request returns, A's examples are dropped and only B's are shown.
                if (node != _liMbNode)
                {
                    return;
                }
                this.Invoke(() => { LiListBox.DataSource = examples; });
                // Published from the worker thread after the list is set, carrying the number of
                // examples shown.
                _eventPublisher.Publish(new LoadLiEvent { LiAmount = examples.Count });
            });
        }

        private void ImportLi()
        {
            var example = LiListBox.SelectedItem as SpaceSelfExampleModel;
            // The selection and callback are read on the UI thread before the worker starts, so a
            // later load command cannot swap the callback mid-import.
            var receive = _receiveLiCellAction;
            if (example == null || receive == null)
            {
                return;
            }
            // Copied for the same reason: an OpenUnitProjectEvent arriving during the download
            // does not change which project is searched.
            var unitProjectId = _unitProjectId;
            ThreadUtils.Execute(this, _log, _commandSender, () =>
            {
                // 例表只带资料Id：在当前单位工程的资料中找到它的表格文件再下载
                var info = _commandSender.SendAndGetResult(new GetInfosCommand { UnitProjectId = unitProjectId }, m => m.ReturnInfos)?
                    .Find(m => m.Id == example.InfoId) ?? throw new BizException("例表的资料不在当前单位工程中");
                // The info's table-cell file id is resolved to a URL, and the bytes are then
                // downloaded on the worker so the window stays responsive.
                var url = _commandSender.SendAndGetResult(new GetFileUrlCommand { FileId = info.TableCellFileId }, m => m.ReturnFileUrl);
                byte[] data;
                using (var web = new WebClient())
                {
                    data = web.DownloadData(url);
                }
                // The callback runs on the UI thread because it is handed to the caller's
                // cell-editing code.
                this.Invoke(() => receive(data));
            });
        }

        private void DeleteLi()
        {
            var example = LiListBox.SelectedItem as SpaceSelfExampleModel;
            if (example == null || ClientLoginType.ReadOnly)
            {
                return;
            }
            // Confirmation is asked on the UI thread before any request is sent; Cancel leaves the
            // example untouched.
            if (MessageBox.Show(this, $"确定删除例表“{example.Title}”？", "提示", MessageBoxButtons.OKCancel) != DialogResult.OK)
            {
                return;
            }
            ThreadUtils.Execute(this, _log, _commandSender, () =>
            {
                _commandSender.Send(new DeleteSpaceSelfExampleCommand { ExampleId = example.Id });
                // Reloads whatever node is current after the delete finishes, which may differ
                // from the node shown when delete was clicked.
                LoadLis(_liMbNode);
            });
        }

        void ICommandHandler<Commands.GuiFans.LoadDataCommand>.Handle(Commands.GuiFans.LoadDataCommand command)
        {
            // 节点模型不带规范Id：规范只属于官方模板节点，以节点Id作规范Id
            var node = command.MbNode;
            // Only official-template nodes get a specification URL, requested synchronously on the
            // handler's thread; a null or non-official node clears the page.
            OpenPage(GuiFanPageForm, GuiFanLink, node == null || !node.OfficialMb ? null
                : _commandSender.SendAndGetResult(new GetSpecificationPageCommand { SpecificationId = node.Id }, m => m.ReturnUrl));
        }

        void ICommandHandler<Commands.Lis.LoadDataCommand>.Handle(Commands.Lis.LoadDataCommand command)
        {
            // The node is stored before LoadLis starts, so the stale-result check inside it
            // matches this load.
            _liMbNode = command.MbNode;
            _receiveLiCellAction = command.ReceiveLiCellAction;
            LoadLis(command.MbNode);
        }

        void ICommandHandler<Commands.Lis.AddSpaceSelfExampleCommand>.Handle(Commands.Lis.AddSpaceSelfExampleCommand command)
        {
            // Read-only logins are rejected before any request, so nothing is uploaded.
            if (ClientLoginType.ReadOnly)
            {
                throw new BizException("只读登录不能上传例表");
            }
            ThreadUtils.Execute(this, _log, _commandSender, () =>
            {
                // One add request is sent per info, followed by a single reload of the current
                // node's list.
                foreach (var info in command.Infos)
                {
                    _commandSender.Send(new AddSpaceSelfExampleCommand { InfoId = info.Id });
                }
                LoadLis(_liMbNode);
            });
        }

        void ICommandHandler<Commands.Remark.LoadDataCommand>.Handle(Commands.Remark.LoadDataCommand command)
        {
            // 没有哪个模型带用户Id，传0；工程Id取启动读的 projectId 设置
            long.TryParse(ConfigUtils.GetConfig("projectId"), out var projectId);
            // TryParse leaves projectId at 0 when the setting is missing or not a number. A null
            // node clears the remark page without a request.
            OpenPage(RemarkPageForm, RemarkLink, command.MbNode == null ? null : _commandSender.SendAndGetResult(new GetRemarkPageCommand
            {
                NodeId = command.MbNode.Id,
                ProjectId = projectId
            }, m => m.ReturnUrl));
        }

        void IEventHandler<OpenUnitProjectEvent>.Handle(OpenUnitProjectEvent @event)
        {
            _unitProjectId = @event.UnitProjectId;
        }
    }
}
