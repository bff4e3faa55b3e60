/*
 * Contracts for the download flow: building the map from relative path to the iterations to
 * download, choosing a default local folder for a revision, and post-download actions that run on
 * a saved file and carry a display name.
 */
using System.Collections;
using System.Collections.Generic;
using Briteza.Base.DataHandler;
using Briteza.Base.Global;
using Briteza.Base.Object;

namespace Briteza.Pdm.ObjectRef
{
    /// <summary>
    /// 对接下载逻辑。返回下载文档列表的相关的方法
    /// </summary>
    public interface IDownloadAssociation
    {
        Dictionary<string, IList<PdmDocumentItrRef>> GetItrs(PdmDocumentRevRef _curRevRef);
    }

    /// <summary>
    /// 使默认路径的逻辑权限后移，方便项目扩展
    /// </summary>
    interface IDownloadDefaultPath
    {
        string GetDefaultFolderName(BritezaObject _objRev);
    }

    /// <summary>
    /// 下载时的后续动作
    /// </summary>
    public interface IDownloadAction
    {
        void Execute(PdmDocumentItrRef _itrRef, string _strPath);
        string GetActionName();
    }
}
