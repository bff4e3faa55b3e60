/*
 * Groups three thin service clients: relation and graph queries, object load and update, and
 * server configuration files. Each call posts its arguments as one JSON object and deserializes
 * the answer into the return type; the reserved parameters are never sent.
 */
using System.Collections.Generic;
using Briteza.Base.Object;

namespace Briteza.Base.WebServiceMgr
{
    /// <summary>
    /// 查询服务
    /// </summary>
    public class WebQueryMgr : WebServiceMgrBase
    {
        /// <param name="_strServerUrl">服务地址，null时取配置文件</param>
        public WebQueryMgr(string _strServerUrl = null)
            : base(_strServerUrl)
        {
        }

        /// <summary>
        /// 按角色名查询关联的对象，节点带关系
        /// </summary>
        /// <param name="_objReserved">保留参数</param>
        /// <param name="_obj">起始对象</param>
        /// <param name="_strRole">起始对象一侧的角色名</param>
        /// <param name="_lstFilter">关联对象的过滤条件，可为null</param>
        /// <param name="_objReserved2">保留参数</param>
        /// <param name="_bReserved">保留参数</param>
        public IList<BritezaGraphNode> QueryRelatedGraphNode(object _objReserved, BritezaObject _obj, string _strRole,
            IList<BritezaFilterItem> _lstFilter, object _objReserved2 = null, bool _bReserved = false)
        {
            // A null filter list goes out as JSON null; the returned nodes carry no parent links.
            return Call<List<BritezaGraphNode>>("QueryRelatedGraphNode", new { obj = _obj, role = _strRole, filters = _lstFilter });
        }

        /// <summary>
        /// 从对象出发，按角色名递归查询对象图
        /// </summary>
        public BritezaGraph QueryObjectGraph(object _objReserved, BritezaObject _obj, IList<string> _lstRole, object _objReserved2)
        {
            // Call RecurseSetParent on the result before asking any node for its parent.
            return Call<BritezaGraph>("QueryObjectGraph", new { obj = _obj, roles = _lstRole });
        }
    }

    /// <summary>
    /// 对象的读取和保存
    /// </summary>
    public class WebPersistenceMgr : WebServiceMgrBase
    {
        public WebPersistenceMgr(string _strServerUrl = null)
            : base(_strServerUrl)
        {
        }

        public T Load<T>(T _obj) where T : BritezaObject
        {
            // Returns a new object filled from the server's answer instead of updating _obj.
            return Call<T>("Load", new { obj = _obj });
        }

        /// <summary>
        /// 保存对象的属性，返回保存后的对象
        /// </summary>
        public T Update<T>(T _obj) where T : BritezaObject
        {
            return Call<T>("Update", new { obj = _obj });
        }
    }

    /// <summary>
    /// 服务端的配置文件
    /// </summary>
    public class WebCommonMgr : WebServiceMgrBase
    {
        public WebCommonMgr(string _strServerUrl = null)
            : base(_strServerUrl)
        {
        }

        /// <summary>
        /// 配置文件的内容，没有时为空字符串
        /// </summary>
        public string ConfigGet(string _strPath)
        {
            return Call<string>("ConfigGet", new { path = _strPath }) ?? "";
        }

        public void ConfigSave(string _strPath, string _strContent)
        {
            // The answer is deserialized and discarded; only an exception signals failure.
            Call<object>("ConfigSave", new { path = _strPath, content = _strContent });
        }
    }
}
