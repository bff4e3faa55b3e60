using System;
using System.IO;
using Briteza.Base.Global;
using Briteza.Base.Object;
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
            BritezaObject objRev = m_server.AddDoc("PdmDrawing", "a.dwg", "old", new string('x', 2150));
            m_server.Start();

            PdmDocumentRevRef revRef = new PdmDocumentRevRef(objRev);
            Assert.Equal("2", revRef.currentItr.GetPropVal("iteration"));
            Assert.Equal("2150", revRef.currentFile.GetPropVal("FILESIZE"));
            Assert.Equal(2.1, revRef.fileSize);
            Assert.Equal(CommonFunction.GetMD5HashFromFile(Path.Combine(m_server.m_strFolder, "files", revRef.currentFile.id.ToString())), revRef.MD5);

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
            m_server.Start();
            string strFolder = Path.Combine(m_server.m_strFolder, "dl");

            string strFile = new PdmDocumentRevRef(objRev).DownLoadFileForDownload(strFolder, null);
            Assert.Equal(Path.Combine(strFolder, "a.dwg"), strFile.Replace('\\', '/'));
            Assert.Equal("server content", File.ReadAllText(strFile));

            File.SetLastWriteTime(strFile, new DateTime(2000, 1, 1));
            new PdmDocumentRevRef(objRev).GetFile(strFolder);
            Assert.Equal(new DateTime(2000, 1, 1), File.GetLastWriteTime(strFile));

            File.WriteAllText(strFile, "local change");
            new PdmDocumentItrRef(objRev, null).DownLoadFileForDownload(strFolder, null);
            Assert.Equal("server content", File.ReadAllText(strFile));

            File.WriteAllText(Path.Combine(strFolder, "empty.txt"), "not empty");
            Assert.Equal("", File.ReadAllText(new PdmDocumentRevRef(objEmpty).GetFile(strFolder)));
        }
    }
}
