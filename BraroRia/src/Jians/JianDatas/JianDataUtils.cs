/*
 * Keeps one JianData per cell control as JSON text in a single string variable, so SaveJianData,
 * GetJianData and ClearJianData all act on the same stored value.
 */
using NY.Cell;
using Newtonsoft.Json;

namespace BraroRia.Jians.JianDatas
{
    public class JianDataUtils
    {
        public static JianData GetJianData(AxCELL50LibU.AxCell cell)
        {
            string str = CellUtils.GetStringVarContent(cell, "global_jian_real_data");
            // An empty or null string returns null instead of an object, so callers must check the
            // result.
            if (!string.IsNullOrEmpty(str))
            {
                return JsonConvert.DeserializeObject<JianData>(str);
            }
            return null;
        }

        public static void SaveJianData(AxCELL50LibU.AxCell cell, JianData jianData)
        {
            var json = JsonConvert.SerializeObject(jianData);
            CellUtils.SetStringVarContent(cell, "global_jian_real_data", json);
        }

        public static void ClearJianData(AxCELL50LibU.AxCell cell)
        {
            CellUtils.DeleteVar(cell, "global_jian_real_data");
        }
    }
}
