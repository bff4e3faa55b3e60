/*
 * Resolves a named download configuration to its association object, caching each parsed
 * configuration by name for the life of the singleton. A name is first looked up in the cache;
 * otherwise it is fetched from the server's config folder and parsed from JSON. When parsing fails
 * or yields nothing, a preset chosen by file name is created and saved back, so the server then
 * holds a usable file.
 */
using System;
using System.Collections.Generic;
using Briteza.Base.Configuration;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Briteza.Base.DataHandler;
using Briteza.Base.Global;
using Newtonsoft.Json;
using System.Security.Policy;

namespace Briteza.Pdm.ObjectRef
{
    public class SingleDownloadCfg : SingletonBaseConfig<SingleDownloadCfg>
    {
        public const string m_strCfgFolderName = "pdm/download";

        /// <summary>
        /// 字典，key为配置文件名，value为配置信息
        /// </summary>
        private Dictionary<string, DownloadCfg> m_dctCfg = new Dictionary<string, DownloadCfg>(StringComparer.OrdinalIgnoreCase);
        
        #region 重写父类方法
        public override bool IsNeedInit()
        {
            return false;
        }
        #endregion

        /// <summary>
        /// 根据配置类名，获取配置好的关联对象
        /// </summary>
        /// <param name="_strCfgName"></param>
        /// <returns></returns>
        public IDownloadAssociation GetDownloadAssociation(string _strCfgName)
        {
            if (string.IsNullOrEmpty(_strCfgName))
            {
                throw new ITMException(emErrorCodeLevel.common, "未传入参数" + _strCfgName + "，无法获取配置，请联系开发人员！");
            }
            #region 判断一下后缀名，以防手动拖拽别的文件生成的配置。
            string strCfgName = _strCfgName;
            // A name without the extension gets it appended, so "view" and "view.json" share one
            // cache entry. The comparison ignores case both in this check and in the dictionary.
            if (!strCfgName.EndsWith(".json", StringComparison.CurrentCultureIgnoreCase))
            {
                strCfgName += ".json";
            }
            #endregion

            m_dctCfg = m_dctCfg ?? new Dictionary<string, DownloadCfg>(StringComparer.OrdinalIgnoreCase);
            //第一步，如果缓存中有该配置文件内容，则返回对应的关联对象
            if (m_dctCfg.ContainsKey(strCfgName))
            {
                return m_dctCfg[strCfgName].GetAssociation();
            }
            //第二步，如果缓存中没有，则从服务端获取
            string strCfgPath = System.IO.Path.Combine(m_strCfgFolderName, strCfgName);
            string strContent = new WebCommonMgr().ConfigGet(strCfgPath);
            //第三步，如果从服务端获取的内容解析失败，则生成一个新的配置文件传给服务端
            DownloadCfg cfg = null;
            try
            {
                // A null result, such as one from empty content, is turned into an exception so
                // that it takes the same fallback as malformed JSON.
                cfg = JsonConvert.DeserializeObject<DownloadCfg>(strContent);
                if (cfg == null)
                {
                    throw new Exception("没有配置文件");
                }
            }
            catch (Exception)
            {
                // Lower-casing lets a name like "View.JSON" pick the view preset; unknown names
                // get the base configuration with the normal class.
                switch (strCfgName.ToLower())
                {
                    case "checkout.json":
                        cfg = new DownloadCfg_Checkout();
                        break;
                    case "extract.json":
                        cfg = new DownloadCfg_Extract();
                        break;
                    case "view.json":
                        cfg = new DownloadCfg_View();
                        break;
                    case "send.json":
                        cfg = new DownloadCfg_Send();
                        break;
                    default:
                        cfg = new DownloadCfg();
                        break;
                }
                Save(strCfgPath, cfg);
            }
            //第四步，将获取的配置信息存储在缓存中
            m_dctCfg[strCfgName] = cfg;
            // The configuration is cached before its association is created. If creation throws,
            // later calls reuse the cached entry and throw again rather than fetching from the
            // server.
            return cfg.GetAssociation();
        }

        public void Save(string _strCfgPath, DownloadCfg _cfg)
        {
            string strContent = JsonConvert.SerializeObject(_cfg);
            new WebCommonMgr().ConfigSave(_strCfgPath, strContent);
        }
    }
}
