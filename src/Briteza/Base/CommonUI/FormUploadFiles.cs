/*
 * Uploads the file named by a chosen property of each object in a list, inside a small dialog, and
 * records the returned system-file ID on that object. Work starts from the Shown event, so the
 * dialog is already on screen before the synchronous uploads begin on the UI thread. The outcome
 * is reported by setting DialogResult, which closes the form when it was opened with ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Briteza.Base.FormsEx;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;

namespace Briteza.Base.CommonUI
{
    /// <summary>
    /// 上传文件：显示后自动上传每个对象的文件（路径在属性_strPathProp中），
    /// 服务端新建的系统文件ID记在对象的UploadFileID属性上供入库使用；成功时DialogResult为OK，出错时提示并为Cancel
    /// </summary>
    public class FormUploadFiles : Form
    {
        private readonly IList<BritezaObject> m_lstObject;
        private readonly string m_strPathProp;
        private readonly Label m_label = new Label();

        public FormUploadFiles(ref IList<BritezaObject> _lstObject, string _strPathProp)
        {
            m_lstObject = _lstObject;
            m_strPathProp = _strPathProp;
            Text = "上传文件";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 40);
            m_label.SetBounds(10, 10, 380, 20);
            Controls.Add(m_label);
            Shown += _OnShown;
        }

        private void _OnShown(object _sender, EventArgs _e)
        {
            try
            {
                // Stops at the first failure: objects already processed keep their UploadFileID
                // and later ones get none; an empty list ends at once with OK.
                foreach (BritezaObject obj in m_lstObject)
                {
                    string strPathFile = obj.GetPropVal(m_strPathProp);
                    m_label.Text = "正在上传：" + strPathFile;
                    // Lets the label repaint, since the upload blocks the UI thread.
                    Application.DoEvents();
                    BritezaObject objSysFile = new WebFileUpDownMgr().UploadFile(strPathFile);
                    // Stored as text because properties hold only strings.
                    obj.SetPropVal("UploadFileID", objSysFile.id.ToString());
                }
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                BritezaFormMessage.Show(this, "上传文件失败:" + ex.Message, emMessageType.Error);
                DialogResult = DialogResult.Cancel;
            }
        }
    }
}
