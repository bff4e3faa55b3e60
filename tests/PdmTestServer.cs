/*
 * Stands in for the server: objects and relations added in memory are serialized with parameters
 * to data.json in a unique temp folder, and a PdmServer is started on that folder at the ServerUrl
 * setting. Add, AddDoc, Relate, Config and Parameter must run before Start, since Start writes a
 * one-time snapshot. The constructor empties the cache directory and resets the download config
 * singleton. Dispose stops the server if one was started and deletes the temp folder. Files and
 * CaptureOut are static helpers for assertions.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Briteza.Base.Configuration;
using Briteza.Base.Object;
using Briteza.Stubs;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Briteza.Pdm.ObjectRef.Tests
{
    /// <summary>
    /// 测试写入临时数据目录，在进程内启动服务端替代；每个测试从空的缓存目录和新的下载配置开始
    /// </summary>
    public sealed class PdmTestServer : IDisposable
    {
        /// <summary>
        /// The "N" format yields 32 hex digits without hyphens, giving each instance its own
        /// folder.
        /// </summary>
        public readonly string m_strFolder = Path.Combine(Path.GetTempPath(), "PdmTest_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Keyed by app, then by parameter name.
        /// </summary>
        public readonly Dictionary<string, Dictionary<string, string>> m_dctParameter = new Dictionary<string, Dictionary<string, string>>();
        private readonly List<BritezaObject> m_lstObject = new List<BritezaObject>();
        private readonly List<PdmRelation> m_lstRelation = new List<PdmRelation>();
        /// <summary>
        /// Stays null until Start, which Dispose checks.
        /// </summary>
        private PdmServer m_server;

        public PdmTestServer()
        {
            // File contents are stored here, one file per SysFile object, named by its id.
            Directory.CreateDirectory(Path.Combine(m_strFolder, "files"));
            // The cache root is the CacheRoot app setting, resolved against the application base
            // directory.
            string strCache = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["CacheRoot"]);
            if (Directory.Exists(strCache))
            {
                Directory.Delete(strCache, true);
            }
            // Sets the private static m_instance of SingletonBaseConfig<SingleDownloadCfg> to null
            // by reflection; if the field were renamed, GetField would return null and the call
            // would throw.
            typeof(SingletonBaseConfig<SingleDownloadCfg>).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public BritezaObject Add(string _strType, string _strName)
        {
            // Ids are 1-based list positions; the list only grows, so ids are never reused.
            BritezaObject obj = new BritezaObject() { id = m_lstObject.Count + 1, type = _strType };
            obj.SetPropVal("name", _strName);
            m_lstObject.Add(obj);
            return obj;
        }

        public BritezaObject AddFile(string _strName, string _strContent)
        {
            BritezaObject objFile = Add("SysFile", _strName);
            File.WriteAllText(Path.Combine(m_strFolder, "files", objFile.id.ToString()), _strContent);
            return objFile;
        }

        /// <summary>
        /// 文档：版本及每个内容一个版次，最后一个为当前版次
        /// </summary>
        public BritezaObject AddDoc(string _strKind, string _strName, params string[] _aContent)
        {
            BritezaObject objRev = Add(_strKind + "Rev", _strName);
            // For AddDoc("PdmDrawing", "x", "c1", "c2") two iterations are made with iteration "1"
            // and "2", and only the second gets CurrentItr "1"; with no contents only the revision
            // object is added.
            for (int i = 0; i < _aContent.Length; i++)
            {
                BritezaObject objItr = Add(_strKind + "Itr", _strName);
                objItr.SetPropVal("iteration", (i + 1).ToString());
                // Role names come from the kind, such as PdmDrawingRevComp and PdmDrawingRevMem.
                Relate(objRev, _strKind + "RevComp", objItr, _strKind + "RevMem", "CurrentItr", i == _aContent.Length - 1 ? "1" : "0");
                Relate(objItr, _strKind + "ItrComp", AddFile(_strName, _aContent[i]), _strKind + "ItrMem");
            }
            return objRev;
        }

        public void Relate(BritezaObject _objA, string _strRoleA, BritezaObject _objB, string _strRoleB = "", string _strProp = "", string _strValue = "")
        {
            // Relations hold ids, not objects, so property changes made on objects before Start
            // are still serialized.
            PdmRelation rel = new PdmRelation() { a = _objA.id, roleA = _strRoleA, b = _objB.id, roleB = _strRoleB };
            // With no property name, no property is set and the value is ignored.
            if (_strProp.Length > 0)
            {
                rel.SetPropVal(_strProp, _strValue);
            }
            m_lstRelation.Add(rel);
        }

        public void Config(string _strPath, string _strContent)
        {
            string strPath = Path.Combine(m_strFolder, "config", _strPath);
            // Creates the intermediate folders of nested paths such as pdm/download.
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            File.WriteAllText(strPath, _strContent);
        }

        public void Parameter(string _strApp, string _strName, string _strValue)
        {
            // The inner dictionary is created on first use; setting a name again overwrites its
            // value.
            if (!m_dctParameter.ContainsKey(_strApp))
            {
                m_dctParameter[_strApp] = new Dictionary<string, string>();
            }
            m_dctParameter[_strApp][_strName] = _strValue;
        }

        public void Start()
        {
            // The anonymous object gives the JSON keys objects, relations and parameters; objects
            // added later are not included.
            File.WriteAllText(Path.Combine(m_strFolder, "data.json"), JsonConvert.SerializeObject(
                new { objects = m_lstObject, relations = m_lstRelation, parameters = m_dctParameter }));
            m_server = new PdmServer(m_strFolder);
            m_server.Start(ConfigurationManager.AppSettings["ServerUrl"]);
        }

        public void Dispose()
        {
            // Start may never have been called, leaving no server to stop.
            if (m_server != null)
            {
                m_server.Stop();
            }
            Directory.Delete(m_strFolder, true);
        }

        /// <summary>
        /// 目录下的所有文件，相对路径
        /// </summary>
        public static string[] Files(string _strFolder)
        {
            // Removes the folder prefix plus one separator, so the folder must have no trailing
            // separator; results are sorted.
            return Directory.GetFiles(_strFolder, "*", SearchOption.AllDirectories).Select(o => o.Substring(_strFolder.Length + 1)).OrderBy(o => o).ToArray();
        }

        /// <summary>
        /// 运行并返回其标准输出（CAD替身写在这里）
        /// </summary>
        public static string CaptureOut(Action _action)
        {
            // The old writer is restored even if the action throws, and in that case the exception
            // propagates and the captured text is not returned.
            TextWriter writerOld = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                _action();
            }
            finally
            {
                Console.SetOut(writerOld);
            }
            return writer.ToString();
        }
    }
}
