/*
 * Decides write-back and signature support together from the path's extension, once, when the
 * object is built.
 */
using System;
using System.IO;
using Briteza.Base.DataHandler;

namespace Briteza.Pdm.EngineIntegration
{
    /// <summary>
    /// PDM文件类型：CAD集成能反写、签名的文件（.dwg .exb .xls .xlsx .doc .docx .slddrw）
    /// </summary>
    public class PdmFileType : BritezaFileType
    {
        private static readonly string[] m_aExtName = { ".dwg", ".exb", ".xls", ".xlsx", ".doc", ".docx", ".slddrw" };
        private readonly bool m_bSupport;

        public PdmFileType(string _strPath)
        {
            // Case is ignored and only the last extension counts: plan.DWG is supported, plan.pdf
            // and book.xlsm are not.
            m_bSupport = Array.Exists(m_aExtName, o => o.Equals(Path.GetExtension(_strPath), StringComparison.OrdinalIgnoreCase));
        }

        public override bool IsSupportWrite
        {
            get { return m_bSupport; }
        }

        public override bool IsSupportSignature
        {
            get { return m_bSupport; }
        }
    }
}
