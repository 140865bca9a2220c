/*
 * Turns capacity values into point counts, generates random values with pass or fail flags, and
 * writes those values into AxCell workbooks for two kinds of form, BaoGaoDang and PingDingBiao.
 * Each value carried through is a deviation, and the measured value is always written as design
 * value plus deviation. For BaoGaoDang, each project's values go into its main-page RandomArea
 * when that area's grid shape fits. Otherwise they are collected as SubPageModels.ProjectModel and
 * laid out by HandleSubPage on a separate template, which is merged in after the main sheets with
 * its links moved to the new sheet indices. For PingDingBiao, values are spread across copies of
 * the sheets that hold RandomAreas, and pages from different template sheets are interleaved. Both
 * handlers end by filling cells whose link note matches with sheet counts and page numbers.
 */
using System;
using System.Collections.Generic;
using NY.Common.Bus;
using BraroRia.Commands.GongLus;
using BraroRia.GongLus.UserDatas;
using NY.Common.Extensions;
using BraroRia.GongLus;
using NY.Cell.Models;
using AxCELL50LibU;
using NY.Cell;
using NY.Common.Utils;
using NY.Common.Exceptions;
using BraroRia.Utils;
using NY.Common;
using BraroRia.Links;
using BraroRia.Models;
using NY.Common.Delegates;

namespace BraroRia.Handlers
{
	/// <summary>
	/// Holds no per-instance state besides constants, so each Handle call works only on the command
	/// and the AxCell objects it carries.
	/// </summary>
	public class GongLuHandlers : ICommandHandler<ComputeProjectPointCommand>,
		ICommandHandler<BuildProjectValueCommand>,
		ICommandHandler<HandleBaoGaoDangCommand>,
		ICommandHandler<HandlePingDingBiaoCommand>
	{
		/// <summary>
		/// Written into a main-page RandomArea after it is merged, when that project's values were
		/// moved to the sub page instead.
		/// </summary>
		const string BaoGaoDangMainPageSeeDetails = "数值见附表";
		/// <summary>
		/// Filled with the value count and the pass count and written to RecordPosition; when any
		/// value is missing, a single space is passed for the pass count.
		/// </summary>
		const string PingDingBiaoMainPageSeeDetailsTemplate = "实测{0}点，合格{1}点，数据详见附表。";
		/// <summary>
		/// Written to PassDescriptionPosition in both value-bearing branches of the PingDingBiao
		/// handler, whatever the pass count is.
		/// </summary>
		const string PassText = "合格";

		/// <summary>
		/// 根据容量值生成点数
		/// </summary>
		private int ComputePointByCapacity(double capacityValue, AmountSetting setting)
		{
			// Amount gives a fixed point count; Multiple scales the capacity. For example,
			// capacity 2.3 with Multiple 3 gives 6.9, which the ceiling makes 7; with MinAmount 10
			// the result is 10 instead. The Nullable field matching the type must hold a value,
			// because .Value is read directly. Any other type throws.
			switch (setting.Type)
			{
				case AmountSettingType.Amount:
					// Convert.ToInt32 on a double rounds to the nearest integer, with ties going
					// to the even number, so an Amount of 2.5 becomes 2 and 3.5 becomes 4.
					int result = Convert.ToInt32(setting.Amount.Value);
					return result;
				case AmountSettingType.Multiple:
					double temp = capacityValue * setting.Multiple.Value;
					// The MinAmount floor is applied before the ceiling, so a floor of 4.2 yields
					// 5 points.
					if (setting.MinAmount.HasValue && temp < setting.MinAmount.Value) temp = setting.MinAmount.Value;
					result = Convert.ToInt32(Math.Ceiling(temp));
					return result;
				default:
					throw new ArgumentOutOfRangeException("Type");
			}
		}

		/// <summary>
		/// Turns the positions CellUtils reports for an area into a rectangular [row, col] grid.
		/// Rows are distinct row numbers in ascending order, and each row's positions are sorted by
		/// column. The method returns null when no positions come back or when the rows differ in
		/// length; callers treat null as "cannot fill here".
		/// </summary>
		private CellPosition[,] GetMainPageValueAreaPositions(AxCell cell, CellArea area)
		{
			List<CellPosition> cellPositions = CellUtils.GetCellPositions(cell, area);
			if (cellPositions?.Count > 0)
			{
				List<List<CellPosition>> rowList = new List<List<CellPosition>>();

				// A single position short-circuits to a 1×1 grid. The BaoGaoDang handler uses that
				// shape as its cue to unmerge the cell and look again.
				if (cellPositions.Count == 1)
				{
					return new CellPosition[,] { { cellPositions[0] } };
				}

				// Rows are taken from the positions themselves, so the grid's row index is a rank
				// (0, 1, 2…) rather than the sheet row number.
				List<int> rows = cellPositions.Mapping(m => m.Row).Distinct().OrderByAsc(m => m);

				foreach (var row in rows)
				{
					List<CellPosition> colList = cellPositions.FindAll(m => m.Row == row).OrderByAsc(m => m.Col);
					rowList.Add(colList);
				}

				int cols = rowList[0].Count;
				// If the rows have unequal counts, for example 4 positions in one row and 3 in the
				// next, no rectangular grid exists and null sends the project to the sub page.
				if (rowList.XAny(m => m.Count != cols)) return null;


				// The first dimension is the ranked row and the second is the column within that
				// row, so GetLength(1) is the number of values per grid row.
				CellPosition[,] cellPositions1 = new CellPosition[rowList.Count, rowList[0].Count];
				for (int i = 0; i < cellPositions1.GetLength(0); i++)
				{
					for (int j = 0; j < cellPositions1.GetLength(1); j++)
					{
						cellPositions1[i, j] = rowList[i][j];
					}
				}

				return cellPositions1;
			}

			return null;
		}

		/// <summary>
		/// Writes design value plus deviation into the grid in row-major order. Value i goes to row
		/// i / cols and column i % cols; with 4 columns, i = 5 lands at [1, 1]. The caller has
		/// already checked that the grid holds at least ValueCells.Count positions. Only the
		/// project-level DesignValue is used here.
		/// </summary>
		private void MainPageWriteMeasuredValues(AxCell cell, CellPosition[,] valuePositions, HandleBaoGaoDangCommand.ProjectDataModel projectData)
		{
			double? designValue = projectData.DesignValue;
			int cols = valuePositions.GetLength(1);

			for (int i = 0; i < projectData.ValueCells.Count; i++)
			{
				var valueCell = projectData.ValueCells[i];
				double? value = valueCell.Value;
				// The result is null when either the deviation or the design value is missing, and
				// a null string is then written to that cell.
				double? measuredValue = value.HasValue && designValue.HasValue ? designValue.Value + value.Value : (double?)null;

				int rowIndex = i / cols;
				int colIndex = i % cols;
				CellPosition position = valuePositions[rowIndex, colIndex];

				CellUtils.SetCellString(cell, position, measuredValue.HasValue ? measuredValue.Value.ToString() : null);
			}
		}

		/// <summary>
		/// Same row-major layout as MainPageWriteMeasuredValues, but writes the raw deviation and
		/// marks OverProof cells with the configured icon. The caller has already deleted old
		/// images in every grid cell.
		/// </summary>
		private void MainPageWriteDeviationValues(AxCell cell, CellPosition[,] valuePositions, HandleBaoGaoDangCommand.ProjectDataModel projectData, FailNumberIconType failNumberIconType)
		{
			double? designValue = projectData.DesignValue;
			int cols = valuePositions.GetLength(1);

			for (int i = 0; i < projectData.ValueCells.Count; i++)
			{
				var valueCell = projectData.ValueCells[i];
				double? value = valueCell.Value;
				double? measuredValue = value.HasValue && designValue.HasValue ? designValue.Value + value.Value : (double?)null;

				int rowIndex = i / cols;
				int colIndex = i % cols;
				CellPosition position = valuePositions[rowIndex, colIndex];

				CellUtils.SetCellString(cell, position, value.HasValue ? value.Value.ToString() : null);
				if (valueCell.OverProof)
				{
					SetFailImage(cell, position, failNumberIconType);
				}
			}
		}

		/// <summary>
		/// Maps the icon type to the matching CellUtils image call; a value outside the four listed
		/// cases leaves the cell unmarked.
		/// </summary>
		private void SetFailImage(AxCell cell, CellPosition position, FailNumberIconType failNumberIconType)
		{
			switch (failNumberIconType)
			{
				case FailNumberIconType.ShanJiaoXing:
					CellUtils.SetCellShangJiaoImage(cell, position);
					break;
				case FailNumberIconType.FangXing:
					CellUtils.SetCellFangImage(cell, position);
					break;
				case FailNumberIconType.YuanXing:
					CellUtils.SetCellYuanImage(cell, position);
					break;
				case FailNumberIconType.Kongbai:
					CellUtils.SetCellKongBai(cell, position);
					break;
			}
		}

		/// <summary>
		/// Uses two grid rows per row of values: the measured value goes on the even row and the
		/// deviation directly below it. For example, with 5 columns, i = 7 gives rowIndex 2 and
		/// column 2, so the measured value goes at [2, 2] and the deviation at [3, 2]. The caller
		/// has checked that the grid has an even number of rows and at least two positions per
		/// value.
		/// </summary>
		private void MainPageWriteMeasuredDeviationValues(AxCell cell, CellPosition[,] valuePositions, HandleBaoGaoDangCommand.ProjectDataModel projectData, FailNumberIconType failNumberIconType)
		{
			double? designValue = projectData.DesignValue;
			int cols = valuePositions.GetLength(1);

			for (int i = 0; i < projectData.ValueCells.Count; i++)
			{
				var valueCell = projectData.ValueCells[i];
				double? value = valueCell.Value;
				double? measuredValue = value.HasValue && designValue.HasValue ? designValue.Value + value.Value : (double?)null;

				int rowIndex = (i / cols) * 2;
				int colIndex = i % cols;
				CellPosition measuredValuePosition = valuePositions[rowIndex, colIndex];
				CellUtils.SetCellString(cell, measuredValuePosition, measuredValue.HasValue ? measuredValue.Value.ToString() : null);
				// Only the measured cell's image is cleared here; the deviation cell may receive a
				// fail icon next.
				CellUtils.DeleteImage(cell, measuredValuePosition);

				CellPosition deviationPosition = valuePositions[rowIndex + 1, colIndex];
				CellUtils.SetCellString(cell, deviationPosition, value.HasValue ? value.Value.ToString() : null);
				if (valueCell.OverProof)
				{
					SetFailImage(cell, deviationPosition, failNumberIconType);
				}
			}
		}

		/// <summary>
		/// Uses three grid rows per row of values: design value, measured value, then deviation. A
		/// per-cell DesignValue takes precedence over the project's value, so the measured value
		/// uses that same per-cell design.
		/// </summary>
		private void MainPageWriteDesignMeasuredDeviationValues(AxCell cell, CellPosition[,] valuePositions, HandleBaoGaoDangCommand.ProjectDataModel projectData, FailNumberIconType failNumberIconType)
		{
			int cols = valuePositions.GetLength(1);

			for (int i = 0; i < projectData.ValueCells.Count; i++)
			{
				var valueCell = projectData.ValueCells[i];
				double? designValue = valueCell.DesignValue ?? projectData.DesignValue;
				double? value = valueCell.Value;
				double? measuredValue = value.HasValue && designValue.HasValue ? designValue.Value + value.Value : (double?)null;

				// With 4 columns, i = 6 gives rowIndex 3 and column 2, so the values fill [3, 2],
				// [4, 2] and [5, 2].
				int rowIndex = (i / cols) * 3;
				int colIndex = i % cols;
				CellPosition designValuePosition = valuePositions[rowIndex, colIndex];
				CellUtils.SetCellString(cell, designValuePosition, designValue.HasValue ? designValue.Value.ToString() : null);

				CellPosition measuredValuePosition = valuePositions[rowIndex + 1, colIndex];
				CellUtils.SetCellString(cell, measuredValuePosition, measuredValue.HasValue ? measuredValue.Value.ToString() : null);

				CellPosition deviationPosition = valuePositions[rowIndex + 2, colIndex];
				CellUtils.SetCellString(cell, deviationPosition, value.HasValue ? value.Value.ToString() : null);
				if (valueCell.OverProof)
				{
					SetFailImage(cell, deviationPosition, failNumberIconType);
				}
			}
		}

		/// <summary>
		/// Lays out all projects moved off the main page onto a one-sheet template. Every text is
		/// first placed at a flat row index counted across all pages; the flat index is then split
		/// by pageRowCount into a sheet and a row within that sheet. Sheets are added by copying
		/// sheet 0 before anything is written, so every computed sheet index exists. Merged label
		/// columns such as the serial number and the name span each project's rows, and are cut at
		/// page breaks.
		/// </summary>
		private void HandleSubPage(AxCell cell, List<SubPageModels.ProjectModel> projectDatas, FailNumberIconType failNumberIconType)
		{
			if (CellUtils.GetSheetCount(cell) != 1)
			{
				throw new BizException("附表模板表页数不为1");
			}

			// The area variables are looked up by name on the template; only the value, name and
			// measured-deviation areas are required, and the others are written only when present.
			var valueArea = CellUtils.GetAreaVarArea(cell, "检验结果[]");
			var xuhaoArea = CellUtils.GetAreaVarArea(cell, "项次[]");
			var nameArea = CellUtils.GetAreaVarArea(cell, "检查项目[]");
			var standardOrPermitValueArea = CellUtils.GetAreaVarArea(cell, "规定值或允许偏差[]");
			var designValueArea = CellUtils.GetAreaVarArea(cell, "设计值[]");
			var measuredDeviationArea = CellUtils.GetAreaVarArea(cell, "实测值与偏差值[]");

			if (valueArea == null)
			{
				throw new BizException("检查结果区域为空");
			}

			if (nameArea == null)
			{
				throw new BizException("项目名称区域为空");
			}

			if (measuredDeviationArea == null)
			{
				throw new BizException("实测值与偏差值区域为空");
			}

			// Null optional areas are dropped so that the start-row and end-row checks cover only
			// the areas the template defines.
			List<CellArea> varAreas = new List<CellArea>() { valueArea, xuhaoArea, nameArea, standardOrPermitValueArea, designValueArea, measuredDeviationArea }.FindAll(m => m != null);

			// All present areas must share one start row and one end row, because a single flat
			// row index is mapped onto every area with the same pageRowCount.
			if (varAreas.Mapping(m => m.StartRow).Distinct().Count > 1)
			{
				throw new BizException("区域变量起始行不一致");
			}

			if (varAreas.Mapping(m => m.EndRow).Distinct().Count > 1)
			{
				throw new BizException("区域变量结束行不一致");
			}

			// Unmerging first lets SubPageWriteAreaCellText merge exactly each project's row span
			// later.
			foreach (CellArea varArea in varAreas)
			{
				CellUtils.UnMergeCells(cell, varArea);
			}

			// The value area sets the page size: pageRowCount rows per sheet and pageColCount
			// values per row.
			int pageRowCount = valueArea.EndRow - valueArea.StartRow + 1;
			int pageColCount = valueArea.EndCol - valueArea.StartCol + 1;

			List<SubPageModels.RowTextModel> xuhaoTexts = new List<SubPageModels.RowTextModel>();
			List<SubPageModels.RowTextModel> nameTexts = new List<SubPageModels.RowTextModel>();
			List<SubPageModels.RowTextModel> standardOrPermitValueTexts = new List<SubPageModels.RowTextModel>();
			List<SubPageModels.RowTextModel> designValueTexts = new List<SubPageModels.RowTextModel>();
			List<SubPageModels.RowTextModel> measuredDeviationTexts = new List<SubPageModels.RowTextModel>();
			List<SubPageModels.PositionTextModel> valueTexts = new List<SubPageModels.PositionTextModel>();
			// This is the running flat row counter across all projects and all pages. Each project
			// starts where the previous one ended, and its rows can run across a page boundary.
			int measeuredDeviationRowIndex = 0;
			foreach (SubPageModels.ProjectModel projectData in projectDatas)
			{
				int startMeasuredDeviationRowIndex = measeuredDeviationRowIndex;
				// This is the number of value rows the project needs at pageColCount values per
				// row, computed with CellingValue on the fractional quotient. It drives how many
				// label rows are added below.
				int projectValueRowCount = (projectData.ValueCells.Count * 1.0 / pageColCount).CellingValue();
				switch (projectData.Setting.ValueAreaType)
				{
					case BaoGaoDangValueAreaType.MeasuredValue:
					case BaoGaoDangValueAreaType.DeviationValue:
						{
							for (int i = 0; i < projectData.ValueCells.Count; i++)
							{
								var valueCell = projectData.ValueCells[i];
								double? value = valueCell.Value;
								double? designValue = valueCell.DesignValue ?? projectData.DesignValue;
								double? measuredValue = value.HasValue && designValue.HasValue ? designValue.Value + value.Value : (double?)null;
								int rowIndex = i / pageColCount;
								int colIndex = i % pageColCount;
								// The deviation type keeps OverProof so that SubPageWriteValue can
								// draw the fail icon. The measured type below always sets it
								// false, so measured values on the sub page are never marked.
								if (projectData.Setting.ValueAreaType == BaoGaoDangValueAreaType.DeviationValue)
								{
									valueTexts.Add(new SubPageModels.PositionTextModel()
									{
										Text = value.HasValue ? value.Value.ToString() : null,
										ColIndex = colIndex,
										RowIndex = startMeasuredDeviationRowIndex + rowIndex,
										OverProof = valueCell.OverProof
									});
								}
								else
								{
									valueTexts.Add(new SubPageModels.PositionTextModel()
									{
										Text = measuredValue.HasValue ? measuredValue.Value.ToString() : null,
										ColIndex = colIndex,
										RowIndex = startMeasuredDeviationRowIndex + rowIndex,
										OverProof = false
									});
								}
							}
							// Each value row gets its own one-row label and its own one-row
							// design-value cell, both written at the same flat row.
							for (int i = 0; i < projectValueRowCount; i++)
							{
								measuredDeviationTexts.Add(new SubPageModels.RowTextModel()
								{
									Text = projectData.Setting.ValueAreaType == BaoGaoDangValueAreaType.DeviationValue ? "偏差值" : "实测值",
									StartRowIndex = startMeasuredDeviationRowIndex + i,
									EndRowIndex = startMeasuredDeviationRowIndex + i
								});

								designValueTexts.Add(new SubPageModels.RowTextModel()
								{
									Text = projectData.DesignValue.HasValue ? projectData.DesignValue.Value.ToString() : null,
									StartRowIndex = startMeasuredDeviationRowIndex + i,
									EndRowIndex = startMeasuredDeviationRowIndex + i
								});
							}

							// One flat row per value row for these two types.
							measeuredDeviationRowIndex += projectValueRowCount;
							break;
						}
					// Two flat rows per value row. Measured values go on even offsets and
					// deviations on odd offsets: with start 4 and rowIndex 1, the measured value
					// goes to row 6 and the deviation to row 7.
					case BaoGaoDangValueAreaType.MeasuredDeviationValue:
						{
							for (int i = 0; i < projectData.ValueCells.Count; i++)
							{
								var valueCell = projectData.ValueCells[i];
								double? value = valueCell.Value;
								double? designValue = valueCell.DesignValue ?? projectData.DesignValue;
								double? measuredValue = value.HasValue && designValue.HasValue ? designValue.Value + value.Value : (double?)null;
								int rowIndex = i / pageColCount;
								int colIndex = i % pageColCount;
								valueTexts.Add(new SubPageModels.PositionTextModel()
								{
									Text = measuredValue.HasValue ? measuredValue.Value.ToString() : null,
									ColIndex = colIndex,
									RowIndex = startMeasuredDeviationRowIndex + rowIndex * 2,

								});
								valueTexts.Add(new SubPageModels.PositionTextModel()
								{
									Text = value.HasValue ? value.Value.ToString() : null,
									ColIndex = colIndex,
									RowIndex = startMeasuredDeviationRowIndex + rowIndex * 2 + 1,
									OverProof = valueCell.OverProof
								});
							}

							for (int i = 0; i < projectValueRowCount; i++)
							{
								measuredDeviationTexts.Add(new SubPageModels.RowTextModel()
								{
									Text = "实测值",
									StartRowIndex = startMeasuredDeviationRowIndex + i * 2,
									EndRowIndex = startMeasuredDeviationRowIndex + i * 2
								});

								measuredDeviationTexts.Add(new SubPageModels.RowTextModel()
								{
									Text = "偏差值",
									StartRowIndex = startMeasuredDeviationRowIndex + (i * 2 + 1),
									EndRowIndex = startMeasuredDeviationRowIndex + (i * 2 + 1)
								});

								// The design-value text spans both rows of each pair, so
								// SubPageWriteAreaCellText merges it across two rows.
								designValueTexts.Add(new SubPageModels.RowTextModel()
								{
									Text = projectData.DesignValue.HasValue ? projectData.DesignValue.Value.ToString() : null,
									StartRowIndex = startMeasuredDeviationRowIndex + i * 2,
									EndRowIndex = startMeasuredDeviationRowIndex + (i * 2 + 1)
								});
							}

							// Advances by twice the row count to match the paired layout.
							measeuredDeviationRowIndex += projectValueRowCount * 2;
							break;
						}
					// Three flat rows per value row, in the order design, measured, deviation; the
					// label column repeats that order and the design-value text spans all three.
					case BaoGaoDangValueAreaType.DesignMeasuredDeviationValue:
						{
							for (int i = 0; i < projectData.ValueCells.Count; i++)
							{
								var valueCell = projectData.ValueCells[i];
								double? value = valueCell.Value;
								double? designValue = valueCell.DesignValue ?? projectData.DesignValue;
								double? measuredValue = value.HasValue && designValue.HasValue ? designValue.Value + value.Value : (double?)null;
								int rowIndex = i / pageColCount;
								int colIndex = i % pageColCount;
								valueTexts.Add(new SubPageModels.PositionTextModel()
								{
									Text = designValue.HasValue ? designValue.Value.ToString() : null,
									ColIndex = colIndex,
									RowIndex = startMeasuredDeviationRowIndex + rowIndex * 3,

								});
								valueTexts.Add(new SubPageModels.PositionTextModel()
								{
									Text = measuredValue.HasValue ? measuredValue.Value.ToString() : null,
									ColIndex = colIndex,
									RowIndex = startMeasuredDeviationRowIndex + rowIndex * 3 + 1
								});
								valueTexts.Add(new SubPageModels.PositionTextModel()
								{
									Text = value.HasValue ? value.Value.ToString() : null,
									ColIndex = colIndex,
									RowIndex = startMeasuredDeviationRowIndex + rowIndex * 3 + 2,
									OverProof = valueCell.OverProof
								});
							}

							for (int i = 0; i < projectValueRowCount; i++)
							{
								measuredDeviationTexts.Add(new SubPageModels.RowTextModel()
								{
									Text = "设计值",
									StartRowIndex = startMeasuredDeviationRowIndex + i * 3,
									EndRowIndex = startMeasuredDeviationRowIndex + i * 3
								});

								measuredDeviationTexts.Add(new SubPageModels.RowTextModel()
								{
									Text = "实测值",
									StartRowIndex = startMeasuredDeviationRowIndex + (i * 3 + 1),
									EndRowIndex = startMeasuredDeviationRowIndex + (i * 3 + 1)
								});

								measuredDeviationTexts.Add(new SubPageModels.RowTextModel()
								{
									Text = "偏差值",
									StartRowIndex = startMeasuredDeviationRowIndex + (i * 3 + 2),
									EndRowIndex = startMeasuredDeviationRowIndex + (i * 3 + 2)
								});

								designValueTexts.Add(new SubPageModels.RowTextModel()
								{
									Text = projectData.DesignValue.HasValue ? projectData.DesignValue.Value.ToString() : null,
									StartRowIndex = startMeasuredDeviationRowIndex + i * 3,
									EndRowIndex = startMeasuredDeviationRowIndex + (i * 3 + 2)
								});
							}

							// Advances by three times the row count, matching the three-row blocks
							// above.
							measeuredDeviationRowIndex += projectValueRowCount * 3;
							break;
						}
					default:
						throw new ArgumentOutOfRangeException("ValueAreaType");
				}

				// This is the last flat row used by this project; the serial number, name and
				// permitted-value texts are merged over start..end.
				int endMeasuredDeviationRowIndex = measeuredDeviationRowIndex - 1;

				// The text is ValueDescription.IfEmptyBecome(UserRandomText). The caller builds
				// UserRandomText with ValueDescription as its prefix.
				standardOrPermitValueTexts.Add(new SubPageModels.RowTextModel()
				{
					Text = projectData.Setting.ValueDescription.IfEmptyBecome(projectData.UserRandomText),
					StartRowIndex = startMeasuredDeviationRowIndex,
					EndRowIndex = endMeasuredDeviationRowIndex
				});

				xuhaoTexts.Add(new SubPageModels.RowTextModel()
				{
					Text = projectData.Setting.No,
					StartRowIndex = startMeasuredDeviationRowIndex,
					EndRowIndex = endMeasuredDeviationRowIndex
				});

				nameTexts.Add(new SubPageModels.RowTextModel()
				{
					Text = projectData.Setting.Name + projectData.NameSuffix,
					StartRowIndex = startMeasuredDeviationRowIndex,
					EndRowIndex = endMeasuredDeviationRowIndex
				});
			}

			// After the loop the counter equals the total flat rows, and CellingValue of rows per
			// page gives the number of sheets.
			int allPageRowCount = measeuredDeviationRowIndex;
			int allSheetCount = (allPageRowCount * 1.0 / pageRowCount).CellingValue();

			cell.SetSheetLabel(0, "附表1");
			if (allSheetCount > 1)
			{
				// New sheets are inserted after sheet 0 and filled from it, including its sheet
				// variables, so each copy has the same area layout and the same StartRow/StartCol
				// offsets apply on every sheet.
				cell.InsertSheet(1, allSheetCount - 1);
				for (int i = 1; i < allSheetCount; i++)
				{
					cell.CopySheet(i, 0);
					LinkUtils.CopySheetVar(cell, 0, i);
					cell.SetSheetLabel(i, $"附表{i + 1}");
				}
			}

			// Merged label texts are written before the values; the values are written cell by
			// cell into the value area, which is not merged.
			if (xuhaoArea != null)
			{
				foreach (SubPageModels.RowTextModel xuhaoText in xuhaoTexts)
				{
					SubPageWriteAreaCellText(cell, xuhaoArea, xuhaoText, pageRowCount);
				}
			}

			if (nameArea != null)
			{
				foreach (SubPageModels.RowTextModel nameText in nameTexts)
				{
					SubPageWriteAreaCellText(cell, nameArea, nameText, pageRowCount);
				}
			}

			if (standardOrPermitValueArea != null)
			{
				foreach (SubPageModels.RowTextModel standardOrPermitValueText in standardOrPermitValueTexts)
				{
					SubPageWriteAreaCellText(cell, standardOrPermitValueArea, standardOrPermitValueText, pageRowCount);
				}
			}

			if (designValueArea != null)
			{
				foreach (SubPageModels.RowTextModel designValueText in designValueTexts)
				{
					SubPageWriteAreaCellText(cell, designValueArea, designValueText, pageRowCount);
				}
			}

			if (measuredDeviationArea != null)
			{
				foreach (SubPageModels.RowTextModel measuredDeviationText in measuredDeviationTexts)
				{
					SubPageWriteAreaCellText(cell, measuredDeviationArea, measuredDeviationText, pageRowCount);
				}
			}

			foreach (SubPageModels.PositionTextModel valueText in valueTexts)
			{
				SubPageWriteValue(cell, valueArea, valueText, pageRowCount, failNumberIconType);
			}
		}

		/// <summary>
		/// Splits the flat row index into a sheet and a row within the area. For example, with
		/// pageRowCount 10, RowIndex 23, ColIndex 2 and an area starting at row 5, column 3, the
		/// cell is sheet 2, row 8, column 5.
		/// </summary>
		private void SubPageWriteValue(AxCell cell, CellArea area, SubPageModels.PositionTextModel positionText, int pageRowCount, FailNumberIconType failNumberIconType)
		{
			int sheet = positionText.RowIndex / pageRowCount;
			int col = area.StartCol + positionText.ColIndex;
			int row = area.StartRow + (positionText.RowIndex % pageRowCount);

			CellPosition position = new CellPosition() { Sheet = sheet, Row = row, Col = col };
			CellUtils.SetCellString(cell, position, positionText.Text);
			if (positionText.OverProof)
			{
				SetFailImage(cell, position, failNumberIconType);
			}
		}

		/// <summary>
		/// Merges the area's columns over a flat row span, cutting it at page boundaries, and
		/// writes the text into the top-left cell of each piece. For example, with pageRowCount 10,
		/// a span 8..12 becomes rows 8–9 on sheet 0 and rows 0–2 on sheet 1, both offset by
		/// area.StartRow, with the text repeated on each.
		/// </summary>
		private void SubPageWriteAreaCellText(AxCell cell, CellArea area, SubPageModels.RowTextModel rowText, int pageRowCount)
		{
			// An inverted span has no rows to merge and is rejected.
			if (rowText.StartRowIndex > rowText.EndRowIndex) throw new InvalidOperationException();
			int beginPage = rowText.StartRowIndex / pageRowCount;
			int endPage = rowText.EndRowIndex / pageRowCount;

			for (int page = beginPage; page <= endPage; page++)
			{
				int startRow;
				if (page == beginPage)
				{
					startRow = (rowText.StartRowIndex % pageRowCount);
				}
				else
				{
					startRow = 0;
				}

				int endRow;
				if (page == endPage)
				{
					endRow = (rowText.EndRowIndex % pageRowCount);
				}
				else
				{
					// Middle pages and the first of several pages run to the page's last row, so
					// the merge fills the rest of that page.
					endRow = pageRowCount - 1;
				}

				CellArea mergingArea = new CellArea()
				{
					Sheet = page,
					StartRow = area.StartRow + startRow,
					EndRow = area.StartRow + endRow,
					StartCol = area.StartCol,
					EndCol = area.EndCol
				};

				CellPosition leftUp = CellUtils.MergeCells(cell, mergingArea);
				CellUtils.SetCellString(cell, leftUp, rowText.Text);
			}
		}

		/// <summary>
		/// Sums points per project number. BaoGaoDangProjects is used when it is non-empty;
		/// otherwise PingDingBiaoProjects is used. For each capacity setting of a project, the
		/// capacity with the same key is looked up; missing, null or negative capacities add
		/// nothing. For example, with A = 2.3 under Multiple 3 and B = -1 under Amount 5, the total
		/// is 7 + 0 = 7. A project without settings still gets an entry with 0 points.
		/// </summary>
		public void Handle(ComputeProjectPointCommand command)
		{
			if (!(command.CapacityValues?.Count > 0)) throw new ArgumentNullException("CapacityValues");
			if (!(command.BaoGaoDangProjects?.Count > 0) && !(command.PingDingBiaoProjects?.Count > 0)) throw new ArgumentException("BaoGaoDangProjects and PingDingBiaoProjects is empty");

			Dictionary<string, Dictionary<string, AmountSetting>> projectAmountSettings;
			if (command.BaoGaoDangProjects?.Count > 0)
			{
				projectAmountSettings = command.BaoGaoDangProjects.MappingDictionary(m => m.Number, m => m.CapacityAmountSettings);
			}
			else if (command.PingDingBiaoProjects?.Count > 0)
			{
				projectAmountSettings = command.PingDingBiaoProjects.MappingDictionary(m => m.Number, m => m.CapacityAmountSettings);
			}
			else
			{
				throw new InvalidOperationException();
			}

			Dictionary<string, int> projectPoints = new Dictionary<string, int>();
			foreach (KeyValuePair<string, Dictionary<string, AmountSetting>> projectAmountSetting in projectAmountSettings)
			{
				string projectNumber = projectAmountSetting.Key;
				Dictionary<string, AmountSetting> capacityAmountSettings = projectAmountSetting.Value;

				int point = 0;
				if (capacityAmountSettings?.Count > 0)
				{
					foreach (KeyValuePair<string, AmountSetting> capacityAmountSetting in capacityAmountSettings)
					{
						string capacityNumber = capacityAmountSetting.Key;
						AmountSetting setting = capacityAmountSetting.Value;
						double? capacityValue;
						// A capacity of exactly 0 is accepted, so under Multiple it contributes
						// MinAmount, or 0 when no MinAmount is set. Under Amount it contributes
						// the full fixed count.
						if (command.CapacityValues.TryGetValue(capacityNumber, out capacityValue) &&
							capacityValue.HasValue &&
							capacityValue.Value >= 0)
						{
							point += ComputePointByCapacity(capacityValue.Value, setting);
						}
					}
				}
				projectPoints.Add(projectNumber, point);
			}
			command.ReturnProjectPoints = projectPoints;
		}

		/// <summary>
		/// Produces one list of ValueModel per project. The list length always equals Point, and
		/// entry i pairs with DesignValues[i], which the validation ensures. Values are random only
		/// when the project has a RandomSetting and Config.FillRandom is set; otherwise each entry
		/// has a null Value and OverProof false.
		/// </summary>
		public void Handle(BuildProjectValueCommand command)
		{
			if (!(command.ProjectInfos?.Count > 0)) throw new ArgumentNullException("ProjectInfos");
			// Every project needs a positive Point. The next check also requires DesignValues to
			// have exactly Point entries, because values are indexed by point.
			if (command.ProjectInfos.XAny(m => m.Value.Point <= 0)) throw new ArgumentNullException("Point");
			if (command.Config == null) throw new ArgumentNullException("Config");
			if (command.ProjectInfos.XAny(m => m.Value.Point != m.Value.DesignValues?.Count))
			{
				throw new BizException("应测点数与设计值数组数量不一致");
			}

			Dictionary<string, List<BuildProjectValueCommand.ValueModel>> returnProjectValues = new Dictionary<string, List<BuildProjectValueCommand.ValueModel>>();
			foreach (KeyValuePair<string, BuildProjectValueCommand.ProjectInfoModel> projectInfo in command.ProjectInfos)
			{
				string projectNumber = projectInfo.Key;
				BuildProjectValueCommand.ProjectInfoModel projectInfoModel = projectInfo.Value;

				int point = projectInfoModel.Point;
				RandomSetting randomSetting = projectInfoModel.RandomSetting;

				List<BuildProjectValueCommand.ValueModel> valueModels = new List<BuildProjectValueCommand.ValueModel>();

				for (int i = 0; i < valueModels.Count; i++)
				{
					valueModels[i].DesignValue = projectInfoModel.DesignValues[i];
				}

				if (randomSetting != null && command.Config.FillRandom)
				{
					int randomPercent;
					// When the MinValue..MaxValue bounds lie inside the StartValue..EndValue
					// bounds, every point is made to pass.
					if (randomSetting.MaxValue <= randomSetting.EndValue && randomSetting.MinValue >= randomSetting.StartValue)
					{
						randomPercent = 100;
					}
					else
					{
						double lastInstrumentOut;
						//最后一个表数
						lastInstrumentOut = ((point - 1) * 1.0 / point) * 100;

						//如果最后一个表数在首合格与不合格临界以下，则全合格
						if (lastInstrumentOut < command.Config.RandomPassPercentStart)
						{
							randomPercent = 100;
						}
						else
						{
							//随机合格百分比
							randomPercent = RandomUtils.CreateRandom().Next(command.Config.RandomPassPercentStart, command.Config.RandomPassPercentEnd + 1);
						}
					}

					//随机合格数量
					int passCount = (1.0 * point * randomPercent / 100).CellingValue();

					//随机不合格数量
					int unPassCount = point - passCount;

					List<bool> randomList = new List<bool>();
					for (int i = 0; i < passCount; i++)
					{
						randomList.Add(true);
					}

					for (int i = 0; i < unPassCount; i++)
					{
						randomList.Add(false);
					}

					// The list is replaced by the result of CollectionUtils.Intermingle, and that
					// order decides which design value, by index, each pass or fail flag goes
					// with.
					randomList = CollectionUtils.Intermingle(randomList);

					int decimalDigits;
					// Only the exact 0..2 range uses the separate decimal-digit setting.
					if (randomSetting.StartValue == 0 && randomSetting.EndValue == 2)
					{
						decimalDigits = command.Config.Less2RandomDecimalDigits;
					}
					else
					{
						decimalDigits = command.Config.RandomDecimalDigits;
					}

					for (int i = 0; i < randomList.Count; i++)
					{
						bool overProof = !randomList[i];
						double designValue = projectInfoModel.DesignValues[i];

						double minValue;
						double maxValue;
						double minPermitValue;
						double maxPermitValue;
						// Percentage settings scale every bound by the point's own design value.
						// For example, a design value of 50 with StartValue 2 gives a lower bound
						// of 1.0; otherwise the bounds are used as given.
						if (randomSetting.IsPercenty)
						{
							minValue = designValue * randomSetting.StartValue / 100;
							maxValue = designValue * randomSetting.EndValue / 100;
							minPermitValue = designValue * randomSetting.MinValue / 100;
							maxPermitValue = designValue * randomSetting.MaxValue / 100;
						}
						else
						{
							minValue = randomSetting.StartValue;
							maxValue = randomSetting.EndValue;
							minPermitValue = randomSetting.MinValue;
							maxPermitValue = randomSetting.MaxValue;
						}

						double value;
						if (overProof)
						{
							// The first argument is true for passing points and false for points
							// marked OverProof; the same four bounds are passed in both cases.
							value = CommonUtils.CreateRandomNumber(false, decimalDigits, minValue, maxValue, minPermitValue, maxPermitValue);
						}
						else
						{
							value = CommonUtils.CreateRandomNumber(true, decimalDigits, minValue, maxValue, minPermitValue, maxPermitValue);
						}

						valueModels.Add(new BuildProjectValueCommand.ValueModel()
						{
							Value = value,
							DesignValue = designValue,
							OverProof = overProof
						});
					}
				}
				else
				{
					for (int i = 0; i < point; i++)
					{
						valueModels.Add(new BuildProjectValueCommand.ValueModel()
						{
							Value = null,
							OverProof = false,
							DesignValue = projectInfoModel.DesignValues[i]
						});
					}
				}

				returnProjectValues.Add(projectNumber, valueModels);
			}
			command.ReturnProjectValues = returnProjectValues;

		}

		/// <summary>
		/// Settings are read from the cell itself, and project data is matched to them by Number.
		/// Projects without data get an empty placeholder, so every configured project is written,
		/// while data whose number matches no setting is ignored. Each project either fills its
		/// main-page RandomArea, falls back to the sub page, or receives "/" when it has no values.
		/// Extra sheets are then trimmed, the sub page is built and merged, and the sheet-count
		/// cells are filled.
		/// </summary>
		public void Handle(HandleBaoGaoDangCommand command)
		{
			if (!(command.ProjectDatas?.Count > 0)) throw new ArgumentNullException("ProjectDatas");
			if (command.SubPageCellTemplate == null) throw new ArgumentNullException("SubPageCellTemplate");
			if (command.Cell == null) throw new ArgumentNullException("Cell");

			var cell = command.Cell;
			BaoGaoDangModel baoGaoDangSetting = GongLuUtils.GetBaoGaoDang(command.Cell, true);
			if (!(baoGaoDangSetting?.Projects?.Count > 0)) throw new BizException("报告单项设置为空");
			// Numbers must be unique, because every later lookup takes the first match by Number.
			if (baoGaoDangSetting.Projects.XGroup(m => m.Number).XAny(m => m.List.Count > 1)) throw new BizException("报告单存在编号相同的项");

			List<HandleBaoGaoDangCommand.ProjectDataModel> projectDatas = new List<HandleBaoGaoDangCommand.ProjectDataModel>();
			foreach (BaoGaoDangProject projectSetting in baoGaoDangSetting.Projects)
			{
				var data = command.ProjectDatas.XFind(m => m.Number == projectSetting.Number);
				if (data == null) data = new HandleBaoGaoDangCommand.ProjectDataModel() { Number = projectSetting.Number, DesignValue = null, ValueCells = null };
				projectDatas.Add(data);
			}

			List<SubPageModels.ProjectModel> subPageDatas = new List<SubPageModels.ProjectModel>();
			foreach (HandleBaoGaoDangCommand.ProjectDataModel projectData in projectDatas)
			{
				var projectSetting = baoGaoDangSetting.Projects.XFind(m => m.Number == projectData.Number);
				// User data is optional per project, and the null-conditional reads below write
				// null when it is missing.
				var projectUserData = command.UserData.ProjectDatas.XFind(m => m.Number == projectData.Number);

				if (projectSetting.DesignValuePosition != null)
				{
					CellUtils.SetCellString(cell, projectSetting.DesignValuePosition, projectData.DesignValue.HasValue ? projectData.DesignValue.Value.ToString() : null);
				}

				if (projectSetting.RandomTextPosition != null)
				{
					CellUtils.SetCellString(cell, projectSetting.RandomTextPosition, projectUserData?.UserRandomText);
				}

				if (projectSetting.NameSuffixPosition != null)
				{
					CellUtils.SetCellString(cell, projectSetting.NameSuffixPosition, projectUserData?.NameSuffix);
				}

				if (projectData.ValueCells?.Count > 0)
				{
					bool isFillSuccess = false;
					if (projectSetting.RandomArea != null)
					{
						// A null grid, from a ragged area or no positions, leaves isFillSuccess
						// false and sends the project to the sub page.
						CellPosition[,] valuePositions = GetMainPageValueAreaPositions(cell, projectSetting.RandomArea);
						// A 1×1 grid is treated as a single merged cell. It is unmerged, any
						// multi-cell merges from the template cell's identical RandomArea are
						// reapplied, and the grid is rebuilt from the unmerged area.
						if (valuePositions != null && valuePositions.GetLength(0) == 1 && valuePositions.GetLength(1) == 1)
						{
							//如果主页面的点是单点则找到占用页码一样的区域
							CellArea unMergeArea = CellUtils.UnMergeCells(cell, valuePositions[0, 0]);
							var mbCell = command.GetMbCellFunc?.Invoke();
							if (mbCell != null)
							{
								var mbArea = GongLuUtils.GetBaoGaoDang(mbCell, true)?.Projects?.Find(m => m.Number == projectSetting.Number)?.RandomArea;
								// The template area is used only when its sheet, rows and columns
								// all match this project's RandomArea exactly.
								if (mbArea != null && mbArea.Sheet == projectSetting.RandomArea.Sheet && mbArea.StartRow == projectSetting.RandomArea.StartRow && mbArea.EndRow == projectSetting.RandomArea.EndRow && mbArea.StartCol == projectSetting.RandomArea.StartCol && mbArea.EndCol == projectSetting.RandomArea.EndCol)
								{
									List<CellPosition> mbPositions = CellUtils.GetCellPositions(mbCell, mbArea);
									foreach (CellPosition position in mbPositions)
									{
										CellArea area = CellUtils.GetAreaOnPostion(mbCell, position);
										// Only positions that cover more than one cell in the
										// template are merged again; single cells stay as
										// unmerged.
										if (area.EndRow > area.StartRow || area.EndCol > area.StartCol)
										{
											CellUtils.MergeCells(cell, area);
										}
									}
								}
							}

							valuePositions = GetMainPageValueAreaPositions(cell, unMergeArea);
						}

						if (valuePositions?.Length > 0)
						{
							// Every grid cell is cleared first, so cells beyond ValueCells.Count
							// end up empty rather than keeping old text or icons.
							foreach (CellPosition position in valuePositions)
							{
								CellUtils.DeleteImage(cell, position);
								CellUtils.SetCellString(cell, position, string.Empty);
							}

							int positionCount = valuePositions.Length;
							int rows = valuePositions.GetLength(0);
							int cols = valuePositions.GetLength(1);

							switch (projectSetting.ValueAreaType)
							{
								case BaoGaoDangValueAreaType.MeasuredValue:
								case BaoGaoDangValueAreaType.DeviationValue:
									{
										// One cell per value: the fill succeeds only if the grid
										// has at least as many positions as values; otherwise the
										// project goes to the sub page.
										if (positionCount >= projectData.ValueCells.Count)
										{
											if (projectSetting.ValueAreaType == BaoGaoDangValueAreaType.DeviationValue)
											{
												MainPageWriteDeviationValues(command.Cell, valuePositions, projectData, command.FailNumberIconType);
											}
											else if (projectSetting.ValueAreaType == BaoGaoDangValueAreaType.MeasuredValue)
											{
												MainPageWriteMeasuredValues(command.Cell, valuePositions, projectData);
											}
											else throw new InvalidOperationException();
											isFillSuccess = true;
										}
										break;
									}
								case BaoGaoDangValueAreaType.DesignMeasuredDeviationValue:
									{
										// The row count must be a multiple of 3 and hold one value
										// per three cells. For example, a grid of 6 rows by 4
										// columns has 24 positions and fits up to 8 values.
										if (rows >= 3 && rows % 3 == 0)
										{
											if (positionCount / 3 >= projectData.ValueCells.Count)
											{
												MainPageWriteDesignMeasuredDeviationValues(command.Cell, valuePositions, projectData, command.FailNumberIconType);
												isFillSuccess = true;
											}
										}
										break;
									}
								case BaoGaoDangValueAreaType.MeasuredDeviationValue:
									{
										// The row count must be even and hold one value per two
										// cells. For example, 4 rows by 5 columns fits up to 10
										// values.
										if (rows >= 2 && rows % 2 == 0)
										{
											if (positionCount / 2 >= projectData.ValueCells.Count)
											{
												MainPageWriteMeasuredDeviationValues(command.Cell, valuePositions, projectData, command.FailNumberIconType);
												isFillSuccess = true;
											}
										}
										break;
									}
								default:
									throw new ArgumentOutOfRangeException("ValueAreaType");
							}
						}

					}

					if (!isFillSuccess)
					{
						//填充点值失败，放到附表里
						//如果实测值找不到，或可填实测值区域的表页数错误
						//或可填实测值区域的表方向错误，则不填写，放到附表
						double? designValueArea;
						// For the three-row type, the sub page's design-value column is left blank
						// when any cell's own DesignValue differs from the project's, including a
						// null compared with a value. The per-cell design values still appear in
						// the value rows.
						if (projectSetting.ValueAreaType == BaoGaoDangValueAreaType.DesignMeasuredDeviationValue)
						{
							if (projectData.ValueCells.XAny(m => m.DesignValue != projectData.DesignValue))
							{
								designValueArea = null;
							}
							else
							{
								designValueArea = projectData.DesignValue;
							}
						}
						else
						{
							designValueArea = projectData.DesignValue;
						}
						subPageDatas.Add(new SubPageModels.ProjectModel()
						{
							DesignValue = designValueArea,
							ValueCells = projectData.ValueCells.Mapping(m => new SubPageModels.ValueCellModel() { Value = m.Value, OverProof = m.OverProof, DesignValue = m.DesignValue }),
							Setting = projectSetting,
							NameSuffix = projectUserData?.NameSuffix,
							UserRandomText = projectSetting.ValueDescription + projectUserData?.UserRandomText
						});

						// The main-page area is merged into one cell that points the reader to the
						// sub page.
						if (projectSetting.RandomArea != null)
						{
							CellPosition leftUp = CellUtils.MergeCells(cell, projectSetting.RandomArea);
							CellUtils.SetCellString(cell, leftUp, BaoGaoDangMainPageSeeDetails);
							CellUtils.DeleteImage(cell, leftUp);
						}
					}
				}
				else
				{
					//如果没有点值
					//则填/
					if (projectSetting.RandomArea != null)
					{
						// A project with no values gets its RandomArea merged and filled with "/".
						CellPosition leftUp = CellUtils.MergeCells(cell, projectSetting.RandomArea);
						CellUtils.DeleteImage(cell, leftUp);
						CellUtils.SetCellString(cell, leftUp, "/");
					}
				}
			}

			// This is the highest sheet index that holds any project Position. Every sheet after
			// it is removed, so the sub page sheets added later are appended directly after the
			// main page.
			int subPageInsertBeginSheet = CollectionUtils.Max(baoGaoDangSetting.Projects.Mapping(m => m.Position.Sheet).Distinct());

			//拿掉附表多余的页
			int cellSheetCount = cell.GetTotalSheets();
			if (cellSheetCount > subPageInsertBeginSheet + 1)
			{
				int deleteSheetCount = cellSheetCount - (subPageInsertBeginSheet + 1);
				cell.DeleteSheet(subPageInsertBeginSheet + 1, deleteSheetCount);
			}

			//填充附表
			if (subPageDatas.Count > 0)
			{
				// A fresh cell is built from the template, and the optional action can fill it
				// before the layout is written.
				AxCell subPageCell = CellUtils.GetCell(command.SubPageCellTemplate);
				command.SubPageFillInfoAction?.Invoke(subPageCell);

				HandleSubPage(subPageCell, subPageDatas, command.FailNumberIconType);

				//合并附表
				int addSheetBeginIndex = CellUtils.GetSheetCount(cell);
				CellUtils.MergeSheet(cell, subPageCell);

				//处理附表的链接
				int subCellSheetCount = CellUtils.GetSheetCount(subPageCell);
				// Links are read from the sub page cell again on each pass, and those on sheet
				// shtIndex are written into the main cell with the shifted sheet. For example,
				// with 2 main sheets, a link on sub sheet 0 moves to sheet 2.
				for (int shtIndex = subCellSheetCount - 1; shtIndex >= 0; shtIndex--)
				{
					var linkModels = LinkUtils.GetCellLinkModels(subPageCell);
					foreach (LinkModel linkModel in linkModels)
					{
						if (linkModel.Sheet == shtIndex)
						{
							var newLinkModel = LinkUtils.ChangeLinkModelSheet(linkModel, linkModel.Sheet + addSheetBeginIndex);
							LinkUtils.SetLinkModel(cell, newLinkModel.Position, newLinkModel);
						}
					}
				}

				CellUtils.Release(subPageCell);
			}

			//填充表格名称、总表数、起始表数
			int sheetCount = CellUtils.GetSheetCount(cell);
			string tableName = command.GetTableNameFunc?.Invoke();
			List<LinkModel> linkModels1 = LinkUtils.GetCellLinkModels(cell);
			foreach (LinkModel linkModel in linkModels1)
			{
				if (!string.IsNullOrEmpty(linkModel.Note))
				{
					// These two notes receive the total sheet count of the finished workbook.
					if (linkModel.Note == "e50302" || linkModel.Note == "e50102")
					{
						CellUtils.SetCellString(cell, linkModel.Position, sheetCount.ToString());
					}

					// These two notes receive the 1-based index of the sheet holding that link
					// cell.
					if (linkModel.Note == "e50301" || linkModel.Note == "e50101")
					{
						int pageNumber = linkModel.Position.Sheet + 1;
						CellUtils.SetCellString(cell, linkModel.Position, pageNumber.ToString());
					}

					if (!string.IsNullOrEmpty(tableName))
					{
						// This note is filled only when GetTableNameFunc returns a non-empty name,
						// with the literal suffix added to the name.
						if (linkModel.Note == "e50303")
						{
							CellUtils.SetCellString(cell, linkModel.Position, $"{tableName}（附表）");
						}
					}
				}
			}
		}

		/// <summary>
		/// Carries the data for HandleSubPage: per-project inputs, plus the text pieces placed at
		/// flat row indices that run across all sub page sheets.
		/// </summary>
		private class SubPageModels
		{
			public class ValueCellModel
			{
				public double? Value { get; set; }
				/// <summary>
				/// A per-cell design value; when it is null, the project's DesignValue is used for
				/// that cell.
				/// </summary>
				public double? DesignValue { get; set; }
				public bool OverProof { get; set; }
			}

			public class ProjectModel
			{
				/// <summary>
				/// 取自报告单的项次设置
				/// </summary>
				public BaoGaoDangProject Setting { get; set; }

				/// <summary>
				/// NameSuffix is added to Setting.Name in the sub page name column.
				/// </summary>
				public string NameSuffix { get; set; }
				public string UserRandomText { get; set; }
				/// <summary>
				/// This is null when the three-row type has differing per-cell design values, which
				/// leaves the design-value column blank.
				/// </summary>
				public double? DesignValue { get; set; }
				public List<ValueCellModel> ValueCells { get; set; }
			}

			/// <summary>
			/// Text merged over the flat rows StartRowIndex..EndRowIndex, both inclusive, in one
			/// area's full column range.
			/// </summary>
			public class RowTextModel
			{
				public string Text { get; set; }

				public int StartRowIndex { get; set; }
				public int EndRowIndex { get; set; }
			}

			/// <summary>
			/// A single value cell: RowIndex is a flat row across pages, and ColIndex is an offset
			/// from the value area's start column.
			/// </summary>
			public class PositionTextModel
			{
				public string Text { get; set; }
				public int RowIndex { get; set; }
				public int ColIndex { get; set; }
				/// <summary>
				/// When true, SubPageWriteValue draws the fail icon on this cell.
				/// </summary>
				public bool OverProof { get; set; }
			}
		}

		#region 评定表

		/// <summary>
		/// Describes one output sheet. TemplateSheet is the sheet whose layout it copies, and Sheet
		/// is the target index assigned during interleaving. PageIndex is its 0-based position
		/// among all sub pages, and ProjectValues holds, per project number, the slice of values
		/// shown on that page.
		/// </summary>
		private class PingDingSubPageModel
		{
			public class ValueModel
			{
				public double? Value { get; set; }
				public bool OverProof { get; set; }

				public double DesignValue { get; set; }

				/// <summary>
				/// When true, the value is shown as a percentage of DesignValue rather than as is.
				/// </summary>
				public bool IsPercentyRandom { get; set; }
			}

			public int TemplateSheet { get; set; }

			public int? Sheet { get; set; }
			public int? PageIndex { get; set; }

			public Dictionary<string, List<ValueModel>> ProjectValues { get; set; }
		}

		/// <summary>
		/// First writes each project's main-page summary: the record text, average, pass rate and
		/// pass description. The handler returns there when no project has a RandomArea. Otherwise
		/// each project's values are cut into page-sized slices per template sheet. Pages are
		/// interleaved across template sheets, sheets are copied as needed, values are written at
		/// the template positions moved to each target sheet, and the note cells get the page count
		/// and page numbers.
		/// </summary>
		public void Handle(HandlePingDingBiaoCommand command)
		{
			if (!(command.ProjectValues?.Count > 0)) throw new ArgumentNullException("ProjectValues");
			if (command.Cell == null) throw new ArgumentNullException("Cell");

			var cell = command.Cell;
			PingDingBiaoModel pingDingBiaoSetting = GongLuUtils.GetPingDingBiao(command.Cell, true);
			if (!(pingDingBiaoSetting?.Projects?.Count > 0)) throw new BizException("评定表项设置为空");
			// Numbers must be unique, because settings, data and positions are all matched by
			// Number.
			if (pingDingBiaoSetting.Projects.XGroup(m => m.Number).XAny(m => m.List.Count > 1)) throw new BizException("评定表存在编号相同的项");

			List<HandlePingDingBiaoCommand.ProjectValuesModel> projectDatas = new List<HandlePingDingBiaoCommand.ProjectValuesModel>();
			foreach (PingDingBiaoProject projectSetting in pingDingBiaoSetting.Projects)
			{
				var data = command.ProjectValues.Find(m => m.Number == projectSetting.Number);
				if (data != null)
				{
					projectDatas.Add(data);
				}
				else
				{
					projectDatas.Add(new HandlePingDingBiaoCommand.ProjectValuesModel() { Number = projectSetting.Number });
				}
			}

			foreach (HandlePingDingBiaoCommand.ProjectValuesModel projectValue in projectDatas)
			{
				PingDingBiaoProject projectSetting = pingDingBiaoSetting.Projects.XFind(m => m.Number == projectValue.Number);
				// No values: the record shows "/" and the other summary cells are cleared.
				if (!(projectValue.ValueCells?.Count > 0))
				{
					//没有点值

					if (projectSetting.RecordPosition != null)
					{
						CellUtils.SetCellString(cell, projectSetting.RecordPosition, "/");
					}
					if (projectSetting.AverageValuePosition != null)
					{
						CellUtils.SetCellString(cell, projectSetting.AverageValuePosition, string.Empty);
					}
					if (projectSetting.PassRatePosition != null)
					{
						CellUtils.SetCellString(cell, projectSetting.PassRatePosition, string.Empty);
					}
					if (projectSetting.PassDescriptionPosition != null)
					{
						CellUtils.SetCellString(cell, projectSetting.PassDescriptionPosition, string.Empty);
					}
					if (projectSetting.NameSuffixPosition != null)
					{
						CellUtils.SetCellString(cell, projectSetting.NameSuffixPosition, string.Empty);
					}
					if (projectSetting.RandomTextPosition != null)
					{
						CellUtils.SetCellString(cell, projectSetting.RandomTextPosition, string.Empty);
					}
				}
				else
				{
					//有点值
					if (projectValue.ValueCells.XAny(m => !m.Value.HasValue))
					{
						int count = projectValue.ValueCells.Count;
						if (projectSetting.RecordPosition != null)
						{
							CellUtils.SetCellString(cell, projectSetting.RecordPosition, string.Format(PingDingBiaoMainPageSeeDetailsTemplate, count, " "));
						}
						if (projectSetting.AverageValuePosition != null)
						{
							CellUtils.SetCellString(cell, projectSetting.AverageValuePosition, string.Empty);
						}
						if (projectSetting.PassRatePosition != null)
						{
							CellUtils.SetCellString(cell, projectSetting.PassRatePosition, string.Empty);
						}
						if (projectSetting.PassDescriptionPosition != null)
						{
							CellUtils.SetCellString(cell, projectSetting.PassDescriptionPosition, PassText);
						}
					}
					else
					{
						int count = projectValue.ValueCells.Count;
						// Points not marked OverProof count as passing.
						int passCount = projectValue.ValueCells.XFindAll(m => !m.OverProof).Count;

						// Percentage projects average value × 100 / design. For example, values
						// 1.2 and 0.8 with design 40 give 3 and 2, which averages to 2.50.
						double average = projectValue.ValueCells.XAverage(m => projectValue.IsPercentyRandom ? m.Value.Value * 100 / m.DesignValue : m.Value.Value);
						string averageText;
						if (projectValue.IsPercentyRandom)
						{
							averageText = average.ToString("0.00");
						}
						else
						{
							averageText = average.ToString("0.00");
						}
						// For example, 9 passing points out of 12 give 75.00.
						double passRate = passCount * 1.0 / count * 100;

						if (projectSetting.RecordPosition != null)
						{
							CellUtils.SetCellString(cell, projectSetting.RecordPosition, string.Format(PingDingBiaoMainPageSeeDetailsTemplate, count, passCount));
						}
						if (projectSetting.AverageValuePosition != null)
						{
							CellUtils.SetCellString(cell, projectSetting.AverageValuePosition, averageText);
						}
						if (projectSetting.PassRatePosition != null)
						{
							CellUtils.SetCellString(cell, projectSetting.PassRatePosition, passRate.ToString("0.00"));
						}
						if (projectSetting.PassDescriptionPosition != null)
						{
							CellUtils.SetCellString(cell, projectSetting.PassDescriptionPosition, PassText);
						}
					}

					if (projectSetting.NameSuffixPosition != null)
					{
						CellUtils.SetCellString(cell, projectSetting.NameSuffixPosition, projectValue.NameSuffix);
					}
					if (projectSetting.RandomTextPosition != null)
					{
						CellUtils.SetCellString(cell, projectSetting.RandomTextPosition, projectValue.RandomText);
					}
				}
			}

			// Each project number maps to its RandomArea positions, or to null when it has no
			// RandomArea. Every number in projectDatas comes from the settings, so the later
			// lookups always find a key.
			Dictionary<string, List<CellPosition>> positionsDictionary = new Dictionary<string, List<CellPosition>>();
			foreach (PingDingBiaoProject project in pingDingBiaoSetting.Projects)
			{
				if (project.RandomArea != null)
				{
					List<CellPosition> positions = CellUtils.GetCellPositions(cell, project.RandomArea);
					positionsDictionary.Add(project.Number, positions);
				}
				else
				{
					positionsDictionary.Add(project.Number, null);
				}
			}

			//找一个最低的页码位置，作为第一页，填充附表

			List<int> sheets = pingDingBiaoSetting.Projects.XFindAll(m => m.RandomArea != null).Mapping(m => m.RandomArea.Sheet).Distinct().OrderByAsc(m => m);

			// Without any RandomArea only the main-page summaries are written.
			if (!(sheets?.Count > 0)) return;

			int maxSheet = sheets.XMax(m => m);
			int minSheet = sheets.XMin(m => m);

			// The template sheets must be consecutive: 2, 3, 4 pass, while 2 and 4 throw.
			if (maxSheet - minSheet + 1 != sheets.Count) throw new BizException("附表页面不连续");

			int cellSheetCount = CellUtils.GetSheetCount(cell);
			// Sheets after the last template sheet are removed, so the new pages are added to a
			// known sheet count.
			if (cellSheetCount - 1 > maxSheet)
			{
				cell.DeleteSheet(maxSheet + 1, cellSheetCount - 1 - maxSheet);
			}

			//填充主页面
			foreach (PingDingBiaoProject project in pingDingBiaoSetting.Projects)
			{
				if (project.RandomArea != null)
				{
					List<CellPosition> positions = CellUtils.GetCellPositions(cell, project.RandomArea);
					foreach (CellPosition position in positions)
					{
						CellUtils.SetCellString(cell, position, string.Empty);
						CellUtils.DeleteImage(cell, position);
					}
				}

				string nameSuffix = projectDatas.Find(m => m.Number == project.Number)?.NameSuffix;
				string randomText = projectDatas.Find(m => m.Number == project.Number)?.RandomText;
				if (project.SubPageNameSuffixPosition != null)
				{
					CellUtils.SetCellString(cell, project.SubPageNameSuffixPosition, nameSuffix);
				}
				if (project.SubPageRandomTextPosition != null)
				{
					CellUtils.SetCellString(cell, project.SubPageRandomTextPosition, randomText);
				}
			}

			// Each template sheet starts with one page model, which is the sheet itself.
			Dictionary<int, List<PingDingSubPageModel>> pageNumForPageModel = new Dictionary<int, List<PingDingSubPageModel>>();
			foreach (int sheet in sheets)
			{
				pageNumForPageModel.Add(sheet, new List<PingDingSubPageModel>() { new PingDingSubPageModel()
				{
					TemplateSheet = sheet, ProjectValues = new Dictionary<string, List<PingDingSubPageModel.ValueModel>>()
				} });
			}

			foreach (HandlePingDingBiaoCommand.ProjectValuesModel projectValue in projectDatas)
			{
				List<CellPosition> projectPositions = positionsDictionary[projectValue.Number];
				if (projectValue.ValueCells?.Count > 0 && projectPositions?.Count > 0)
				{
					int positionSheet = projectPositions[0].Sheet;
					int count = projectPositions.Count;
					// This is the number of pages needed at one page per full set of positions.
					// More models are appended to the template sheet's list when needed, and
					// projects sharing a sheet share its pages by index.
					int needSheetCount = (projectValue.ValueCells.Count * 1.0 / count).CellingValue();

					List<PingDingSubPageModel> models = pageNumForPageModel[positionSheet];
					if (models.Count < needSheetCount)
					{
						int addCount = needSheetCount - models.Count;
						for (int i = 0; i < addCount; i++)
						{
							models.Add(new PingDingSubPageModel() { TemplateSheet = positionSheet, Sheet = null, ProjectValues = new Dictionary<string, List<PingDingSubPageModel.ValueModel>>() });
						}
					}

					for (int index = 0; index < needSheetCount; index++)
					{
						int num;
						// Every page but the last takes a full set of positions, and the last
						// takes the remainder. For example, 23 values with 10 positions give 10,
						// 10 and 3.
						if (index < needSheetCount - 1)
						{
							num = count;
						}
						else
						{
							//最后一页
							if (projectValue.ValueCells.Count % count == 0)
							{
								num = count;
							}
							else
							{
								num = projectValue.ValueCells.Count % count;
							}
						}

						var values = projectValue.ValueCells.GetRange(index * count, num);
						// Keyed by project number, which is unique per setting, so one page never
						// receives two slices of the same project.
						models[index].ProjectValues.Add(projectValue.Number, values.Mapping(m => new PingDingSubPageModel.ValueModel()
						{
							DesignValue = m.DesignValue,
							IsPercentyRandom = projectValue.IsPercentyRandom,
							Value = m.Value,
							OverProof = m.OverProof
						}));
					}
				}
			}

			List<PingDingSubPageModel> subPageModels = new List<PingDingSubPageModel>();
			int minPageNum = sheets.XMin(m => m);
			//左到右，上到下的混合顺序
			int maxPageCount = pageNumForPageModel.Mapping(m => m.Value.Count).XMax(m => m);
			// Page index 0 of every template sheet is placed first, then index 1, and so on, in
			// the dictionary's enumeration order. For example, with sheets 2 and 3 enumerated in
			// that order and needing 2 and 1 pages, the targets become sheet 2, sheet 3, then
			// sheet 2's second page at sheet 4.
			for (int num = 0, index = 0; index < maxPageCount; index++)
			{
				foreach (var pageValue in pageNumForPageModel)
				{
					List<PingDingSubPageModel> subPages = pageValue.Value;
					if (subPages.Count > index)
					{
						PingDingSubPageModel p = subPages[index];
						p.Sheet = minPageNum + num;
						p.PageIndex = num;
						subPageModels.Add(p);
						num++;
					}
				}
			}

			//连续不为0的表数按顺序复制模板
			foreach (PingDingSubPageModel subPageModel in subPageModels)
			{
				// The first page of each template sheet can keep its original sheet. Any other
				// page gets a copy of its template, including sheet variables, at its target
				// index.
				if (subPageModel.TemplateSheet != subPageModel.Sheet)
				{
					if (CellUtils.GetSheetCount(cell) - 1 < subPageModel.Sheet)
					{
						// Enough sheets are inserted at the end for the target index to exist: the
						// count added is the target minus the current last index.
						cell.InsertSheet(CellUtils.GetSheetCount(cell) - 1 + 1, subPageModel.Sheet.Value - (CellUtils.GetSheetCount(cell) - 1));
					}
					cell.CopySheet(subPageModel.Sheet.Value, subPageModel.TemplateSheet);
					LinkUtils.CopySheetVar(cell, subPageModel.TemplateSheet, subPageModel.Sheet.Value);
				}
				// Every sub page is labelled by its 1-based PageIndex, including pages that stay
				// on their template sheet.
				cell.SetSheetLabel(subPageModel.Sheet.Value, string.Format("附表{0}", subPageModel.PageIndex + 1));
			}

			foreach (PingDingSubPageModel subPageModel in subPageModels)
			{
				foreach (var projectValue in subPageModel.ProjectValues)
				{
					string number = projectValue.Key;
					var values = projectValue.Value;
					List<CellPosition> positions = positionsDictionary[number];

					// Only as many cells are written as both the page's slice and the template
					// positions allow.
					for (int i = 0; i < Math.Min(positions.Count, values.Count); i++)
					{
						var value = values[i];
						var position = positions[i];

						// The shared template position objects are moved to this page's sheet
						// before writing; their rows and columns stay those of the template.
						position.Sheet = subPageModel.Sheet.Value;
						string valueText;
						if (value.Value.HasValue)
						{
							if (value.IsPercentyRandom)
							{
								//这里是百分比
								valueText = (value.Value.Value * 100 / value.DesignValue).ToString();
							}
							else
							{
								valueText = value.Value.Value.ToString();
							}
						}
						else
						{
							valueText = string.Empty;
						}
						CellUtils.SetCellString(cell, position, valueText);
						if (value.OverProof)
						{
							SetFailImage(cell, position, command.FailNumberIconType);
						}
					}
				}
			}

			//填充总表数、起始表数

			if (!string.IsNullOrEmpty(pingDingBiaoSetting.Table2FormTotalSheetNoteValue) || !string.IsNullOrEmpty(pingDingBiaoSetting.Table2FormStartSheetNoteValue))
			{
				List<LinkModel> linkModels1 = LinkUtils.GetCellLinkModels(cell);
				int subCellSheetCount = subPageModels.Count;
				foreach (LinkModel linkModel in linkModels1)
				{
					if (!string.IsNullOrEmpty(linkModel.Note))
					{
						if (linkModel.Note == pingDingBiaoSetting.Table2FormTotalSheetNoteValue)
						{
							CellUtils.SetCellString(cell, linkModel.Position, subCellSheetCount.ToString());
						}

						if (linkModel.Note == pingDingBiaoSetting.Table2FormStartSheetNoteValue)
						{
							int pageNumber = linkModel.Position.Sheet + 1;
							CellUtils.SetCellString(cell, linkModel.Position, pageNumber.ToString());
						}
					}
				}
			}
		}

		#endregion

	}
}
