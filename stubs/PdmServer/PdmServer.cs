// 替代品：PDM服务端在此不可得。这是它的小型可用替代：HttpListener上的JSON服务，
// 数据（对象、关系、文件、配置文件、系统参数）从数据目录读入内存，出库锁、新版次、新版本、
// 生命周期、文件的MD5和大小都真实处理。数据目录的格式和角色名见同目录的README.md。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Briteza.Stubs
{
    /// <summary>
    /// 对象间的关系：每一侧有自己的角色名，从哪一侧都能按该侧的角色名找到
    /// </summary>
    public class PdmRelation : BritezaObject
    {
        public long a;
        public string roleA;
        public long b;
        public string roleB;
    }

    public class PdmServer
    {
        private readonly Dictionary<long, BritezaObject> m_dctObject = new Dictionary<long, BritezaObject>();
        private readonly List<PdmRelation> m_lstRelation;
        private readonly Dictionary<string, Dictionary<string, string>> m_dctParameter = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> m_dctConfig = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<long, string> m_dctFilePath = new Dictionary<long, string>();
        private readonly string m_strUploadFolder = Path.Combine(Path.GetTempPath(), "PdmServer_" + Guid.NewGuid().ToString("N"));
        private long m_lNextId;
        private HttpListener m_listener;
        private Thread m_thread;

        /// <summary>
        /// 从数据目录读入：data.json（objects、relations、parameters），files/（SysFile的内容，文件名为ID），config/（配置文件）
        /// </summary>
        public PdmServer(string _strDataFolder)
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(_strDataFolder, "data.json")));
            foreach (BritezaObject obj in data["objects"].ToObject<List<BritezaObject>>())
            {
                m_dctObject.Add(obj.id, obj);
                if (obj.type == "SysFile")
                {
                    _SetFile(obj, Path.Combine(_strDataFolder, "files", obj.id.ToString()));
                }
            }
            m_lNextId = m_dctObject.Keys.DefaultIfEmpty(0).Max() + 1;
            m_lstRelation = (data["relations"] ?? new JArray()).ToObject<List<PdmRelation>>();
            foreach (PdmRelation rel in m_lstRelation)
            {
                rel.id = m_lNextId++;
                rel.type = rel.roleA;
            }
            foreach (KeyValuePair<string, JToken> app in (JObject)data["parameters"] ?? new JObject())
            {
                m_dctParameter[app.Key] = new Dictionary<string, string>(app.Value.ToObject<Dictionary<string, string>>(), StringComparer.OrdinalIgnoreCase);
            }
            string strConfigFolder = Path.Combine(_strDataFolder, "config");
            if (Directory.Exists(strConfigFolder))
            {
                foreach (string strFile in Directory.GetFiles(strConfigFolder, "*", SearchOption.AllDirectories))
                {
                    m_dctConfig[strFile.Substring(strConfigFolder.Length + 1).Replace('\\', '/')] = File.ReadAllText(strFile);
                }
            }
        }

        public static void Main(string[] _aArg)
        {
            if (_aArg.Length != 2)
            {
                Console.WriteLine("用法: mono PdmServer.exe <数据目录> <前缀，如 http://127.0.0.1:8780/>");
                return;
            }
            PdmServer server = new PdmServer(_aArg[0]);
            server.Start(_aArg[1]);
            Console.WriteLine("PDM服务端替代已启动: " + _aArg[1] + "（Ctrl+C停止）");
            ManualResetEvent eventStop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; eventStop.Set(); };
            eventStop.WaitOne();
            server.Stop();
        }

        public void Start(string _strPrefix)
        {
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(_strPrefix);
            m_listener.Start();
            m_thread = new Thread(_Listen) { IsBackground = true };
            m_thread.Start();
        }

        public void Stop()
        {
            m_listener.Close();
            m_thread.Join();
            if (Directory.Exists(m_strUploadFolder))
            {
                Directory.Delete(m_strUploadFolder, true);
            }
        }

        private void _Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] aAnswer;
                try
                {
                    MemoryStream stream = new MemoryStream();
                    context.Request.InputStream.CopyTo(stream);
                    aAnswer = _Handle(context.Request.Url.Segments.Last(), context.Request.QueryString["name"], stream.ToArray());
                    context.Response.StatusCode = 200;
                }
                catch (Exception ex)
                {
                    aAnswer = Encoding.UTF8.GetBytes(ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.OutputStream.Write(aAnswer, 0, aAnswer.Length);
                context.Response.Close();
            }
        }

        private byte[] _Handle(string _strOperation, string _strName, byte[] _aBody)
        {
            if (_strOperation == "FileUpload")
            {
                BritezaObject objFile = _New("SysFile", new Dictionary<string, string>() { { "name", _strName } });
                Directory.CreateDirectory(m_strUploadFolder);
                string strPath = Path.Combine(m_strUploadFolder, objFile.id.ToString());
                File.WriteAllBytes(strPath, _aBody);
                _SetFile(objFile, strPath);
                return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objFile));
            }
            object objAnswer = _Call(_strOperation, JObject.Parse(Encoding.UTF8.GetString(_aBody)));
            return objAnswer as byte[] ?? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objAnswer));
        }

        private object _Call(string _strOperation, JObject _args)
        {
            switch (_strOperation)
            {
                case "QueryRelatedGraphNode":
                    List<BritezaFilterItem> lstFilter = _args["filters"].ToObject<List<BritezaFilterItem>>() ?? new List<BritezaFilterItem>();
                    return _Related(_Arg(_args, "obj"), (string)_args["role"]).Where(n => lstFilter.All(
                        f => n.entity.GetPropVal(f.propName).IndexOf(f.propValue, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                case "QueryObjectGraph":
                    BritezaGraph graph = new BritezaGraph();
                    graph.roots.Add(_Expand(_Arg(_args, "obj"), null, _args["roles"].ToObject<List<string>>(), new HashSet<long>()));
                    return graph;
                case "Load":
                    return _Arg(_args, "obj");
                case "Update":
                    BritezaObject objUpdate = _Arg(_args, "obj");
                    objUpdate.AppendProp(_args["obj"].ToObject<BritezaObject>().properties, true);
                    return objUpdate;
                case "ConfigGet":
                    string strContent;
                    return m_dctConfig.TryGetValue(((string)_args["path"]).Replace('\\', '/'), out strContent) ? strContent : "";
                case "ConfigSave":
                    m_dctConfig[((string)_args["path"]).Replace('\\', '/')] = (string)_args["content"];
                    return null;
                case "ParameterGet":
                    Dictionary<string, string> dctApp;
                    string strValue;
                    return m_dctParameter.TryGetValue((string)_args["app"], out dctApp) && dctApp.TryGetValue((string)_args["name"], out strValue) ? strValue : "";
                case "FileDownload":
                    return File.ReadAllBytes(m_dctFilePath[_Get((long)_args["id"]).id]);
                case "FileDownloadByRev":
                    return File.ReadAllBytes(m_dctFilePath[_ItrFile(_CurrentItrNode(_Arg(_args, "rev")).entity).id]);
                case "Document3DGetDocForDownload":
                    return _Expand(_Get((long)_args["revId"]), null, new List<string>() { "Pdm3DDocumentReference" }, new HashSet<long>());
                case "Document3DGetModelByDrw":
                    return _Related(_Get((long)_args["revId"]), "Pdm3DDrawingModel");
                case "DocumentSignatureRead":
                    return _Related(_Get((long)_args["itrId"]), (string)_args["itrType"] + "Signature").Select(n => n.entity).ToList();
            }
            BritezaObject objRev = _Arg(_args, "rev");
            string strKind = objRev.type.Substring(0, objRev.type.Length - 3);
            PdmRelation relLock = (PdmRelation)_Related(objRev, strKind + "Checkedout").Select(n => n.relation).FirstOrDefault();
            switch (_strOperation)
            {
                case "DocumentItrCheckout":
                case "DocumentRevCheckout":
                    if (relLock != null)
                    {
                        throw new Exception("文档已出库:" + objRev.GetKeyString() + "，出库目录:" + relLock.GetPropVal("path"));
                    }
                    BritezaObject objItr = _CurrentItrNode(objRev).entity;
                    _Relate(objRev, strKind + "Checkedout", objItr, strKind + "CheckedoutMem", new Dictionary<string, string>()
                        { { "path", (string)_args["path"] }, { "host", (string)_args["host"] }, { "reason", (string)_args["reason"] } });
                    return _Answer(objRev, objItr);
                case "DocumentRelease":
                    return _SetLifeState(objRev, null, "2");
                case "DocumentUnRelease":
                    return _SetLifeState(objRev, "2", "0");
                case "DocumentObsolete":
                    return _SetLifeState(objRev, null, "3");
                case "DocumentUnObsolete":
                    return _SetLifeState(objRev, "3", "0");
            }
            if (relLock == null)
            {
                throw new Exception("文档没有出库:" + objRev.GetKeyString());
            }
            switch (_strOperation)
            {
                case "DocumentItrCancelCheckout":
                case "DocumentRevCancelCheckout":
                    m_lstRelation.Remove(relLock);
                    return objRev;
                case "DocumentItrContinueEdit":
                case "DocumentRevContinueEdit":
                    return relLock.GetPropVal("path");
                case "DocumentItrCheckin":
                case "DocumentRevCheckin":
                    return _Checkin(objRev, strKind, relLock, _args["rev"].ToObject<BritezaObject>().GetPropVal("UploadFileID"), _strOperation == "DocumentRevCheckin");
            }
            throw new Exception("不支持的操作:" + _strOperation);
        }

        /// <summary>
        /// 入库：上传的文件成为新的当前版次；新版本时新建版本（新ID、下一个版本号），原版本的其他关系转给新版本
        /// </summary>
        private WebDocumentMgr.DocumentAnswer _Checkin(BritezaObject _objRev, string _strKind, PdmRelation _relLock, string _strFileId, bool _bNewRev)
        {
            long lFileId;
            if (!long.TryParse(_strFileId, out lFileId) || !m_dctFilePath.ContainsKey(lFileId))
            {
                throw new Exception("没有上传入库文件:" + _objRev.GetKeyString());
            }
            m_lstRelation.Remove(_relLock);
            int nIteration = 1;
            if (_bNewRev)
            {
                BritezaObject objRevNew = _New(_objRev.type, _objRev.properties);
                objRevNew.SetPropVal("revision", (_Int(_objRev, "revision") + 1).ToString());
                foreach (PdmRelation rel in m_lstRelation.Where(r => r.roleA != _strKind + "RevComp"))
                {
                    rel.a = rel.a == _objRev.id ? objRevNew.id : rel.a;
                    rel.b = rel.b == _objRev.id ? objRevNew.id : rel.b;
                }
                _objRev = objRevNew;
            }
            else
            {
                BritezaGraphNode nodeItr = _CurrentItrNode(_objRev);
                nodeItr.relation.SetPropVal("CurrentItr", "0");
                nIteration = _Int(nodeItr.entity, "iteration") + 1;
            }
            BritezaObject objItr = _New(_strKind + "Itr", new Dictionary<string, string>()
                { { "name", _objRev.GetPropVal("name") }, { "iteration", nIteration.ToString() } });
            _Relate(_objRev, _strKind + "RevComp", objItr, _strKind + "RevMem", new Dictionary<string, string>() { { "CurrentItr", "1" } });
            _Relate(objItr, _strKind + "ItrComp", _Get(lFileId), _strKind + "ItrMem", null);
            return _Answer(_objRev, objItr);
        }

        private BritezaObject _SetLifeState(BritezaObject _objRev, string _strFrom, string _strTo)
        {
            if (_strFrom != null && _objRev.GetPropVal("LifeState") != _strFrom)
            {
                throw new Exception("文档的生命周期状态不是" + _strFrom + ":" + _objRev.GetKeyString());
            }
            _objRev.SetPropVal("LifeState", _strTo);
            return _objRev;
        }

        private WebDocumentMgr.DocumentAnswer _Answer(BritezaObject _objRev, BritezaObject _objItr)
        {
            return new WebDocumentMgr.DocumentAnswer() { rev = _objRev, itr = _objItr, file = _ItrFile(_objItr) };
        }

        /// <summary>
        /// 当前版次及其与版本的关系
        /// </summary>
        private BritezaGraphNode _CurrentItrNode(BritezaObject _objRev)
        {
            BritezaGraphNode node = _Related(_objRev, _objRev.type + "Comp").FirstOrDefault(n => n.relation.GetPropVal("CurrentItr") == "1");
            if (node == null)
            {
                throw new Exception("文档找不到当前版次:" + _objRev.GetKeyString());
            }
            return node;
        }

        private BritezaObject _ItrFile(BritezaObject _objItr)
        {
            BritezaGraphNode node = _Related(_objItr, _objItr.type + "Comp").FirstOrDefault();
            if (node == null)
            {
                throw new Exception("版次找不到文件:" + _objItr.GetKeyString());
            }
            return node.entity;
        }

        /// <summary>
        /// 按该侧的角色名找关联的对象
        /// </summary>
        private List<BritezaGraphNode> _Related(BritezaObject _obj, string _strRole)
        {
            return m_lstRelation
                .Where(r => (r.a == _obj.id && _strRole.Equals(r.roleA, StringComparison.OrdinalIgnoreCase))
                    || (r.b == _obj.id && _strRole.Equals(r.roleB, StringComparison.OrdinalIgnoreCase)))
                .Select(r => new BritezaGraphNode() { entity = _Get(r.a == _obj.id ? r.b : r.a), relation = r }).ToList();
        }

        /// <summary>
        /// 按角色名递归展开对象图，每个对象只出现一次
        /// </summary>
        private BritezaGraphNode _Expand(BritezaObject _obj, BritezaObject _relation, IList<string> _lstRole, HashSet<long> _setVisited)
        {
            BritezaGraphNode node = new BritezaGraphNode() { entity = _obj, relation = _relation };
            _setVisited.Add(_obj.id);
            foreach (BritezaGraphNode child in _lstRole.SelectMany(o => _Related(_obj, o)).ToList())
            {
                if (_setVisited.Add(child.entity.id))
                {
                    node.children.Add(_Expand(child.entity, child.relation, _lstRole, _setVisited));
                }
            }
            return node;
        }

        private BritezaObject _Arg(JObject _args, string _strName)
        {
            return _Get((long)_args[_strName]["id"]);
        }

        private BritezaObject _Get(long _lId)
        {
            BritezaObject obj;
            if (!m_dctObject.TryGetValue(_lId, out obj))
            {
                throw new Exception("对象不存在:" + _lId);
            }
            return obj;
        }

        private BritezaObject _New(string _strType, IDictionary<string, string> _dctProp)
        {
            BritezaObject obj = new BritezaObject() { id = m_lNextId++, type = _strType };
            obj.AppendProp(_dctProp, true);
            m_dctObject.Add(obj.id, obj);
            return obj;
        }

        private void _Relate(BritezaObject _objA, string _strRoleA, BritezaObject _objB, string _strRoleB, IDictionary<string, string> _dctProp)
        {
            PdmRelation rel = new PdmRelation() { id = m_lNextId++, type = _strRoleA, a = _objA.id, roleA = _strRoleA, b = _objB.id, roleB = _strRoleB };
            rel.AppendProp(_dctProp, true);
            m_lstRelation.Add(rel);
        }

        private void _SetFile(BritezaObject _objFile, string _strPath)
        {
            m_dctFilePath[_objFile.id] = _strPath;
            _objFile.SetPropVal("MD5", CommonFunction.GetMD5HashFromFile(_strPath));
            _objFile.SetPropVal("FILESIZE", new FileInfo(_strPath).Length.ToString());
        }

        private static int _Int(BritezaObject _obj, string _strName)
        {
            int nValue;
            int.TryParse(_obj.GetPropVal(_strName), out nValue);
            return nValue;
        }
    }
}
