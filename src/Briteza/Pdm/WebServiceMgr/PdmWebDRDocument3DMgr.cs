/*
 * Wraps three server queries about 3D documents and signatures as static methods, each building a
 * client from the configured ServerUrl for a single request.
 */
using System.Collections.Generic;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;

namespace Briteza.Pdm.WebServiceMgr
{
    /// <summary>
    /// 三维文档的结构
    /// </summary>
    public static class PdmWebDRDocument3DMgr
    {
        /// <summary>
        /// 三维文档及其下级的参考文档
        /// </summary>
        public static BritezaGraphNode Document3DGetDocForDownload(long _lRevId)
        {
            // The returned node and its subtree have no parent links, since those are not carried
            // in JSON.
            return new WebServiceMgrBase(null).Call<BritezaGraphNode>("Document3DGetDocForDownload", new { revId = _lRevId });
        }

        /// <summary>
        /// 三维工程图表达的模型
        /// </summary>
        public static IList<BritezaGraphNode> Document3DGetModelByDrw(long _lRevId)
        {
            return new WebServiceMgrBase(null).Call<List<BritezaGraphNode>>("Document3DGetModelByDrw", new { revId = _lRevId });
        }
    }

    /// <summary>
    /// 电子签名
    /// </summary>
    public static class PdmWebESignatureMgr
    {
        /// <summary>
        /// 版次的签名
        /// </summary>
        public static IList<BritezaObject> DocumentSignatureRead(long _lItrId, string _strItrType)
        {
            // Both the iteration id and its type name are sent to identify the iteration.
            return new WebServiceMgrBase(null).Call<List<BritezaObject>>("DocumentSignatureRead", new { itrId = _lItrId, itrType = _strItrType });
        }
    }
}
