/*
 * Builds the local cache folders for retrieve, checkout and view from a root in appSettings, the
 * app inner name and a fixed subfolder. The singleton is created on the first GetInstance and
 * holds no state; configuration is reread and paths are recomputed on every call, and no folder is
 * created.
 */
using System;
using System.Configuration;
using System.IO;
using Briteza.Base.CommonDataInfo;

namespace Briteza.Base.Configuration
{
    /// <summary>
    /// 应用的本地缓存目录；根目录取配置文件appSettings的CacheRoot（相对路径相对于程序目录），未设置时为本地应用数据下的Briteza
    /// </summary>
    public class SinglePathMgr
    {
        private static SinglePathMgr m_instance;

        public static SinglePathMgr GetInstance()
        {
            return m_instance ?? (m_instance = new SinglePathMgr());
        }

        /// <summary>
        /// 数据包接收目录
        /// </summary>
        public string GetCacheRetrievePath_App()
        {
            return _GetCachePath_App("Retrieve");
        }

        /// <summary>
        /// 出库目录
        /// </summary>
        public string GetCacheCheckoutPath_App()
        {
            return _GetCachePath_App("Checkout");
        }

        /// <summary>
        /// 查看目录
        /// </summary>
        public string GetCacheViewPath_App()
        {
            return _GetCachePath_App("View");
        }

        private string _GetCachePath_App(string _strFolderName)
        {
            string strRoot = ConfigurationManager.AppSettings["CacheRoot"];
            if (string.IsNullOrEmpty(strRoot))
            {
                strRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Briteza");
            }
            // Path.Combine drops the program folder when the root is absolute, as the default is;
            // a relative CacheRoot such as cache gives <program folder>\cache\<inner
            // name>\Checkout.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strRoot, BritezaBaseAppInfo.m_strAppInnerName, _strFolderName);
        }
    }
}
