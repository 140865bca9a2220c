using System.ComponentModel;

namespace GarroRa.Models
{
    /// <summary>
    /// 资料节点状态
    /// </summary>
    public enum InfoState
    {
        /// <summary>
        /// 草稿
        /// </summary>
        [Description("草稿")]
        Draft = 0,
        /// <summary>
        /// 提交资料给监理或档案员
        /// </summary>
        [Description("提交")]
        Submitting = 1,

        /// <summary>
        /// 提交资料给监理或档案员
        /// </summary>
        [Description("提交")]
        Submitted = 2,

        /// <summary>
        /// 提交没审批通过
        /// </summary>
        [Description("失败")]
        SubmitFail = 3,
        /// <summary>
        /// 归档无签章
        /// </summary>
        [Description("归档无签章")]
        SubmitedWithoutSign = 10,

        /// <summary>
        /// 返回给编制人
        /// </summary>
        [Description("退回")]
        SigntureBack = 101,

        /// <summary>
        /// 已生成签章
        /// </summary>
        [Description("完成")]
        SigntrueCompleted = 102,
    }
}
