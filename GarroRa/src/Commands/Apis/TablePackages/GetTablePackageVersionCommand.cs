/*
 * Bus command with no input; one property carries back a version.
 */
namespace GarroRa.Commands.Apis.TablePackages
{
    /// <summary>
    /// 获取资料包版本的命令
    /// </summary>
    class GetTablePackageVersionCommand : NY.Common.Bus.Command
    {
        public int ReturnTablePackageVersion { get; set; }
    }
}
