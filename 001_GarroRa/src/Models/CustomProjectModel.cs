namespace GarroRa.Models
{
    /// <summary>
    /// 导入的自定义工程
    /// </summary>
    public class CustomProjectModel
    {
    }
}
