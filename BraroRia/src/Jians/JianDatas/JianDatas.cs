/*
 * Plain data holders: each CheckAmount pairs one cell position with integer amounts keyed by part,
 * and JianData lists them.
 */
using System.Collections.Generic;

namespace BraroRia.Jians.JianDatas
{
    public class CheckAmount
    {
        // 检验批容量位置
        public NY.Cell.Models.CellPosition Position { get; set; }

        // 部位 - 检验批容量
        public Dictionary<string, int> PartAmount { get; set; }
    }

    public class JianData
    {
        public List<CheckAmount> CheckAmounts { get; set; }
    }

}
