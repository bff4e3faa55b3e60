/*
 * Answers two name checks used for PDM files.
 */
using System;
using System.IO;

namespace Briteza.Pdm.DataHandler
{
    public static class PdmFileHelper
    {
        /// <summary>
        /// 名称中是否没有'.'
        /// </summary>
        public static bool IsFolderNameWithoutPoint(string _strName)
        {
            return _strName.IndexOf('.') < 0;
        }

        /// <summary>
        /// 是否SolidWorks工程图(.slddrw)
        /// </summary>
        public static bool Is3DDrawing(string _strName)
        {
            // Only the last extension counts: part.SLDDRW is a drawing, part.slddrw.bak is not.
            return Path.GetExtension(_strName).Equals(".slddrw", StringComparison.OrdinalIgnoreCase);
        }
    }
}
