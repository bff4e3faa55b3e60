/*
 * Provides a non-modal wait window that appears on the first ResetMsg2 and closes for good on
 * Finish. Work runs on the caller's thread, so each method calls Application.DoEvents to repaint
 * the label and progress bar between steps. SetFormAssign must come before the first message,
 * because the owner is used only when the window is first shown. IsFinish keeps ResetMsg2 from
 * reopening a window that Finish has disposed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Briteza.Base.FormsEx
{
    /// <summary>
    /// 等待框：在所属窗体上显示消息和滚动条，调用方的线程工作时用Application.DoEvents保持刷新
    /// </summary>
    public class WaitHelper
    {
        private readonly Form m_form = new Form();
        private readonly Label m_label = new Label();
        private readonly ProgressBar m_progressBar = new ProgressBar();
        private Form m_formAssign;

        public bool IsFinish { get; private set; }

        public WaitHelper()
        {
            m_form.Text = "请稍候";
            m_form.FormBorderStyle = FormBorderStyle.FixedDialog;
            m_form.StartPosition = FormStartPosition.CenterScreen;
            m_form.ControlBox = false;
            m_form.ShowInTaskbar = false;
            m_form.ClientSize = new Size(400, 70);
            m_label.SetBounds(10, 10, 380, 20);
            m_progressBar.SetBounds(10, 40, 380, 18);
            // The bar's value is never set, so in Continuous style it stays empty until AutoScroll
            // switches to the animated Marquee style.
            m_progressBar.Style = ProgressBarStyle.Continuous;
            m_form.Controls.Add(m_label);
            m_form.Controls.Add(m_progressBar);
        }

        public void SetFormAssign(Form _form)
        {
            m_formAssign = _form;
        }

        /// <summary>
        /// 显示消息
        /// </summary>
        public void ResetMsg2(string _strMsg)
        {
            if (!m_form.Visible && !IsFinish)
            {
                if (m_formAssign != null)
                {
                    // Showing the window owned by the given form keeps it above that form.
                    m_form.StartPosition = FormStartPosition.CenterParent;
                    m_form.Show(m_formAssign);
                }
                else
                {
                    m_form.Show();
                }
            }
            m_label.Text = _strMsg;
            Application.DoEvents();
        }

        /// <summary>
        /// 滚动条开始滚动
        /// </summary>
        public void AutoScroll()
        {
            m_progressBar.Style = ProgressBarStyle.Marquee;
            Application.DoEvents();
        }

        public void StopAutoScroll()
        {
            m_progressBar.Style = ProgressBarStyle.Continuous;
            Application.DoEvents();
        }

        /// <summary>
        /// 关闭等待框
        /// </summary>
        public void Finish()
        {
            // Dispose releases the form for good; no method recreates it.
            IsFinish = true;
            m_form.Close();
            m_form.Dispose();
        }
    }
}
