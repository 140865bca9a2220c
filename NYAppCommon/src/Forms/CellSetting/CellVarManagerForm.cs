/*
 * A window that lists the sheet's variables with their kind and location, rebuilt from CellUtils
 * each time LoadSetting runs. Non-administrators can only view and refresh the list.
 * Administrators also get the name box and buttons that define a cell or area variable from the
 * current cell or the selection, or delete the selected rows. Each of those actions reloads the
 * list afterwards so it matches the sheet.
 */
using System.Windows.Forms;
using NY.Cell;
using NY.Cell.Models;
using NY.Common.Exceptions;

namespace NYAppCommon.Forms.CellSetting
{
    /// <summary>
    /// 变量管理: lists the variables of the sheet (name, kind, where); an administrator may also
    /// name the current cell or the selected area and delete variables.
    /// </summary>
    public class CellVarManagerForm : CellSettingFormBase
    {
        private readonly TextBox _nameTextBox;
        private readonly ListView _varListView;

        public CellVarManagerForm(bool isAdmin) : base("变量管理", 420, 360)
        {
            // The name box is disabled for non-administrators, since only the admin buttons read
            // it through GetName.
            _nameTextBox = AddRow("变量名", new TextBox { Width = 200, Enabled = isAdmin });
            _varListView = AddFill(new ListView { View = View.Details, FullRowSelect = true });
            _varListView.Columns.Add("名称", 200);
            _varListView.Columns.Add("类型", 70);
            _varListView.Columns.Add("位置", 120);
            AddButton("刷新", LoadSetting);
            if (isAdmin)
            {
                AddButton("定义当前格", () => { CellUtils.DefineCellVar(Cell, GetName(), GetCurrentPosition()); LoadSetting(); });
                AddButton("定义选区", () => { CellUtils.DefineAreaVar(Cell, GetName(), CellUtils.GetSelectedArea(Cell)); LoadSetting(); });
                AddButton("删除选中", DeleteSelected);
            }
        }

        protected override void LoadSetting()
        {
            _varListView.Items.Clear();
            foreach (var info in CellUtils.GetVarInfos(Cell))
            {
                // Text and condition variables have no location, so their place column stays
                // empty.
                string place = "";
                if (info.Type == VarType.CellVar)
                {
                    place = FormatPosition(CellUtils.GetCellPositionByCellVar(Cell, info.Name));
                }
                else if (info.Type == VarType.AreaVar)
                {
                    place = FormatArea(CellUtils.GetAreaVarArea(Cell, info.Name));
                }
                _varListView.Items.Add(new ListViewItem(new[] { info.Name, GetTypeText(info.Type), place }));
            }
        }

        private static string GetTypeText(VarType type)
        {
            switch (type)
            {
                case VarType.CellVar: return "单元格";
                case VarType.AreaVar: return "区域";
                case VarType.LinkCode: return "文本";
                case VarType.条件变量: return "条件";
                // A VarType not listed here shows as unknown instead of failing the whole list.
                default: return "未知";
            }
        }

        private string GetName()
        {
            var name = _nameTextBox.Text.Trim();
            // The text is trimmed first, so a name of only spaces is rejected with a BizException
            // before any variable is defined.
            if (name.Length == 0)
            {
                throw new BizException("请输入变量名");
            }
            return name;
        }

        private void DeleteSelected()
        {
            foreach (ListViewItem item in _varListView.SelectedItems)
            {
                // item.Text is the first column, the variable name, so deletion goes by name.
                CellUtils.DeleteVar(Cell, item.Text);
            }
            LoadSetting();
        }
    }
}
