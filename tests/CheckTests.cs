/*
 * Exercises check-out, cancel, continue-edit, check-in and life-state changes of PdmDocumentRevRef
 * against a PdmTestServer. Each test first calls _Start, which adds one drawing revision a.dwg
 * whose file holds "v1", starts the server and wraps the revision in m_revRef; a test that sets a
 * server parameter does so before that call. Results are read back from the server rather than
 * from local objects: _Locks lists the revision's lock relations, and _Reload loads the revision
 * anew by id. Refusals are expected as ITMException whose message carries the reason.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Xunit;

namespace Briteza.Pdm.ObjectRef.Tests
{
    public class CheckTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own server, since xUnit builds a new instance of the class per test
        /// and calls Dispose after it.
        /// </summary>
        private readonly PdmTestServer m_server = new PdmTestServer();
        private BritezaObject m_objRev;
        private PdmDocumentRevRef m_revRef;

        public void Dispose()
        {
            m_server.Dispose();
        }

        /// <summary>
        /// The default life state is "0"; the check-in test passes "2" to see check-in bring it
        /// back to "0".
        /// </summary>
        private void _Start(string _strLifeState = "0")
        {
            m_objRev = m_server.AddDoc("PdmDrawing", "a.dwg", "v1");
            m_objRev.SetPropVal("LifeState", _strLifeState);
            m_server.Start();
            m_revRef = new PdmDocumentRevRef(m_objRev);
        }

        private IList<BritezaGraphNode> _Locks()
        {
            // Each node's relation is one lock carrying the path, host and reason given at
            // check-out; an empty list means the revision is not checked out.
            return new WebQueryMgr().QueryRelatedGraphNode(null, m_objRev, "PdmDrawingCheckedout", null);
        }

        /// <summary>
        /// 服务端的当前状态
        /// </summary>
        private PdmDocumentRevRef _Reload(long _lRevId)
        {
            // Only the id and type are sent, so the result shows what the server now holds, not
            // the values kept in m_revRef.
            return new PdmDocumentRevRef(new WebPersistenceMgr().Load(new BritezaObject() { id = _lRevId, type = "PdmDrawingRev" }));
        }

        [Fact]
        public void CheckOutLocksTheRevisionAndDownloadsTheFile()
        {
            _Start();
            string strFile = m_revRef.CheckOutItr("改图");

            // Backslashes are turned into slashes so the comparison holds whichever separator the
            // returned path uses; with no folder given, the file lands in the default check-out
            // path.
            Assert.Equal(Path.Combine(m_revRef.GetDefaultCheckOutPath(), "a.dwg"), strFile.Replace('\\', '/'));
            Assert.Equal("v1", File.ReadAllText(strFile));
            BritezaObject relLock = _Locks()[0].relation;
            Assert.Equal(m_revRef.GetDefaultCheckOutPath(), relLock.GetPropVal("path"));
            Assert.Equal("改图", relLock.GetPropVal("reason"));
            // Only the tail of the host value is checked: it must end with "]:" and this machine's
            // name.
            Assert.EndsWith("]:" + Dns.GetHostName(), relLock.GetPropVal("host"));

            string strFolder = Path.Combine(m_server.m_strFolder, "given");
            // A second check-out of a locked revision is refused, even to another folder; after
            // cancelling, the new lock records the folder that was passed.
            Assert.Contains("文档已出库", Assert.Throws<ITMException>(() => m_revRef.CheckOutRev("再出库", strFolder)).Message);
            m_revRef.CancelCheckOutItr();
            Assert.Equal("v1", File.ReadAllText(m_revRef.CheckOutRev("再出库", strFolder)));
            Assert.Equal(strFolder, _Locks()[0].relation.GetPropVal("path"));
        }

        [Fact]
        public void CancelCheckOutAndContinueEdit()
        {
            _Start();
            string strFile = m_revRef.CheckOutItr("改图");
            // Both variants hand back the path the check-out returned, and after cancelling they
            // are refused.
            Assert.Equal(strFile, m_revRef.ContinueEditItr());
            Assert.Equal(strFile, m_revRef.ContinueEditRev());

            m_revRef.CancelCheckOutItr();
            Assert.Empty(_Locks());
            Assert.Contains("文档没有出库", Assert.Throws<ITMException>(() => m_revRef.ContinueEditItr()).Message);

            m_revRef.CheckOutRev("改图");
            m_revRef.CancelCheckOutRev();
            Assert.Empty(_Locks());
            // Cancelling a second time is refused.
            Assert.Contains("文档没有出库", Assert.Throws<ITMException>(() => m_revRef.CancelCheckOutRev()).Message);
        }

        [Fact]
        public void CheckInItrMakesANewCurrentIterationAndUnreleases()
        {
            _Start("2");
            string strFile = m_revRef.CheckOutItr("改图");
            File.WriteAllText(strFile, "v2");
            // The file goes from "v1" to "v2", and the check-in text "加孔" is expected as the new
            // iteration's description.
            m_revRef.CheckInItr("加孔");

            PdmDocumentRevRef revRef = _Reload(m_objRev.id);
            // Iteration 1 becomes 2, the server's MD5 matches the local copy, the released state
            // "2" drops to "0", and the lock is gone.
            Assert.Equal("2", revRef.currentItr.GetPropVal("iteration"));
            Assert.Equal("加孔", revRef.currentItr.GetPropVal("description"));
            Assert.Equal(CommonFunction.GetMD5HashFromFile(strFile), revRef.MD5);
            Assert.Equal("0", revRef.GetPropVal("LifeState"));
            Assert.Empty(_Locks());
        }

        [Fact]
        public void CheckInItrOfUnchangedFileOnlyCancelsAndOfMissingFileIsRefused()
        {
            // With this parameter set to "1", checking in an unchanged file only removes the lock,
            // so the iteration stays at 1.
            m_server.Parameter("PDM", "UpgreadNotModifyDoc", "1");
            _Start();
            m_revRef.CheckOutItr("改图");
            m_revRef.CheckInItr();
            Assert.Empty(_Locks());
            Assert.Equal("1", _Reload(m_objRev.id).currentItr.GetPropVal("iteration"));

            string strFile = m_revRef.CheckOutItr("改图");
            File.Delete(strFile);
            // The refusal must leave the lock in place, since writing the file back and checking
            // in again succeeds with iteration 2.
            Assert.Contains("入库文件不存在", Assert.Throws<ITMException>(() => m_revRef.CheckInItr()).Message);
            File.WriteAllText(strFile, "v2");
            m_revRef.CheckInItr();
            Assert.Equal("2", _Reload(m_objRev.id).currentItr.GetPropVal("iteration"));
        }

        [Fact]
        public void CheckInRevMakesANewRevision()
        {
            _Start();
            long lOldId = m_objRev.id;
            string strFile = m_revRef.CheckOutRev("改版");
            File.WriteAllText(strFile, "v2");
            m_revRef.CheckInRev("第二版");

            // A revision check-in puts a revision with a new id behind m_revRef; revision "1" is
            // expected, then "2" after a second round, while the old revision still serves "v1".
            Assert.NotEqual(lOldId, m_revRef.rawObject.id);
            PdmDocumentRevRef revRef = _Reload(m_revRef.rawObject.id);
            Assert.Equal("1", revRef.GetPropVal("revision"));
            Assert.Equal(CommonFunction.GetMD5HashFromFile(strFile), revRef.MD5);
            Assert.Equal("v1", File.ReadAllText(_Reload(lOldId).GetFile(Path.Combine(m_server.m_strFolder, "old"))));

            File.WriteAllText(m_revRef.CheckOutRev("改版"), "v3");
            m_revRef.CheckInRev();
            Assert.Equal("2", _Reload(m_revRef.rawObject.id).GetPropVal("revision"));
        }

        [Fact]
        public void ReleaseUnreleaseObsoleteUnobsolete()
        {
            _Start();
            m_revRef.DocumentRelease();
            // Release is checked on the server, unrelease on m_revRef itself, so that call is
            // expected to update the local object too.
            Assert.Equal("2", _Reload(m_objRev.id).GetPropVal("LifeState"));
            m_revRef.DocumentUnRelease();
            Assert.Equal("0", m_revRef.GetPropVal("LifeState"));
            Assert.Contains("生命周期状态不是2", Assert.Throws<ITMException>(() => m_revRef.DocumentUnRelease()).Message);
            m_revRef.DocumentObsolete();
            Assert.Equal("3", _Reload(m_objRev.id).GetPropVal("LifeState"));
            m_revRef.DocumentUnObsolete();
            Assert.Equal("0", m_revRef.GetPropVal("LifeState"));
        }

        [Fact]
        public void UnsupportedTypeEmptyReferenceAndCheckInWithoutCheckOutAreRefused()
        {
            _Start();
            BritezaObject objPart = new BritezaObject() { id = 1, type = "PdmPartRev" };
            // Each refusal is checked by its exact text: a part revision is no supported document
            // type, a null revision cannot be checked out, and an empty iteration reference cannot
            // be downloaded.
            Assert.Equal("不支持的文档类型:[PdmPartRev]", Assert.Throws<ITMException>(() => new PdmDocumentRevRef(objPart).currentItr).Message);
            Assert.Equal("空对象不能出库!", Assert.Throws<ITMException>(() => new PdmDocumentRevRef(null).CheckOutItr("改图")).Message);
            Assert.Equal("当前对象为空", Assert.Throws<ITMException>(() => new PdmDownloadFile().Download(new PdmDocumentItrRef(), "x")).Message);
            // Check-in without a prior check-out is refused for both variants.
            Assert.Contains("文档没有出库或存在多个", Assert.Throws<ITMException>(() => m_revRef.CheckInItr("加孔")).Message);
            Assert.Contains("文档没有出库或存在多个", Assert.Throws<ITMException>(() => m_revRef.CheckInRev("第二版")).Message);
        }
    }
}
