/*
 * Dialog for choosing a process's planned completion date. The picker's check box decides between
 * returning a date and returning null, which clears the date.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarroRa.Forms.Common
{
    /// <summary>
    /// 工序的计划完成日期：选择日期，或不设日期。
    /// </summary>
    public class PlannedCompletionDateDialog : Form
    {
        private readonly DateTimePicker _datePicker = new DateTimePicker { Left = 12, Top = 12, Width = 160, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd", ShowCheckBox = true };

        public PlannedCompletionDateDialog(DateTime? date)
        {
            Text = "计划完成日期";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(272, 84);
            // Both buttons carry a DialogResult, so either one closes the dialog without extra
            // handlers; Enter and Esc map to them.
            var okButton = new Button { Text = "确定", Left = 104, Top = 48, Width = 75, DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "取消", Left = 185, Top = 48, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _datePicker, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            // With no date the picker still needs a value, so it shows today but stays unchecked,
            // and ReturnDate then stays null.
            _datePicker.Value = date ?? DateTime.Today;
            _datePicker.Checked = date.HasValue;
        }

        /// <summary>
        /// 选中的日期；不勾选日期时为 null（清除计划完成日期）
        /// </summary>
        public DateTime? ReturnDate
        {
            // Date drops any time part, so the result is always midnight of the chosen day.
            get => _datePicker.Checked ? _datePicker.Value.Date : (DateTime?)null;
        }
    }
}
