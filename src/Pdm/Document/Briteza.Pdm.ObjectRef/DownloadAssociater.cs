/*
 * Downloads one PDM document iteration into a folder, together with associated iterations picked
 * by a download strategy, and then runs any registered post-download actions. DownloadAssociater
 * gets its IDownloadAssociation from SingleDownloadCfg by a type string, and falls back to
 * Download_Normal when none is set. DoDownload asks that strategy for a map from target folder to
 * iterations. It downloads the root first, then every mapped iteration, then runs each action on
 * the root's path. DoItrDownload downloads only the single iteration it was built with. The
 * strategy classes differ in how they walk the 3D or document graph the server returns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using Newtonsoft.Json;

using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.FormsEx;
using Briteza.Base.CommonUI;
using Briteza.Base.ObjectRef;
using Briteza.Base.WebServiceMgr;

using Briteza.Pdm.Global;
using Briteza.Pdm.DataHandler;
using Briteza.Pdm.WebServiceMgr;

namespace Briteza.Pdm.ObjectRef
{
    /// <summary>
    /// 打包下载
    /// </summary>
    public class DownloadAssociater
    {
        /// <summary>
        /// Strategy that decides which associated iterations join the download; when it is null,
        /// both download methods replace it with Download_Normal, which adds nothing beyond the
        /// root.
        /// </summary>
        IDownloadAssociation m_downloader = null;
        /// <summary>
        /// Set only by the revision constructor and read only by DoDownload, so DoDownload needs an
        /// instance built with that constructor.
        /// </summary>
        PdmDocumentRevRef m_docRevRef = null;
        /// <summary>
        /// Set only by the iteration constructor and read only by DoItrDownload, so DoItrDownload
        /// needs an instance built with that constructor.
        /// </summary>
        PdmDocumentItrRef m_docItrRef = null;
        /// <summary>
        /// Owner form handed to the wait helper and to each root iteration reference before it is
        /// labelled or downloaded.
        /// </summary>
        Form m_formAssign = null;

        /// <summary>
        /// Does the actual transfer of each iteration and returns the full path of the downloaded
        /// file.
        /// </summary>
        PdmDownloadFile m_targetAction = null;

        /// <summary>
        /// Created on the first AddDownloadAction call; null means no post-download work, and
        /// actions run in the order they were added.
        /// </summary>
        IList<IDownloadAction> m_lstDownloadAct = null;

        public DownloadAssociater(PdmDocumentRevRef _docRevRef, String _strDownLoadType, Form _formAssign)
        {
            this.m_docRevRef = _docRevRef;
            this.m_formAssign = _formAssign;
            m_targetAction = new PdmDownloadFile();
            m_downloader = SingleDownloadCfg.Instance.GetDownloadAssociation(_strDownLoadType);
        }

        public DownloadAssociater(PdmDocumentItrRef _docItrRef, String _strDownLoadType, Form _formAssign)
        {
            this.m_docItrRef = _docItrRef;
            this.m_formAssign = _formAssign;
            m_targetAction = new PdmDownloadFile();
            m_downloader = SingleDownloadCfg.Instance.GetDownloadAssociation(_strDownLoadType);
        }

        /// <summary>
        /// A null action is silently ignored; the same action added twice runs twice.
        /// </summary>
        public void AddDownloadAction(IDownloadAction _action)
        {
            if (_action == null)
            {
                return;
            }
            m_lstDownloadAct = m_lstDownloadAct ?? new List<IDownloadAction>();
            m_lstDownloadAct.Add(_action);
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="_strFolderPath"></param>
        /// <param name="_waitHelper"></param>
        /// <param name="_bNeedWait">是否显示等待框</param>
        /// <returns></returns>
        public String DoDownload(String _strFolderPath, WaitHelper _waitHelper, bool _bNeedWait = true)
        {
            // Falls back to the plain strategy, so an unconfigured download type still fetches the
            // root file.
            if (m_downloader == null)
            {
                m_downloader = new Download_Normal();
            }

            // Points either at the caller's helper or at one created here; only a helper created
            // here is finished in the finally block.
            WaitHelper waitMine = null;
            try
            {
                if (_bNeedWait)
                {
                    // Reuses the caller's helper when one is given, otherwise creates a private
                    // one that this method owns.
                    waitMine = _waitHelper ?? new WaitHelper();
                    waitMine.SetFormAssign(m_formAssign);
                    waitMine.ResetMsg2("正在查询文件信息...");
                    waitMine.AutoScroll();
                }

                // Keys are target folders and values are the iterations to put in each. The
                // strategies can throw ITMException here, which aborts the call before any file is
                // written.
                Dictionary<String, IList<PdmDocumentItrRef>> mapDirItrs = m_downloader.GetItrs(m_docRevRef);

                // The root is the revision's current iteration, so the file downloaded is whatever
                // iteration the revision reference currently points at.
                PdmDocumentItrRef docRootItrRef = new PdmDocumentItrRef(m_docRevRef.currentRev, m_docRevRef.currentItr);
                docRootItrRef.SetFormAssign(m_formAssign);

                if (_bNeedWait)
                {
                    waitMine.ResetMsg2("正在下载：" + docRootItrRef.GetLabel() + "...");
                }
                //下载源文件
                String strFullPath = m_targetAction.Download(docRootItrRef, _strFolderPath, _waitHelper);

                //下载关联文件
                foreach (KeyValuePair<String, IList<PdmDocumentItrRef>> keyValue in mapDirItrs)
                {
                    // Example: with _strFolderPath "C:\dl", the key "" maps to "C:\dl", "asm" maps
                    // to "C:\dl\asm", and a rooted key such as "D:\x" is used unchanged.
                    String strAssociationFolder = keyValue.Key;
                    if (!Path.IsPathRooted(strAssociationFolder) || String.IsNullOrEmpty(strAssociationFolder))
                    {
                        strAssociationFolder = Path.Combine(_strFolderPath, strAssociationFolder);
                    }

                    foreach (PdmDocumentItrRef docRefItr in keyValue.Value)
                    {
                        if (_bNeedWait)
                        {
                            waitMine.ResetMsg2("正在下载[" + docRootItrRef.GetLabel() + "]的关联文件：" + docRefItr.GetLabel() + "...");
                        }
                        // The returned path is discarded; only the root's path reaches the
                        // post-download actions. The caller's helper, not waitMine, is forwarded,
                        // as with the root download.
                        m_targetAction.Download(docRefItr, strAssociationFolder, _waitHelper);
                    }
                }
                //执行下载后操作
                if (m_lstDownloadAct != null)
                {
                    foreach (IDownloadAction act in m_lstDownloadAct)
                    {
                        if (_bNeedWait)
                        {
                            waitMine.ResetMsg2("正在" + act.GetActionName() + "：" + docRootItrRef.GetLabel() + "...");
                        }
                        // Each action receives the root reference and the root file path, never
                        // the associated files.
                        act.Execute(docRootItrRef, strFullPath);
                    }
                }

                //结束waithelper
                if (_bNeedWait)
                {
                    // Clears the status text and stops scrolling; a caller-supplied helper stays
                    // open for the caller to reuse.
                    waitMine.ResetMsg2("");
                    waitMine.StopAutoScroll();
                }

                return strFullPath;
            }
            finally
            {
                // Runs even when a download or an action throws, so a helper created here is
                // always closed. A helper passed in by the caller is left for the caller to
                // finish.
                if (_waitHelper == null && waitMine != null && !waitMine.IsFinish)
                {
                    waitMine.Finish();
                }
            }
        }

        /// <summary>
        /// 下载文件，因部件下载双击文件，只需要下载一个文件
        /// </summary>
        /// <param name="_strFolderPath"></param>
        /// <param name="_waitHelper"></param>
        /// <returns></returns>
        public String DoItrDownload(String _strFolderPath, WaitHelper _waitHelper)
        {
            if (m_downloader == null)
            {
                m_downloader = new Download_Normal();
            }

            try
            {
                // The form must be set before GetLabel and Download use this reference.
                m_docItrRef.SetFormAssign(m_formAssign);

                // The helper is optional here; when it is null, the download runs without any
                // progress messages.
                if (_waitHelper != null)
                {
                    _waitHelper.ResetMsg2("正在下载：" + m_docItrRef.GetLabel() + "...");
                }
                //下载源文件
                String strFullPath = m_targetAction.Download(m_docItrRef, _strFolderPath, _waitHelper);

                //执行下载后操作
                if (m_lstDownloadAct != null)
                {
                    foreach (IDownloadAction act in m_lstDownloadAct)
                    {
                        if (_waitHelper != null)
                        {
                            _waitHelper.ResetMsg2("正在" + act.GetActionName() + "：" + m_docItrRef.GetLabel() + "...");
                        }
                        // As in DoDownload, each action gets the single iteration and the path
                        // returned by its download.
                        act.Execute(m_docItrRef, strFullPath);
                    }
                }
                return strFullPath;
            }
            finally
            {
                // Unlike DoDownload, this finishes the caller's own helper, so that helper cannot
                // be reused after the call returns.
                if (_waitHelper != null && !_waitHelper.IsFinish)
                {
                    _waitHelper.Finish();
                }
            }
        }
    }

    /// <summary>
    /// 发送时下载
    /// </summary>
    class Download_Send : IDownloadAssociation
    {
        /// <summary>
        /// Builds the folder map used when sending. For 3D documents it collects the whole download
        /// graph, plus the drawing's model when one is found.
        /// </summary>
        public Dictionary<String, IList<PdmDocumentItrRef>> GetItrs(PdmDocumentRevRef _curRevRef)
        {
            Dictionary<String, IList<PdmDocumentItrRef>> mapDirItrs = new Dictionary<String, IList<PdmDocumentItrRef>>();

            // The type check ignores case under the current culture. Any other type gets an empty
            // map, so only the root file is downloaded.
            if (_curRevRef.currentRev.type.Equals("Pdm3DDocumentRev", StringComparison.CurrentCultureIgnoreCase))   //如果是三维模型文档对象，转为取视图
            {
                BritezaGraphNode modelSection = null;
                // For a revision whose name counts as a 3D drawing, the first model returned for
                // that drawing becomes the section whose graph is fetched instead.
                if (PdmFileHelper.Is3DDrawing( _curRevRef.GetPropVal("name") ))
                {
                    IList<BritezaGraphNode> lstModelNodes = PdmWebDRDocument3DMgr.Document3DGetModelByDrw(_curRevRef.currentRev.id);
                    if (lstModelNodes != null && lstModelNodes.Count > 0)
                    {
                        modelSection = lstModelNodes[0];
                    }
                }

                BritezaGraphNode modelWithGraph = null;
                // The download graph comes from the drawing's model when one was found, otherwise
                // from the current revision itself.
                if (modelSection == null)
                {
                    modelWithGraph = PdmWebDRDocument3DMgr.Document3DGetDocForDownload(_curRevRef.currentRev.id);
                }
                else
                {
                    modelWithGraph = PdmWebDRDocument3DMgr.Document3DGetDocForDownload(modelSection.entity.id);
                }

                // A missing graph or a null children list raises a warning-level ITMException,
                // which propagates out of DoDownload before any file is downloaded.
                if (modelWithGraph == null || modelWithGraph.children == null)
                {
                    throw new ITMException(emErrorCodeLevel.Error_Warning, "数据异常，请联系开发人员！");
                }

                // Uses GetAllNodes, where Download_Checkout and Download_Extract use
                // GetAllChildNodes.
                IList<BritezaGraphNode> lstSubNodes = modelWithGraph.GetAllNodes();

                IList<PdmDocumentItrRef> lstModelRefs = new List<PdmDocumentItrRef>();

                foreach (BritezaGraphNode subNode in lstSubNodes)
                {
                    // Each node's entity is wrapped in a revision reference, and that reference's
                    // current iteration is what gets downloaded.
                    PdmDocumentRevRef modelRevNodeRef = new PdmDocumentRevRef(subNode.entity, null, null);
                    PdmDocumentItrRef modelItrNodeRef = new PdmDocumentItrRef(modelRevNodeRef.currentRev, modelRevNodeRef.currentItr);
                    lstModelRefs.Add(modelItrNodeRef);
                }

                // Appends the drawing's model last, so it is fetched along with its graph.
                if (modelSection != null)
                {
                    PdmDocumentRevRef sectionRefRev = new PdmDocumentRevRef(modelSection.entity, null, null);
                    PdmDocumentItrRef sectionRefItr = new PdmDocumentItrRef(sectionRefRev.currentRev, sectionRefRev.currentItr);
                    lstModelRefs.Add(sectionRefItr);
                }

                // The empty key puts every associated file directly into the caller's target
                // folder (see DoDownload's path handling).
                mapDirItrs["" ] = lstModelRefs;

                return mapDirItrs;
            }
            else
            {
                return mapDirItrs;
            }
        }
    }

    /// <summary>
    /// 检出时，按照关联下载
    /// </summary>
    class Download_Checkout : IDownloadAssociation
    {
        /// <summary>
        /// Builds the folder map used at checkout. For 3D documents it lists the children of the
        /// download graph of the current revision only.
        /// </summary>
        public Dictionary<String, IList<PdmDocumentItrRef>> GetItrs(PdmDocumentRevRef _curRevRef)
        {
            Dictionary<String, IList<PdmDocumentItrRef>> mapDirItrs = new Dictionary<String, IList<PdmDocumentItrRef>>();

            if (_curRevRef.currentRev.type.Equals("Pdm3DDocumentRev", StringComparison.CurrentCultureIgnoreCase))   //如果是三维模型文档对象，转为取视图
            {
                BritezaGraphNode modelWithGraph = PdmWebDRDocument3DMgr.Document3DGetDocForDownload(_curRevRef.currentRev.id);

                if (modelWithGraph == null || modelWithGraph.children == null)
                {
                    throw new ITMException(emErrorCodeLevel.Error_Warning, "数据异常，请联系开发人员！");
                }

                // Takes child nodes only, with no drawing-to-model lookup as Download_Send does.
                IList<BritezaGraphNode> lstSubNodes = modelWithGraph.GetAllChildNodes();

                IList<PdmDocumentItrRef> lstModelRefs = new List<PdmDocumentItrRef>();

                foreach (BritezaGraphNode subNode in lstSubNodes)
                {
                    PdmDocumentRevRef modelRevNodeRef = new PdmDocumentRevRef(subNode.entity, null, null);
                    PdmDocumentItrRef modelItrNodeRef = new PdmDocumentItrRef(modelRevNodeRef.currentRev, modelRevNodeRef.currentItr);
                    lstModelRefs.Add(modelItrNodeRef);
                }

                // All associated iterations go straight into the target folder.
                mapDirItrs["" ] = lstModelRefs;

                return mapDirItrs;
            }
            else
            {
                return mapDirItrs;
            }
        }
    }

    /// <summary>
    /// 抽取时，按照关联下载
    /// </summary>
    class Download_Extract : IDownloadAssociation
    {
        /// <summary>
        /// Builds the folder map used at extraction. 3D documents follow the download graph, plain
        /// documents follow their hierarchy, and other types get nothing.
        /// </summary>
        public Dictionary<String, IList<PdmDocumentItrRef>> GetItrs(PdmDocumentRevRef _curRevRef)
        {
            Dictionary<String, IList<PdmDocumentItrRef>> mapDirItrs = new Dictionary<String, IList<PdmDocumentItrRef>>();

            if (_curRevRef.currentRev.type.Equals("Pdm3DDocumentRev", StringComparison.CurrentCultureIgnoreCase))   //如果是三维模型文档对象，转为取视图
            {
                BritezaGraphNode modelWithGraph = PdmWebDRDocument3DMgr.Document3DGetDocForDownload(_curRevRef.currentRev.id);

                if (modelWithGraph == null || modelWithGraph.children == null)
                {
                    throw new ITMException(emErrorCodeLevel.Error_Warning, "数据异常，请联系开发人员！");
                }

                // Same child-node walk as Download_Checkout.
                IList<BritezaGraphNode> lstSubNodes = modelWithGraph.GetAllChildNodes();

                IList<PdmDocumentItrRef> lstModelRefs = new List<PdmDocumentItrRef>();

                foreach (BritezaGraphNode subNode in lstSubNodes)
                {
                    PdmDocumentRevRef modelRevNodeRef = new PdmDocumentRevRef(subNode.entity, null, null);
                    PdmDocumentItrRef modelItrNodeRef = new PdmDocumentItrRef(modelRevNodeRef.currentRev, modelRevNodeRef.currentItr);
                    lstModelRefs.Add(modelItrNodeRef);
                }

                mapDirItrs["" ] = lstModelRefs;

                return mapDirItrs;
            }
            else if (_curRevRef.currentRev.type.Equals("PdmDocumentRev", StringComparison.CurrentCultureIgnoreCase))  //文档对象
            {
                // Queries the object graph from the current revision, following only the
                // PdmDocumentRevHierarchy reference.
                IList<String> lstReferences = new List<String>() { "PdmDocumentRevHierarchy" };
                BritezaGraph modelWithGraph = new WebQueryMgr(null).QueryObjectGraph(null, _curRevRef.currentRev, lstReferences, null);

                // The query must yield exactly one root; zero or several roots raise the same
                // warning-level ITMException.
                if (modelWithGraph == null || modelWithGraph.roots == null || modelWithGraph.roots.Count != 1)
                {
                    throw new ITMException(emErrorCodeLevel.Error_Warning, "数据异常，请联系开发人员！");
                }

                // Keeps only descendant nodes of type PdmDocumentRev, so other node types in the
                // hierarchy are not downloaded.
                IList<BritezaGraphNode> lstSubNodes = modelWithGraph.roots[0].GetAllChildNodesByType("PdmDocumentRev");

                IList<PdmDocumentItrRef> lstModelRefs = new List<PdmDocumentItrRef>();

                foreach (BritezaGraphNode subNode in lstSubNodes)
                {
                    PdmDocumentRevRef modelRevNodeRef = new PdmDocumentRevRef(subNode.entity, null, null);
                    PdmDocumentItrRef modelItrNodeRef = new PdmDocumentItrRef(modelRevNodeRef.currentRev, modelRevNodeRef.currentItr);
                    lstModelRefs.Add(modelItrNodeRef);
                }

                mapDirItrs["" ] = lstModelRefs;

                return mapDirItrs;
            }
            else
            {
                // Revisions of any other type download only the root file.
                return new Dictionary<String, IList<PdmDocumentItrRef>>();
            }
        }
    }

    /// <summary>
    /// 默认按照普通下载，不带关联文件
    /// </summary>
    public class Download_Normal : IDownloadAssociation
    {
        /// <summary>
        /// Explicit interface implementation, so it is callable only through IDownloadAssociation.
        /// The empty map means only the root file is downloaded.
        /// </summary>
        Dictionary<String, IList<PdmDocumentItrRef>> IDownloadAssociation.GetItrs(PdmDocumentRevRef _curRevRef)
        {
            return new Dictionary<String, IList<PdmDocumentItrRef>>();
        }
    }

    /// <summary>
    /// 按查看
    /// </summary>
    public class Download_View : IDownloadAssociation
    {
        /// <summary>
        /// Builds the folder map used for viewing, following the same steps as Download_Send:
        /// drawing-to-model lookup, GetAllNodes, and the model appended last.
        /// </summary>
        public Dictionary<String, IList<PdmDocumentItrRef>> GetItrs(PdmDocumentRevRef _curRevRef)
        {
            Dictionary<String, IList<PdmDocumentItrRef>> mapDirItrs = new Dictionary<String, IList<PdmDocumentItrRef>>();

            if (_curRevRef.currentRev.type.Equals("Pdm3DDocumentRev", StringComparison.CurrentCultureIgnoreCase))   //如果是三维模型文档对象，转为取视图
            {
                BritezaGraphNode modelSection = null;
                // When the name counts as a 3D drawing, the first model found for that drawing is
                // used as the graph source.
                if (PdmFileHelper.Is3DDrawing(_curRevRef.GetPropVal("name")))
                {
                    IList<BritezaGraphNode> lstModelNodes = PdmWebDRDocument3DMgr.Document3DGetModelByDrw(_curRevRef.currentRev.id);
                    if (lstModelNodes != null && lstModelNodes.Count > 0)
                    {
                        modelSection = lstModelNodes[0];
                    }
                }

                BritezaGraphNode modelWithGraph = null;
                if (modelSection == null)
                {
                    modelWithGraph = PdmWebDRDocument3DMgr.Document3DGetDocForDownload(_curRevRef.currentRev.id);
                }
                else
                {
                    modelWithGraph = PdmWebDRDocument3DMgr.Document3DGetDocForDownload(modelSection.entity.id);
                }

                // A missing graph or null children list aborts with a warning-level ITMException.
                if (modelWithGraph == null || modelWithGraph.children == null)
                {
                    throw new ITMException(emErrorCodeLevel.Error_Warning, "数据异常，请联系开发人员！");
                }

                IList<BritezaGraphNode> lstSubNodes = modelWithGraph.GetAllNodes();

                IList<PdmDocumentItrRef> lstModelRefs = new List<PdmDocumentItrRef>();

                foreach (BritezaGraphNode subNode in lstSubNodes)
                {
                    PdmDocumentRevRef modelRevNodeRef = new PdmDocumentRevRef(subNode.entity, null, null);
                    PdmDocumentItrRef modelItrNodeRef = new PdmDocumentItrRef(modelRevNodeRef.currentRev, modelRevNodeRef.currentItr);
                    lstModelRefs.Add(modelItrNodeRef);
                }

                if (modelSection != null)
                {
                    PdmDocumentRevRef sectionRefRev = new PdmDocumentRevRef(modelSection.entity, null, null);
                    PdmDocumentItrRef sectionRefItr = new PdmDocumentItrRef(sectionRefRev.currentRev, sectionRefRev.currentItr);
                    // The drawing's model goes at the end of the list, after all graph nodes.
                    lstModelRefs.Add(sectionRefItr);
                }

                // Everything lands in the caller's target folder under the empty key.
                mapDirItrs[""] = lstModelRefs;

                return mapDirItrs;
            }
            else
            {
                return mapDirItrs;
            }
        }
    }
}
