using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NYAppCommon.Forms.Common;
using NYAppCommon.Forms.CellSetting;
using NYAppCommon.Commands.CenterForms;
using NYAppCommon.Commands.CenterForms.Cells;
using BraroRia.Commands.Common;
using BraroRia.Commands.Links;
using NY.Common.Utils;
using NYAppCommon.Utils;
using NY.Cell;
using NY.Common.Exceptions;
using NY.Common.WinForm.Dialogs;
using System.IO;
using System.Drawing;
using System.Collections;
using NY.Common.Securitys;
using BraroRia.Models;
using NY.Common.Extensions;
using NY.Common.Delegates;
using NY.Common.Bus;
using NY.Common.Logging;
using BraroRia.Formulas;
using NYAppCommon.Utils.XlsXlsxUtils;
using AxCELL50LibU;
using NYAppCommon.Commands.CenterForms.CellSettings;

namespace NYAppCommon.Forms.Centers
{
	public partial class CenterForm : System.Windows.Forms.Form
		, ICommandHandler<OpenInfoCommand>
		, ICommandHandler<CloseInfoCommand>
		, ICommandHandler<SaveCellIfOpenCommand>
		, ICommandHandler<ImportExcelCommand>
		, ICommandHandler<ImportCellByteCommand>
		, ICommandHandler<ImportCellFileCommand>

		, ICommandHandler<PrintPageSetupCommand>

		, ICommandHandler<UpdateCurrentCellTagNameCommand>
		, ICommandHandler<PrintViewCommand>
		, ICommandHandler<PrintCommand>
		, ICommandHandler<ShowImportExcelCommand>
		, ICommandHandler<BuildTestCommand>
		, ICommandHandler<BuildRandomCommand>
		, ICommandHandler<ShowInsertSpecialCharCommand>
		, ICommandHandler<InsertImageFromCutScreenCommand>
		, ICommandHandler<ShowJianSettingCommand>
		, ICommandHandler<ShowBaoGaoDangSettingCommand>
		, ICommandHandler<ShowPingDingBiaoSettingCommand>
		, ICommandHandler<ShowJianTFSettingCommand>
		, ICommandHandler<ShowCellVarManageCommand>
		, ICommandHandler<ShowRandomSettngCommand>
		, ICommandHandler<ShowMultipleRandomSettingCommand>
		, ICommandHandler<ShowHglSettingCommand>
		, ICommandHandler<AddDateLinkCommand>
		, ICommandHandler<ClearAllCommand>
		, ICommandHandler<ClearFormatCommand>
		, ICommandHandler<ClearSelectCellsLinkCommand>
		, ICommandHandler<CopyCommand>
		, ICommandHandler<CutCommand>
		, ICommandHandler<DeleteExcelFormulaCommand>
		, ICommandHandler<DeleteImageCommand>
		, ICommandHandler<DeleteTextCommand>
		, ICommandHandler<EditCellPropertyCommand>
		, ICommandHandler<EditCellRemarkCommand>
		, ICommandHandler<ShowExportCurrentTabExcelCommand>
		, ICommandHandler<ShowExportCurrentTabPdfCommand>
		, ICommandHandler<ShowExportExcelCommand>
		, ICommandHandler<ShowExportPdfCommand>
		, ICommandHandler<SetLockOrUnlockCommand>
		, ICommandHandler<UnDoCommand>
		, ICommandHandler<ReDoCommand>
		, ICommandHandler<SetCheckBoxCommand>
		, ICommandHandler<RemoveCheckboxCommand>
		, ICommandHandler<PasteCommand>
		, ICommandHandler<PasteWhatCommand>
		, ICommandHandler<SelectAllCommand>
		, ICommandHandler<GetCurrentCellCommand>
		, ICommandHandler<InsertDefaultImageCommand>
		, ICommandHandler<InsertImageFromFileCommand>
	{
		// 打开的文档
		private class OpenInfoState
		{
			/// <summary>
			/// In the same order as TableTab.TabPages. GetCurrentCellInfo maps the tab index
			/// straight into this list.
			/// </summary>
			public List<InfoModel> Infos { get; set; }
			/// <summary>
			/// One read-only flag shared by every sheet tab of the open document.
			/// </summary>
			public bool IsCellReadonly { get; set; }
			/// <summary>
			/// Runs after the sheets are saved, whenever this document is replaced or closed.
			/// </summary>
			public XAction BeforeCloseAction { get; set; }

			public abstract class InfoModel
			{
				public string Id { get; set; }
			}

			public class CellInfoModel : InfoModel
			{
				public CellForm CellForm { get; set; }
			}

			public class PageInfoModel : InfoModel
			{
				public PageForm PageForm { get; set; }
			}

			public class FormInfoModel : InfoModel
			{
				public Form FormControl { get; set; }
			}
		}

		private OpenInfoState _openInfoState;
		private ICommandSender _commandSender;
		private IEventPublisher _eventPublisher;
		private ILogFactory _logFactory;
		private ILog _log;
		private bool _isAdmin;
		private XFunc<List<LinkNodeModel>> _getLinksFunc;
		private XFunc<string, string> _getLinkPathStringByCodeFunc;

		private RandomFailNumberIconType _randomFailNumberIconType;

		private Queue<CellForm> _cellForms = new Queue<CellForm>();
		private object _cellFormLocker = new object();

		private Queue<PageForm> _pageForms = new Queue<PageForm>();
		private object _pageFormLocker = new object();

		private RandomSettingForm _randomSettingForm;
		private Random2SettingForm _random2SettingForm;
		private JianV42SettingForm _jianV4SettingForm;
		private JianTFSettingForm _jianTFSettingForm;
		private CellVarManagerForm _cellVarManagerForm;
		private HglSettingForm _hglSettingForm;
		private GongLuBaoGaoDangSettingForm _gongLuBaoGaoDangSettingForm;
		private GongLuPingDingBiaoSettingForm _gongLuPingDingBiaoSettingForm;

		public CenterForm(bool isAdmin
            , ICommandSender commandSender
            , IEventPublisher eventPublisher
            , ILogFactory logFactory
            , XFunc<List<LinkNodeModel>> getLinksFunc
            , XFunc<string, string> getLinkPathStringByCodeFunc
            , Bitmap logo = null)
		{
			_isAdmin = isAdmin;
			_commandSender = commandSender;
			_eventPublisher = eventPublisher;
			_logFactory = logFactory;
			_log = logFactory.Create<CenterForm>();
			_getLinksFunc = getLinksFunc;
			_getLinkPathStringByCodeFunc = getLinkPathStringByCodeFunc;

			InitializeComponent();
			// Stays hidden until a document is opened, so the background logo shows on an empty
			// window.
			TableTab.Dock = DockStyle.Fill;
			TableTab.Visible = false;

			if(logo != null)
            {
				this.BackgroundImage = logo;
            }
		}

		// Returns the cell model of the selected tab, or null when no sheet tab is selected.
		OpenInfoState.CellInfoModel GetCurrentCellInfo()
        {
			// The tab control is read on the UI thread because command handlers may run on another
			// thread.
			int selectedIndex = this.Invoke(() =>
			{
				return TableTab.SelectedIndex;
			});

			// Tab index and Infos index line up because the open handler appends one tab and one
			// Infos entry per item, in the same order. SelectedIndex is -1 when nothing is
			// selected, and a page or form tab also yields null.
			if (selectedIndex < 0 || selectedIndex >= _openInfoState.Infos.Count)
			{
				return null;
			}

			var model = _openInfoState.Infos[selectedIndex];
			if(model is OpenInfoState.CellInfoModel)
            {
				return (OpenInfoState.CellInfoModel)model;
            }

			return null; 
		}

		// Returns the first sheet in open order, whatever tab is selected. The whole-document
		// exports use it only to check that at least one sheet exists.
		OpenInfoState.CellInfoModel GetCellInfo()
		{
			foreach (var model in _openInfoState.Infos)
			{
				if (model is OpenInfoState.CellInfoModel)
				{
					return (OpenInfoState.CellInfoModel)model;
				}
			}

			return null;
		}

		// Reuses a pooled CellForm before building a new one. A reused form gets fresh content
		// through OpenData, so nothing from its previous document is kept. The lock guards the
		// queue, because handlers may run off the UI thread.
		private CellForm CreateCellForm()
        {
			CellForm form = null;

			lock (_cellFormLocker)
            {
                if (_cellForms.Count > 0)
                {
					form = _cellForms.Dequeue();
                }
            }

			if (form != null)
			{
				_log.Info("get a cellForm from list");
				return form;
			}

			_log.Info("create cellForm");
			return new CellForm(_isAdmin, _commandSender, _eventPublisher, _logFactory, _getLinksFunc, _getLinkPathStringByCodeFunc);
		}

		// Returns a form to the pool. The caller must already have taken it out of its tab.
		private void BackCellForm(CellForm form)
        {
			lock (_cellFormLocker)
			{
				_cellForms.Enqueue(form);
			}

			_log.Info("back cellForm");
		}

		// Same pooling as for CellForm. A reused PageForm is pointed at its new address by
		// OpenUrl.
		private PageForm CreatePageForm()
		{
			PageForm form = null;

			lock (_pageFormLocker)
			{
				if (_pageForms.Count > 0)
				{
					form = _pageForms.Dequeue();
				}
			}

			if (form != null)
			{
				_log.Info("get a pageForm from list");
				return form;
			}

			_log.Info("create pageForm");
			return new PageForm();
		}

		private void BackPageForm(PageForm form)
		{
			lock (_pageFormLocker)
			{
				_pageForms.Enqueue(form);
			}

			_log.Info("back pageForm");
		}

		#region ICommandHandler

		void ICommandHandler<OpenInfoCommand>.Handle(OpenInfoCommand command)
		{
			this.Invoke(() =>
			{
				// Sheets still open are saved, and the previous BeforeCloseAction runs, before any
				// tab is pulled down.
				if (_openInfoState != null)
				{
					foreach (var info in _openInfoState.Infos)
					{
						if (info is OpenInfoState.CellInfoModel)
						{
							var cellForm = ((OpenInfoState.CellInfoModel)info).CellForm;

							cellForm.SaveCell();
						}
					}

					_openInfoState.BeforeCloseAction?.Invoke();
				}

				TableTab.Visible = false;
				// The designer already subscribes this handler once, so detaching here and
				// re-attaching at the end keeps exactly one subscription. Selection changes caused
				// by removing and adding tabs therefore never push a half-built state to the
				// setting dialogs.
				TableTab.SelectedIndexChanged -= TableTab_SelectedIndexChanged;

				// a copy: the loop removes the tabs it walks (Mono's collection does not enumerate a snapshot)
				var tabs = TableTab.TabPages.Cast<TabPage>().ToList();
				// Only CellForm and PageForm tabs go back to the pools. A caller-supplied form is
				// just removed from its tab and stays the caller's.
				foreach (TabPage tab in tabs)
				{
					if (tab.Tag is CellForm)
					{
						var oldCellForm = (CellForm)tab.Tag;
						BackCellForm(oldCellForm);
					}

					if (tab.Tag is PageForm)
					{
						var oldPageForm = (PageForm)tab.Tag;
						BackPageForm(oldPageForm);
					}

					TableTab.TabPages.Remove(tab);
				}

				TableTab.ContextMenuStrip = command.ContextMenuStrip;
			});

			// A new state replaces the old one. Infos grows in step with TabPages from here on.
			this._openInfoState = new OpenInfoState
			{
				Infos = new List<OpenInfoState.InfoModel>(),
				BeforeCloseAction = command.BeforeCloseAction,
				IsCellReadonly = command.IsCellReadonly
			};


			int infoIndex = -1;
			foreach (var info in command.Infos)
			{
				infoIndex++;
				if (info is OpenInfoCommand.CellInfoModel)
				{
					var cellInfo = (OpenInfoCommand.CellInfoModel)info;

					var cellForm = this.Invoke(() =>
					{
						try
						{
							var newCellForm = CreateCellForm();

							TabPage tabPage = new TabPage(cellInfo.Title);
							TableTab.TabPages.Add(tabPage);

							newCellForm.TopLevel = false;
							newCellForm.FormBorderStyle = FormBorderStyle.None;
							newCellForm.Dock = DockStyle.Fill;
							tabPage.Controls.Add(newCellForm);
							tabPage.Tag = newCellForm;
							newCellForm.Show();

							newCellForm.OpenData(new CellForm.CellState
							{
								Readonly = command.IsCellReadonly,
								SaveAction = cellInfo.SaveAction,
								QuestionAction = cellInfo.QuestionAction,
								Title = cellInfo.Title,
								CellData = cellInfo.CellContent,
								CellDoubleClickAction = cellInfo.CellDoubleClickAction,
								CellCheckboxChangeAction = cellInfo.CellCheckboxChangeAction,
								CellEditAction = cellInfo.CellEditAction,
								CellKeyDownAction = cellInfo.CellKeyDownAction
							});
							newCellForm.SetDesignStatus(command.IsCellDesign);
							if (command.IsCellDesign)
							{
								newCellForm.SetDesignLimit(command.IsCellDesignLimit);
							}

							if (cellInfo.Selected)
							{
								// infoIndex counts every item, and each item adds exactly one tab,
								// so it equals this tab's index, the same as TabCount - 1 in the
								// other branches.
								TableTab.SelectedIndex = infoIndex;
							}

							return newCellForm;
						}
						catch (Exception ex)
						{
							_log.Error(ex);
							throw;
						}
					});
					_openInfoState.Infos.Add(new OpenInfoState.CellInfoModel
					{
						Id = info.Id,
						CellForm = cellForm
					});
				}
				else if (info is OpenInfoCommand.PageInfoModel)
				{
					var pageInfoData = (OpenInfoCommand.PageInfoModel)info;

					var pageForm = this.Invoke(() =>
					{
						var newPageForm = CreatePageForm();

						TabPage tabPage = new TabPage(pageInfoData.Title);
						TableTab.TabPages.Add(tabPage);

						newPageForm.TopLevel = false;
						newPageForm.FormBorderStyle = FormBorderStyle.None;
						newPageForm.Dock = DockStyle.Fill;
						tabPage.Controls.Add(newPageForm);

						tabPage.Tag = newPageForm;
						newPageForm.Show();

						newPageForm.OpenUrl(pageInfoData.Url, pageInfoData.WebBrowserScriptObject);
						if (pageInfoData.Selected)
						{
							TableTab.SelectedIndex = TableTab.TabCount - 1;
						}

						return newPageForm;
					});
					_openInfoState.Infos.Add(new OpenInfoState.PageInfoModel
					{
						Id = info.Id,
						PageForm = pageForm
					});
				}
				else if(info is OpenInfoCommand.FormInfoMode)
                {
					var formControlInfoData = (OpenInfoCommand.FormInfoMode)info;

					var form = this.Invoke(() =>
					{
						var formControl = formControlInfoData.FormControl;

						TabPage tabPage = new TabPage(formControlInfoData.Title);
						TableTab.TabPages.Add(tabPage);

						formControl.TopLevel = false;
						formControl.FormBorderStyle = FormBorderStyle.None;
						formControl.Dock = DockStyle.Fill;
						tabPage.Controls.Add(formControl);

						tabPage.Tag = formControl;
						formControl.Show();

						if (formControlInfoData.Selected)
						{
							TableTab.SelectedIndex = TableTab.TabCount - 1;
						}

						return formControl;
					});
					_openInfoState.Infos.Add(new OpenInfoState.FormInfoModel
					{
						Id = info.Id,
						FormControl = form
					});
				}
				else
				{
					// Tabs added for earlier items remain open when an unknown item type stops the
					// loop.
					throw new ArgumentOutOfRangeException("info");
				}
			}

			// The tab strip stays hidden, with the background logo showing, when nothing was
			// opened.
			if (command.Infos?.Count > 0)
			{
				this.Invoke(() =>
				{
					TableTab.Visible = true;
				});
			}

			command.AfterOpenAction?.Invoke();

			// These closures read _openInfoState when they are called, not when they are built, so
			// they act on whatever document is open at call time. Each one returns early when no
			// item is open.
			command.ReturnHandler = new OpenInfoCommand.ReturnHandlerModel
			{
				TurnPageByIdAction = (string id) =>
				{
					if (!(_openInfoState?.Infos?.Count > 0))
					{
						return;
					}

					var info = _openInfoState.Infos.XFind(m => m.Id == id);
					var tabIndex = _openInfoState.Infos.IndexOf(info);
					this.Invoke(() =>
					{
						TableTab.SelectedIndex = tabIndex;
					});
				},
				GetCellByIdFunc = (string id) =>
				{
					if (!(_openInfoState?.Infos?.Count > 0))
					{
						return null;
					}

					var info = _openInfoState.Infos.XFind(m => m.Id == id);
					if (info is OpenInfoState.CellInfoModel)
					{
						return ((OpenInfoState.CellInfoModel)info).CellForm.GetCell();
					}

					return null;
				},
				GetCellContentByIdFunc = (string id) =>
				{
					if (!(_openInfoState?.Infos?.Count > 0))
					{
						return null;
					}

					var info = _openInfoState.Infos.XFind(m => m.Id == id);
					if (info is OpenInfoState.CellInfoModel)
					{
						var cell = ((OpenInfoState.CellInfoModel)info).CellForm.GetCell();
						return CellUtils.GetContent(cell);
					}

					return null;
				},
				SetCellContentByIdAction = (string id, byte[] cellContent) =>
				{
					if (!(_openInfoState?.Infos?.Count > 0))
					{
						return;
					}

					var info = _openInfoState.Infos.XFind(m => m.Id == id);
					if (info is OpenInfoState.CellInfoModel)
					{
						var cell = ((OpenInfoState.CellInfoModel)info).CellForm.GetCell();
						CellUtils.SetContent(cell, cellContent);
						CellUtils.SetModified(cell, true);
					}
				},
				OpenCell2ByIdAction = (string id, byte[] cellContent) =>
				{
					if (!(_openInfoState?.Infos?.Count > 0))
					{
						return;
					}

					var info = _openInfoState.Infos.XFind(m => m.Id == id);
					if (info is OpenInfoState.CellInfoModel)
					{
						((OpenInfoState.CellInfoModel)info).CellForm.ShowCell2(cellContent);
					}
				},
				CloseCell2ByIdAction = (string id) =>
				{
					if (!(_openInfoState?.Infos?.Count > 0))
					{
						return;
					}

					var info = _openInfoState.Infos.XFind(m => m.Id == id);
					if (info is OpenInfoState.CellInfoModel)
					{
						((OpenInfoState.CellInfoModel)info).CellForm.CloseCell2();
					}
				},
				TurnCellDesignStateAction = (bool designState) =>
				{
					if (!(_openInfoState?.Infos?.Count > 0))
					{
						return;
					}

					foreach (var info in _openInfoState.Infos)
					{
						if(info is OpenInfoState.CellInfoModel)
                        {
							var cellInfo = (OpenInfoState.CellInfoModel)info;
							cellInfo.CellForm.SetDesignStatus(designState);
						}
					}
				},
				TurnCellReadonlyStateAction = (bool cellReadonly) =>
				{
					if (!(_openInfoState?.Infos?.Count > 0))
					{
						return;
					}

					// Nothing is pushed to the forms when the flag is unchanged. The one flag
					// covers every sheet tab.
					if (_openInfoState.IsCellReadonly == cellReadonly)
					{
						return;
					}

					_openInfoState.IsCellReadonly = cellReadonly;

					foreach (var info in _openInfoState.Infos)
					{
						if (info is OpenInfoState.CellInfoModel)
						{
							var cellInfo = (OpenInfoState.CellInfoModel)info;
							cellInfo.CellForm.SetReadonly(cellReadonly);
						}
					}
				},
				GetCellReadonlyStateFunc = () =>
				{
					if (!(_openInfoState?.Infos?.Count > 0))
					{
						return false;
					}

					return _openInfoState.IsCellReadonly;
				}
			};

			// Goes through the command bus, so thisCell is null when the selected tab is not a
			// sheet or the document is read-only. Each dialog is re-pointed at the new document or
			// cleared.
			var thisCell = _commandSender.SendAndGetResult(new GetCurrentCellCommand(), m=>m.ReturnCell);
			_cellVarManagerForm?.SetCell(thisCell);
			_jianV4SettingForm?.SetCell(thisCell);
			_jianTFSettingForm?.SetCell(thisCell);
			_randomSettingForm?.SetCell(thisCell);
			_random2SettingForm?.SetCell(thisCell);
			_hglSettingForm?.SetCell(thisCell);

			_gongLuBaoGaoDangSettingForm?.SetCell(thisCell);
			_gongLuPingDingBiaoSettingForm?.SetCell(thisCell);

			this.Invoke(() =>
			{
				// Re-attached only after the setting dialogs have been refreshed above, which
				// keeps the subscription count at one, matching the designer wiring.
				TableTab.SelectedIndexChanged += TableTab_SelectedIndexChanged;
			});
		}

		void ICommandHandler<CloseInfoCommand>.Handle(CloseInfoCommand command)
		{
			this.Invoke(() =>
			{
				if (_openInfoState != null)
				{
					foreach (var info in _openInfoState.Infos)
					{
						if (info is OpenInfoState.CellInfoModel)
						{
							var cellForm = ((OpenInfoState.CellInfoModel)info).CellForm;
							cellForm.SaveCell();
						}
					}

					_openInfoState.BeforeCloseAction?.Invoke();

					// Cleared so every handler that checks for an open document becomes a no-op
					// until the next open.
					_openInfoState = null;
				}

				TableTab.Visible = false;
				// a copy: the loop removes the tabs it walks (Mono's collection does not enumerate a snapshot)
				var tabs = TableTab.TabPages.Cast<TabPage>().ToList();
				foreach (TabPage tab in tabs)
				{
					if (tab.Tag is CellForm)
					{
						var oldCellForm = (CellForm)tab.Tag;
						BackCellForm(oldCellForm);
					}

					if (tab.Tag is PageForm)
					{
						var oldPageForm = (PageForm)tab.Tag;
						BackPageForm(oldPageForm);
					}

					TableTab.TabPages.Remove(tab);
				}
			});
		}

		void ICommandHandler<SaveCellIfOpenCommand>.Handle(SaveCellIfOpenCommand command)
		{
			if (_openInfoState != null)
			{
				foreach (var info in _openInfoState.Infos)
				{
					if (info is OpenInfoState.CellInfoModel)
					{
						var cellForm = ((OpenInfoState.CellInfoModel)info).CellForm;
						cellForm.SaveCell();
					}
				}
			}
		}

		void ICommandHandler<ImportExcelCommand>.Handle(ImportExcelCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo != null)
			{
				var cell = cellInfo.CellForm.GetCell();

				// 先删除所有链接
				CellUtils.DeleteAllVar(cell);

				// 检查是不是xlsx，如果是，需要先转换临时文件
				if (Path.GetExtension(command.FilePath) == ".xlsx")
				{
					var processStatus = CopyATableFile.CopyWorkbook(command.FilePath, false);
					if (processStatus == CopyATableFile.ProcessStatus.ConvertSuccess)
					{
						// 导入转换完成的临时xls文件
						CellUtils.ImportExcel(cell, CopyATableFile.ExcelName);

						// 删除临时文件
						if (CopyATableFile.DeleteTempFile(Path.GetDirectoryName(command.FilePath)) != CopyATableFile.ProcessStatus.DeleteSuccess)
						{
							throw new Exception("删除临时文件发生意外");
						}
					}
					else
					{
						// Missing and locked files get user-facing messages. Any other status
						// becomes a general failure.
						switch (processStatus)
						{
							case CopyATableFile.ProcessStatus.NoExists:
								throw new BizException("所选的excel文件不存在");
							case CopyATableFile.ProcessStatus.IsOccupied:
								throw new BizException("所选的excel文件被占用");
						}

						throw new Exception("导入excel文件失败");
					}
				}
				else
				{
					// 导入正常的xls文件
					CellUtils.ImportExcel(cell, command.FilePath);
				}

				// Automatic calculation is switched back on after import.
				cell.CalcManaually = false;
			}
		}

		void ICommandHandler<ImportCellByteCommand>.Handle(ImportCellByteCommand command)
		{
			if (_openInfoState == null)
			{
				// Unlike the other handlers, this one reports an error when no document is open
				// instead of returning quietly.
				throw new BizException("当前未打开表格");
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo != null)
			{
				var cell = cellInfo.CellForm.GetCell();

				// The file holds encrypted sheet bytes. The sheet is marked modified so the next
				// save writes the imported content.
				CellUtils.SetContent(cell, SecurityHelper.DecryptCell(File.ReadAllBytes(command.FilePath)));
				CellUtils.SetModified(cell, true);
			}
		}

		void ICommandHandler<ImportCellFileCommand>.Handle(ImportCellFileCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			var cell = cellInfo.CellForm.GetCell();

			cell.OpenFile(command.FilePath, null);
			CellUtils.SetModified(cell, true);
		}
		#region 表格打印
		void ICommandHandler<PrintPageSetupCommand>.Handle(PrintPageSetupCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			var CellInfo = GetCurrentCellInfo();
			if (CellInfo != null)
			{
				CellInfo.CellForm.ShowPrintPageSetup();
			}
		}

		void ICommandHandler<UpdateCurrentCellTagNameCommand>.Handle(UpdateCurrentCellTagNameCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo != null)
			{
				cellInfo.CellForm.UpdateCurrentCellTagName();
			}
		}
		void ICommandHandler<PrintViewCommand>.Handle(PrintViewCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			var cell = cellInfo.CellForm.GetCell();

			// Printing uses a copy built from the content bytes. The QR image and the cleared Sk
			// information never reach the sheet being edited, and the copy is released after
			// preview.
			byte[] cellData = CellUtils.GetContent(cell);
			AxCell printCell = CellUtils.GetCell(cellData);

			// 增加二维码
			if (!string.IsNullOrEmpty(command.QrCodeContent))
			{
				// The QR image is 80 x 80. It goes through a temporary .bmp because AddImage takes
				// a file path.
				int width = 80;
				int height = 80;
				byte[] qrCodeImage = QrCodeUtils.GenerateQrCode(command.QrCodeContent, width, height);
				string filePath = Path.Combine(ComputerUtils.GetTemplatePath(), $"{Guid.NewGuid().ToString()}.bmp");
				File.WriteAllBytes(filePath, qrCodeImage);

				var position = CellUtils.GetCurrentPosition(printCell);

				// 添加图片
				var imageId = printCell.AddImage(filePath);
				// A negative id means the image was not added, and preview goes ahead without a QR
				// code.
				if (imageId >= 0)
				{
					// 文件信息图章
					int total = printCell.GetTotalSheets();
					for (int i = 0; i < total; i++)
					{
						float fileInfoCellWidth = 0;
						int cols = printCell.GetCols(i);
						for (int j = 0; j < cols; j++)
						{
							fileInfoCellWidth += printCell.GetColWidth(1, j, i);
						}

						var control = Guid.NewGuid().ToString();
						printCell.SetCellFloatImage(0, 0, i, control, imageId);
						// Puts the image 110 units left of the right edge of the summed column
						// widths. For example, 10 columns of width 72 give 720 - 110 = 610.
						printCell.MoveFloatImage(i, control, (int)(fileInfoCellWidth - 110), 0, -1, -1);
					}
				}
			}
			SkUtils.ClearCellSkInfo(printCell);
			CellUtils.PrintView(printCell, command.SigleColorPrint, true);
			CellUtils.Release(printCell);

			CellUtils.SetModified(cell, true);
		}

		void ICommandHandler<PrintCommand>.Handle(PrintCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			var cell = cellInfo.CellForm.GetCell();

			this.Invoke(() =>
			{
				using (var printForm = new PrintForm(cell))
				{
					printForm.StartPosition = FormStartPosition.CenterScreen;
					printForm.ShowDialog(this);
				}
			});
		}
		#endregion

		void ICommandHandler<ShowImportExcelCommand>.Handle(ShowImportExcelCommand command)
		{
			this.Invoke(() =>
			{
				using (var dlg = new OpenFileDialog())
				{
					dlg.Filter = "Excel文件(*.xls)|*.xls"; // 设置文件类型
					dlg.Multiselect = false; // 不允许多选

					if (dlg.ShowDialog(this) == DialogResult.OK &&
						MessageBox.Show(this, "导入Excel文件将覆盖当前表格，继续？", "提示", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						string filePath = dlg.FileName;

						_commandSender.Send(new ImportExcelCommand
						{
							FilePath = filePath
						});
					}
				}
			});
		}

		void ICommandHandler<BuildTestCommand>.Handle(BuildTestCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			var cell = cellInfo.CellForm.GetCell();

			_commandSender.Send(new FillTestNumberCommand
			{
				Cell = cell
			});
		}

		void ICommandHandler<BuildRandomCommand>.Handle(BuildRandomCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			var cell = cellInfo.CellForm.GetCell();

			// Random.Next excludes its upper bound, so the + 1 makes each End inclusive. Start 90
			// and End 100 give 90 to 100. Each delegate call creates its own Random through
			// RandomUtils.
			_commandSender.Send(new FillRandomCommand(cell, command.RandomFillingRange
				, () => RandomUtils.CreateRandom().Next(command.RandomPassPercentStart, command.RandomPassPercentEnd + 1)
				, command.RandomDecimalDigits
				, command.RandomLess2DecimalDigits
				, command.PassRateDecimalDigits
				, command.JianCheckRecordFormat
				, command.RandomPassPercentStart > 0
				, command.TFCheckRecordFormat
				, () => RandomUtils.CreateRandom().Next(command.TFPrimaryProjectRandomQualifiedPercentStart, command.TFPrimaryProjectRandomQualifiedPercentEnd + 1)
				, () => RandomUtils.CreateRandom().Next(command.TFCommonProjectRandomQualifiedPercentStart, command.TFCommonProjectRandomQualifiedPercentEnd + 1)
				, command.RandomFailNumberIcon
				, command.NoPassMultiple
				, command.JianCheckRecordAllCapacityFormat
				, command.JianCheckResultFormat
				));

			// The pass rate is updated with the same decimal digits used while filling. The full
			// recalculation then makes formulas reflect the new values.
			_commandSender.Send(new UpdatePZHGLCommand(cell, command.PassRateDecimalDigits));

			cell.CalculateAll();
		}

		void ICommandHandler<ShowInsertSpecialCharCommand>.Handle(ShowInsertSpecialCharCommand command)
		{
			this.Invoke(() =>
			{
				// The dialog is modeless, so the checks run at insert time against whatever
				// document and tab are current then, not those present when the dialog opened.
				var form = new SpecialCharDialog(content =>
				{
					if (_openInfoState == null)
					{
						return;
					}

					if (_openInfoState.IsCellReadonly)
					{
						return;
					}

					var cellInfo = GetCurrentCellInfo();
					if (cellInfo == null)
					{
						return;
					}

					var cell = cellInfo.CellForm.GetCell();

					// Focus moves to the sheet before the text is inserted at the cursor.
					cell.Focus();
					StringUtils.CurosorInsertText(content);
				}, command.SpecialCharInstallExeFilePath, command.SpecialCharSystemFilePath, command.SpecialCharSourceFilePath);

				form.StartPosition = FormStartPosition.CenterScreen;
				form.Show(this);
			});
		}

		void ICommandHandler<InsertImageFromCutScreenCommand>.Handle(InsertImageFromCutScreenCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.AddImageFromCutScreen();
		}

		void ICommandHandler<ShowJianSettingCommand>.Handle(ShowJianSettingCommand command)
		{
			// One instance at a time. Closing clears the field so the next command builds a new
			// dialog, and Owner keeps it above this window. Every call, new or existing, re-points
			// it at the current cell.
			if (_jianV4SettingForm == null)
			{
				_jianV4SettingForm = new JianV42SettingForm(_commandSender, _logFactory, true);
				_jianV4SettingForm.FormClosing += (sender, e) =>
				{
					_jianV4SettingForm = null;
				};
				_jianV4SettingForm.Owner = this;
				_jianV4SettingForm.StartPosition = FormStartPosition.Manual;
				_jianV4SettingForm.Show();
			}

			var cell = _commandSender.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell);
			_jianV4SettingForm.SetCell(cell);
		}

		void ICommandHandler<ShowBaoGaoDangSettingCommand>.Handle(ShowBaoGaoDangSettingCommand command)
		{
			if (_gongLuBaoGaoDangSettingForm == null)
			{
				_gongLuBaoGaoDangSettingForm = new GongLuBaoGaoDangSettingForm(_commandSender, _logFactory);
				_gongLuBaoGaoDangSettingForm.FormClosing += (sender, e) =>
				{
					_gongLuBaoGaoDangSettingForm = null;
				};
				_gongLuBaoGaoDangSettingForm.Owner = this;
				_gongLuBaoGaoDangSettingForm.StartPosition = FormStartPosition.Manual;
				_gongLuBaoGaoDangSettingForm.Show();
			}

			var cell = _commandSender.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell);
			_gongLuBaoGaoDangSettingForm.SetCell(cell);
		}

		void ICommandHandler<ShowPingDingBiaoSettingCommand>.Handle(ShowPingDingBiaoSettingCommand command)
		{
			if (_gongLuPingDingBiaoSettingForm == null)
			{
				_gongLuPingDingBiaoSettingForm = new GongLuPingDingBiaoSettingForm(_commandSender, _logFactory);
				_gongLuPingDingBiaoSettingForm.FormClosing += (sender, e) =>
				{
					_gongLuPingDingBiaoSettingForm = null;
				};
				_gongLuPingDingBiaoSettingForm.Owner = this;
				_gongLuPingDingBiaoSettingForm.StartPosition = FormStartPosition.Manual;
				_gongLuPingDingBiaoSettingForm.Show();
			}

			var cell = _commandSender.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell);
			_gongLuPingDingBiaoSettingForm.SetCell(cell);
		}

		void ICommandHandler<ShowJianTFSettingCommand>.Handle(ShowJianTFSettingCommand command)
		{
			if (_jianTFSettingForm == null)
			{
				_jianTFSettingForm = new JianTFSettingForm(_commandSender, _logFactory, true);
				_jianTFSettingForm.FormClosing += (sender, e) =>
				{
					_jianTFSettingForm = null;
				};
				_jianTFSettingForm.Owner = this;
				_jianTFSettingForm.StartPosition = FormStartPosition.Manual;
				_jianTFSettingForm.Show();
			}

			var cell = _commandSender.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell);
			_jianTFSettingForm.SetCell(cell);
		}

		void ICommandHandler<ShowCellVarManageCommand>.Handle(ShowCellVarManageCommand command)
		{
			if (_cellVarManagerForm == null)
			{
				_cellVarManagerForm = new CellVarManagerForm(_isAdmin);
				_cellVarManagerForm.FormClosing += (sender, e) =>
				{
					_cellVarManagerForm = null;
				};
				_cellVarManagerForm.Owner = this;
				_cellVarManagerForm.StartPosition = FormStartPosition.Manual;
				_cellVarManagerForm.Show();
			}

			var cell = _commandSender.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell);
			_cellVarManagerForm.SetCell(cell);
		}

		void ICommandHandler<ShowRandomSettngCommand>.Handle(ShowRandomSettngCommand command)
		{
			if (_randomSettingForm == null)
			{
				_randomSettingForm = new RandomSettingForm();
				_randomSettingForm.FormClosing += (sender, e) =>
				{
					_randomSettingForm = null;
				};
				_randomSettingForm.Owner = this;
				_randomSettingForm.StartPosition = FormStartPosition.Manual;
				_randomSettingForm.Show();
			}

			var cell = _commandSender.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell);
			_randomSettingForm.SetCell(cell);
		}

		void ICommandHandler<ShowMultipleRandomSettingCommand>.Handle(ShowMultipleRandomSettingCommand command)
		{
			if (_random2SettingForm == null)
			{
				_random2SettingForm = new Random2SettingForm();
				_random2SettingForm.FormClosing += (sender, e) =>
				{
					_random2SettingForm = null;
				};
				_random2SettingForm.Owner = this;
				_random2SettingForm.StartPosition = FormStartPosition.Manual;
				_random2SettingForm.Show();
			}

			var cell = _commandSender.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell);
			_random2SettingForm.SetCell(cell);
		}

		void ICommandHandler<ShowHglSettingCommand>.Handle(ShowHglSettingCommand command)
		{
			if (_hglSettingForm == null)
			{
				_hglSettingForm = new HglSettingForm();
				_hglSettingForm.FormClosing += (sender, e) =>
				{
					_hglSettingForm = null;
				};
				_hglSettingForm.Owner = this;
				_hglSettingForm.StartPosition = FormStartPosition.Manual;
				_hglSettingForm.Show();
			}

			var cell = _commandSender.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell);
			_hglSettingForm.SetCell(cell);
		}

		void ICommandHandler<AddDateLinkCommand>.Handle(AddDateLinkCommand command)
        {
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			var cell = cellInfo.CellForm.GetCell();

			_commandSender.Send(new SetLinkToCellAreaCommand
			{
				Area = CellUtils.GetSelectedArea(cell),
				Cell = cell,
				LinkNodeCode = "e1"
			});
		}

		void ICommandHandler<ClearAllCommand>.Handle(ClearAllCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.ClearCellAll();
		}

		void ICommandHandler<ClearFormatCommand>.Handle(ClearFormatCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.ClearCellFormat();
		}

		void ICommandHandler<ClearSelectCellsLinkCommand>.Handle(ClearSelectCellsLinkCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			var cell = cellInfo.CellForm.GetCell();	

			_commandSender.Send(new ClearLinkToCellCommand
			{
				Cell = cell,
				Area = CellUtils.GetSelectedArea(cell)
			});
		}

		void ICommandHandler<CopyCommand>.Handle(CopyCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.Copy();
		}

		void ICommandHandler<CutCommand>.Handle(CutCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.Cut();
		}

		void ICommandHandler<DeleteExcelFormulaCommand>.Handle(DeleteExcelFormulaCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.ClearCellFormula();
		}

		void ICommandHandler<DeleteImageCommand>.Handle(DeleteImageCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.ClearCellImage();
		}

		void ICommandHandler<DeleteTextCommand>.Handle(DeleteTextCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.ClearCellText();
		}

		void ICommandHandler<EditCellPropertyCommand>.Handle(EditCellPropertyCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.GetCell().CellPropertyDlg();
		}

		void ICommandHandler<EditCellRemarkCommand>.Handle(EditCellRemarkCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			var cell = cellInfo.CellForm.GetCell();

			var currentCol = cell.GetCurrentCol();
			var currentRow = cell.GetCurrentRow();
			var currentSheet = cell.GetCurSheet();

			// Edits the tip of the active cell on the current sheet. ReDraw makes the change show
			// at once.
			using (var dlg = new EditTextDialog("注释", "请输入单元注释", cell.GetCellTip(currentCol, currentRow, currentSheet)))
			{
				dlg.StartPosition = FormStartPosition.CenterScreen;
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					cell.SetCellTip(currentCol, currentRow, currentSheet, dlg.Content);
					cell.ReDraw();
				}
			}
		}

		// Export needs no write access, so it runs while the document is read-only.
		void ICommandHandler<ShowExportCurrentTabExcelCommand>.Handle(ShowExportCurrentTabExcelCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				sfd.Filter = "Excel文件(*.xls)|*.xls";
				string defaultName = command.DefaultName;
				if (!String.IsNullOrEmpty(defaultName))
				{
					sfd.FileName = defaultName + ".xls";
				}

				if (sfd.ShowDialog(this) == DialogResult.OK)
				{
					string tempFilePath = sfd.FileName;

					if (tempFilePath.EndsWith(".xls") == false)
					{
						tempFilePath += ".xls";
					}

					var cell = cellInfo.CellForm.GetCell();

					CellUtils.ExportExcel(cell, tempFilePath);
					// The folder is opened only when the export actually produced the file.
					if (File.Exists(tempFilePath))
					{
						ComputerUtils.OpenFolderAndSelectFile(tempFilePath);
					}
				}
			}
		}

		void ICommandHandler<ShowExportCurrentTabPdfCommand>.Handle(ShowExportCurrentTabPdfCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				sfd.Filter = "PDF文件(*.pdf)|*.pdf";
				string defaultName = command.DefaultName;
				if (!String.IsNullOrEmpty(defaultName))
				{
					sfd.FileName = defaultName + ".pdf";
				}

				if (sfd.ShowDialog(this) == DialogResult.OK)
				{
					string tempFilePath = sfd.FileName;

					if (tempFilePath.EndsWith(".pdf") == false)
					{
						tempFilePath += ".pdf";
					}

					var cell = cellInfo.CellForm.GetCell();

					// The export flag is the opposite of SigleColor, so colour output is on unless
					// single colour was asked for.
					CellUtils.ExportPdf(cell, tempFilePath, !command.SigleColor);
					if (File.Exists(tempFilePath))
					{
						ComputerUtils.OpenFolderAndSelectFile(tempFilePath);
					}
				}
			}
		}

		void ICommandHandler<ShowExportExcelCommand>.Handle(ShowExportExcelCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			var cellInfo = GetCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				sfd.Filter = "所有表格文件 (*.xls/*.xlsx)|*.xls;*.xlsx|Excel 97-2003版本(*.xls)|*.xls|Excel 2007+版本(*.xlsx)|*.xlsx";
				var defaultName = command.DefaultName;
				if (!String.IsNullOrEmpty(defaultName))
				{
					sfd.FileName = defaultName + ".xls";
				}

				if (sfd.ShowDialog(this) == DialogResult.OK)
				{
					var filePath = sfd.FileName;

					if (filePath.EndsWith(".xls") == false)
					{
						// The appended extension is .xls in every case, whatever the filter
						// offers.
						filePath += ".xls";
					}

					// Every sheet tab is merged in tab order into one temporary sheet, which is
					// exported and then released. Page and form tabs are skipped.
					List<byte[]> cellDatas = new List<byte[]>();
					foreach (var info in _openInfoState.Infos)
					{
						if(info is OpenInfoState.CellInfoModel)
                        {
							var cellForm = ((OpenInfoState.CellInfoModel)info).CellForm;
							cellDatas.Add(CellUtils.GetContent(cellForm.GetCell()));
						}
					}

					var bytes = CellUtils.MergeCell(cellDatas);
					var cell = CellUtils.GetCell(bytes);
					CellUtils.ExportExcel(cell, filePath);
					CellUtils.Release(cell);

					if (File.Exists(filePath))
					{
						ComputerUtils.OpenFolderAndSelectFile(filePath);
					}
				}
			}
		}

		void ICommandHandler<ShowExportPdfCommand>.Handle(ShowExportPdfCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			var cellInfo = GetCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				sfd.Filter = "PDF文件(*.pdf)|*.pdf";
				var defaultName = command.DefaultName;
				if (!String.IsNullOrEmpty(defaultName))
				{
					sfd.FileName = defaultName + ".pdf";
				}

				if (sfd.ShowDialog(this) == DialogResult.OK)
				{
					var filePath = sfd.FileName;

					if (filePath.EndsWith(".pdf") == false)
					{
						filePath += ".pdf";
					}

					List<byte[]> cellDatas = new List<byte[]>();
					foreach (var info in _openInfoState.Infos)
					{
						if (info is OpenInfoState.CellInfoModel)
						{
							var cellForm = ((OpenInfoState.CellInfoModel)info).CellForm;
							cellDatas.Add(CellUtils.GetContent(cellForm.GetCell()));
						}
					}

					var bytes = CellUtils.MergeCell(cellDatas);
					var cell = CellUtils.GetCell(bytes);

					// 增加二维码
					if (!string.IsNullOrEmpty(command.QrCodeContent))
					{
						var tempPdfPath = Path.Combine(ComputerUtils.GetTemplatePath(), $"{Guid.NewGuid().ToString()}.pdf");

						CellUtils.ExportPdf(cell, tempPdfPath, !command.SigleColor);

						// 添加二维码
						QrCodeUtils.AddQrCodeToPdf(tempPdfPath, filePath, command.QrCodeContent);
						File.Delete(tempPdfPath);
					}
					else
					{
						CellUtils.ExportPdf(cell, filePath, !command.SigleColor);
					}

					CellUtils.Release(cell);

					if (File.Exists(filePath))
					{
						ComputerUtils.OpenFolderAndSelectFile(filePath);
					}
				}
			}
		}

		void ICommandHandler<SetLockOrUnlockCommand>.Handle(SetLockOrUnlockCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.SetLockOrUnlock();
		}

		void ICommandHandler<UnDoCommand>.Handle(UnDoCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.UnDo();
		}

		void ICommandHandler<ReDoCommand>.Handle(ReDoCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.ReDo();
		}

		void ICommandHandler<GetCurrentCellCommand>.Handle(GetCurrentCellCommand command)
        {
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			// No cell is returned while the document is read-only, so the setting dialogs and
			// every caller of this command receive null in that state.
			command.ReturnCell = cellInfo.CellForm.GetCell();
		}

		void ICommandHandler<SetCheckBoxCommand>.Handle(SetCheckBoxCommand command)
        {
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			var cellControl = cellInfo.CellForm.GetCell();
			int sheet = cellControl.GetCurSheet();
			int startCol = 0, startRow = 0, endCol = 0, endRow = 0;
			// The four values are filled by reference from the current selection.
			cellControl.GetSelectRange(ref startCol, ref startRow, ref endCol, ref endRow);

			for(int col = startCol; col <= endCol; col++)
            {
                for(int row = startRow; row <= endRow; row++)
                {
					cellControl.SetCheckCell(col, row, sheet, "", 2);
                }
            }			
        }

		void ICommandHandler<RemoveCheckboxCommand>.Handle(RemoveCheckboxCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			var cellControl = cellInfo.CellForm.GetCell();
			int sheet = cellControl.GetCurSheet();
			int startCol = 0, startRow = 0, endCol = 0, endRow = 0;
			cellControl.GetSelectRange(ref startCol, ref startRow, ref endCol, ref endRow);

			for (int col = startCol; col <= endCol; col++)
			{
				for (int row = startRow; row <= endRow; row++)
				{
					cellControl.SetNormalCell(col, row, sheet);	
				}
			}
		}

		void ICommandHandler<PasteCommand>.Handle(PasteCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.Paste();
		}

		void ICommandHandler<PasteWhatCommand>.Handle(PasteWhatCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.PasteWhat();
		}

		void ICommandHandler<SelectAllCommand>.Handle(SelectAllCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.SelectAllCell();
		}

		void ICommandHandler<InsertDefaultImageCommand>.Handle(InsertDefaultImageCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			// Any other image type does nothing.
			if (command.Image == InsertDefaultImageCommand.ImageType.Sjx)
			{
				cellInfo.CellForm.CellAddSjx();
			}
			else if (command.Image == InsertDefaultImageCommand.ImageType.Fx)
			{
				cellInfo.CellForm.CellAddFx();
			}
			else if (command.Image == InsertDefaultImageCommand.ImageType.Yx)
			{
				cellInfo.CellForm.CellAddYx();
			}
		}

		void ICommandHandler<InsertImageFromFileCommand>.Handle(InsertImageFromFileCommand command)
		{
			if (_openInfoState == null)
			{
				return;
			}

			if (_openInfoState.IsCellReadonly)
			{
				return;
			}

			var cellInfo = GetCurrentCellInfo();
			if (cellInfo == null)
			{
				return;
			}

			cellInfo.CellForm.AddImageFromFile();
		}

		#endregion

		#region TableTab

		// Pushes the newly selected sheet to every open setting dialog. A page or form tab, or a
		// read-only document, gives them null.
		private void TableTab_SelectedIndexChanged(object sender, EventArgs e)
		{
			var cell = _commandSender.SendAndGetResult(new GetCurrentCellCommand(), m => m.ReturnCell);
			_cellVarManagerForm?.SetCell(cell);
			_jianV4SettingForm?.SetCell(cell);
			_jianTFSettingForm?.SetCell(cell);
			_randomSettingForm?.SetCell(cell);
			_random2SettingForm?.SetCell(cell);
			_hglSettingForm?.SetCell(cell);
			_gongLuBaoGaoDangSettingForm?.SetCell(cell);
			_gongLuPingDingBiaoSettingForm?.SetCell(cell);
		}
		#endregion
	}
}
