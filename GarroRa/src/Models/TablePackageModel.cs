using System;
using System.Collections.Generic;

namespace GarroRa.Models
{
    /// <summary>
    /// 获取资料包模型
    /// </summary>
    public class TablePackageModel
    {
        /// <summary>
        /// 获取或设置资料包Id
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 获取或设置父级资料包Id
        /// </summary>
        public long? ParentId { get; set; }
        /// <summary>
        /// 获取或设置资料包名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 获取或设置关联的合同商务包资料Id
        /// </summary>
        public long? DBTablePackageId { get; set; }
        /// <summary>
        /// 获取或设置资料包描述
        /// </summary>
        public string Descript { get; set; }
        /// <summary>
        /// 获取或设置排序号
        /// </summary>
        public int SortNo { get; set; }
        /// <summary>
        /// 获取或设置资料包是否隐藏
        /// </summary>
        public bool IsHidden { get; set; }
        /// <summary>
        /// 获取或设置该资料关联的工作表列表
        /// </summary>
        public List<TablePackageItemModel> Items { get; set; }

        /// <summary>
        /// 获取或设置计划完成日期
        /// </summary>
        public DateTime? PlannedCompletionDate { get; set; }
    }
}
