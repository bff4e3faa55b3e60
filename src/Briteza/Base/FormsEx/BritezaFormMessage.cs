/*
 * Wraps MessageBox to show an owned dialog with an OK button; caption and icon are the error ones
 * whatever type is passed.
 */
using System.Windows.Forms;

namespace Briteza.Base.FormsEx
{
    public enum emMessageType
    {
        Error
    }

    /// <summary>
    /// 消息框
    /// </summary>
    public static class BritezaFormMessage
    {
        public static void Show(Form _formOwner, string _strText, emMessageType _emType)
        {
            MessageBox.Show(_formOwner, _strText, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
