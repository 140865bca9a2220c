/*
 * Describes a request to open a set of items, each given by a subclass of InfoModel: cell content
 * as bytes with per-cell event handlers, a web page URL with an object for scripting, or a ready
 * Form. Flags for cell design mode, design limits and read-only travel with it, along with actions
 * to run before closing and after opening, and a context menu. ReturnHandler bundles callbacks for
 * turning pages, opening or closing cells, reading or writing cell content, and switching design
 * or read-only state. The command only holds this data and defines the models.
 */
using AxCELL50LibU;
using NY.Cell.Models;
using NY.Common.Bus;
using NY.Common.Delegates;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NYAppCommon.Commands.CenterForms
{
    /// <summary>
    /// 打开info
    /// 1. [IfOpen] 关闭已经打开的info
    /// 2. 通过配置打开Url或者单元格
    /// 3. 触发AfterOpenAction 
    /// 4. 通过Key判断是否继续打开
    /// </summary>
    public class OpenInfoCommand : Command
    {
        /// <summary>
        /// Each entry carries its own Title and Selected mark, and its concrete subclass decides
        /// what kind of content it holds.
        /// </summary>
        public List<InfoModel> Infos { get; set; }

        public bool IsCellDesign { get; set; }
        public bool IsCellDesignLimit { get; set; }
        /// <summary>
        /// This is a separate flag from IsCellDesign, and nothing in this class stops both from
        /// being true at once.
        /// </summary>
        public bool IsCellReadonly { get; set; }

        public XAction BeforeCloseAction { get; set; }
        public XAction AfterOpenAction { get; set; }

        public ReturnHandlerModel ReturnHandler { get; set; }

        public ContextMenuStrip ContextMenuStrip { get; set; }

        #region 模型
        public class ReturnHandlerModel //回调函数
        {
            public Action<string> TurnPageByIdAction { get; set; }
            public XAction<string, byte[]> OpenCell2ByIdAction { get; set; }

            public Action<string> CloseCell2ByIdAction { get; set; }

            public XAction<string, byte[]> SetCellContentByIdAction { get; set; }

            public XFunc<byte[], string> GetCellContentByIdFunc { get; set; }

            public XFunc<AxCell, string> GetCellByIdFunc { get; set; }

            public Action<bool> TurnCellDesignStateAction { get; set; }

            public Action<bool> TurnCellReadonlyStateAction { get; set; }

            public XFunc<bool> GetCellReadonlyStateFunc { get; set; }
        }

        public class EditCommand
        {
            public bool AllowChange { get; set; }
            public XAction NextAction { get; set; }
        }

        /// <summary>
        /// This class is abstract, so Infos can only hold derived models such as the three below,
        /// and all of them share Id, Selected and Title.
        /// </summary>
        public abstract class InfoModel
        {
            public string Id { get; set; }

            // 标签前是否打上√
            public bool Selected { get; set; }

            // 标签名
            public string Title { get; set; }
        }

        public class CellInfoModel : InfoModel
        {
            /// <summary>
            /// Holds the raw cell document bytes; the handlers below receive the AxCell control
            /// rather than these bytes.
            /// </summary>
            public byte[] CellContent { get; set; }
            public Action<AxCell> SaveAction { get; set; }
            /// <summary>
            /// The double-click and checkbox handlers both get the control plus the CellPosition of
            /// the cell involved.
            /// </summary>
            public XAction<AxCell, CellPosition> CellDoubleClickAction { get; set; }
            public XAction<AxCell, CellPosition> CellCheckboxChangeAction { get; set; }
            public Action<AxCell> CellEditAction { get; set; }

            public XAction<AxCell, KeyDownEventModel> CellKeyDownAction { get; set; }

            public Action<AxCell> QuestionAction { get; set; }
        }

        public class PageInfoModel : InfoModel
        {
            public String Url { get; set; }

            public object WebBrowserScriptObject { get; set; }
        }

        public class FormInfoMode : InfoModel
        {
            /// <summary>
            /// Holds an existing Form instance rather than a description of one.
            /// </summary>
            public Form FormControl { get; set; }
        }

        #endregion
    }
}
