/*
 * Builds the paths of local data files, each under RootPath. Before handing a path back, it makes
 * sure the path's folder exists, so callers can write to it straight away. Every public getter
 * goes through GetPath with fixed subfolder names. Numeric ids and the guid become file names, and
 * in the change list's case the project id becomes a folder.
 */
using System;
using System.IO;

namespace GarroRa.Utils
{
    /// <summary>
    /// 本地数据文件的路径。所有文件都放在 RootPath 之下，取路径时其所在文件夹即已建好
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// 本地数据根目录，缺省为用户的本地应用数据目录下的 GarroRa
        /// </summary>
        public static string RootPath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarroRa");

        /// <summary>
        /// Path.Combine(names) joins the parts first, so GetPath("changed", "7", "list.json") gives
        /// RootPath\changed\7\list.json; CreateDirectory then builds RootPath\changed\7 and does
        /// nothing if it is already there.
        /// </summary>
        private static string GetPath(params string[] names)
        {
            var path = Path.Combine(RootPath, Path.Combine(names));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public static string GetAppSettingsFilePath() => GetPath("settings.json");
        public static string GetSearchKeywordFilePath() => GetPath("appdata", "searchKeywords.json");
        public static string GetReplaceKeywordFilePath() => GetPath("appdata", "replaceKeywords.json");
        public static string GetReplaceTextFilePath() => GetPath("appdata", "replaceTexts.json");
        public static string GetDefaultBydFilePath() => GetPath("appdata", "defaultByd.txt");
        public static string GetReplaceProjectProfileFilePath() => GetPath("appdata", "replaceProjectProfile.txt");
        public static string GetTablePackageIdsFilePath() => GetPath("appdata", "tablePackageIds.json");
        public static string GetCellPath(long fileId) => GetPath("cells", fileId.ToString());
        public static string GetMbCellPath(long cellInfoId) => GetPath("mbcells", cellInfoId.ToString());
        /// <summary>
        /// Only the template path gets an extension (.b64); the other id-based paths are the bare
        /// id.
        /// </summary>
        public static string GetMbXmlTemplatePath(long templateId) => GetPath("mbxml", templateId + ".b64");
        public static string GetSelfMbCellPath(long cellFileId) => GetPath("selfmbcells", cellFileId.ToString());
        public static string GetBaoYanDanMbCellPath(long cellFileId) => GetPath("bydcells", cellFileId.ToString());
        /// <summary>
        /// One file per template id and version pair, e.g. id 12 with version 3 gives mbdata\12_3.
        /// </summary>
        public static string GetMbDataFilePath(long mbId, int mbVersion) => GetPath("mbdata", $"{mbId}_{mbVersion}");
        /// <summary>
        /// The change list and the changed files of a project share one folder,
        /// changed\&lt;projectId&gt;, so both getters create the same directory.
        /// </summary>
        public static string GetChangeCellListPath(long projectId) => GetPath("changed", projectId.ToString(), "list.json");
        public static string GetChangeCellPath(long projectId, string guid) => GetPath("changed", projectId.ToString(), guid);
    }
}
