using NY.Common.Bus;

namespace GarroRa.Events.Lis
{
    /// <summary>
    /// 加载立式全部数据
    /// </summary>
    internal class LoadLiEvent : Event
    {
        /// <summary>
        /// 加载的立式数量
        /// </summary>
        public int LiAmount { get; set; }
    }
}
