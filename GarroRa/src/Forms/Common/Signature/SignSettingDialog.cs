/*
 * Lets the user choose the archive category for one info and the companies that sign it, in
 * signing order, and saves both through the command bus. The constructor loads the categories, the
 * project's companies and the current setting, then moves companies that already sign to the top
 * in their saved order and checks them. An ItemCheck handler records the order in which boxes are
 * checked in _checkedOrder. Save turns that order into numbered sign steps. The dialog closes with
 * OK only when saving reports no failure.
 */
using GarroRa.Commands.Apis.Signature;
using GarroRa.Models;
using NY.Common.Bus;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common.Signature
{
    /// <summary>
    /// 签章设置：表格归档的档案类别，以及按顺序签章的单位。
    /// </summary>
    public class SignSettingDialog : Form
    {
        private readonly ICommandSender _commandSender;
        private readonly long _infoId;
        private readonly ComboBox _categoryComboBox = new ComboBox { Left = 90, Top = 12, Width = 300, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckedListBox _companyListBox = new CheckedListBox { Left = 90, Top = 44, Width = 300, Height = 200, CheckOnClick = true };
        private readonly List<ArchiveCategoryModel> _categories;
        private readonly List<CompanyModel> _companies;
        /// <summary>
        /// List box indexes in the order they were checked. Save takes SignOrder from this order,
        /// which relies on list box item i always being _companies[i].
        /// </summary>
        private readonly List<int> _checkedOrder = new List<int>();

        public SignSettingDialog(ICommandSender commandSender, long projectId, long infoId)
        {
            _commandSender = commandSender;
            _infoId = infoId;
            Text = "签章设置";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(404, 292);
            var okButton = new Button { Text = "确定", Left = 234, Top = 256, Width = 75 };
            var cancelButton = new Button { Text = "取消", Left = 315, Top = 256, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "档案类别", Left = 12, Top = 16, AutoSize = true }, _categoryComboBox,
                new Label { Text = "签章单位", Left = 12, Top = 48, AutoSize = true }, _companyListBox,
                new Label { Text = "按勾选顺序签章", Left = 90, Top = 250, AutoSize = true, ForeColor = SystemColors.GrayText },
                okButton, cancelButton
            });
            // The OK button has no DialogResult, so Enter or a click only runs Save. The dialog
            // stays open unless Save sets DialogResult.
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // Missing lists become empty ones. A null setting leaves no category selected and no
            // company checked.
            _categories = commandSender.SendAndGetResult(new GetArchiveCategoriesCommand(), m => m.ReturnArchiveCategories) ?? new List<ArchiveCategoryModel>();
            _companies = commandSender.SendAndGetResult(new GetCompanysCommand { ProjectId = projectId }, m => m.ReturnCompanys) ?? new List<CompanyModel>();
            var setting = commandSender.SendAndGetResult(new GetSignSettingCommand { InfoId = infoId }, m => m.ReturnSignSetting);
            foreach (var category in _categories)
            {
                _categoryComboBox.Items.Add(category.Name);
                // Categories match by Code. Combo items are added in _categories order, so the
                // selected index maps straight back into _categories in Save.
                if (setting?.ArchiveCategory?.Code == category.Code)
                {
                    _categoryComboBox.SelectedIndex = _categoryComboBox.Items.Count - 1;
                }
            }
            // 已设置的签章单位按签章顺序排在前面并勾选
            var signList = setting?.SignList ?? new List<SignSettingModel.SignFlowItemModel>();
            signList.Sort((x, y) => x.SignOrder - y.SignOrder);
            var ordered = new List<CompanyModel>();
            foreach (var item in signList)
            {
                var company = _companies.Find(m => m.Id == item.CompanyId);
                if (company != null)
                {
                    ordered.Add(company);
                }
            }
            // _companies is reordered in place so that list box index i always names
            // _companies[i].
            _companies.RemoveAll(m => ordered.Contains(m));
            _companies.InsertRange(0, ordered);
            foreach (var company in _companies)
            {
                _companyListBox.Items.Add(company.CompanyName, ordered.Contains(company));
            }
            // 勾选顺序：已设置的按签章顺序，之后按勾选先后
            foreach (int index in _companyListBox.CheckedIndices) _checkedOrder.Add(index);
            _companyListBox.ItemCheck += (s, e) =>
            {
                // ItemCheck fires before the state changes. The index is removed first and
                // appended again only when it is being checked, so re-checking a company moves it
                // to the end. Example: checking index 3 and then index 1 gives [3, 1].
                _checkedOrder.Remove(e.Index);
                if (e.NewValue == CheckState.Checked) _checkedOrder.Add(e.Index);
            };
            okButton.Click += (s, e) => Save();
        }

        private void Save()
        {
            if (_categoryComboBox.SelectedIndex < 0)
            {
                MessageBox.Show(this, "请选择档案类别", "提示");
                return;
            }
            var category = _categories[_categoryComboBox.SelectedIndex];
            var signList = new List<SignSettingModel.SignFlowItemModel>();
            // SignOrder counts from 1 in check order. With _checkedOrder [3, 1], company 3 gets 1
            // and company 1 gets 2. With nothing checked the sign list is empty.
            foreach (int index in _checkedOrder)
            {
                signList.Add(new SignSettingModel.SignFlowItemModel { CompanyId = _companies[index].Id, SignOrder = signList.Count + 1 });
            }
            var status = _commandSender.SendAndGetResult(new SetSignSettingCommand
            {
                InfoId = _infoId,
                SignSetting = new SignSettingModel
                {
                    ArchiveCategory = new SignSettingModel.ArchiveCategoryModel { Code = category.Code, Name = category.Name },
                    SignList = signList
                }
            }, m => m.ReturnStatus);
            // A null status counts as success and closes the dialog. Any other code keeps the
            // dialog open and shows the returned message.
            if (status != null && status.Code != SetSignSettingCommand.StatusModel.SUCCESSED)
            {
                MessageBox.Show(this, status.Message, "提示");
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
