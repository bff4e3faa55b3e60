/*
 * Reads named per-application parameters from the server, with one ParameterGet request per call
 * and no caching.
 */
using Briteza.Base.WebServiceMgr;

namespace Briteza.Base.Configuration
{
    /// <summary>
    /// 服务端的系统参数
    /// </summary>
    public static class SysSystemParameterHelper
    {
        /// <summary>
        /// 整数参数，未设置或不是整数时为0
        /// </summary>
        public static int GetAppIntParameter(string _strApp, string _strName)
        {
            int nValue;
            // A failed parse leaves nValue at 0, so "12a" or a value beyond int range both give 0,
            // while " 12 " parses to 12.
            int.TryParse(GetAppStringParameter(_strApp, _strName), out nValue);
            return nValue;
        }

        /// <summary>
        /// 字符串参数，未设置时为空字符串
        /// </summary>
        public static string GetAppStringParameter(string _strApp, string _strName)
        {
            return new WebServiceMgrBase(null).Call<string>("ParameterGet", new { app = _strApp, name = _strName }) ?? "";
        }
    }
}
