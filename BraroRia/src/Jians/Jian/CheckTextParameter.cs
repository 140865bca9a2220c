using System.Collections.Generic;

namespace BraroRia.Jians.Jian {
    /// <summary>
    /// 检验文本内容参数
    /// </summary>
    class CheckTextParameter {
        /// <summary>
        /// 合格文本
        /// </summary>
        public List<string> PassTexts { get; set; }
        /// <summary>
        /// 不合格文本
        /// </summary>
        public List<string> NoPassTexts { get; set; }
    }
}
