/*
 * Shows a fixed-size dialog that lists the given unit projects. When one is chosen by
 * double-click, the 打开 button or Enter, the dialog fetches that project's link settings through
 * the command sender. It then hands the id, name and settings to the caller's callback. The dialog
 * closes with DialogResult.OK before the callback runs, so the callback always sees a closed form.
 * The link below the list opens the management page in the default browser and is disabled when no
 * address is given.
 */
using GarroRa.Commands.Apis.Common;
using GarroRa.Models;
using NY.Common.Bus;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms
{
    /// <summary>
    /// 切换单位工程：列出给定的单位工程，选中一个后读取它的工程概况（联动内容）并交给回调打开。
    /// 单位工程的增删在网站上管理，窗口下方的链接在浏览器中打开该网页。
    /// </summary>
    public class UnitProjectSelectForm : Form
    {
        /// <summary>
        /// Result passed to the callback; LinkSettings is never null here because OpenSelected
        /// substitutes an empty dictionary when the command returns null.
        /// </summary>
        public class SelectedUnitProjectModel
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public Dictionary<string, string> LinkSettings { get; set; }
        }

        private readonly ICommandSender _commandSender;
        private readonly Action<SelectedUnitProjectModel> _selectedAction;
        /// <summary>
        /// DisplayMember makes each item show its Name; items must be UnitProjectModel objects,
        /// otherwise OpenSelected treats the selection as empty.
        /// </summary>
        private readonly ListBox _unitProjectListBox = new ListBox { Left = 12, Top = 12, Width = 276, Height = 300, IntegralHeight = false, DisplayMember = nameof(UnitProjectModel.Name) };

        /// <param name="commandSender"></param>
        /// <param name="url">管理单位工程的网页</param>
        /// <param name="selectedAction">选中单位工程后调用</param>
        /// <param name="unitProjects">可选的单位工程</param>
        public UnitProjectSelectForm(ICommandSender commandSender, string url, Action<SelectedUnitProjectModel> selectedAction, List<UnitProjectModel> unitProjects = null)
        {
            _commandSender = commandSender;
            _selectedAction = selectedAction;
            Text = "切换单位工程";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 382);
            var webLink = new LinkLabel { Text = "在网页中管理单位工程", Left = 12, Top = 322, AutoSize = true, Enabled = !string.IsNullOrEmpty(url) };
            var okButton = new Button { Text = "打开", Left = 132, Top = 346, Width = 75 };
            var cancelButton = new Button { Text = "取消", Left = 213, Top = 346, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _unitProjectListBox, webLink, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            // A null list leaves the box empty, so pressing 打开 then only shows the prompt asking
            // the user to choose.
            if (unitProjects != null) _unitProjectListBox.Items.AddRange(unitProjects.ToArray());

            // Opens the address with the shell's default handler; the link is disabled above when
            // url is null or empty, so a click only reaches here with a non-empty address.
            webLink.LinkClicked += (s, e) => System.Diagnostics.Process.Start(url);
            _unitProjectListBox.DoubleClick += (s, e) => OpenSelected();
            okButton.Click += (s, e) => OpenSelected();
        }

        private void OpenSelected()
        {
            var unitProject = _unitProjectListBox.SelectedItem as UnitProjectModel;
            if (unitProject == null)
            {
                MessageBox.Show(this, "请选择单位工程", Text);
                return;
            }
            // Runs before the dialog closes; if the command throws, the dialog stays open and the
            // callback is never called.
            var linkSettings = _commandSender.SendAndGetResult(new GetLinkSettingsCommand { UnitProjectId = unitProject.Id }, m => m.ReturnLinkAndSettings);
            // Setting DialogResult lets a ShowDialog caller see OK; Close ends the dialog before
            // the callback opens the project.
            DialogResult = DialogResult.OK;
            Close();
            _selectedAction(new SelectedUnitProjectModel
            {
                Id = unitProject.Id,
                Name = unitProject.Name,
                LinkSettings = linkSettings ?? new Dictionary<string, string>()
            });
        }
    }
}
