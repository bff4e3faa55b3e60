/*
 * Tests reading the current iteration, file, size and MD5 of a document, and the ways
 * PdmDocumentRevRef and PdmDocumentItrRef bring files down: into a given folder, into the view
 * cache for print, send, temp and annotation use, and into the retrieve cache. Several tests
 * address server objects by offset from the revision AddDoc returns: its first iteration is id + 1
 * and that iteration's file id + 2. Console output of the CAD stub, captured with CaptureOut,
 * shows whether title-block rewrite and electronic signature ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Briteza.Base.Configuration;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Xunit;

namespace Briteza.Pdm.ObjectRef.Tests
{
    public class DownloadTests : IDisposable
    {
        private readonly PdmTestServer m_server = new PdmTestServer();

        public void Dispose()
        {
            m_server.Dispose();
        }

        [Fact]
        public void CurrentStateOfRevisionAndIteration()
        {
            // Two contents make two iterations, so "2" is current; its 2150-byte file is expected
            // as fileSize 2.1, consistent with 2150 / 1024 ≈ 2.0996 rounded to one place.
            BritezaObject objRev = m_server.AddDoc("PdmDrawing", "a.dwg", "old", new string('x', 2150));
            m_server.Start();

            PdmDocumentRevRef revRef = new PdmDocumentRevRef(objRev);
            Assert.Equal("2", revRef.currentItr.GetPropVal("iteration"));
            Assert.Equal("2150", revRef.currentFile.GetPropVal("FILESIZE"));
            Assert.Equal(2.1, revRef.fileSize);
            Assert.Equal(CommonFunction.GetMD5HashFromFile(Path.Combine(m_server.m_strFolder, "files", revRef.currentFile.id.ToString())), revRef.MD5);

            // Built from the iteration alone, with no revision, the reference is expected to find
            // that revision and give the same file, size and MD5.
            PdmDocumentItrRef itrRef = new PdmDocumentItrRef(null, revRef.currentItr);
            Assert.Equal(objRev, itrRef.currentRev);
            Assert.Equal(revRef.currentFile, itrRef.currentFile);
            Assert.Equal(2.1, itrRef.fileSize);
            Assert.Equal(revRef.MD5, itrRef.MD5);
        }

        [Fact]
        public void DownloadKeepsRightCopyReplacesWrongAndCreatesEmpty()
        {
            BritezaObject objRev = m_server.AddDoc("PdmDrawing", "a.dwg", "server content");
            BritezaObject objEmpty = m_server.AddDoc("PdmDocument", "empty.txt", "");
            BritezaObject objOut = m_server.AddDoc("PdmDocument", "../out.txt", "out");
            m_server.Start();
            string strFolder = Path.Combine(m_server.m_strFolder, "dl");

            string strFile = new PdmDocumentRevRef(objRev).DownLoadFileForDownload(strFolder, null);
            Assert.Equal(Path.Combine(strFolder, "a.dwg"), strFile.Replace('\\', '/'));
            Assert.Equal("server content", File.ReadAllText(strFile));

            // An old write time on a correct copy survives a second GetFile, so a copy matching
            // the server is left untouched.
            File.SetLastWriteTime(strFile, new DateTime(2000, 1, 1));
            new PdmDocumentRevRef(objRev).GetFile(strFolder);
            Assert.Equal(new DateTime(2000, 1, 1), File.GetLastWriteTime(strFile));

            File.WriteAllText(strFile, "local change");
            // A locally changed copy is replaced by the server content, here through an iteration
            // reference built from the revision only.
            new PdmDocumentItrRef(objRev, null).DownLoadFileForDownload(strFolder, null);
            Assert.Equal("server content", File.ReadAllText(strFile));

            File.WriteAllText(Path.Combine(strFolder, "empty.txt"), "not empty");
            // A document with empty content yields an empty file even where a non-empty one was in
            // the way.
            Assert.Equal("", File.ReadAllText(new PdmDocumentRevRef(objEmpty).GetFile(strFolder)));

            // A name that climbs out of the target folder is refused.
            Assert.Contains("文件名称无效", Assert.Throws<ITMException>(() => new PdmDocumentRevRef(objOut).GetFile(strFolder)).Message);
        }

        [Fact]
        public void DownloadChecksTheMD5()
        {
            BritezaObject objSmall = m_server.AddDoc("PdmDrawing", "s.dwg", "small");
            BritezaObject objBig = m_server.AddDoc("PdmDrawing", "b.dwg", new string('x', 2000));
            m_server.Start();
            // 服务端记下MD5之后文件被改动（文件紧跟在版本、版次之后）
            File.WriteAllText(Path.Combine(m_server.m_strFolder, "files", (objSmall.id + 2).ToString()), "SMALL");
            // Both stored files are altered after the server took their MD5; the 5-byte one is
            // expected to fail with its altered content in the message, the 2000-byte one with an
            // MD5 error.
            File.WriteAllText(Path.Combine(m_server.m_strFolder, "files", (objBig.id + 2).ToString()), new string('y', 2000));
            string strFolder = Path.Combine(m_server.m_strFolder, "dl");

            Assert.Equal("文件下载失败:SMALL", Assert.Throws<Exception>(() => new PdmDocumentRevRef(objSmall).GetFile(strFolder)).Message);
            Assert.Contains("文件MD5被修改", Assert.Throws<Exception>(() => new PdmDocumentRevRef(objBig).GetFile(strFolder)).Message);
        }

        [Fact]
        public void RewriteAndSignatureAfterDownloadUnlessSwitchedOff()
        {
            // With this parameter set, a plain download skips the title-block rewrite but still
            // signs, while viewing does both.
            m_server.Parameter("PDM", "DocumentDownloadWithoutRewrite", "1");
            BritezaObject objSigned = m_server.AddDoc("PdmDrawing", "a.dwg", "a");
            // The signature hangs on the first iteration, id + 1, and the signature object gets id
            // + 3, right after the file.
            m_server.Relate(new BritezaObject() { id = objSigned.id + 1 }, "PdmDrawingItrSignature", m_server.Add("PdmESignature", "张三"));
            BritezaObject objUnsigned = m_server.AddDoc("PdmDrawing", "b.dwg", "b");
            BritezaObject objText = m_server.AddDoc("PdmDocument", "c.txt", "c");
            m_server.Start();
            string strFolder = Path.Combine(m_server.m_strFolder, "dl");

            string strOut = PdmTestServer.CaptureOut(() => new PdmDocumentRevRef(objSigned).DownloadFileForView(strFolder, null));
            // The expected path joins folder and name with a backslash, and the rewrite line lists
            // the iteration.
            Assert.Contains("反写 " + strFolder + "\\a.dwg: PdmDrawingItr", strOut);
            Assert.Contains("签名 " + strFolder + "\\a.dwg: PdmESignature." + (objSigned.id + 3) + " {name=张三}", strOut);
            strOut = PdmTestServer.CaptureOut(() => new PdmDocumentRevRef(objSigned).DownLoadFileForDownload(strFolder, null));
            Assert.DoesNotContain("反写", strOut);
            Assert.Contains("签名", strOut);
            // Without a signature relation nothing is signed, and a .txt document of type
            // PdmDocument gives no console output at all.
            Assert.DoesNotContain("签名", PdmTestServer.CaptureOut(() => new PdmDocumentRevRef(objUnsigned).DownloadFileForView(strFolder, null)));
            Assert.Equal("", PdmTestServer.CaptureOut(() => new PdmDocumentRevRef(objText).DownloadFileForView(strFolder, null)));
        }

        [Fact]
        public void ViewBringsTheReferencesOfA3DDocumentAndTheModelOfA3DDrawing()
        {
            // Viewing a 3D document brings its referenced parts; viewing a 3D drawing also brings
            // its model and, through it, the model's references.
            BritezaObject objAsm = m_server.AddDoc("Pdm3DDocument", "pump.sldasm", "asm");
            m_server.Relate(objAsm, "Pdm3DDocumentReference", m_server.AddDoc("Pdm3DDocument", "shaft.sldprt", "part"));
            BritezaObject objDrw = m_server.AddDoc("Pdm3DDocument", "pump.slddrw", "drw");
            m_server.Relate(objDrw, "Pdm3DDrawingModel", objAsm);
            m_server.Start();
            string strFolder = Path.Combine(m_server.m_strFolder, "dl");

            new PdmDocumentRevRef(objAsm).DownloadFileForView(strFolder + "1", null);
            Assert.Equal(new[] { "pump.sldasm", "shaft.sldprt" }, PdmTestServer.Files(strFolder + "1"));
            new PdmDocumentItrRef(objDrw, null).DownloadFileForView(strFolder + "2", null);
            Assert.Equal(new[] { "pump.sldasm", "pump.slddrw", "shaft.sldprt" }, PdmTestServer.Files(strFolder + "2"));
        }

        [Fact]
        public void PrintAndSendIntoTheViewCache()
        {
            BritezaObject objDwg = m_server.AddDoc("PdmDrawing", "a.dwg", "a");
            BritezaObject objAsm = m_server.AddDoc("Pdm3DDocument", "pump.sldasm", "asm");
            m_server.Start();
            PdmDocumentRevRef revRef = new PdmDocumentRevRef(objDwg);
            // Print and send copies go into the view cache under a folder named by the current
            // iteration's key; the expected assembly path has no such folder.
            string strView = SinglePathMgr.GetInstance().GetCacheViewPath_App();

            Assert.Equal(strView + "/Print/" + revRef.currentItr.GetKeyString() + "/a.dwg", revRef.DownloadFileForPrint(null).Replace('\\', '/'));
            Assert.Equal(strView + "/Send/" + revRef.currentItr.GetKeyString() + "/a.dwg", revRef.DownloadFileForSend(null).Replace('\\', '/'));
            Assert.Equal(strView + "/Print/pump.sldasm", new PdmDocumentRevRef(objAsm).DownloadFileForPrint(null).Replace('\\', '/'));
        }

        [Fact]
        public void ExtractBringsSubDocumentsAnd3DReferences()
        {
            BritezaObject objDoc = m_server.AddDoc("PdmDocument", "manual.txt", "m");
            BritezaObject objSub = m_server.AddDoc("PdmDocument", "appendix.txt", "a");
            // Sub-documents are linked two levels deep, and extraction is expected to bring all
            // three text files; for a 3D document it brings the references.
            m_server.Relate(objDoc, "PdmDocumentRevHierarchy", objSub);
            m_server.Relate(objSub, "PdmDocumentRevHierarchy", m_server.AddDoc("PdmDocument", "index.txt", "i"));
            BritezaObject objAsm = m_server.AddDoc("Pdm3DDocument", "pump.sldasm", "asm");
            m_server.Relate(objAsm, "Pdm3DDocumentReference", m_server.AddDoc("Pdm3DDocument", "shaft.sldprt", "part"));
            m_server.Start();
            string strFolder = Path.Combine(m_server.m_strFolder, "dl");

            new PdmDocumentRevRef(objDoc).DownloadFileForExtract(strFolder + "1", null);
            Assert.Equal(new[] { "appendix.txt", "index.txt", "manual.txt" }, PdmTestServer.Files(strFolder + "1"));
            new PdmDocumentRevRef(objAsm).DownloadFileForExtract(strFolder + "2", null);
            Assert.Equal(new[] { "pump.sldasm", "shaft.sldprt" }, PdmTestServer.Files(strFolder + "2"));
        }

        [Fact]
        public void TempFolderAndRetrievePaths()
        {
            BritezaObject objDwg = m_server.AddDoc("PdmDrawing", "a.dwg", "a");
            BritezaObject objNoPoint = m_server.AddDoc("PdmDocument", "README", "r");
            m_server.Start();
            PdmDocumentRevRef revRef = new PdmDocumentRevRef(objDwg);
            // {0} is filled with the temp folder name, "Temp" by default or the one passed.
            string strItrFolder = SinglePathMgr.GetInstance().GetCacheViewPath_App() + "/{0}/" + revRef.currentItr.GetKeyString();

            Assert.Equal(string.Format(strItrFolder, "Temp") + "/a.dwg", revRef.GetFileInTempFolder().Replace('\\', '/'));
            Assert.Equal("a", File.ReadAllText(revRef.GetFileInTempFolder("Mine")));
            // The leading space in " Mine" is expected to be trimmed.
            Assert.Equal(string.Format(strItrFolder, "Mine"), new PdmDocumentItrRef(objDwg, revRef.currentItr).GetTempFolderPath(" Mine").Replace('\\', '/'));
            string strRetrieve = SinglePathMgr.GetInstance().GetCacheRetrievePath_App();
            // The retrieve folder is named by the revision's key; for a file name without a dot it
            // is expected as "PdmDocumentRev_" plus the id, and the folder is created.
            Assert.Equal(Path.Combine(strRetrieve, objDwg.GetKeyString()), revRef.GetRetrievePath());
            Assert.True(Directory.Exists(new PdmDocumentRevRef(objNoPoint).GetRetrievePath()));
            Assert.Equal(Path.Combine(strRetrieve, "PdmDocumentRev_" + objNoPoint.id), new PdmDocumentRevRef(objNoPoint).GetRetrievePath());
        }

        [Fact]
        public void DownloadOfAnOlderIteration()
        {
            BritezaObject objDwg = m_server.AddDoc("PdmDrawing", "a.dwg", "v1", "v2");
            m_server.Start();
            // Iteration 1 of a two-iteration document, loaded by id + 1, so the older content "v1"
            // is expected, and its download still runs the rewrite.
            BritezaObject objItr1 = new WebPersistenceMgr().Load(new BritezaObject() { id = objDwg.id + 1, type = "PdmDrawingItr" });
            string strFolder = Path.Combine(m_server.m_strFolder, "dl");

            string strOut = PdmTestServer.CaptureOut(() => new PdmDocumentItrRef(null, objItr1).DownLoadItrForDownload(strFolder, null));
            Assert.Equal("v1", File.ReadAllText(Path.Combine(strFolder, "a.dwg")));
            Assert.Contains("反写", strOut);

            // 超过2G的文件大小也照常下载
            PdmDocumentItrRef itrRef = new PdmDocumentItrRef(null, objItr1);
            // 3000000000 is above int.MaxValue (2147483647); the file is deleted first so the
            // download really runs again.
            itrRef.currentFile.SetPropVal("FILESIZE", "3000000000");
            File.Delete(Path.Combine(strFolder, "a.dwg"));
            PdmTestServer.CaptureOut(() => itrRef.DownLoadItrForDownload(strFolder, null));
            Assert.Equal("v1", File.ReadAllText(Path.Combine(strFolder, "a.dwg")));
        }

        [Fact]
        public void AnnotationFiles()
        {
            BritezaObject objDwg = m_server.AddDoc("PdmDrawing", "a.dwg", "a");
            BritezaObject objPostil = m_server.AddFile("note.txt", "批注");
            // The annotation file is related to the first iteration, id + 1.
            m_server.Relate(new BritezaObject() { id = objDwg.id + 1 }, "PdmDrawingItrWithPostilFile", objPostil);
            m_server.Start();
            PdmDocumentRevRef revRef = new PdmDocumentRevRef(objDwg);

            IList<BritezaObject> lstPostil = new PdmDocumentItrRef(objDwg, revRef.currentItr).QueryPostilFile();
            Assert.Equal(new[] { objPostil }, lstPostil);
            string strFile = PdmDocumentItrRef.GetPostilFile(lstPostil[0]);
            // Annotation files are cached under Postil/ and the file's key, keeping their own
            // name.
            Assert.Equal(SinglePathMgr.GetInstance().GetCacheViewPath_App() + "/Postil/" + objPostil.GetKeyString() + "/note.txt", strFile.Replace('\\', '/'));
            Assert.Equal("批注", File.ReadAllText(strFile));
            File.Delete(strFile);
            // After the cached copy is deleted and a size above int range set, the file is fetched
            // again; GetFileBySysFileID fetches the same file into a given folder by its id.
            lstPostil[0].SetPropVal("FILESIZE", "3000000000");
            Assert.Equal("批注", File.ReadAllText(PdmDocumentItrRef.GetPostilFile(lstPostil[0])));
            Assert.Equal("批注", File.ReadAllText(PdmDocumentItrRef.GetFileBySysFileID(objPostil.id, m_server.m_strFolder, null)));
        }
    }
}
