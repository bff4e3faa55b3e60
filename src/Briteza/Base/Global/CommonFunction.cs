/*
 * Holds small shared helpers: a lenient string-to-bool conversion, an MD5 digest of a file as
 * text, and a pass-through for user-language text.
 */
using System.IO;
using System.Text;

namespace Briteza.Base.Global
{
    public static class CommonFunction
    {
        /// <summary>
        /// "1"、"true"为真，其余为假
        /// </summary>
        public static bool ConvertToBool(string _strValue)
        {
            bool bValue;
            int nValue;
            if (bool.TryParse(_strValue, out bValue))
            {
                return bValue;
            }
            // Any nonzero integer counts as true, so "2" and "-1" give true; text such as "yes",
            // an empty string or null gives false. bool.TryParse above accepts "TRUE" in any case.
            return int.TryParse(_strValue, out nValue) && nValue != 0;
        }

        /// <summary>
        /// 文件的MD5，小写十六进制（客户端与服务端共用）
        /// </summary>
        public static string GetMD5HashFromFile(string _strFile)
        {
            using (FileStream stream = File.OpenRead(_strFile))
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(stream))
                {
                    // Two lowercase hex digits per byte give a 32-character string.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }

    public static class LangExtension
    {
        /// <summary>
        /// 用户语言的文本；本项目只有中文
        /// </summary>
        public static string ToLangCHS(this string _strText)
        {
            return _strText;
        }
    }
}
