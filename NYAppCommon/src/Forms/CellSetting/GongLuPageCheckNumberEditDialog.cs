/*
 * Edits an AmountSetting in one of four modes picked by radio buttons. The constructor fills the
 * controls from an existing setting, or falls back to the multiple mode with a minimum of "1".
 * UpdateState enables only the selected mode's inputs and focuses one of them. Submit runs from
 * either the OK button or the Enter key: it parses the selected mode's text boxes as doubles,
 * builds a new AmountSetting, stores it in the property and sets DialogResult to OK.
 */
using System;
using System.Windows.Forms;
using BraroRia.GongLus;
using NY.Common.WinForm.Dialogs;

namespace NYAppCommon.Forms.CellSetting
{
    public partial class GongLuPageCheckNumberEditDialog : DialogBase
    {
        /// <summary>
        /// 数量设置
        /// </summary>
        public AmountSetting AmountSetting { get; private set; }

        /// <summary>
        /// Only fills the controls and does not call UpdateState, so inputs are enabled or disabled
        /// later, when the Shown event fires.
        /// </summary>
        public GongLuPageCheckNumberEditDialog(AmountSetting amountSetting)
        {
            InitializeComponent();

            if (amountSetting != null)
            {
                // Amount is shared by the Amount and Between types, so its value goes into
                // NumberTextBox or BetweenNumberTextBox depending on Type. For example, Multiple
                // with Multiple 1.5 and MinAmount 3 shows "1.5" and "3".
                switch (amountSetting.Type)
                {
                    case AmountSettingType.Multiple:
                        MultipleCheckRadioButton.Checked = true;
                        MultipleTextBox.Text = amountSetting.Multiple.Value.ToString();
                        MinNumberTextBox.Text = amountSetting.MinAmount.Value.ToString();
                        break;
                    case AmountSettingType.Amount:
                        NumberCheckRadioButton.Checked = true;
                        NumberTextBox.Text = amountSetting.Amount.Value.ToString();
                        break;
                    case AmountSettingType.Tally:
                        TallyRadioButton.Checked = true;
                        break;
                    case AmountSettingType.Between:
                        BetweenCheckRadioButton.Checked = true;
                        BetweenNumberTextBox.Text = amountSetting.Amount.Value.ToString();
                        break;
                    // Any other type gets the same defaults as a null setting.
                    default:
                        MultipleCheckRadioButton.Checked = true;
                        MinNumberTextBox.Text = "1";
                        break;
                }
            }
            else
            {
                MultipleCheckRadioButton.Checked = true;
                MinNumberTextBox.Text = "1";
            }

        }

        /// <summary>
        /// Everything is disabled first and then only the checked mode's group is re-enabled, so
        /// switching modes never leaves an old group editable. With Tally checked, all inputs stay
        /// disabled and nothing gets focus, because Tally has no inputs.
        /// </summary>
        private void UpdateState()
        {
            MultipleTextBox.Enabled = false;
            MinNumberTextBox.Enabled = false;
            NumberTextBox.Enabled = false;
            BetweenNumberTextBox.Enabled = false;

            MultipleCheckLabel.Enabled = false;
            MinCheckNumberLabel.Enabled = false;
            CheckNumberLabel.Enabled = false;
            CheckNumber2Label.Enabled = false;

            if (MultipleCheckRadioButton.Checked)
            {
                MultipleTextBox.Enabled = true;
                MinNumberTextBox.Enabled = true;

                MultipleCheckLabel.Enabled = true;
                MinCheckNumberLabel.Enabled = true;

                MultipleTextBox.Focus();
            }
            else if (NumberCheckRadioButton.Checked)
            {
                NumberTextBox.Enabled = true;

                CheckNumberLabel.Enabled = true;

                NumberTextBox.Focus();
            }
            else if (BetweenCheckRadioButton.Checked)
            {
                BetweenNumberTextBox.Enabled = true;

                CheckNumber2Label.Enabled = true;

                BetweenNumberTextBox.Focus();
            }
        }

        /// <summary>
        /// Runs after the constructor has set the checked button, so the initial mode's controls
        /// are enabled and focused once the form is visible.
        /// </summary>
        private void GongLuPageCheckNumberEditDialog_Shown(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void MultipleCheckRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void NumberCheckRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void FullCheckRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Submit();
        }

        protected override void EnterHandler()
        {
            Submit();
        }

        /// <summary>
        /// Each call builds a new object, and the AmountSetting property changes only after every
        /// required parse succeeds. A failed attempt keeps the previous value.
        /// </summary>
        private void Submit()
        {
            AmountSetting amtSetting = new AmountSetting();

            // Tally is tested first and needs no input, so its setting carries only Type.
            if (TallyRadioButton.Checked)
            {
                amtSetting.Type = AmountSettingType.Tally;
            }
            else if (MultipleCheckRadioButton.Checked)
            {
                amtSetting.Type = AmountSettingType.Multiple;

                double vlMultiple;
                // Empty or non-numeric text such as "abc" fails here. Returning early keeps the
                // dialog open with focus on the bad box.
                if (!double.TryParse(MultipleTextBox.Text, out vlMultiple))
                {
                    MessageBox.Show(this, "请填写正确的数值");
                    MultipleTextBox.Focus();
                    return;
                }
                amtSetting.Multiple = vlMultiple;

                double vlMinData;
                if (!double.TryParse(MinNumberTextBox.Text, out vlMinData))
                {
                    MessageBox.Show(this, "请填写正确的数值");
                    MinNumberTextBox.Focus();
                    return;
                }
                amtSetting.MinAmount = vlMinData;
            }
            else if (NumberCheckRadioButton.Checked)
            {
                amtSetting.Type = AmountSettingType.Amount;

                double vlData;
                if (!double.TryParse(NumberTextBox.Text, out vlData))
                {
                    MessageBox.Show(this, "请填写正确的数值");
                    NumberTextBox.Focus();
                    return;
                }
                amtSetting.Amount = vlData;
            }
            else if (BetweenCheckRadioButton.Checked)
            {
                // Between stores its count in Amount, the same field the fixed-amount mode uses,
                // so only Type tells the two apart.
                amtSetting.Type = AmountSettingType.Between;

                double vlData;
                if (!double.TryParse(BetweenNumberTextBox.Text, out vlData))
                {
                    MessageBox.Show(this, "请填写正确的数值");
                    BetweenNumberTextBox.Focus();
                    return;
                }
                amtSetting.Amount = vlData;
            }
            else
            {
                // Reached only when no mode radio button is checked.
                throw new InvalidOperationException();
            }

            this.AmountSetting = amtSetting;
            // For a dialog shown with ShowDialog, setting DialogResult closes it and hands OK back
            // to the caller, who then reads the AmountSetting property.
            this.DialogResult = DialogResult.OK;
        }
    }
}
