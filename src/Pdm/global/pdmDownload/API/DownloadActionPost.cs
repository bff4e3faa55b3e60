/*
 * Post-download actions that run against a file already written to a local path. One action writes
 * the iteration, revision and file records back into the drawing, and the other stamps the
 * document's electronic signatures into it. Each action first judges the file's capabilities from
 * its path and returns without doing anything when the file type does not support that action.
 */
using System.Collections.Generic;
using Briteza.Base.Object;
using Briteza.Base.DataHandler;
using Briteza.Pdm.EngineIntegration;
using Briteza.Pdm.WebServiceMgr;

namespace Briteza.Pdm.ObjectRef
{
    /// <summary>
    /// 反写，对于支持反写的文件进行反写操作
    /// </summary>
    class RewriteDoc : IDownloadAction
    {
        public void Execute(PdmDocumentItrRef _itrRef, string _strPath)
        {
            BritezaFileType fileType = new PdmFileType(_strPath);
            if (!fileType.IsSupportWrite)
            {
                return;
            }
            //这里需要从本地已经下载的获取迭代、版本、文档的信息
            IList<BritezaGraphNode> nodes = new List<BritezaGraphNode>();
            // The three nodes are added in iteration, revision, file order and only carry
            // entities; the write call receives them in a dictionary keyed by the local path.
            BritezaGraphNode nodeItr = new BritezaGraphNode();
            BritezaGraphNode nodeRev = new BritezaGraphNode();
            BritezaGraphNode nodeFile = new BritezaGraphNode();
            nodes.Add(nodeItr);
            nodes.Add(nodeRev);
            nodes.Add(nodeFile);
            nodeItr.entity = _itrRef.currentItr;
            nodeRev.entity = _itrRef.currentRev;
            nodeFile.entity = _itrRef.currentFile;            

            DrawingIntegration.Write_SameExt(new Dictionary<string, IList<BritezaGraphNode>>(){
                                                    { _strPath, nodes } });
        }

        public string GetActionName()
        {
            return "反写";
        }
    }

    /// <summary>
    /// 电子签名，对支持电子签名的文件进行签名操作
    /// </summary>
    class SignatureDoc : IDownloadAction
    {
        public void Execute(PdmDocumentItrRef _itrRef, string _strPath)
        {
            BritezaFileType fileType = new PdmFileType(_strPath);
            if (!fileType.IsSupportSignature)
            {
                return;
            }
            // Signatures are looked up by the raw object's id and type, and an empty result skips
            // the signing call entirely.
            IList<BritezaObject> listSignature = PdmWebESignatureMgr.DocumentSignatureRead(_itrRef.rawObject.id, _itrRef.rawObject.type);
            if (listSignature.Count == 0)
            {
                return;
            }
            DrawingIntegration.Signature_SameExt(new Dictionary<string, IList<BritezaObject>>(){
                                                    { _strPath, listSignature } });
        }

        public string GetActionName()
        {
            return "签名";
        }
    }
}
