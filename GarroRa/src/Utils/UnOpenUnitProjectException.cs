/*
 * A BizException with a fixed message, raised when an operation needs an open unit project.
 */
using NY.Common.Exceptions;

namespace GarroRa.Utils
{
    /// <summary>
    /// 没有打开单位工程时执行了需要单位工程的操作
    /// </summary>
    public class UnOpenUnitProjectException : BizException
    {
        public UnOpenUnitProjectException() : base("请先打开单位工程")
        {
        }
    }
}
