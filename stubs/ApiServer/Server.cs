// Stand-in for the web API server (the "site") that GarroRa's ApiHandlers and MasterApiHandlers call, and for its
// sign-in and file storage. Not the maker's server: a small store written from the client's calls
// (GarroRa/src/Handlers/ApiHandlers.cs, MasterApiHandlers.cs).
//
// Contract with the client's ApiRequest:
// * Routes: {base}/clientApi/{projectId}/{path} (ApiHandlers) and {base}/clientApi/project/{path} (MasterApiHandlers);
//   paths as in ApiPaths (matched ignoring letter case). GET takes the query; POST takes a JSON body with the C#
//   property names of ApiModels (Newtonsoft defaults: enums as ints, Dictionary<long,int> as an object with string keys).
// * Every /clientApi route but the session needs the HTTP header `token` with a token that the session handed out.
// * Success: HTTP 200, the body is the JSON of the result itself (no envelope; a string result is a JSON string
//   literal); routes whose result the client ignores answer 200 with an empty body.
// * Failure: a non-2xx status with the message as plain UTF-8 text; the client throws BizException(message).
// * Link contents: the session's unit projects and common/getLinkSettings answer every code of GlobalSettings.Links
//   (the client reads them by code without checking), "" where the unit project has no content.
// * Sign-in is not rebuilt: GET {base}/clientApi/session?projectId=N answers the start's session (see Session()).
//   It always answers unpaid: OnTrial true with the positive TrialTimes of the data file.
// * Files: common/getTempFileUploadInfo hands out {PutUrl={base}/upload/{key}, Authorization, FilePath=temp/{key}/{name}};
//   PUT {PutUrl} with header Authorization stores the bytes; a *FilePath sent to info/add and the others becomes a
//   record of Files, whose id is returned. common/getFileUrl(2) and mb/getCellFileUrl answer {base}/files/{id}, which
//   serves the bytes. mb/getProjectMbs and mb/getMbInfo give MbDataUrl={base}/mbdata/{mbId}: the template package
//   {"Nodes":[MbNodes of that MbId]} as plain JSON text (the client decrypts it as it comes and caches it so; the
//   stand-in's decryption passes plain text through).
//
// Data file: one JSON object, read at start and written back after every change (pass a copy of demo-data.json).
//   Session {BuyPageUrl, TrialTimes, GongLuEnabled, LoginType {ReadOnly, IsEnterpriseMode, IsManager, AllowStructed,
//     IsEditableLimit, IsOutputExcel, ProjectStationId, ProvinceFilterConfig}}
//   Projects [{Id, Name, Memo, Section (MyProjects|ManagedStations|JoinedProjects|EnterpriseProjects),
//     ProjectInformationType, IsSigned}],  UnitProjects [{Id, ProjectId, Name, PureName, LinkSettings {}}]
//   Mbs [MbModel + MbVersion], MbNodes [MbNodeModel], XmlTemplates [{Id, Content}], GlobalSettings {Links, BaoYanTables,
//   YuanShiTables}, Companies [{Id, ProjectId, CompanyType, CompanyName}], ArchiveCategories [[{Id, Code, Name, ParentId}]],
//   ClientCommands [{ProjectId, Index, CommandCode, CommandParameter}], Files [{Id, Name, Data (base64)}]
//   and what the client stores: Infos, Folders, InfoPackages, Attachments, TablePackages, SelfMbNodes, BaoYanDans, Axes,
//   SpaceSelfExamples, WbsNodes, SignSettings, SignFlows, LoginLogs, Tokens, NextId (ids are assigned from it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public class Server : IDisposable
    {
        private readonly string _dataFile;
        private readonly JObject _db;
        private readonly object _lock = new object();
        private readonly Dictionary<string, Func<Ctx, object>> _routes;
        private readonly Dictionary<string, Upload> _uploads = new Dictionary<string, Upload>();
        private HttpListener _listener;
        private Thread _thread;
        private string _base;
        private bool _changed;

        public Server(string dataFile)
        {
            _dataFile = dataFile;
            _db = (JObject)Parse(File.ReadAllText(dataFile, Encoding.UTF8));
            _routes = new Dictionary<string, Func<Ctx, object>>(StringComparer.OrdinalIgnoreCase);
            AddRoutes();
        }

        /// <summary>Listens on http://127.0.0.1:port/ (port 0: a free port) and returns that base URL, without a slash.</summary>
        public string Start(int port)
        {
            if (port == 0)
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
            }
            _base = "http://127.0.0.1:" + port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(_base + "/");
            _listener.Start();
            _thread = new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext hc;
                    try { hc = _listener.GetContext(); } catch { break; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(hc));
                }
            }) { IsBackground = true };
            _thread.Start();
            return _base;
        }

        public void Dispose()
        {
            try { _listener?.Stop(); _listener?.Close(); } catch { }
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono ApiServer.exe <port> <dataFile>");
                Environment.Exit(2);
            }
            var server = new Server(args[1]);
            Console.WriteLine("ApiServer listening on " + server.Start(int.Parse(args[0])));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// The sign-in stand-in: a new token for the project, the ClientLoginType flags, the project information type,
        /// the unit projects with their link settings, the buy page, the trial (always on) and the highway-module flag.
        /// </summary>
        public JObject Session(long projectId)
        {
            lock (_lock)
            {
                var project = Find("Projects", projectId);
                var s = (JObject)_db["Session"];
                var trialTimes = (int?)s["TrialTimes"] ?? 0;
                if (trialTimes <= 0)
                    throw new ApiException(500, "数据文件的试用次数 (Session.TrialTimes) 必须大于 0");
                var token = Guid.NewGuid().ToString("N");
                Coll("Tokens").Add(token);
                Add("LoginLogs", new JObject { ["Token"] = token, ["Time"] = DateTime.Now.ToString("s") }, projectId);
                Save();
                return new JObject
                {
                    ["Token"] = token,
                    ["ProjectId"] = projectId,
                    ["ProjectName"] = project["Name"],
                    ["ProjectInformationType"] = project["ProjectInformationType"],
                    ["LoginType"] = s["LoginType"],
                    ["UnitProjects"] = new JArray(Sorted(All("UnitProjects").Where(u => (long)u["ProjectId"] == projectId))
                        .Select(u => new JObject { ["Id"] = u["Id"], ["Name"] = u["Name"], ["PureName"] = u["PureName"], ["LinkSettings"] = LinkSettings(u) })),
                    ["BuyPageUrl"] = s["BuyPageUrl"],
                    ["OnTrial"] = true,
                    ["TrialTimes"] = trialTimes,
                    ["GongLuEnabled"] = (bool?)s["GongLuEnabled"] ?? false,
                };
            }
        }

        // ---------------------------------------------------------------- HTTP

        private class Ctx
        {
            public long P;
            public Dictionary<string, string> Q;
            public JObject B;
            public string Token;
            public string this[string name] => Q.TryGetValue(name, out var v) ? v : null;
            public long L(string name) => long.TryParse(this[name], out var v) ? v : throw new ApiException(400, "缺少参数 " + name);
        }

        private class Upload { public string Auth, Name; public long Length; public byte[] Data; }

        private class ApiException : Exception
        {
            public int Status;
            public ApiException(int status, string message) : base(message) { Status = status; }
        }

        private void Serve(HttpListenerContext hc)
        {
            var req = hc.Request;
            int status = 200;
            string type = "application/json; charset=utf-8";
            byte[] output = new byte[0];
            try
            {
                var segs = req.Url.AbsolutePath.Trim('/').Split('/');
                var q = HttpUtility.ParseQueryString(req.Url.Query, Encoding.UTF8);
                var ctx = new Ctx { Q = q.AllKeys.Where(k => k != null).ToDictionary(k => k, k => q[k], StringComparer.OrdinalIgnoreCase), Token = req.Headers["token"] };
                byte[] body;
                using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
                object result = null;
                lock (_lock)
                {
                    _changed = false;
                    if (req.HttpMethod == "GET" && segs.Length == 2 && segs[0] == "files")
                    {
                        output = Convert.FromBase64String((string)Find("Files", long.Parse(segs[1]))["Data"]);
                        type = "application/octet-stream";
                    }
                    else if (req.HttpMethod == "GET" && segs.Length == 2 && segs[0] == "mbdata")
                    {
                        var mbId = long.Parse(segs[1]);
                        var json = new JObject { ["Nodes"] = new JArray(All("MbNodes").Where(n => (long)n["MbId"] == mbId)) }.ToString(Formatting.None);
                        output = Encoding.UTF8.GetBytes(json);
                        type = "text/plain; charset=utf-8";
                    }
                    else if (req.HttpMethod == "PUT" && segs.Length == 2 && segs[0] == "upload")
                    {
                        if (!_uploads.TryGetValue(segs[1], out var u) || u.Auth != req.Headers["Authorization"])
                            throw new ApiException(403, "上传地址无效或授权不符");
                        if (u.Length > 0 && body.Length != u.Length)
                            throw new ApiException(400, $"上传长度 {body.Length} 与申请的 {u.Length} 不符");
                        u.Data = body;
                    }
                    else if (segs.Length >= 2 && segs[0].Equals("clientApi", StringComparison.OrdinalIgnoreCase))
                    {
                        if (segs.Length == 2 && segs[1] == "session")
                        {
                            result = Session(ctx.L("projectId"));
                        }
                        else
                        {
                            if (ctx.Token == null || !Coll("Tokens").Any(t => (string)t == ctx.Token))
                                throw new ApiException(401, "未登录或登录已失效");
                            var rest = long.TryParse(segs[1], out ctx.P) ? segs.Skip(2) : segs.Skip(1);
                            var key = req.HttpMethod + " " + string.Join("/", rest);
                            if (!_routes.TryGetValue(key, out var route))
                                throw new ApiException(404, "没有这个接口: " + key);
                            if (req.HttpMethod == "POST")
                                ctx.B = Parse(Encoding.UTF8.GetString(body)) as JObject ?? throw new ApiException(400, "请求体不是 JSON 对象");
                            result = route(ctx);
                        }
                        if (result != null)
                            output = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
                    }
                    else throw new ApiException(404, "没有这个地址: " + req.Url.AbsolutePath);
                    if (_changed) Save();
                }
            }
            catch (Exception e)
            {
                status = e is ApiException a ? a.Status : e is JsonException ? 400 : 500;
                type = "text/plain; charset=utf-8";
                output = Encoding.UTF8.GetBytes(e.Message);
            }
            try
            {
                hc.Response.StatusCode = status;
                hc.Response.ContentType = type;
                hc.Response.ContentLength64 = output.Length;
                hc.Response.OutputStream.Write(output, 0, output.Length);
                hc.Response.Close();
            }
            catch { }
        }

        // ---------------------------------------------------------------- store

        private static JToken Parse(string json)
        {
            using (var r = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(r);
        }

        private void Save()
        {
            var tmp = _dataFile + ".tmp";
            File.WriteAllText(tmp, _db.ToString(Formatting.Indented), new UTF8Encoding(false));
            if (File.Exists(_dataFile)) File.Delete(_dataFile);
            File.Move(tmp, _dataFile);
        }

        private JArray Coll(string name) => (JArray)(_db[name] ?? (_db[name] = new JArray()));

        private IEnumerable<JObject> All(string name) => Coll(name).Cast<JObject>();

        private static IEnumerable<JObject> Sorted(IEnumerable<JObject> list) => list.OrderBy(o => (int?)o["SortNo"] ?? 0).ThenBy(o => (long)o["Id"]);

        private JObject Find(string name, long id) =>
            All(name).FirstOrDefault(o => (long)o["Id"] == id) ?? throw new ApiException(404, $"{name} 中没有 Id={id}");

        private JObject Add(string name, JObject o, long projectId)
        {
            var id = (long?)_db["NextId"] ?? 1000;
            _db["NextId"] = id + 1;
            o["Id"] = id;
            if (o["ProjectId"] == null || o["ProjectId"].Type == JTokenType.Null) o["ProjectId"] = projectId;
            Coll(name).Add(o);
            Changed(o);
            return o;
        }

        private void Changed(JObject o)
        {
            _changed = true;
            if (o.ContainsKey("RowVer")) o["RowVer"] = BitConverter.GetBytes(DateTime.UtcNow.Ticks);
        }

        /// <summary>A new record holding the named fields of the body (missing ones null).</summary>
        private static JObject Pick(JObject b, params string[] fields) => new JObject(fields.Select(f => new JProperty(f, b[f]?.DeepClone())));

        /// <summary>Copies the named fields of the body onto record Id = body[idField].</summary>
        private object Set(Ctx c, string name, string idField, params string[] fields)
        {
            var o = Find(name, (long)c.B[idField]);
            foreach (var f in fields) o[f] = c.B[f]?.DeepClone();
            Changed(o);
            return null;
        }

        /// <summary>Sets field to the value of each id of a {id: value} object.</summary>
        private object SetEach(string name, JToken idAndValues, string field, Func<JObject, bool> within = null)
        {
            foreach (var p in (idAndValues as JObject ?? new JObject()).Properties())
            {
                var o = Find(name, long.Parse(p.Name));
                if (within != null && !within(o)) throw new ApiException(400, $"{name} Id={p.Name} 不属于此处");
                o[field] = p.Value;
                Changed(o);
            }
            return null;
        }

        private object List(Ctx c, string name, string field = "ProjectId", string query = null) =>
            new JArray(Sorted(All(name).Where(o => field == "ProjectId" ? (long)o["ProjectId"] == c.P : (long?)o[field] == c.L(query))));

        /// <summary>Deletes a record with its descendants (parentField: its tree, or null).</summary>
        private object Delete(string name, long id, string parentField = null)
        {
            var o = Find(name, id);
            if (parentField != null)
                foreach (var child in All(name).Where(x => (long?)x[parentField] == id).ToList())
                    Delete(name, (long)child["Id"], parentField);
            o.Remove();
            _changed = true;
            return null;
        }

        /// <summary>up / down swap with the sibling; upGrade moves it after its parent; downGrade under the previous sibling.</summary>
        private object Move(string name, string parentField, long id, string op)
        {
            var o = Find(name, id);
            List<JObject> Siblings(long? parent) => Sorted(All(name).Where(x =>
                (long)x["ProjectId"] == (long)o["ProjectId"] && (long?)x["UnitProjectId"] == (long?)o["UnitProjectId"] && (long?)x[parentField] == parent)).ToList();
            var sibs = Siblings((long?)o[parentField]);
            var i = sibs.IndexOf(o);
            if (op == "up" && i > 0) { sibs.RemoveAt(i); sibs.Insert(i - 1, o); }
            else if (op == "down" && i < sibs.Count - 1) { sibs.RemoveAt(i); sibs.Insert(i + 1, o); }
            else if (op == "upGrade" && o[parentField]?.Type == JTokenType.Integer)
            {
                var parent = Find(name, (long)o[parentField]);
                sibs.Remove(o);
                Renumber(sibs);
                sibs = Siblings((long?)parent[parentField]);
                sibs.Insert(sibs.IndexOf(parent) + 1, o);
                o[parentField] = parent[parentField]?.DeepClone();
            }
            else if (op == "downGrade" && i > 0)
            {
                var previous = sibs[i - 1];
                sibs.Remove(o);
                Renumber(sibs);
                sibs = Siblings((long)previous["Id"]);
                sibs.Add(o);
                o[parentField] = previous["Id"];
            }
            Renumber(sibs);
            Changed(o);
            return null;
        }

        private void Renumber(List<JObject> list)
        {
            for (var k = 0; k < list.Count; k++) list[k]["SortNo"] = k + 1;
            _changed = true;
        }

        /// <summary>Turns an uploaded temp path into a file record; null for no path.</summary>
        private long? FileFromPath(JToken path, long projectId)
        {
            var p = (string)path;
            if (string.IsNullOrEmpty(p)) return null;
            var parts = p.Split('/');
            if (parts.Length < 3 || parts[0] != "temp" || !_uploads.TryGetValue(parts[1], out var u) || u.Data == null)
                throw new ApiException(400, "文件未上传: " + p);
            _uploads.Remove(parts[1]);
            return (long)Add("Files", new JObject { ["Name"] = u.Name, ["Data"] = Convert.ToBase64String(u.Data) }, projectId)["Id"];
        }

        private string FileUrl(long id) { Find("Files", id); return _base + "/files/" + id; }

        private JObject Status(int code, string message) => new JObject { ["Code"] = code, ["Message"] = message };

        private JObject WithDataUrl(JObject mb) { var m = (JObject)mb.DeepClone(); m["MbDataUrl"] = _base + "/mbdata/" + mb["MbId"]; return m; }

        private void BumpVersion(string name, long id, string field) { var o = Find(name, id); o[field] = ((long?)o[field] ?? 0) + 1; _changed = true; }

        private object CopyTree(Ctx c, string name, string parentField, JToken nodes, Action<JObject, JObject> fill)
        {
            var newIds = new Dictionary<long, long>();
            var list = (nodes as JArray ?? new JArray()).Cast<JObject>().ToList();
            // Parents before children, so a copied child finds its copied parent.
            foreach (var n in list.OrderBy(n => Depth(list, n, parentField)).ThenBy(n => (int?)n["SortNo"] ?? 0))
            {
                var o = new JObject();
                fill(n, o);
                var parent = (long?)n[parentField];
                o[parentField] = parent != null && newIds.ContainsKey(parent.Value) ? (JToken)newIds[parent.Value] : null;
                o["ProjectId"] = c.P;
                newIds[(long)n["Id"]] = (long)Add(name, o, c.P)["Id"];
            }
            return null;
        }

        private static int Depth(List<JObject> list, JObject n, string parentField)
        {
            var d = 0;
            for (var p = (long?)n[parentField]; p != null && d < 100; d++)
                p = (long?)list.FirstOrDefault(x => (long)x["Id"] == p)?[parentField];
            return d;
        }

        private JObject UnitProject(long id) => Find("UnitProjects", id);

        /// <summary>The unit project's link contents under every code of GlobalSettings.Links, "" where it has none.</summary>
        private JObject LinkSettings(JObject u)
        {
            var all = new JObject(((JArray)_db["GlobalSettings"]?["Links"] ?? new JArray()).Select(l => new JProperty((string)l["Id"], "")));
            all.Merge(u["LinkSettings"]);
            return all;
        }

        // ---------------------------------------------------------------- routes

        private void R(string key, Func<Ctx, object> f) => _routes.Add(key, f);

        private void AddRoutes()
        {
            // common
            R("GET common/logout", c => { Coll("Tokens").Where(t => (string)t == c.Token).ToList().ForEach(t => t.Remove()); _changed = true; return null; });
            R("GET common/deleteLoginLog", c => { All("LoginLogs").Where(l => (string)l["Token"] == c.Token).ToList().ForEach(l => l.Remove()); _changed = true; return null; });
            R("POST common/saveLinkSettings", c => { var u = UnitProject((long)c.B["UnitProjectId"]); u["LinkSettings"] = c.B["LinkAndSettings"] as JObject ?? new JObject(); _changed = true; return null; });
            R("GET common/getLinkSettings", c => LinkSettings(UnitProject(c.L("unitProjectId"))));
            R("GET common/getGlobalSettings", c => _db["GlobalSettings"] ?? new JObject());
            R("GET common/getTempFileUploadInfo", c =>
            {
                var key = Guid.NewGuid().ToString("N");
                var name = c["fileName"] ?? "file";
                var u = _uploads[key] = new Upload { Auth = Guid.NewGuid().ToString("N"), Name = name, Length = long.TryParse(c["fileLength"], out var n) ? n : 0 };
                return new JObject { ["Authorization"] = u.Auth, ["PutUrl"] = _base + "/upload/" + key, ["FilePath"] = "temp/" + key + "/" + name };
            });
            R("GET common/getFileUrl", c => FileUrl(c.L("fileId")));
            R("GET common/getFileUrl2", c => FileUrl(c.L("fileId")));
            R("GET common/report", c => new JArray(All("ClientCommands").Where(m => (long)m["ProjectId"] == c.P && (long)m["Index"] > c.L("clientRequestIndex"))
                .OrderBy(m => (long)m["Index"]).Select(m => new JObject { ["CommandCode"] = m["CommandCode"], ["CommandParameter"] = m["CommandParameter"] })));

            // official template catalogue (read from the data file)
            R("GET mb/getCellFileUrl", c => FileUrl(c.L("cellInfoId")));
            R("GET mb/getXmlTemplate", c => (string)Find("XmlTemplates", c.L("xmlTemplateId"))["Content"]);
            R("GET mb/getAllowStructed", c => new JObject { ["AllowStructed"] = (bool?)_db["Session"]?["LoginType"]?["AllowStructed"] ?? false });
            R("GET mb/getNode", c => Find("MbNodes", c.L("nodeId")));
            R("GET mb/getProjectMbs", c => new JArray(All("Mbs").Select(WithDataUrl)));
            R("GET mb/getMbInfo", c =>
            {
                var node = Find("MbNodes", c.L("mbNodeId"));
                var mb = All("Mbs").FirstOrDefault(m => (long)m["MbId"] == (long)node["MbId"]) ?? throw new ApiException(404, "模板包不存在: " + node["MbId"]);
                return new JObject { ["MbId"] = mb["MbId"], ["MbVersion"] = mb["MbVersion"], ["MbDataUrl"] = WithDataUrl(mb)["MbDataUrl"], ["MbNodeId"] = node["Id"] };
            });

            // records (infos), folders, attachments
            R("POST info/add", c =>
            {
                var tableFileId = FileFromPath(c.B["TableCellFilePath"], c.P) ?? throw new ApiException(400, "缺少表格文件 TableCellFilePath");
                var o = Pick(c.B, "UnitProjectId", "OfficialMb", "FolderId", "Title", "SortNo", "SerialNumber");
                o["MbNodeId"] = c.B["MbId"];
                o["TableCellFileId"] = tableFileId;
                o["BaoYanCellFileId"] = FileFromPath(c.B["BaoYanCellFilePath"], c.P);
                o["YuanShiCellFileId"] = FileFromPath(c.B["YuanShiCellFilePath"], c.P);
                o["Printed"] = false; o["State"] = 0; o["HasAttachment"] = false;
                Add("Infos", o, c.P);
                return new JObject { ["Id"] = o["Id"], ["TableCellFileId"] = o["TableCellFileId"], ["BaoYanCellFileId"] = o["BaoYanCellFileId"], ["YuanShiCellFileId"] = o["YuanShiCellFileId"] };
            });
            R("POST info/addAttachment", c =>
            {
                var info = Find("Infos", (long)c.B["InfoId"]);
                var o = Pick(c.B, "InfoId", "FileName", "Title", "Type");
                o["FileId"] = FileFromPath(c.B["FilePath"], c.P);
                Add("Attachments", o, c.P);
                info["HasAttachment"] = true;
                return null;
            });
            R("POST info/addFolder", c => new JObject { ["Id"] = Add("Folders", Pick(c.B, "UnitProjectId", "OfficialMb", "MbNodeId", "Name", "SortNo"), c.P)["Id"] });
            R("GET info/infos", c => new JArray(Sorted(All("Infos").Where(o => (long)o["UnitProjectId"] == c.L("unitProjectId") && !((bool?)o["Trashed"] ?? false)))));
            R("GET info/folders", c => List(c, "Folders", "UnitProjectId", "unitProjectId"));
            R("GET info/trash", c =>
            {
                var info = Find("Infos", c.L("id"));
                info["Trashed"] = true;
                foreach (var p in All("InfoPackages"))
                    ((JArray)p["Items"]).Where(i => (long)i["InfoId"] == c.L("id")).ToList().ForEach(i => i.Remove());
                Changed(info);
                return null;
            });
            R("GET info/deleteFolder", c =>
            {
                foreach (var info in All("Infos").Where(o => (long?)o["FolderId"] == c.L("id"))) info["FolderId"] = null;
                return Delete("Folders", c.L("id"));
            });
            R("POST info/updateCell", c =>
            {
                var info = Find("Infos", (long)c.B["InfoId"]);
                var id = FileFromPath(c.B["CellFilePath"], c.P) ?? throw new ApiException(400, "缺少 CellFilePath");
                info[CellField((int)c.B["CellFileType"])] = id;
                Changed(info);
                return new JObject { ["CellFileId"] = id };
            });
            R("POST info/removeCell", c =>
            {
                var type = (int)c.B["CellFileType"];
                if (type == 1) throw new ApiException(400, "表格文件不能移除");
                var info = Find("Infos", (long)c.B["InfoId"]);
                info[CellField(type)] = null;
                Changed(info);
                return null;
            });
            R("POST info/updateTitle", c => Set(c, "Infos", "Id", "Title"));
            R("POST info/updatePrintState", c => Set(c, "Infos", "Id", "Printed"));
            R("POST info/updateCellState", c => Set(c, "Infos", "Id", "State"));
            R("POST info/updateFolderName", c => Set(c, "Folders", "Id", "Name"));
            R("POST tablePackage/updateBaoYanDate", c => Set(c, "Infos", "InfoId", "BaoYanDate"));
            R("POST info/moveInfo", c =>
            {
                var info = Find("Infos", (long)c.B["Id"]);
                info["FolderId"] = c.B["FolderId"]?.DeepClone();
                info["SortNo"] = c.B["NewSortNo"];
                Changed(info);
                return null;
            });
            R("POST info/updateFolderSortNos", c => SetEach("Folders", c.B["FolderIdAndSortNos"], "SortNo"));
            R("POST info/updateInfoSortNos", c => SetEach("Infos", c.B["InfoIdAndSortNos"], "SortNo"));
            R("POST info/updateInfoSerialNumbers", c => SetEach("Infos", c.B["InfoIdAndSerialNumbers"], "SerialNumber"));
            R("POST info/submit", c =>
            {
                foreach (var id in (c.B["InfoIds"] as JArray ?? new JArray())) { var info = Find("Infos", (long)id); info["State"] = 2; Changed(info); }
                return null;
            });

            // info packages and their items
            R("POST info/addPackage", c =>
            {
                var o = Pick(c.B, "UnitProjectId", "TablePackageId", "Name", "SortNo");
                var items = new JArray();
                var k = 0;
                foreach (var infoId in (c.B["InfoIds"] as JArray ?? new JArray()))
                    items.Add(NewItem((long)Find("Infos", (long)infoId)["Id"], ++k));
                o["Items"] = items;
                return new JObject { ["Id"] = Add("InfoPackages", o, c.P)["Id"] };
            });
            R("GET info/deletePackage", c => Delete("InfoPackages", c.L("id")));
            R("GET info/infoPackages", c => new JArray(Sorted(All("InfoPackages").Where(p => (long)p["UnitProjectId"] == c.L("unitProjectId")))
                .Select(p => { var q = (JObject)p.DeepClone(); q["Items"] = new JArray(Sorted(((JArray)p["Items"]).Cast<JObject>())); return q; })));
            R("POST info/updatePackageName", c => Set(c, "InfoPackages", "Id", "Name"));
            R("POST info/updatePackageSortNos", c => SetEach("InfoPackages", c.B["PackageIdAndSortNos"], "SortNo"));
            R("POST info/addPackageItem", c =>
            {
                var p = Find("InfoPackages", (long)c.B["PackageId"]);
                Find("Infos", (long)c.B["InfoId"]);
                var item = NewItem((long)c.B["InfoId"], (int)c.B["SortNo"]);
                ((JArray)p["Items"]).Add(item);
                return new JObject { ["Id"] = item["Id"] };
            });
            R("GET info/removePackageItem", c =>
            {
                var p = Find("InfoPackages", c.L("packageId"));
                ((JArray)p["Items"]).Where(i => (long)i["InfoId"] == c.L("infoId")).ToList().ForEach(i => i.Remove());
                _changed = true;
                return null;
            });
            R("POST info/updatePackageItemSortNos", c =>
            {
                var items = ((JArray)Find("InfoPackages", (long)c.B["PackageId"])["Items"]).Cast<JObject>().ToList();
                foreach (var kv in (c.B["ItemIdAndSortNos"] as JObject ?? new JObject()).Properties())
                    (items.FirstOrDefault(i => (long)i["Id"] == long.Parse(kv.Name)) ?? throw new ApiException(404, "资料包中没有条目 Id=" + kv.Name))["SortNo"] = kv.Value;
                _changed = true;
                return null;
            });
            R("GET tablePackage/getPlannedCompletionDate", c => new JObject { ["PlannedCompletionDate"] = Find("InfoPackages", c.L("infoPackageId"))["PlannedCompletionDate"] is JValue v && v.Type != JTokenType.Null ? v : new JValue(DateTime.MinValue) });
            R("POST tablePackage/updatePlannedCompletionDate", c => Set(c, "InfoPackages", "InfoPackageId", "PlannedCompletionDate"));

            // table packages (a tree per project); every change raises the project's TablePackageVersion
            object TablePackages(Ctx c, Func<object> change) { var r = change(); BumpVersion("Projects", c.P, "TablePackageVersion"); return r; }
            R("GET tablePackage/all", c => List(c, "TablePackages"));
            R("POST tablePackage/add", c =>
            {
                var o = Pick(c.B, "ParentId", "Name", "Descript", "SortNo", "Items");
                o["DBTablePackageId"] = c.B["TBTablePackageId"]; o["IsHidden"] = false; o["PlannedCompletionDate"] = null;
                return TablePackages(c, () => new JObject { ["Id"] = Add("TablePackages", o, c.P)["Id"] });
            });
            R("POST tablePackage/batchAdd", c =>
            {
                void AddAll(JToken packages, long? parentId)
                {
                    var sortNo = All("TablePackages").Count(x => (long)x["ProjectId"] == c.P && (long?)x["ParentId"] == parentId);
                    foreach (JObject p in packages as JArray ?? new JArray())
                    {
                        var o = Pick(p, "Name", "Descript", "Items");
                        o["ParentId"] = parentId; o["DBTablePackageId"] = p["TBTablePackageId"]; o["SortNo"] = ++sortNo; o["IsHidden"] = false; o["PlannedCompletionDate"] = null;
                        AddAll(p["ChildPackages"], (long)Add("TablePackages", o, c.P)["Id"]);
                    }
                }
                return TablePackages(c, () => { AddAll(c.B["Packages"], null); return null; });
            });
            R("POST tablePackage/delete", c => TablePackages(c, () => Delete("TablePackages", (long)c.B["Id"], "ParentId")));
            R("POST tablePackage/updateName", c => TablePackages(c, () => Set(c, "TablePackages", "Id", "Name")));
            R("POST tablePackage/updateSortNos", c => TablePackages(c, () => SetEach("TablePackages", c.B["IdAndSortNos"], "SortNo")));
            R("GET tablePackage/turnRootHidden", c =>
            {
                var p = Find("TablePackages", c.L("tablePackageId"));
                return TablePackages(c, () => { p["IsHidden"] = !((bool?)p["IsHidden"] ?? false); return null; });
            });
            foreach (var op in new[] { "up", "down", "upGrade", "downGrade" })
                R($"POST tablePackage/{op}TablePackage", c => TablePackages(c, () => Move("TablePackages", "ParentId", (long)c.B["InfoPackageId"], op)));
            R("GET tablePackage/getTablePackageVersion", c => new JObject { ["TablePackageVersion"] = (int?)Find("Projects", c.P)["TablePackageVersion"] ?? 0 });
            R("POST tablePackage/setBatchPlannedCompletionDate", c =>
            {
                foreach (var id in (c.B["Ids"] as JArray ?? new JArray())) Find("TablePackages", (long)id)["PlannedCompletionDate"] = c.B["PlannedCompletionDate"]?.DeepClone();
                _changed = true;
                return Status(1, "设置成功");
            });
            R("POST tablePackage/compareTablePackage", c =>
            {
                // Keeps what the client compared the record package against.
                var p = Find("InfoPackages", (long)c.B["InfoPackageId"]);
                p["TBTablePackageId"] = c.B["TBTablePackageId"]; p["MbNodeIds"] = c.B["MbNodeIds"]?.DeepClone();
                Changed(p);
                return null;
            });

            // self-made templates (a tree per project)
            R("POST selfmb/AddNode", c =>
            {
                var o = Pick(c.B, "ParentNodeId", "NodeType", "Title", "TableName", "TableNumber", "SortNo");
                o["CellFileId"] = FileFromPath(c.B["CellFilePath"], c.P);
                Add("SelfMbNodes", o, c.P);
                return new JObject { ["Id"] = o["Id"], ["CellFileId"] = o["CellFileId"] };
            });
            R("GET selfmb/DeleteNode", c => Delete("SelfMbNodes", c.L("id"), "ParentNodeId"));
            R("GET selfmb/GetNodes", c => List(c, "SelfMbNodes"));
            R("POST selfmb/UpdateNodeCell", c =>
            {
                var o = Find("SelfMbNodes", (long)c.B["Id"]);
                o["CellFileId"] = FileFromPath(c.B["CellFilePath"], c.P) ?? throw new ApiException(400, "缺少 CellFilePath");
                Changed(o);
                return new JObject { ["CellFileId"] = o["CellFileId"] };
            });
            R("POST selfmb/UpdateNodeInfo", c => Set(c, "SelfMbNodes", "Id", "NodeType", "Title", "TableName", "TableNumber"));
            R("POST selfmb/UpdateNodeSort", c => SetEach("SelfMbNodes", c.B["IdAndSortNos"], "SortNo", o => (long)o["ProjectId"] == c.P));
            foreach (var op in new[] { "up", "down", "upGrade", "downGrade" })
                R($"POST selfmb/{op}SelfMb", c => Move("SelfMbNodes", "ParentNodeId", (long)c.B["SelfMbId"], op));
            R("GET selfmb/GetOtherProjectSelfMbList", c => new JArray(Sorted(All("SelfMbNodes").Where(o => (long)o["ProjectId"] == c.L("selectedProjectId")))));
            R("POST selfmb/CopySeletedSelfMbs2", c => CopyTree(c, "SelfMbNodes", "ParentNodeId", c.B["NodeModelList"], (n, o) =>
            {
                foreach (var f in new[] { "NodeType", "Title", "TableName", "TableNumber", "SortNo", "CellFileId" }) o[f] = n[f]?.DeepClone();
            }));

            // report-sheet templates (a tree per project)
            R("POST BaoYanDan/AddBaoYanDan", c =>
            {
                var o = Pick(c.B, "ParentId", "Title", "SortNo", "Type");
                o["CellCloudFileId"] = FileFromPath(c.B["CellFilePath"], c.P);
                o["RowVer"] = null;
                Add("BaoYanDans", o, c.P);
                return new JObject { ["Id"] = o["Id"], ["CellFileId"] = o["CellCloudFileId"] };
            });
            R("GET BaoYanDan/DeleteBaoYanDan", c => Delete("BaoYanDans", c.L("id"), "ParentId"));
            R("GET BaoYanDan/GetBaoYanDanList", c => List(c, "BaoYanDans"));
            R("POST BaoYanDan/UpdateBaoYanDanCell", c =>
            {
                var o = Find("BaoYanDans", (long)c.B["Id"]);
                o["CellCloudFileId"] = FileFromPath(c.B["CellFilePath"], c.P) ?? throw new ApiException(400, "缺少 CellFilePath");
                Changed(o);
                return new JObject { ["CellFileId"] = o["CellCloudFileId"] };
            });
            R("POST BaoYanDan/UpdateBaoYanDanInfo", c => Set(c, "BaoYanDans", "Id", "Title"));
            R("POST BaoYanDan/UpdateBaoYanDanSort", c => SetEach("BaoYanDans", c.B["BaoYanDanIdAndSortNos"], "SortNo", o => (long)o["ProjectId"] == c.P));
            foreach (var op in new[] { "up", "down", "upGrade", "downGrade" })
                R($"POST BaoYanDan/{op}BaoYanDan", c => Move("BaoYanDans", "ParentId", (long)c.B["BaoYanDanId"], op));
            R("GET BaoYanDan/getOtherProjectBaoYanDanList", c => new JArray(Sorted(All("BaoYanDans").Where(o => (long)o["ProjectId"] == c.L("selectedProjectId")))));
            R("POST BaoYanDan/copySeletedBaoYanDan", c => CopyTree(c, "BaoYanDans", "ParentId", c.B["BaoYanDanModelList"], (n, o) =>
            {
                foreach (var f in new[] { "Title", "SortNo", "Type", "CellCloudFileId" }) o[f] = n[f]?.DeepClone();
                o["RowVer"] = null;
            }));

            // axes per unit project
            R("GET Axis/GetAxes", c => List(c, "Axes", "UnitProjectId", "unitProjectId"));
            R("POST Axis/AddAxis", c => { UnitProject((long)c.B["UnitProjectId"]); var o = Pick(c.B, "UnitProjectId", "Name"); o["AxisItems"] = new JArray(); return new JObject { ["AxisId"] = Add("Axes", o, c.P)["Id"] }; });
            R("GET Axis/DeleteAxis", c => Delete("Axes", c.L("axisId")));
            R("POST Axis/UpdateAxisItems", c => { var o = Find("Axes", (long)c.B["AxisId"]); o["AxisItems"] = c.B["AxisItemNames"] as JArray ?? new JArray(); _changed = true; return null; });

            // example tables ("Li") of a template node
            R("GET SpaceSelfExample/GetSpaceSelfExampleList", c => new JArray(Sorted(All("SpaceSelfExamples").Where(o => (long)o["ProjectId"] == c.P && (long)o["MbNodeId"] == c.L("nodeId")))));
            R("POST SpaceSelfExample/AddSpaceSelfExample", c =>
            {
                var info = Find("Infos", (long)c.B["InfoId"]);
                return Add("SpaceSelfExamples", new JObject
                {
                    ["InfoId"] = info["Id"], ["UnitProjectId"] = info["UnitProjectId"], ["MbNodeId"] = info["MbNodeId"], ["OfficialMb"] = info["OfficialMb"],
                    ["Title"] = info["Title"], ["CellFileId"] = info["TableCellFileId"],
                }, c.P);
            });
            R("GET SpaceSelfExample/DeleteSpaceSelfExample", c => Delete("SpaceSelfExamples", c.L("id")));

            // WBS tree per unit project; every change raises the unit project's WbsVersion
            object Wbs(Ctx c, Func<object> change) { var r = change(); BumpVersion("UnitProjects", (long)c.B["UnitProjectId"], "WbsVersion"); return r; }
            JObject WbsData(Ctx c, bool list) => new JObject
            {
                ["Version"] = (long?)UnitProject(c.L("unitProjectId"))["WbsVersion"] ?? 0,
                ["List"] = list ? (JToken)List(c, "WbsNodes", "UnitProjectId", "unitProjectId") : null,
            };
            JArray AddWbs(Ctx c, IEnumerable<JObject> nodes)
            {
                var parentId = (long?)c.B["ParentId"];
                var sortNo = All("WbsNodes").Count(x => (long)x["UnitProjectId"] == (long)c.B["UnitProjectId"] && (long?)x["ParentId"] == parentId);
                return new JArray(nodes.ToList().Select(n =>
                {
                    n["UnitProjectId"] = c.B["UnitProjectId"]; n["ParentId"] = parentId; n["SortNo"] = ++sortNo;
                    return Add("WbsNodes", n, c.P);
                }));
            }
            R("GET wbs/getList", c => WbsData(c, true));
            R("GET wbs/getVersion", c => WbsData(c, false));
            R("POST wbs/deleteNodes", c => Wbs(c, () => { foreach (var id in (c.B["Ids"] as JArray ?? new JArray())) if (All("WbsNodes").Any(o => (long)o["Id"] == (long)id)) Delete("WbsNodes", (long)id, "ParentId"); return null; }));
            R("POST wbs/addInfoNodes", c => Wbs(c, () => AddWbs(c, (c.B["InfoIds"] as JArray ?? new JArray()).Select(id =>
            {
                var info = Find("Infos", (long)id);
                return new JObject { ["IsFolder"] = false, ["Name"] = info["Title"], ["InfoId"] = info["Id"], ["NodeType"] = (c.B["NodeTypes"] as JObject)?[(string)id] ?? 0 };
            }))));
            R("POST wbs/addFodlerNodes", c => Wbs(c, () => AddWbs(c, (c.B["Names"] as JArray ?? new JArray()).Select(name =>
                new JObject { ["IsFolder"] = true, ["Name"] = name, ["InfoId"] = null, ["NodeType"] = 0 }))));
            R("POST wbs/updateNodeName", c => Wbs(c, () => Set(c, "WbsNodes", "Id", "Name")));
            R("POST wbs/updateSortNos", c => Wbs(c, () => SetEach("WbsNodes", c.B["IdAndSortNos"], "SortNo", o => (long)o["UnitProjectId"] == (long)c.B["UnitProjectId"])));
            R("POST wbs/updateNodesGrade", c => Wbs(c, () =>
            {
                foreach (var id in (c.B["Ids"] as JArray ?? new JArray())) Find("WbsNodes", (long)id)["ParentId"] = c.B["ParentId"]?.DeepClone();
                _changed = true;
                return null;
            }));

            // signature
            R("GET signature/getSignatureAuth", c => new JObject { ["IsSigned"] = (bool?)Find("Projects", c.L("projectId"))["IsSigned"] ?? false });
            R("GET signature/getCompanys", c => new JArray(All("Companies").Where(o => (long)o["ProjectId"] == c.L("projectId"))));
            R("GET signature/getArchiveCategory", c => _db["ArchiveCategories"] ?? new JArray());
            R("GET signature/getSignSetting", c =>
            {
                var s = All("SignSettings").FirstOrDefault(o => (long)o["InfoId"] == c.L("infoId"));
                return new JObject { ["SignList"] = s?["SignList"] ?? new JArray(), ["ArchiveCategory"] = s?["ArchiveCategory"] ?? new JObject() };
            });
            R("POST signature/setSignSetting", c =>
            {
                var info = Find("Infos", (long)c.B["InfoId"]);
                All("SignSettings").Where(o => (long)o["InfoId"] == (long)info["Id"]).ToList().ForEach(o => o.Remove());
                Add("SignSettings", new JObject
                {
                    ["InfoId"] = info["Id"], ["SignList"] = c.B["SignList"] as JArray ?? new JArray(),
                    ["ArchiveCategory"] = new JObject { ["Name"] = c.B["ACName"], ["Code"] = c.B["ACCode"], ["Path"] = c.B["ACPath"] },
                }, c.P);
                return Status(1, "保存成功");
            });
            R("GET signature/getSubmittableStatus", c => new JObject
            {
                ["Submittable"] = All("Infos").Any(i => (long)i["UnitProjectId"] == c.L("unitProjectId") && (long)i["MbNodeId"] == c.L("mbNodeId")
                    && !((bool?)i["Trashed"] ?? false) && All("SignSettings").Any(s => (long)s["InfoId"] == (long)i["Id"])),
            });
            R("POST signature/submitSignFlow", c =>
            {
                var info = Find("Infos", (long)c.B["InfoId"]);
                var submitFlow = (bool?)c.B["IsSubmitFlow"] ?? false;
                if (submitFlow && !All("SignSettings").Any(s => (long)s["InfoId"] == (long)info["Id"]))
                    return Status(0, "该表格未设置签章流程");
                Add("SignFlows", Pick(c.B, "InfoId", "IsSubmitFlow", "Xml", "Json", "TbXml"), c.P);
                info["State"] = submitFlow ? 1 : 10;
                return Status(1, "提交成功");
            });

            // master: other projects (read from the data file)
            JObject Projects(params string[] sections) => new JObject(sections.Select(s => new JProperty(s,
                new JArray(All("Projects").Where(p => (string)p["Section"] == s).Select(p => new JObject { ["Id"] = p["Id"], ["Name"] = p["Name"], ["Memo"] = p["Memo"] })))));
            R("GET project/GetProjectsWithJoined", c => Projects("MyProjects", "ManagedStations", "JoinedProjects"));
            R("GET project/GetProjectsWithEnterprise", c => Projects("MyProjects", "EnterpriseProjects", "JoinedProjects"));
            R("GET project/SaveProjectInformationType", c => { Find("Projects", c.L("projectId"))["ProjectInformationType"] = c["type"]; _changed = true; return null; });
        }

        private JObject NewItem(long infoId, int sortNo)
        {
            var id = (long?)_db["NextId"] ?? 1000;
            _db["NextId"] = id + 1;
            _changed = true;
            return new JObject { ["Id"] = id, ["InfoId"] = infoId, ["SortNo"] = sortNo };
        }

        private static string CellField(int cellFileType) =>
            cellFileType == 1 ? "TableCellFileId" : cellFileType == 2 ? "BaoYanCellFileId" : cellFileType == 3 ? "YuanShiCellFileId"
            : throw new ApiException(400, "CellFileType 无效: " + cellFileType);
    }
}
