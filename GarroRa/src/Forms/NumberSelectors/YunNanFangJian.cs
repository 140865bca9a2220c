/*
 * Numbering dialogs for several kinds of construction acceptance and inspection tables, each one a
 * NumberDialogBase whose constructor picks its segments in joining order. Most begin with a
 * project-code part and/or a unit-project combo, both pre-filled from values passed in and handed
 * back through the save callback on confirm. Category segments are pre-filled with a fixed word
 * but stay editable, and the table-number segment starts with the template number. For example,
 * code "K1", unit project "P", template number "T3" and sort number "002" give "K1-P-T3-002" in
 * the four-part dialog.
 */
using AxCELL50LibU;
using NY.Cell.Models;
using System;

namespace NYAppCommon.Forms.NumberSelectors.YunNanFangJian
{
    /// <summary>
    /// 分部（单元）工程验评表编号：工程代码-单位工程-表格编号-顺序号
    /// </summary>
    public class FenBuNumberDialog : NumberDialogBase
    {
        public FenBuNumberDialog(AxCell cell, CellPosition position, string mbNumber, string sortNo, string yunNanCode, string yunNanProject, Action<string, string> saveAction)
            : base("分部工程验评表编号", cell, position, saveAction)
        {
            // The code comes first and the unit project second, so on confirm both non-null values
            // reach saveAction.
            AddCodePart(yunNanCode);
            AddProjectPart(yunNanProject);
            AddPart("表格编号", mbNumber);
            AddPart("顺序号", sortNo);
        }
    }

    /// <summary>
    /// 子分部工程验评表编号：单位工程-表格编号-顺序号
    /// </summary>
    public class ZhiFenBuNumberDialog : NumberDialogBase
    {
        public ZhiFenBuNumberDialog(AxCell cell, CellPosition position, string mbNumber, string sortNo, string yunNanProject, Action<string, string> saveAction)
            : base("子分部工程验评表编号", cell, position, saveAction)
        {
            // There is no code segment here, so saveAction receives null as its first argument.
            AddProjectPart(yunNanProject);
            AddPart("表格编号", mbNumber);
            AddPart("顺序号", sortNo);
        }
    }

    /// <summary>
    /// 分项工程验评表编号：单位工程-表格编号-顺序号
    /// </summary>
    public class FenXiangNumberDialog : NumberDialogBase
    {
        public FenXiangNumberDialog(AxCell cell, CellPosition position, string mbNumber, string sortNo, string yunNanProject, Action<string, string> saveAction)
            : base("分项工程验评表编号", cell, position, saveAction)
        {
            AddProjectPart(yunNanProject);
            AddPart("表格编号", mbNumber);
            AddPart("顺序号", sortNo);
        }
    }

    /// <summary>
    /// 单位工程验评表编号：单位工程-分部工程-表格编号-顺序号
    /// </summary>
    public class JianNumberDialog : NumberDialogBase
    {
        public JianNumberDialog(AxCell cell, CellPosition position, string mbNumber, string sortNo, string parentTableName, string yunNanProject, Action<string, string> saveAction)
            : base("单位工程验评表编号", cell, position, saveAction)
        {
            AddProjectPart(yunNanProject);
            // The parent table's name fills the second segment and is joined into the number like
            // any other text.
            AddPart("分部工程", parentTableName);
            AddPart("表格编号", mbNumber);
            AddPart("顺序号", sortNo);
        }
    }

    /// <summary>
    /// 单元工程施工单位工程报验表编号：工程代码-单位工程-施-顺序号
    /// </summary>
    public class Shi1NumberDialog : NumberDialogBase
    {
        public Shi1NumberDialog(AxCell cell, CellPosition position, string sortNo, string yunNanCode, string yunNanProject, Action<string, string> saveAction)
            : base("施工单位报验表编号", cell, position, saveAction)
        {
            AddCodePart(yunNanCode);
            AddProjectPart(yunNanProject);
            // The fixed category word sits between the unit project and the sequence number;
            // clearing it drops that segment from the joined number.
            AddPart("类别", "施");
            AddPart("顺序号", sortNo);
        }
    }

    /// <summary>
    /// 工程项目施工分包单位工程报验表编号：工程代码-分包-顺序号
    /// </summary>
    public class Shi2NumberDialog : NumberDialogBase
    {
        public Shi2NumberDialog(AxCell cell, CellPosition position, string sortNo, string yunNanCode, Action<string, string> saveAction)
            : base("分包单位报验表编号", cell, position, saveAction)
        {
            // There is no unit-project segment, so the callback's second argument is null.
            AddCodePart(yunNanCode);
            AddPart("类别", "分包");
            AddPart("顺序号", sortNo);
        }
    }

    /// <summary>
    /// 单元工程监理单位工程报验表编号：工程代码-单位工程-监-顺序号
    /// </summary>
    public class JianLi1NumberDialog : NumberDialogBase
    {
        public JianLi1NumberDialog(AxCell cell, CellPosition position, string sortNo, string yunNanCode, string yunNanProject, Action<string, string> saveAction)
            : base("监理单位报验表编号", cell, position, saveAction)
        {
            AddCodePart(yunNanCode);
            AddProjectPart(yunNanProject);
            AddPart("类别", "监");
            AddPart("顺序号", sortNo);
        }
    }

    /// <summary>
    /// 工程项目监理质量评定中心工程报验表编号：工程代码-单位工程-监评-顺序号
    /// </summary>
    public class JianLi2NumberDialog : NumberDialogBase
    {
        public JianLi2NumberDialog(AxCell cell, CellPosition position, string sortNo, string yunNanCode, string yunNanProject, Action<string, string> saveAction)
            : base("监理质量评定报验表编号", cell, position, saveAction)
        {
            AddCodePart(yunNanCode);
            AddProjectPart(yunNanProject);
            AddPart("类别", "监评");
            AddPart("顺序号", sortNo);
        }
    }

    /// <summary>
    /// 带类别字（如“质”“技”）的编号：工程代码-类别字-顺序号
    /// </summary>
    public class ShiWithWord2NumberDialog : NumberDialogBase
    {
        /// <summary>
        /// The category word comes from the caller, so one class serves several categories; a null
        /// word yields an empty, skipped segment.
        /// </summary>
        public ShiWithWord2NumberDialog(string word, AxCell cell, CellPosition position, string sortNo, string yunNanCode, Action<string, string> saveAction)
            : base("资料编号", cell, position, saveAction)
        {
            AddCodePart(yunNanCode);
            AddPart("类别", word);
            AddPart("顺序号", sortNo);
        }
    }

    /// <summary>
    /// 带类别字（如“测”“物”“记”“试”）的编号：工程代码-单位工程-类别字-顺序号
    /// </summary>
    public class ShiWithWord1NumberDialog : NumberDialogBase
    {
        /// <summary>
        /// The same as the previous dialog, but with a unit-project segment before the category
        /// word.
        /// </summary>
        public ShiWithWord1NumberDialog(string word, AxCell cell, CellPosition position, string sortNo, string yunNanCode, string yunNanProject, Action<string, string> saveAction)
            : base("资料编号", cell, position, saveAction)
        {
            AddCodePart(yunNanCode);
            AddProjectPart(yunNanProject);
            AddPart("类别", word);
            AddPart("顺序号", sortNo);
        }
    }

    /// <summary>
    /// 2021 施工单位工程报验表编号：单位工程-顺序号
    /// </summary>
    public class Shi1Number2021Dialog : NumberDialogBase
    {
        public Shi1Number2021Dialog(AxCell cell, CellPosition position, string yunNanProject, string sortNo, Action<string, string> saveAction)
            : base("施工单位报验表编号", cell, position, saveAction)
        {
            // Only two segments, so a blank unit project leaves just the sequence number.
            AddProjectPart(yunNanProject);
            AddPart("顺序号", sortNo);
        }
    }

    /// <summary>
    /// 2021 按表格编号的编号（质量检测、分部、子分部、分项报验表）：单位工程-表格编号-顺序号
    /// </summary>
    public class MbNumber2021DialogBase : NumberDialogBase
    {
        /// <summary>
        /// Shared base for the later dialogs ordered as unit project, template number and sequence
        /// number; a null sort number defaults the last segment to "001".
        /// </summary>
        protected MbNumber2021DialogBase(string title, AxCell cell, CellPosition position, string yunNanProject, string mbNumber, string sortNo, Action<string, string> saveAction)
            : base(title, cell, position, saveAction)
        {
            AddProjectPart(yunNanProject);
            AddPart("表格编号", mbNumber);
            AddPart("顺序号", sortNo ?? "001");
        }
    }

    public class YanShouNumber2021Dialog : MbNumber2021DialogBase
    {
        /// <summary>
        /// It always passes a null sort number, so the sequence segment starts at "001".
        /// </summary>
        public YanShouNumber2021Dialog(AxCell cell, CellPosition position, string yunNanProject, string mbNumber, Action<string, string> saveAction)
            : base("质量检测报验表编号", cell, position, yunNanProject, mbNumber, null, saveAction)
        {
        }
    }

    public class FenBuNumber2021Dialog : MbNumber2021DialogBase
    {
        public FenBuNumber2021Dialog(AxCell cell, CellPosition position, string yunNanProject, string mbNumber, Action<string, string> saveAction)
            : base("分部工程报验表编号", cell, position, yunNanProject, mbNumber, null, saveAction)
        {
        }
    }

    public class ZiFenBuNumber2021Dialog : MbNumber2021DialogBase
    {
        public ZiFenBuNumber2021Dialog(AxCell cell, CellPosition position, string yunNanProject, string mbNumber, Action<string, string> saveAction)
            : base("子分部工程报验表编号", cell, position, yunNanProject, mbNumber, null, saveAction)
        {
        }
    }

    public class FenXiangNumber2021Dialog : MbNumber2021DialogBase
    {
        public FenXiangNumber2021Dialog(AxCell cell, CellPosition position, string yunNanProject, string mbNumber, Action<string, string> saveAction)
            : base("分项工程报验表编号", cell, position, yunNanProject, mbNumber, null, saveAction)
        {
        }
    }

    public class JianNumber2021Dialog : MbNumber2021DialogBase
    {
        /// <summary>
        /// It passes its caller's sort number through, which still becomes "001" when null.
        /// </summary>
        public JianNumber2021Dialog(AxCell cell, CellPosition position, string yunNanProject, string mbNumber, string sortNo, Action<string, string> saveAction)
            : base("单位工程报验表编号", cell, position, yunNanProject, mbNumber, sortNo, saveAction)
        {
        }
    }

    public class YuanShiNumber2021Dialog : MbNumber2021DialogBase
    {
        public YuanShiNumber2021Dialog(AxCell cell, CellPosition position, string yunNanProject, string mbNumber, string sortNo, Action<string, string> saveAction)
            : base("单元工程质量评定表编号", cell, position, yunNanProject, mbNumber, sortNo, saveAction)
        {
        }
    }
}
