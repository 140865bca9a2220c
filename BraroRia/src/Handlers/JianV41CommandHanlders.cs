/*
 * Recomputes the dependent cells of a sheet laid out by a Jian object whenever one of its watched
 * cells changes, and fills each project's random-value areas to match. A capacity edit goes
 * through ChangeCapacity, which picks a BuildRange and calls BuildProjectData. BuildProjectData
 * parses the capacity into amounts per label, derives total and check amounts from each project's
 * settings, and gets pass counts from a percent callback. It then writes the texts and saves
 * per-part check amounts on the sheet. Edits to other cells go to the smaller Change methods.
 * Every pass-rate text uses the two static format fields, which the two precision commands set, so
 * they should run before any rates are produced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using AxCELL50LibU;
using NY.Cell;
using NY.Cell.Models;
using NY.Common;
using NY.Common.Bus;
using NY.Common.Delegates;
using NY.Common.Extensions;
using NY.Common.Logging;
using NY.Common.Models;
using NY.Common.Utils;
using BraroRia.Commands.Jians;
using BraroRia.Formulas;
using BraroRia.Jians.JianDatas;
using BraroRia.Jians.JianUnity;
using BraroRia.Utils;

namespace BraroRia.Handlers
{
	/// <summary>
	/// One class handles three command types. The cell-change command does all the sheet work. The
	/// two precision commands only reset the shared static format fields, so every instance formats
	/// rates with whatever pair was set last.
	/// </summary>
	public class JianV41CommandHanlders :
		ICommandHandler<JianV4CellChangeCommand>,
		ICommandHandler<ChangePercisionCommand>,
		ICommandHandler<InitialDecimalPoint>
	{
		#region fields

		private ICommandSender _commandSender;
		private ILogFactory _logFactory;
		private static ILog _log;
		/// <summary>
		/// These are shared by every instance and changed by the precision commands. Every
		/// pass-rate calculation in the class reads the current pair, so they must stay in step:
		/// saveNumber is the number of digits in decimalpoint plus two.
		/// </summary>
		private static string decimalpoint = "0";
		private static int saveNumber = 2;
		/// <summary>
		/// These are the keys of the text dictionaries used for a full check. Each dictionary built
		/// in this class fills MiniCheckAmount, CheckAmount, CheckRecord and CheckResult. The total
		/// cell is written separately by BuildProjectData.
		/// </summary>
		private enum JianCheckDataType
		{
			TotalAmount,
			MiniCheckAmount,
			CheckAmount,
			CheckRecord,
			CheckResult
		}

		/// <summary>
		/// These are the keys of the numbers returned by GenerateQualifiedNumber. All four are set
		/// on every call, so readers index them directly without checking whether a key exists.
		/// </summary>
		private enum QualifiedNumType
		{
			TotalCheckAmount,
			Qualified,
			Unqualified,
			QualifiedRatePercentage
		}

		/// <summary>
		/// Carries a cell, a position and an icon into a thread-pool callback, because
		/// QueueUserWorkItem passes a single object. A fresh instance is made for each queued call,
		/// so callbacks never share one state object.
		/// </summary>
		private class ActionState
		{
			public AxCell Cell { get; set; }

			public CellPosition Position { get; set; }

			public RandomFailNumberIconType Icon { get; set; }
		}
		#endregion

		#region method

		/// <summary>
		/// Maps a capacity to a sample count using fixed bands. For example 12 gives 2 and 100
		/// gives 8. Every value above 1200 gives 50.
		/// </summary>
		private static int GetTallyAmount(double number)
		{
			if (number <= 0)
			{
				return 0;
			}
			else if (number <= 1)
			{
				return 1;
			}
			else if (number <= 15)
			{
				return 2;
			}
			else if (number <= 25)
			{
				return 3;
			}
			else if (number <= 90)
			{
				return 5;
			}
			else if (number <= 150)
			{
				return 8;
			}
			else if (number <= 280)
			{
				return 13;
			}
			else if (number <= 500)
			{
				return 20;
			}
			else if (number <= 1200)
			{
				return 32;
			}
			else if (number <= 3200)
			{
				return 50;
			}
			else
			{
				return 50;
			}
		}

		/// <summary>
		/// Gives (capacity - 1) × number, cut to an integer. For example capacity 10 with number
		/// 0.5 gives 4. A capacity of 0 or less gives 0.
		/// </summary>
		private static int GetBetweenAmount(double number, double capacity)
		{
			if (capacity <= 0)
			{
				return 0;
			}

			// The cast truncates toward zero. For example capacity 4 with number 0.3 gives 3 × 0.3
			// = 0.9, which becomes 0.
			return (int)((capacity - 1) * number);
		}

		/// <summary>
		/// Keeps only the amount for each key; units are dropped. Null keys are skipped, and for
		/// duplicate keys the first one wins.
		/// </summary>
		private static Dictionary<string, double> AnayleCapacity(string capacityText)
		{
			// The parser returns an amount and a unit for each label. A null result is passed on
			// as null, and callers treat that as an unusable capacity.
			Dictionary<string, XTuple<double, string>> capacityAmounts = CommonUtils.AnayleCapacityAmountAndUnit(capacityText);
			if (capacityAmounts != null)
			{
				Dictionary<string, double> result = new Dictionary<string, double>();
				foreach (KeyValuePair<string, XTuple<double, string>> item in capacityAmounts)
				{
					if (item.Key != null)
					{
						if (!result.ContainsKey(item.Key))
						{
							result.Add(item.Key, item.Value.Item1);
						}
					}
				}

				return result;
			}

			return null;
		}

		/// <summary>
		/// Blank text, a null parse and an empty map all return null, so callers need only one null
		/// check. A text that parses to one unlabelled part keeps its "" key, and later branches
		/// test that key to choose the single-capacity path.
		/// </summary>
		public static Dictionary<string, double> GenerateCapacityAmounts(string capacityText)
		{
			if (capacityText.IsNullOrWhiteSpace())
			{
				return null;
			}
			Dictionary<string, double> capacityAmounts = AnayleCapacity(capacityText);
			if (capacityAmounts == null || capacityAmounts.Count == 0)
			{
				return null;
			}
			// An unlabelled entry ("") is dropped only when labelled parts exist too. A single
			// unlabelled entry stands for the whole capacity.
			if (capacityAmounts.Count > 1)
			{
				if (capacityAmounts.ContainsKey(string.Empty))
				{
					capacityAmounts.Remove(string.Empty);
				}
			}

			return capacityAmounts;
		}

		/// <summary>
		/// Full rebuilds every project. HasContext rebuilds only projects whose amount or result
		/// cells already hold something. Selected rebuilds only projects whose record cell lies
		/// inside the current selection.
		/// </summary>
		internal enum BuildRange
		{
			Full,
			HasContext,
			Selected
		}

		#endregion

		/// <summary>
		/// Rewrites the total, check amount, record, result and pass cells for each project from
		/// the capacity cell. The range decides which projects are rebuilt; the others have their
		/// random cells cleared. The check-amount data is saved only once, after every project is
		/// done.
		/// </summary>
		internal static void BuildProjectData(BuildRange range,
			AxCell cell,
			Jian jian,
			bool random,
			XFunc<int> getPassPercentFunc,
			string recordFormat,
            int randomPrecision,
            int randomLess2Precision,
			bool unPassRandomNumberShowTag,
			RandomFailNumberIconType randomFailNumberIconType,
			//自定义进样量全量格式
			string jianCheckRecordAllCapacityFormat = null,
			//自定义实验结果格式
			string jianCheckResultFormat = null,
			bool isCopySourceTable = true)
		{
            // The capacity is read and parsed once, and every project in the loop below uses the
            // same parsed amounts.
            string capacityText = CellUtils.GetCellStringInEditing(cell, jian.CapacityPosition);
            Dictionary<string, double> capacityAmounts = GenerateCapacityAmounts(capacityText);
			// A capacity that is blank or cannot be parsed leaves the sheet and the stored data
			// untouched.
			if (capacityAmounts == null)
			{
				return;
			}

			// selectedArea is set only for the Selected range, and only that case of the switch
			// reads it.
			CellArea selectedArea = null;
			if (range == BuildRange.Selected)
			{
				selectedArea = CellUtils.GetSelectedArea(cell);
			}



			// A missing record, or a missing CheckAmounts list, is created here so the loop can
			// add and remove entries without null checks.
			JianData jianData = JianDataUtils.GetJianData(cell);
			if (jianData == null)
			{
				jianData = new JianData();
			}
			if (jianData.CheckAmounts == null)
			{
				jianData.CheckAmounts = new List<CheckAmount>();
			}

			// Projects are handled one after another. An exception from an unexpected setting type
			// stops the loop before the final save, while cells already written for earlier
			// projects stay written.
			foreach (Project project in jian.Projects)
			{
				// totalAmount restarts at 0 for each project. Only the single-capacity total
				// branch sets it, and it then caps the check amount. A project without a total
				// cell, or with labelled parts, therefore gets no cap.
				double totalAmount = 0;
				bool allowBuild;
                switch (range)
				{
					case BuildRange.Full:
						allowBuild = true;
						break;
					case BuildRange.HasContext:
						// Projects are rebuilt when any amount cell holds a number. They are also
						// rebuilt when every amount cell is blank but the result cell has text.
						if (CheckPositionIsNumber(cell, project.TotalPosition) || CheckPositionIsNumber(cell, project.MinCheckAmountPosition) ||
							CheckPositionIsNumber(cell, project.CheckAmountPosition))
						{
							allowBuild = true;
						}
						else if (!CheckPositionHasContext(cell, project.TotalPosition) &&
						         !CheckPositionHasContext(cell, project.MinCheckAmountPosition) &&
						         !CheckPositionHasContext(cell, project.CheckAmountPosition) &&
						         CheckPositionHasContext(cell, project.ResultPosition))
						{
							allowBuild = true;
						}
						else
						{
							allowBuild = false;
						}

						break;
					case BuildRange.Selected:
						if (project.RecordPosition != null && CellUtils.CheckAreaIncludePostion(selectedArea, project.RecordPosition))
						{
							allowBuild = true;
						}
						else
						{
							allowBuild = false;
						}

						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(range));
				}

				// Projects left out by the range have their random areas and summary cells
				// blanked. Their amount, record and result cells are left as they are.
				if (!allowBuild)
				{
					ClearOriginalRecord(cell, project);
					continue;
				}

				// If the project has no check-amount setting or no check-amount cell, only the
				// result text is written.
				if ((project.PartCheckAmountSettings?.Count ?? 0) == 0 || project.CheckAmountPosition == null)
				{
					//非重量差异法
					if (project.RecordPosition != null && project.ResultPosition != null)
					{
						// With no custom format this writes a check mark. The record cell must be
						// configured for this branch, but it is not written.
						string checkResultText = ParseJianCheckResultFormat(jianCheckResultFormat, project.IsPrimary);

						CellUtils.SetCellString(cell, project.ResultPosition, checkResultText);
					}
				}
				else if (project.PartTotalAmountSettings.Any(m => m.Value != null && m.Value.Type == AmountSettingType.Full) &&
				         project.PartCheckAmountSettings.Any(m => m.Value != null && m.Value.Type == AmountSettingType.Full))
				{
					// This branch is taken only when both the total settings and the check
					// settings contain a Full entry. It sums every parsed part, labelled or not,
					// and ignores the other settings. For parts of 12.5 and 7.8, totalAmount
					// becomes 20.3 and 20 is passed on.
					foreach (double num in capacityAmounts.Values)
					{
						totalAmount += num;
					}
					// The sum is truncated to an integer before the pass numbers are worked out.
					Dictionary<QualifiedNumType, double> qualifiedNumData = GenerateQualifiedNumber((int)totalAmount, project, getPassPercentFunc);
					Dictionary<JianCheckDataType, string> result = GenerateJianCheckAllCapacityData(qualifiedNumData, jianCheckRecordAllCapacityFormat);

					//写入数据
					string miniCheckAmount = result[JianCheckDataType.MiniCheckAmount];
					string checkAmount = result[JianCheckDataType.CheckAmount];
					string checkRecord = result[JianCheckDataType.CheckRecord];
					string checkResult = result[JianCheckDataType.CheckResult];
					string passAmount = ((int)qualifiedNumData[QualifiedNumType.Qualified]).ToString();

					// In this branch the total cell always gets the literal "全", whatever format
					// is configured.
					if (project.TotalPosition != null)
					{
						CellUtils.SetCellString(cell, project.TotalPosition, "全");
					}

					if (project.MinCheckAmountPosition != null)
					{
						CellUtils.SetCellString(cell, project.MinCheckAmountPosition, miniCheckAmount);
					}

					if (project.CheckAmountPosition != null)
					{
						CellUtils.SetCellString(cell, project.CheckAmountPosition, checkAmount);

						// Per-part amounts for a full check are dropped, since "全" replaces them.
						jianData.CheckAmounts.RemoveAll(m => m.Position?.EqualPosition(project.CheckAmountPosition) ?? false);
					}

					if (project.RecordPosition != null)
					{
						CellUtils.SetCellString(cell, project.RecordPosition, checkRecord);
					}

					if (project.ResultPosition != null)
					{
						CellUtils.SetCellString(cell, project.ResultPosition, checkResult);
					}

					if (project.PassAmountPosition != null)
					{
						CellUtils.SetCellString(cell, project.PassAmountPosition, passAmount);
					}
				}
				else
				{
					// Both the total and the check amounts are worked out here from the project's
					// per-part settings. The total is written first, because its value can cap the
					// check amount in the single-capacity case.
					if (project.TotalPosition != null)
					{
						// totalAmountText stays null when no matching setting exists, and that
						// null is still passed to SetCellString below.
						string totalAmountText = null;
						// This path is used only for a single unlabelled capacity. A Full setting
						// elsewhere overrides every other part.
						if (capacityAmounts.Count == 1 && capacityAmounts.ContainsKey(string.Empty))
						{
							if (project.PartTotalAmountSettings.ContainsKey(string.Empty))
							{
								double capacityAmount = capacityAmounts[string.Empty];
								AmountSetting setting = project.PartTotalAmountSettings[string.Empty];
								switch (setting.Type)
								{
									case AmountSettingType.Full:
										totalAmountText = "全";
										break;
									case AmountSettingType.Amount:
										totalAmountText = setting.Amount.Value.ToString();
										totalAmount = setting.Amount.Value;
										break;
									case AmountSettingType.Multiple:
										// For example, capacity 20 with multiple 0.1 gives 2. With
										// a MinAmount of 5, the total is raised to 5.
										double multipleTotalAmount = capacityAmount * setting.Multiple.Value;
										if (setting.MinAmount.HasValue && multipleTotalAmount < setting.MinAmount.Value)
										{
											multipleTotalAmount = setting.MinAmount.Value;
										}

										totalAmountText = multipleTotalAmount.ToString();
										totalAmount = multipleTotalAmount;
										break;
									case AmountSettingType.Tally:
										int tallyAmount = GetTallyAmount(capacityAmount);
										totalAmountText = tallyAmount.ToString();
										totalAmount = tallyAmount;
										break;
									case AmountSettingType.Between:
										// Between sets only the text here and leaves totalAmount
										// at 0, so the check amount below is not capped for this
										// type.
										totalAmountText = GetBetweenAmount(setting.Amount2.Value, capacityAmount).ToString();
										break;
									default:
										throw new ArgumentOutOfRangeException(nameof(setting.Type));
								}
							}
						}
						else
						{
							// Only settings whose label appears in the parsed capacity count.
							// Settings for labels absent from the text are ignored.
							List<KeyValuePair<string, AmountSetting>> pairs = project.PartTotalAmountSettings.FindAll(m => m.Value != null && capacityAmounts.ContainsKey(m.Key));
							if (pairs?.Count > 0)
							{
								// A Full setting on any matching part makes the whole total "全".
								// totalAmount then stays 0, so no cap applies later.
								if (pairs.Any(m => m.Value.Type == AmountSettingType.Full))
								{
									totalAmountText = "全";
								}
								else
								{
									// For example, part A with Amount 3 and part B with Multiple
									// 0.5 of capacity 10 give 3 + 5 = 8. This sum reaches only the
									// text, not totalAmount.
									double amount = 0;

									foreach (KeyValuePair<string, AmountSetting> pair in pairs)
									{
										switch (pair.Value.Type)
										{
											case AmountSettingType.Amount:
												amount += pair.Value.Amount.Value;
												break;
											case AmountSettingType.Multiple:
												double multipleTotalAmount = pair.Value.Multiple.Value * capacityAmounts[pair.Key];
												if (pair.Value.MinAmount.HasValue && multipleTotalAmount < pair.Value.MinAmount.Value)
												{
													multipleTotalAmount = pair.Value.MinAmount.Value;
												}
												amount += multipleTotalAmount;
												break;
											case AmountSettingType.Tally:
												int tallyAmount = GetTallyAmount(capacityAmounts[pair.Key]);
												amount += tallyAmount;
												break;
											// Between has no case here, so a Between setting on a
											// labelled part throws. Full cannot reach this switch
											// because it was handled just above.
											default:
												throw new ArgumentOutOfRangeException(nameof(pair.Value.Type));
										}
									}
									totalAmountText = amount.ToString();
								}
							}
						}

						CellUtils.SetCellString(cell, project.TotalPosition, totalAmountText);
					}

					// When isCopySourceTable is false, only the total cell is written. The check,
					// record, result and pass cells and the random areas keep their contents,
					// though the check-amount data is still saved.
					if (isCopySourceTable)
					{
						string miniCheckAmount;
						string checkAmount;
						string checkRecord;
						string checkResult;
						string passAmount;
						// This is the single unlabelled capacity path. It mirrors the total path
						// above and reads the "" setting.
						if (capacityAmounts.Count == 1 && capacityAmounts.ContainsKey(string.Empty))
						{
							if (project.PartCheckAmountSettings.ContainsKey(string.Empty))
							{
								double capacityAmount = capacityAmounts[string.Empty];
								AmountSetting checkAmountSetting = project.PartCheckAmountSettings[string.Empty];
								if (checkAmountSetting.Type == AmountSettingType.Full)
								{
									// Here capacityAmounts holds only the one unlabelled amount,
									// so the sum equals that amount.
									double totalCheckAmount = 0;
									foreach (double num in capacityAmounts.Values)
									{
										totalCheckAmount += num;
									}
									Dictionary<QualifiedNumType, double> qualifiedNumData = GenerateQualifiedNumber((int)totalCheckAmount, project, getPassPercentFunc);
									Dictionary<JianCheckDataType, string> result =
										GenerateJianCheckAllCapacityData(qualifiedNumData, jianCheckRecordAllCapacityFormat);

									miniCheckAmount = result[JianCheckDataType.MiniCheckAmount];
									checkAmount = result[JianCheckDataType.CheckAmount];
									checkRecord = result[JianCheckDataType.CheckRecord];
									checkResult = result[JianCheckDataType.CheckResult];
									passAmount = ((int)qualifiedNumData[QualifiedNumType.Qualified]).ToString();
								}
								else if (checkAmountSetting.Type == AmountSettingType.Amount || checkAmountSetting.Type == AmountSettingType.Multiple ||
								         checkAmountSetting.Type == AmountSettingType.Tally || checkAmountSetting.Type == AmountSettingType.Between)
								{
									// originalAmount is the check amount in whole items. Each
									// setting type produces it differently, and the total cap
									// below is applied afterwards.
									int originalAmount;
									if (checkAmountSetting.Type == AmountSettingType.Amount)
									{
										// Fixed and multiple amounts are rounded up to whole
										// items, so 2.1 becomes 3.
										originalAmount = Convert.ToInt32(Math.Ceiling(checkAmountSetting.Amount.Value));
									}
									else if (checkAmountSetting.Type == AmountSettingType.Tally)
									{
										originalAmount = GetTallyAmount(capacityAmount);
									}
									else if (checkAmountSetting.Type == AmountSettingType.Between)
									{
										// Between uses Amount2 as the factor. Capacity 10 with
										// Amount2 0.5 gives (10 - 1) × 0.5 = 4.5, which becomes 4.
										originalAmount = GetBetweenAmount(checkAmountSetting.Amount2.Value, capacityAmount);
									}
									else
									{
										// For example, 0.15 × 20 = 3 gives 3. With a MinAmount of
										// 4.5, the value is raised to ceil(4.5) = 5.
										originalAmount = Convert.ToInt32(Math.Ceiling(checkAmountSetting.Multiple.Value * capacityAmount));
										if (checkAmountSetting.MinAmount.HasValue && originalAmount < checkAmountSetting.MinAmount.Value)
										{
											originalAmount = Convert.ToInt32(Math.Ceiling(checkAmountSetting.MinAmount.Value));
										}
									}
                                    // 总数>检验量 检验量=总数
									if (totalAmount > 0 && originalAmount > totalAmount)
									{
										// For example, a Tally check amount of 13 (capacity 200)
										// against a Multiple total of 5 becomes 5.
										originalAmount = Convert.ToInt32(totalAmount);
									}

									miniCheckAmount = originalAmount.ToString();
									checkAmount = originalAmount.ToString();
									// In random mode, the pass count comes from the callback
									// percent, and primary projects always pass every item at
									// 100%.
									if (random)
									{
										double passAmountPercent;
										double passAmountCount;
										double noPassAmount;
										if (project.IsPrimary)
										{
											passAmountCount = originalAmount;
											noPassAmount = 0;
											passAmountPercent = 100;
										}
										else
										{
											// For example, 90% of 13 gives ceil(11.7) = 12 passed
											// and 1 failed. The rate is 12/13 = 0.923, rounded to
											// 0.92 with saveNumber 2, which gives 92.
											passAmountCount = Convert.ToInt32(Math.Ceiling(getPassPercentFunc() * 1.0 * originalAmount / 100));
											noPassAmount = originalAmount - passAmountCount;
											// Same pass-rate rule as GenerateQualifiedNumber,
											// applied to the check amount after it has been
											// capped.
											passAmountPercent = originalAmount == 0 ? 0 : Math.Round(passAmountCount / originalAmount, saveNumber, MidpointRounding.AwayFromZero) * 100;
										}


										// The shared format shapes the rate, so 92 with "0.0"
										// becomes "92.0%".
										checkResult = passAmountPercent.ToString(decimalpoint) + "%";

										//生成记录表
										checkRecord = recordFormat?.Replace("{总数}", originalAmount.ToString())?.Replace("{合格率}", passAmountPercent.ToString(decimalpoint) + "%")
																  ?.Replace("{不合格数}", noPassAmount.ToString())?.Replace("{合格数}", passAmountCount.ToString());

                                        // The pass cell gets the integer pass count, written
                                        // without the decimal format.
                                        passAmount = ((int)passAmountCount).ToString();
										// This runs before the cells below are written. It fills
										// the project's random areas and their summary cells from
										// the same counts and rate text that go into the record.
										BuildOriginalRecord(cell, project, originalAmount, passAmountCount, noPassAmount, passAmountPercent.ToString(decimalpoint) ?? "", randomPrecision, randomLess2Precision, unPassRandomNumberShowTag, randomFailNumberIconType);
									}
									else
									{
										// 非随机的情况下，使用空字符串生成记录表
										checkRecord = recordFormat?.Replace("{总数}", originalAmount.ToString())?.Replace("{合格率}", " ")?.Replace("{不合格数}", " ")?.Replace("{合格数}", " ");
										// Non-random mode writes empty pass and result texts and
										// leaves the random areas untouched.
										passAmount = string.Empty;
										checkResult = string.Empty;
									}
								}
								else
								{
									throw new ArgumentOutOfRangeException(nameof(checkAmountSetting.Type));
								}
							}
							else
							{
								// When no unlabelled check setting exists, every dependent text is
								// set to null and the random areas are blanked to match.
								miniCheckAmount = null;
								checkAmount = null;
								checkRecord = null;
								checkResult = null;
								passAmount = null;

								ClearOriginalRecord(cell, project);
							}
							// A single capacity keeps no per-part record.
							jianData.CheckAmounts.RemoveAll(m => m.Position?.EqualPosition(project.CheckAmountPosition) ?? false);
						}
						else
						{
							// This is the labelled path. Each part's rounded amount is stored by
							// label in the sheet data for this check-amount cell.
							List<KeyValuePair<string, AmountSetting>> pairs = project.PartCheckAmountSettings.FindAll(m => m.Value != null && capacityAmounts.ContainsKey(m.Key));
							if (pairs?.Count > 0)
							{
								// Per-part amounts are kept in the sheet's check-amount data for
								// each check-amount cell, and reused when that cell changes again.
								CheckAmount checkAmountData = jianData.CheckAmounts.XFind(m => m.Position?.EqualPosition(project.CheckAmountPosition) ?? false);
								if (checkAmountData == null)
								{
									checkAmountData = new CheckAmount()
										{Position = project.CheckAmountPosition};
									jianData.CheckAmounts.Add(checkAmountData);
								}

								if (checkAmountData.PartAmount == null)
								{
									checkAmountData.PartAmount = new Dictionary<string, int>();
								}

								// When any part is Full, each part's capacity is rounded up and
								// summed. For example, 12.5 and 7.2 give 13 + 8 = 21, and 21 goes
								// to GenerateQualifiedNumber. The Full branch at the top truncates
								// the summed capacity instead.
								if (pairs.Any(m => m.Value.Type == AmountSettingType.Full))
								{
									int all = 0;
									foreach (KeyValuePair<string, AmountSetting> pair in pairs)
									{
										string sequence = pair.Key;
										if (capacityAmounts.ContainsKey(sequence))
										{
											double capacityAmount = capacityAmounts[sequence];
											int amount = Convert.ToInt32(Math.Ceiling(capacityAmount));
											if (checkAmountData.PartAmount.ContainsKey(sequence))
											{
												checkAmountData.PartAmount[sequence] = amount;
											}
											else
											{
												checkAmountData.PartAmount.Add(sequence, amount);
											}
											all += amount;
										}
									}

									Dictionary<QualifiedNumType, double> qualifiedNumData = GenerateQualifiedNumber(all, project, getPassPercentFunc);
									Dictionary<JianCheckDataType, string> result = GenerateJianCheckAllCapacityData(qualifiedNumData, jianCheckRecordAllCapacityFormat);
									miniCheckAmount = result[JianCheckDataType.MiniCheckAmount];
									checkAmount = result[JianCheckDataType.CheckAmount];
									checkRecord = result[JianCheckDataType.CheckRecord];
									checkResult = result[JianCheckDataType.CheckResult];
									passAmount = ((int)qualifiedNumData[QualifiedNumType.Qualified]).ToString();

									// The per-part record is kept unless the custom format writes
									// "全" as the check amount.
									if (checkAmount == "全")
									{
										jianData.CheckAmounts.RemoveAll(m => m.Position?.EqualPosition(project.CheckAmountPosition) ?? false);
									}
								}
								else
								{
									// Each part is rounded up on its own before summing. For
									// example, Multiple 0.1 of 25 gives 2.5, which becomes 3, and
									// Amount 2 gives 2, for a total of 5.
									int total = 0;
									foreach (KeyValuePair<string, AmountSetting> pair in pairs)
									{
										string sequence = pair.Key;
										double capacityAmount;
										switch (pair.Value.Type)
										{
											case AmountSettingType.Amount:
												capacityAmount = pair.Value.Amount.Value;
												break;
											case AmountSettingType.Multiple:
												capacityAmount = pair.Value.Multiple.Value * capacityAmounts[sequence];
												if (pair.Value.MinAmount.HasValue && capacityAmount < pair.Value.MinAmount.Value)
												{
													capacityAmount = pair.Value.MinAmount.Value;
												}
												break;
											case AmountSettingType.Tally:
												capacityAmount = GetTallyAmount(capacityAmounts[sequence]);
												break;
											// As in the total path, Between is not handled for
											// labelled parts and throws.
											default:
												throw new ArgumentOutOfRangeException(nameof(pair.Value.Type));
										}

										int amount = Convert.ToInt32(Math.Ceiling(capacityAmount));
										if (checkAmountData.PartAmount.ContainsKey(sequence))
										{
											checkAmountData.PartAmount[sequence] = amount;
										}
										else
										{
											checkAmountData.PartAmount.Add(sequence, amount);
										}
										total += amount;
									}

									miniCheckAmount = total.ToString();
									checkAmount = total.ToString();
									// This uses the same pass rule as the single-capacity path,
									// applied to the summed total, with no cap from the total
									// cell.
									if (random)
									{
										double passAmountPercent;
										double passAmountCount;
										double noPassAmount;
										if (project.IsPrimary)
										{
											passAmountCount = total;
											noPassAmount = 0;
											passAmountPercent = 100;
										}
										else
										{
											passAmountCount = Convert.ToInt32(Math.Ceiling(getPassPercentFunc() * 1.0 * total / 100));
											noPassAmount = total - passAmountCount;
											passAmountPercent = total == 0 ? 0 : Math.Round(passAmountCount / total, saveNumber, MidpointRounding.AwayFromZero) * 100;
										}

										checkResult = passAmountPercent.ToString(decimalpoint) + "%";

										//生成记录表
										checkRecord = recordFormat?.Replace("{总数}", total.ToString())?.Replace("{合格率}", passAmountPercent.ToString(decimalpoint) + "%")
																  ?.Replace("{不合格数}", noPassAmount.ToString())?.Replace("{合格数}", passAmountCount.ToString());

										passAmount = ((int)passAmountCount).ToString();

										BuildOriginalRecord(cell, project, total, passAmountCount, noPassAmount, passAmountPercent.ToString(decimalpoint) ?? "", randomPrecision, randomLess2Precision, unPassRandomNumberShowTag, randomFailNumberIconType);
									}
									else
									{
										// 非随机的情况下，使用空字符串生成记录表
										checkRecord = recordFormat?.Replace("{总数}", total.ToString())?.Replace("{合格率}", " ")?.Replace("{不合格数}", " ")?.Replace("{合格数}", " ");
										passAmount = string.Empty;
										checkResult = string.Empty;
									}
								}
							}
							else
							{
								miniCheckAmount = null;
								checkAmount = null;
								checkRecord = null;
								checkResult = null;
								passAmount = null;

								// When no label matches, the stored per-part data for this cell is
								// dropped and the random areas are blanked.
								jianData.CheckAmounts.RemoveAll(m => m.Position?.EqualPosition(project.CheckAmountPosition) ?? false);
								ClearOriginalRecord(cell, project);
							}
						}

						// All texts are worked out before any of them is written, and unset
						// positions are skipped.
						if (project.MinCheckAmountPosition != null)
						{
							CellUtils.SetCellString(cell, project.MinCheckAmountPosition, miniCheckAmount);
						}

						if (project.CheckAmountPosition != null)
						{
							CellUtils.SetCellString(cell, project.CheckAmountPosition, checkAmount);
						}

						if (project.RecordPosition != null)
						{
							CellUtils.SetCellString(cell, project.RecordPosition, checkRecord);
						}

						if (project.ResultPosition != null)
						{
							CellUtils.SetCellString(cell, project.ResultPosition, checkResult);
						}

						if (project.PassAmountPosition != null)
						{
							CellUtils.SetCellString(cell, project.PassAmountPosition, passAmount);
						}
					}
				}
			}

			// The sheet data is saved even when every project was skipped or cleared, so any
			// removals made above are kept.
			JianDataUtils.SaveJianData(cell, jianData);
		}

		/// <summary>
		/// Thread-pool callback that calls SetCellImage for the position with fixed arguments. It
		/// is queued for values inside the pass range and for cells being blanked.
		/// </summary>
		private static void ClearBg(object state)
		{
			ActionState actionState = state as ActionState;
            AxCell cell = actionState.Cell;
            CellPosition position = actionState.Position;

            cell.SetCellImage(position.Col, position.Row, position.Sheet, -1, 2, 2, 2);


		}

		/// <summary>
		/// Draws the chosen fail icon through CellUtils. An icon outside the four cases throws on
		/// the pool thread, where the code that queued it cannot catch the exception.
		/// </summary>
		private static void SetBg(object state)
		{
			ActionState actionState = state as ActionState;
			AxCell cell = actionState.Cell;
			CellPosition position = actionState.Position;
			RandomFailNumberIconType icon = actionState.Icon;
			switch (icon)
			{
				case RandomFailNumberIconType.ShanJiaoXing:
					CellUtils.SetCellShangJiaoImage(cell, position);
					break;
				case RandomFailNumberIconType.YuanXing:
					CellUtils.SetCellYuanImage(cell, position);
					break;
				case RandomFailNumberIconType.FangXing:
					CellUtils.SetCellFangImage(cell, position);
					break;
				case RandomFailNumberIconType.Kongbai:
					CellUtils.SetCellKongBai(cell, position);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(icon));
			}
		}

		/// <summary>
		/// Resets the text colour to black. It is queued for passing values and for blanked cells,
		/// undoing SetFontColor.
		/// </summary>
		private static void ClearFontColor(object state)
		{
			ActionState actionState = state as ActionState;
			AxCell cell = actionState.Cell;
			CellPosition position = actionState.Position;

			CellUtils.SetTextColor(cell, position.Sheet, position.Col, position.Row, Color.Black);
		}

		/// <summary>
		/// Turns the text red. It is queued only for values outside the pass range when marking is
		/// switched on.
		/// </summary>
		private static void SetFontColor(object state)
		{
			ActionState actionState = state as ActionState;
			AxCell cell = actionState.Cell;
			CellPosition position = actionState.Position;
			CellUtils.SetTextColor(cell, position.Sheet, position.Col, position.Row, Color.Red);
		}


		/// <summary>
		/// For each random area, collects the positions row by row, one per merged block, and asks
		/// CommonUtils.CreateRandomNumber for values from the check and pass counts. It writes
		/// those values in order, marks each value outside the pass range, and fills the area's
		/// summary cells. Positions beyond the generated values are blanked up to the first one
		/// that is already empty.
		/// </summary>
		private static void BuildOriginalRecord(AxCell cell, Project project, int checkAmount, double passAmount, double noPassAmount, string passRatePercentText, int randomPrecision, int randomLess2Precision, bool unPassRandomNumberShowTag, RandomFailNumberIconType randomFailNumberIconType)
		{
			if (project == null || project.RandomAreas == null ||
			    project.RandomAreas.Count <= 0)
			{
				return;
			}

			// RandomSetting belongs to the project, not the area, so a null setting skips every
			// area and the summary cells are not written.
			foreach (RandomItem item in project.RandomAreas)
			{
				// 没有录入随机数的配置
				if (project.RandomSetting == null)
				{
					continue;
				}

				List<CellPosition> cellPositions = new List<CellPosition>();
				//存储有效的格子坐标
				for (int row = item.RandomArea.StartRow; row <= item.RandomArea.EndRow; row += 1)
				{
					for (int col = item.RandomArea.StartCol; col <= item.RandomArea.EndCol; col += 1)
					{
						int sheet = item.RandomArea.Sheet;
						cellPositions.Add(new CellPosition() { Sheet = sheet, Col = col, Row = row });

						// 使用获取右侧合并结束列索引的方法
						CellPosition mergeEndPosition = CellUtils.GetMergeRangeEndPosition(cell, sheet, col, row);
						// 更新列索引至合并结束位置
						col = mergeEndPosition.Col;
					}
				}
				
				if (cellPositions.Count == 0)
				{
					// This leaves the whole method, not just this area, so any areas after an
					// empty one are not processed.
					return;
				}

				// The bounds are ordered here, so a setting can give them in either order. The
				// values outside the pass range [min, max] are the failing ones; randomMin and
				// randomMax bound all generated values.
				double max = Math.Max(project.RandomSetting.StartValue, project.RandomSetting.EndValue);
				double min = Math.Min(project.RandomSetting.StartValue, project.RandomSetting.EndValue);

				double randomMax = Math.Max(project.RandomSetting.MinValue, project.RandomSetting.MaxValue);
				double randomMin = Math.Min(project.RandomSetting.MinValue, project.RandomSetting.MaxValue);

				// Ranges that lie inside -2 to 2 use their own precision, so small-valued
				// measurements can show more decimals than large ones.
				int randomDecimalPoint = (min >= -2 && max <= 2) ? randomLess2Precision : randomPrecision;

				// The pass count is cut to an integer for the generator. When the list is shorter
				// than the positions, the else branch below handles the remaining positions.
				List<double> randomValues = CommonUtils.CreateRandomNumber(checkAmount, (int)passAmount, randomDecimalPoint, min, max, randomMin, randomMax);
				for (int i = 0; i < cellPositions.Count; i += 1)
				{
					CellPosition position = cellPositions[i];
					if (i < randomValues.Count)
					{
						double value = randomValues[i];
						//随机数直接写到方格子上
						cell.D(position.Col, position.Row, position.Sheet, value);

						//方格子颜色设置
						if (unPassRandomNumberShowTag)
						{
							// The two flags are always opposite. A failing value gets the icon and
							// red text, and a passing value gets both reset.
							bool setNull = true;
							bool setRed = false;
							// A value is marked as failing only when it falls outside the pass
							// range, not outside the random range.
							if (value > max || value < min)
							{
								setNull = false;
								setRed = true;
							}
							if (setNull)
							{
								// The icon and text colour changes are queued to the thread pool
								// and are not awaited. They may run after this method returns, and
								// in any order relative to one another.
								ThreadPool.QueueUserWorkItem(ClearBg, new ActionState() { Cell = cell, Position = position });
							}
							else
							{
								ThreadPool.QueueUserWorkItem(SetBg, new ActionState() { Cell = cell, Position = position, Icon = randomFailNumberIconType });
							}
							if (setRed)
							{
								ThreadPool.QueueUserWorkItem(SetFontColor, new ActionState() { Cell = cell, Position = position });
							}
							else
							{
								ThreadPool.QueueUserWorkItem(ClearFontColor, new ActionState() { Cell = cell, Position = position });
							}
						}
						else
						{
							// With marking off, every filled cell has its icon and colour reset,
							// so marks left by an earlier run do not remain.
							ThreadPool.QueueUserWorkItem(ClearBg, new ActionState() { Cell = cell, Position = position });
							ThreadPool.QueueUserWorkItem(ClearFontColor, new ActionState() { Cell = cell, Position = position });
						}
					}
					else
					{
                        

						// This stops at the first empty slot. Slots are filled from the front, so
						// everything after an empty one is taken as already blank.
						if (string.IsNullOrEmpty(cell.GetCellString(position.Col, position.Row, position.Sheet)))
						{
							break;
						}

						cell.S(position.Col, position.Row, position.Sheet, string.Empty);
						ThreadPool.QueueUserWorkItem(ClearBg, new ActionState() { Cell = cell, Position = position });
                        ThreadPool.QueueUserWorkItem(ClearFontColor, new ActionState() { Cell = cell, Position = position });
                        
                    }
				}

				// The summary cells are written once per area, so several areas each get the same
				// counts and rate.
				if (item.CheckNumberCellPosition != null)
				{
					cell.S(item.CheckNumberCellPosition.Col, item.CheckNumberCellPosition.Row, item.CheckNumberCellPosition.Sheet, checkAmount.ToString());
				}

				if (item.PassNumberCellPosition != null)
				{
					// passAmount is a double, so a fractional pass count typed by the user, such
					// as 7.5, is shown as "7.5".
					cell.S(item.PassNumberCellPosition.Col, item.PassNumberCellPosition.Row, item.PassNumberCellPosition.Sheet, passAmount.ToString());
				}

				if (item.PassRateCellPosition != null)
				{
					cell.S(item.PassRateCellPosition.Col, item.PassRateCellPosition.Row, item.PassRateCellPosition.Sheet, passRatePercentText);
				}
			}
		}

		/// <summary>
		/// Walks the same positions as BuildOriginalRecord and blanks them from the front until the
		/// first empty cell, resetting icon and colour on each. It then empties the area's summary
		/// cells. Projects without a random setting are skipped entirely.
		/// </summary>
		private static void ClearOriginalRecord(AxCell cell, Project project)
		{
			if (project == null || project.RandomAreas == null ||
			    project.RandomAreas.Count <= 0)
			{
				return;
			}

			foreach (RandomItem item in project.RandomAreas)
			{
				// 没有录入随机数的配置
				if (project.RandomSetting == null)
				{
					continue;
				}

				List<CellPosition> cellPositions = new List<CellPosition>();
				//存储有效的格子坐标
				for (int row = item.RandomArea.StartRow; row <= item.RandomArea.EndRow; row += 1)
				{
					for (int col = item.RandomArea.StartCol; col <= item.RandomArea.EndCol; col += 1)
					{
						int sheet = item.RandomArea.Sheet;
						cellPositions.Add(new CellPosition() { Sheet = sheet, Col = col, Row = row });
						
						// 使用获取右侧合并结束列索引的方法
						CellPosition mergeEndPosition = CellUtils.GetMergeRangeEndPosition(cell, sheet, col, row);
						// 更新列索引至合并结束位置
						col = mergeEndPosition.Col;
					}
				}

				if (cellPositions.Count == 0)
				{
					// As in BuildOriginalRecord, an area with no positions ends the whole method,
					// so later areas are left as they are.
					return;
				}

				for (int i = 0; i < cellPositions.Count; i += 1)
				{
					CellPosition position = cellPositions[i];
					if (string.IsNullOrEmpty(cell.GetCellString(position.Col, position.Row, position.Sheet)))
					{
						break;
					}

					cell.S(position.Col, position.Row, position.Sheet, string.Empty);

					ThreadPool.QueueUserWorkItem(ClearBg, new ActionState() { Cell = cell, Position = position });
					ThreadPool.QueueUserWorkItem(ClearFontColor, new ActionState() { Cell = cell, Position = position });
				}

				if (item.CheckNumberCellPosition != null)
				{
					cell.S(item.CheckNumberCellPosition.Col, item.CheckNumberCellPosition.Row, item.CheckNumberCellPosition.Sheet, string.Empty);
				}

				if (item.PassNumberCellPosition != null)
				{
					cell.S(item.PassNumberCellPosition.Col, item.PassNumberCellPosition.Row, item.PassNumberCellPosition.Sheet, string.Empty);
				}

				if (item.PassRateCellPosition != null)
				{
					cell.S(item.PassRateCellPosition.Col, item.PassRateCellPosition.Row, item.PassRateCellPosition.Sheet, string.Empty);
				}
			}
		}

		/// <summary>
		/// Any non-whitespace text counts, including "0", "/" and "全". A null position counts as
		/// empty.
		/// </summary>
		private static bool CheckPositionHasContext(AxCell cell, CellPosition position)
		{
			if (position != null)
			{
				string text = CellUtils.GetCellString(cell, position);
				if (!text.IsNullOrWhiteSpace())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Text such as "全" or "/" returns false here but true from CheckPositionHasContext.
		/// HasContext relies on this difference to rebuild projects whose amount cells hold
		/// numbers.
		/// </summary>
		private static bool CheckPositionIsNumber(AxCell cell, CellPosition position)
		{
			if (position != null)
			{
				string text = CellUtils.GetCellString(cell, position);
				if (!text.IsNullOrWhiteSpace())
				{
					return double.TryParse(text, out double _);
				}
			}

			return false;
		}

		/// <summary>
		/// Decides how much of the sheet to rebuild, then passes every setting unchanged to
		/// BuildProjectData. A blank capacity does nothing and leaves all cells as they are.
		/// </summary>
		private void ChangeCapacity(AxCell cell, Jian jianV4, bool random, XFunc<int> getPassPercentFunc, string recordFormat, bool IsCopySourceTable, string originalCapacity, string jianCheckResultFormat,
			//自定义进样量全量格式
			string jianCheckRecordAllCapacityFormat = null,
            int randomPrecision = 2,
            int randomLess2Precision = 2, bool unPassRandomNumberShowTag = false, RandomFailNumberIconType randomFailNumberIconType = RandomFailNumberIconType.ShanJiaoXing)
		{
            string capacityText = CellUtils.GetCellStringInEditing(cell, jianV4.CapacityPosition);
			if (capacityText.IsNullOrWhiteSpace())
			{
				return;
			}

			// Only the total and minimum-check cells are inspected. A sheet where only record or
			// result cells hold text still counts as fresh and is fully rebuilt.
			bool hasContext = false;
			foreach (Project project in jianV4.Projects)
			{
				if (CheckPositionHasContext(cell, project.TotalPosition))
				{
					hasContext = true;
					break;
				}

				if (CheckPositionHasContext(cell, project.MinCheckAmountPosition))
				{
					hasContext = true;
					break;
				}
			}

			BuildRange buildRange;
			if (hasContext)
			{
				// AnayleCapacity keeps the unlabelled "" key, so a single unlabelled part falls to
				// the else branch below.
				Dictionary<string, double> capacityAmounts = AnayleCapacity(capacityText);
				// Labelled capacities decide between a full rebuild and a partial one. A changed
				// number of parts, or a new label, forces a full rebuild. The same labels with new
				// values rebuild only the projects that already have content.
				if (capacityAmounts != null && (capacityAmounts.Count > 1 || (capacityAmounts.Count == 1 && !capacityAmounts.ContainsKey(string.Empty))))
				{
					if (string.IsNullOrEmpty(originalCapacity))
					{
                        buildRange = BuildRange.Full;
					}
					else
					{
                        Dictionary<string, double> originalCapacityAmounts = AnayleCapacity(originalCapacity);
                        // Previous text that no longer parses is treated as a changed number of
                        // parts.
                        if (originalCapacityAmounts == null || originalCapacityAmounts.Count != capacityAmounts.Count)
						{
                            buildRange = BuildRange.Full;
						}
						else
						{
                            buildRange = BuildRange.HasContext;
                            // Identical text, ignoring case, skips the label check and stays
                            // HasContext. For example, labels A and B changing to A and C contain
                            // a new label, which forces Full.
                            if (!originalCapacity.Equals(capacityText, StringComparison.OrdinalIgnoreCase))
							{
                                foreach (var item in capacityAmounts.Keys)
								{
                                    if (!originalCapacityAmounts.ContainsKey(item))
									{
                                        buildRange = BuildRange.Full;
                                        break;
									}
								}
							}
						}
					}
				}
				else
				{
                    // A single unlabelled capacity, or text that cannot be parsed, with existing
                    // content rebuilds only the projects that already have content.
                    buildRange = BuildRange.HasContext;
				}
			}
			else
			{
                buildRange = BuildRange.Full;
			}

			BuildProjectData(buildRange, cell, jianV4, random, getPassPercentFunc, recordFormat, randomPrecision, randomLess2Precision, unPassRandomNumberShowTag, randomFailNumberIconType, jianCheckRecordAllCapacityFormat, jianCheckResultFormat, IsCopySourceTable);
		}

		/// <summary>
		/// Empty parts are kept as empty strings, so a format like "1||x|y|z" writes an empty
		/// minimum-check cell.
		/// </summary>
		private static Dictionary<JianCheckDataType, string> ParseJianCheckRecordAllCapacityFormat(string jianCheckRecordAllCapacityFormat)
		{
			if (jianCheckRecordAllCapacityFormat.IsNullOrWhiteSpace())
			{
				throw new Exception("自定义全量格式不存在");
			}

			// The format must have exactly five parts split by '|'. Part 0 is the type and parts 1
			// to 4 are the minimum-check, check, record and result texts; the total cell is not
			// taken from here.
			if (jianCheckRecordAllCapacityFormat.Split('|').Length != 5)
			{
				throw new Exception("自定义全量格式解析有误");
			}

			List<string> items = new List<string>(jianCheckRecordAllCapacityFormat.Split('|'));
            var content = new Dictionary<JianCheckDataType, string>();
            content[JianCheckDataType.MiniCheckAmount] = items[1];
            content[JianCheckDataType.CheckAmount] = items[2];
            content[JianCheckDataType.CheckRecord] = items[3];
            content[JianCheckDataType.CheckResult] = items[4];

			return content;
		}

		/// <summary>
		/// Used only for projects without check-amount settings. For example, "0|A|B|C|D" gives A
		/// to a primary project and B to others, while "1|A|B|C|D" gives C and D.
		/// </summary>
		private static string ParseJianCheckResultFormat(string jianCheckResultFormat, bool isPrimary)
		{
			// With no custom format, a plain check mark is written for both primary and other
			// projects.
			if (jianCheckResultFormat.IsNullOrWhiteSpace())
			{
				return "√";
			}

			if (jianCheckResultFormat.Split('|').Length != 5)
			{
				throw new Exception("自定义检验结果格式解析有误");
			}

			List<string> items = new List<string>(jianCheckResultFormat.Split('|'));
			string result = string.Empty;
			// Part 0 "0" takes parts 1 and 2 (primary and other); any other value takes parts 3
			// and 4.
			if (items[0] == "0")
			{
				if (isPrimary)
				{
					result = items[1];
				}
				else
				{
					result = items[2];
				}
			}
			else
			{
				if (isPrimary)
				{
					result = items[3];
				}
				else
				{
					result = items[4];
				}
			}

			return result;
		}

		/// <summary>
		/// Without a format, both amounts get "全" and the record and result get "√". A format that
		/// does not have five parts throws, which stops BuildProjectData before its save.
		/// </summary>
		private static Dictionary<JianCheckDataType, string> GenerateJianCheckAllCapacityData(Dictionary<QualifiedNumType, double> qualifiedNumData, string jianCheckRecordAllCapacityFormat)
		{
			if (jianCheckRecordAllCapacityFormat.IsNullOrWhiteSpace())
			{
				var defaultWriteData = new Dictionary<JianCheckDataType, string>();
				defaultWriteData[JianCheckDataType.MiniCheckAmount] = "全";
				defaultWriteData[JianCheckDataType.CheckAmount] = "全";
				defaultWriteData[JianCheckDataType.CheckRecord] = "√";
				defaultWriteData[JianCheckDataType.CheckResult] = "√";
				return defaultWriteData;
			}
			else
			{
				var parsedAllCapacityFormatType = jianCheckRecordAllCapacityFormat.Split('|')[0];
				var writeData = ParseJianCheckRecordAllCapacityFormat(jianCheckRecordAllCapacityFormat);
				// Types "0", "1" and any unknown type return the texts unchanged. Only "2"
				// substitutes the total and the placeholders.
				switch (parsedAllCapacityFormatType)
				{
					case "0":
					case "1":
						return writeData;
					case "2":
						// The literal word "容量" in the check-amount text is replaced by the total
						// check amount.
						writeData[JianCheckDataType.CheckAmount] = writeData[JianCheckDataType.CheckAmount]?.Replace("容量", ((int)qualifiedNumData[QualifiedNumType.TotalCheckAmount]).ToString());
						break;
					default:
						return writeData;
				}

				// For example, with a total of 20, 19 qualified, 1 unqualified and a rate of 95
				// under format "0", the record gets 20, "95%", 1 and 19 in place of its four
				// placeholders.
				writeData[JianCheckDataType.CheckRecord] = writeData[JianCheckDataType.CheckRecord]?.Replace("{总数}", ((int)qualifiedNumData[QualifiedNumType.TotalCheckAmount]).ToString())?.Replace("{合格率}", qualifiedNumData[QualifiedNumType.QualifiedRatePercentage].ToString(decimalpoint) + "%")
			  ?.Replace("{不合格数}", qualifiedNumData[QualifiedNumType.Unqualified].ToString())?.Replace("{合格数}", qualifiedNumData[QualifiedNumType.Qualified].ToString());
				// The result gets the rate without a "%" sign, unlike the record; the format text
				// must supply it if it is wanted.
				writeData[JianCheckDataType.CheckResult] = writeData[JianCheckDataType.CheckResult]?.Replace("{合格率}", qualifiedNumData[QualifiedNumType.QualifiedRatePercentage].ToString(decimalpoint) ?? "");
				return writeData;
			}
		}

		/// <summary>
		/// Returns the total, pass count, fail count and rate for a check amount. The percent
		/// callback is called once for each non-primary project, so every caller gets a fresh
		/// percent.
		/// </summary>
		private static Dictionary<QualifiedNumType, double> GenerateQualifiedNumber(int checkAmounts, Project project, XFunc<int> getPassPercentFunc)
		{
			var newQualifiedNumType = new Dictionary<QualifiedNumType, double>();
			double totalCheckAmount = checkAmounts;
			double passAmount;
			double passAmountPercent;
			double noPassAmount;
			if (project.IsPrimary)
			{
				passAmount = checkAmounts;
				noPassAmount = 0;
				passAmountPercent = 100;
			}
			else
			{
				// The pass count is the percent from the callback, rounded up. For example 93% of
				// 20 gives ceil(18.6) = 19. Rounding up means at least one item passes whenever
				// the percent is above zero.
				passAmount = Convert.ToInt32(Math.Ceiling(getPassPercentFunc() * 1.0 * checkAmounts / 100));
				noPassAmount = checkAmounts - passAmount;
				// The division is done in double because passAmount is a double. For example 17 of
				// 20 gives 0.85, which becomes 85. A zero check amount gives 0% instead of NaN.
				passAmountPercent = checkAmounts == 0 ? 0 : Math.Round(passAmount / checkAmounts, saveNumber, MidpointRounding.AwayFromZero) * 100;
			}

			newQualifiedNumType[QualifiedNumType.TotalCheckAmount] = totalCheckAmount;
			newQualifiedNumType[QualifiedNumType.Qualified] = passAmount;
			newQualifiedNumType[QualifiedNumType.Unqualified] = noPassAmount;
			newQualifiedNumType[QualifiedNumType.QualifiedRatePercentage] = passAmountPercent;


			return newQualifiedNumType;
		}


		/// <summary>
		/// Recomputes the record and result from an edited check amount and, in random mode,
		/// rebuilds the random areas. The pass cell and the amount cells are not written. Text that
		/// is not a number, such as "全", leaves everything unchanged.
		/// </summary>
		private void ChangeCheckAmount(AxCell cell, Project project, bool random, XFunc<int> getPassPercentFunc, string recordFormat,
            int randomPrecision = 2,
            int randomLess2Precision = 2, bool unPassRandomNumberShowTag = false, RandomFailNumberIconType randomFailNumberIconType = RandomFailNumberIconType.ShanJiaoXing)
		{
			if (project.ResultPosition == null && project.RecordPosition == null)
			{
				return;
			}
            string checkAmountText = CellUtils.GetCellStringInEditing(cell, project.CheckAmountPosition);
			if (checkAmountText.IsNullOrWhiteSpace())
			{
				return;
			}

			if (!double.TryParse(checkAmountText, out double checkAmount))
			{
				return;
			}

			string checkRecord;
			string checkResult;
			if (random)
			{
				double passAmountPercent;
				double passAmount;
				double noPassAmount;
				if (project.IsPrimary)
				{
					passAmount = checkAmount;
					noPassAmount = 0;
					passAmountPercent = 100;
				}
				else
				{
					// The pass count is rounded up from the edited check amount, so 93% of 7 gives
					// ceil(6.51) = 7.
					passAmount = Convert.ToInt32(Math.Ceiling(checkAmount * getPassPercentFunc() / 100));
					noPassAmount = checkAmount - passAmount;
					passAmountPercent = checkAmount == 0 ? 0 : Math.Round(passAmount / checkAmount, saveNumber, MidpointRounding.AwayFromZero) * 100;
				}
				checkResult = passAmountPercent.ToString(decimalpoint) + "%";

				//生成记录表
				checkRecord = recordFormat?.Replace("{总数}", checkAmount.ToString())?.Replace("{合格率}", passAmountPercent.ToString(decimalpoint) + "%")
				  ?.Replace("{不合格数}", noPassAmount.ToString())?.Replace("{合格数}", passAmount.ToString());
				// The cast truncates the check amount, so 7.5 gives 7 for the random areas while
				// the record still shows 7.5.
				BuildOriginalRecord(cell, project, (int)checkAmount, passAmount, noPassAmount, passAmountPercent.ToString(decimalpoint) ?? "", randomPrecision, randomLess2Precision, unPassRandomNumberShowTag, randomFailNumberIconType);

			}
			else
			{
				// In non-random mode, only the total placeholder is filled and the result is
				// emptied.
				checkResult = string.Empty;
				checkRecord = recordFormat?.Replace("{总数}", checkAmount.ToString())?.Replace("{合格率}", " ")?.Replace("{不合格数}", " ")?.Replace("{合格数}", " ");
			}

			if (project.RecordPosition != null)
			{
				CellUtils.SetCellString(cell, project.RecordPosition, checkRecord);
			}

			if (project.ResultPosition != null)
			{
				CellUtils.SetCellString(cell, project.ResultPosition, checkResult);
			}
		}


		/// <summary>
		/// Parses the counts or percent from the edited record text, using the record format. It
		/// does nothing unless the record has text and a result cell exists.
		/// </summary>
		private void ChangeRecord(AxCell cell, Project project, bool random, string recordFormat,
            int randomPrecision = 2,
            int randomLess2Precision = 2, bool unPassRandomNumberShowTag = false, RandomFailNumberIconType randomFailNumberIconType = RandomFailNumberIconType.ShanJiaoXing)
		{
            string recordText = CellUtils.GetCellStringInEditing(cell, project.RecordPosition);
			if (recordText.IsNullOrWhiteSpace())
			{
				return;
			}

			if (project.ResultPosition == null)
			{
				return;
			}


			// A record that holds both counts recomputes the rate and the random cells. A record
			// that holds only a percent copies it through and leaves the random cells as they are.
			JianCheckResultUtils.GetNumberFromContent(recordFormat, recordText, out double? checkAmount, out double? passAmount, out double? passRate, out int? percent);

			if (checkAmount.HasValue && passAmount.HasValue)
			{
				// For example, 17 passed of 20 gives 0.85, which becomes 85. The fail count of 3
				// is passed to the random areas.
				double passRatePercent = checkAmount.Value == 0 ? 0 : Math.Round(passAmount.Value / checkAmount.Value, saveNumber, MidpointRounding.AwayFromZero) * 100;
				CellUtils.SetCellString(cell, project.ResultPosition, passRatePercent.ToString(decimalpoint) + "%");

				BuildOriginalRecord(cell, project, (int)checkAmount.Value, passAmount.Value, checkAmount.Value - passAmount.Value, passRatePercent.ToString(decimalpoint) ?? "", randomPrecision, randomLess2Precision, unPassRandomNumberShowTag, randomFailNumberIconType);
			}
			else if (percent.HasValue)
			{
				// The parsed percent is an integer and is written without the shared format, for
				// example "85%".
				CellUtils.SetCellString(cell, project.ResultPosition, $"{percent.Value}%");
			}
		}

		/// <summary>
		/// Recomputes the record and result from the typed check and pass counts. Both cells must
		/// hold numbers, or nothing changes.
		/// </summary>
		private void ChangePassAmount(AxCell cell, Project project, bool random, string recordFormat,
            int randomPrecision = 2,
            int randomLess2Precision = 2, bool unPassRandomNumberShowTag = false, RandomFailNumberIconType randomFailNumberIconType = RandomFailNumberIconType.ShanJiaoXing)
		{
            string checkAmountText = CellUtils.GetCellStringInEditing(cell, project.CheckAmountPosition);
			if (checkAmountText.IsNullOrWhiteSpace())
			{
				return;
			}

			if (!double.TryParse(checkAmountText, out double checkAmount))
			{
				return;
			}

            string passAmountText = CellUtils.GetCellStringInEditing(cell, project.PassAmountPosition);
			if (passAmountText.IsNullOrWhiteSpace())
			{
				return;
			}

			if (!double.TryParse(passAmountText, out double passAmount))
			{
				return;
			}

			string record;
			string result;
			if (random)
			{
				// In non-random mode the typed pass count is not used for the record or the random
				// cells.
				double noPassAmount = checkAmount - passAmount;
				// For example, 18 passed of 20 gives 0.9, which becomes 90. With the "0.0" format
				// the result reads "90.0%".
				double passAmountPercent = checkAmount == 0 ? 0 : Math.Round(passAmount / checkAmount, saveNumber, MidpointRounding.AwayFromZero) * 100;
				result = passAmountPercent.ToString(decimalpoint) + "%";

				//生成记录表
				record = recordFormat?.Replace("{总数}", checkAmount.ToString())?.Replace("{合格率}", passAmountPercent.ToString(decimalpoint) + "%")
				  ?.Replace("{不合格数}", noPassAmount.ToString())?.Replace("{合格数}", passAmount.ToString());

				BuildOriginalRecord(cell, project, (int)checkAmount, passAmount, noPassAmount, passAmountPercent.ToString(decimalpoint) ?? "", randomPrecision, randomLess2Precision, unPassRandomNumberShowTag, randomFailNumberIconType);
			}
			else
			{
				result = string.Empty;
				record = recordFormat?.Replace("{总数}", checkAmount.ToString())?.Replace("{合格率}", " ")?.Replace("{不合格数}", " ")?.Replace("{合格数}", " ");
			}

			if (project.RecordPosition != null)
			{
				CellUtils.SetCellString(cell, project.RecordPosition, record);
			}

			if (project.ResultPosition != null)
			{
				CellUtils.SetCellString(cell, project.ResultPosition, result);
			}
		}

		/// <summary>
		/// Only a "/" typed into the total cell has an effect. Any other text leaves the other
		/// cells as they are.
		/// </summary>
		private void ChangeTotalAmount(AxCell cell, Project project)
		{
			if (project.TotalPosition == null)
			{
				return;
			}

			string totalAmount = CellUtils.GetCellStringInEditing(cell, project.TotalPosition);
			if (totalAmount.IsNullOrWhiteSpace())
			{
				return;
			}

			// A "/" in the total cell marks every dependent cell of the project as not applicable.
			if (totalAmount.Trim() == "/")
			{
				CellUtils.SetCellString(cell, project.MinCheckAmountPosition, "/");
				CellUtils.SetCellString(cell, project.CheckAmountPosition, "/");
				CellUtils.SetCellString(cell, project.RecordPosition, "/");
				CellUtils.SetCellString(cell, project.ResultPosition, "/");
			}
		}

		/// <summary>
		/// Mirrors ChangeTotalAmount for the minimum-check cell. A "/" here also marks the total
		/// cell, when one exists.
		/// </summary>
		private void ChangeMinCheckAmount(AxCell cell, Project project)
		{
			if (project.MinCheckAmountPosition == null)
			{
				return;
			}

			string minCheckAmount = CellUtils.GetCellStringInEditing(cell, project.MinCheckAmountPosition);
			if (minCheckAmount.IsNullOrWhiteSpace())
			{
				return;
			}

			if (minCheckAmount.Trim() == "/")
			{
				if (project.TotalPosition != null)
				{
					CellUtils.SetCellString(cell, project.TotalPosition, "/");
				}

				CellUtils.SetCellString(cell, project.CheckAmountPosition, "/");
				CellUtils.SetCellString(cell, project.RecordPosition, "/");
				CellUtils.SetCellString(cell, project.ResultPosition, "/");
			}
		}

		/// <summary>
		/// The logger field is static, so each new instance replaces the logger that every instance
		/// uses.
		/// </summary>
		public JianV41CommandHanlders(ICommandSender commandSender, ILogFactory logFactory)
		{
			_commandSender = commandSender;
			_logFactory = logFactory;
			_log = logFactory.Create<JianV41CommandHanlders>();
            
		}

		/// <summary>
		/// Does nothing unless the sheet has a Jian layout with a capacity position and at least
		/// one project.
		/// </summary>
		public void Handle(JianV4CellChangeCommand command)
		{
			Jian jianV4 = JianUtils.GetJian(command.Cell);
			if (jianV4 == null)
			{
				return;
			}

			if (jianV4.CapacityPosition == null)
			{
				return;
			}

			if (jianV4.Projects == null || jianV4.Projects.Count == 0)
			{
				return;
			}

			CellPosition changePosition = command.ChangePosition;

			// A capacity change rebuilds every project. Any other cell is matched against every
			// project, so a cell shared by several projects updates each of them.
			if (jianV4.CapacityPosition.EqualPosition(changePosition))
			{
				ChangeCapacity(command.Cell, jianV4, command.BuildRandom, command.GetPassPercentFunc, command.CheckRecordFormatContent, command.IsCopySourceTable, command.OriginalCapacity, command.JianCheckResultFormatContent, command.JianCheckRecordAllCapacityFormat, command.RandomPrecision, command.RandomLess2Precision, command.UnPassRandomNumberShowTag, command.RandomFailNumberIcon);
			}
			else
			{
				foreach (Project project in jianV4.Projects)
				{
					// These checks are not exclusive. If one position plays two roles in a
					// project, both handlers run, in this order.
					if (changePosition.EqualPosition(project.CheckAmountPosition))
					{
						ChangeCheckAmount(command.Cell, project, command.BuildRandom, command.GetPassPercentFunc, command.CheckRecordFormatContent, command.RandomPrecision, command.RandomLess2Precision, command.UnPassRandomNumberShowTag, command.RandomFailNumberIcon);
					}

					if (changePosition.EqualPosition(project.RecordPosition))
					{
						ChangeRecord(command.Cell, project, command.BuildRandom, command.CheckRecordFormatContent, command.RandomPrecision, command.RandomLess2Precision, command.UnPassRandomNumberShowTag, command.RandomFailNumberIcon);
					}

					if (changePosition.EqualPosition(project.PassAmountPosition))
					{
						ChangePassAmount(command.Cell, project, command.BuildRandom, command.CheckRecordFormatContent, command.RandomPrecision, command.RandomLess2Precision, command.UnPassRandomNumberShowTag, command.RandomFailNumberIcon);
					}

					if (changePosition.EqualPosition(project.TotalPosition))
					{
						ChangeTotalAmount(command.Cell, project);
					}

					if (changePosition.EqualPosition(project.MinCheckAmountPosition))
					{
						ChangeMinCheckAmount(command.Cell, project);
					}
				}
			}
		}

		/// <summary>
		/// The format text is stored as given even when it is not one of the three known formats.
		/// In that case saveNumber keeps its earlier value.
		/// </summary>
		public void Handle(ChangePercisionCommand command)
		{
			var precision = command.Decimalpoint;
			decimalpoint = precision;
            // The rate is rounded as a fraction before the multiply by 100, so it needs two more
            // decimal places than the display format. For example "0.0" gives 3 places, so 0.8333
            // becomes 0.833 and then 83.3%. Any other text keeps the previous saveNumber.
            if (precision == "0.0")
            saveNumber = 3; else if (precision == "0.00") saveNumber = 4; else if (precision == "0.000") saveNumber = 5;
        }
		/// <summary>
		/// Maps a digit count to a format string. Points 0 to 3 give "0" to "0.000", and any other
		/// value gives "0".
		/// </summary>
		public void Handle(InitialDecimalPoint command)
		{
			int point = command.DecimalPoint;
            if (point == 0) decimalpoint = "0"; else if (point == 1) decimalpoint = "0.0"; else if (point == 2) decimalpoint = "0.00"; else if (point == 3) decimalpoint = "0.000"; else decimalpoint = "0";
            // This keeps the same two-extra-digits rule as the precision command. It follows the
            // raw point value even when the format falls back to "0", so a point of 5 gives a "0"
            // format but rounds to 7 places.
            saveNumber = point + 2;
        }
	}
}
