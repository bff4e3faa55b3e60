namespace Briteza.Base.CommonDataInfo
{
    /// <summary>
    /// 应用信息
    /// </summary>
    public static class BritezaBaseAppInfo
    {
        /// <summary>
        /// 应用的内部名称
        /// </summary>
        public static string m_strAppInnerName = "PDM";
    }
}
