/*
 * Defines the library's error exception, whose HResult carries either a caller-given code or an
 * error level.
 */
using System;

namespace Briteza.Base.Global
{
    /// <summary>
    /// 错误级别
    /// </summary>
    public enum emErrorCodeLevel
    {
        Error,
        warning,
        common,
        Error_Warning
    }

    /// <summary>
    /// 业务异常
    /// </summary>
    public class ITMException : Exception
    {
        public ITMException(int _nCode, string _strMessage, string _strSource)
            : base(_strMessage)
        {
            HResult = _nCode;
            Source = _strSource;
        }

        public ITMException(emErrorCodeLevel _emLevel, string _strMessage)
            : base(_strMessage)
        {
            // The level's enum value becomes HResult: Error 0, warning 1, common 2, Error_Warning
            // 3; Source stays unset.
            HResult = (int)_emLevel;
        }
    }
}
