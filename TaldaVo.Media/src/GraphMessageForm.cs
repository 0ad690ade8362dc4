using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TaldaVo.Media
{
    /// <summary>
    /// Form used to receive windows messages from a running DirectShow graph.
    /// </summary>
    internal class GraphMessageForm : Form
    {
        /// <summary>
        /// The form's window handle is where graph notifications are delivered. The player unhooks
        /// from it in DestroyGraph but disposes it only in Dispose.
        /// </summary>
        public GraphMessageForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event which fires when a windows message is received by the form.
        /// </summary>
        public event System.EventHandler<WindowsMessageEventArgs> WindowsMessageReceived;

        /// <summary>
        /// Overridden to intercept windows messages.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Every message is raised, not only graph notifications, so subscribers must filter on
            // Msg. Handlers see each message before the base form processes it.
            OnWindowsMessageReceived(m);
            base.WndProc(ref m);
        }

        /// <summary>
        /// Handles firing of the <see cref="WindowsMessageReceived"/> event.
        /// </summary>
        private void OnWindowsMessageReceived(Message message)
        {
            // The delegate is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null invocation.
            EventHandler<WindowsMessageEventArgs> handler = WindowsMessageReceived;

            if (null != handler)
            {
                handler(this, new WindowsMessageEventArgs(message));
            }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "GraphMessageForm";
        }

        #endregion
    }

    /// <summary>
    /// EventArgs wrapper for the <see cref="Message"/> class.
    /// </summary>
    public class WindowsMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Message is a struct, so this holds a copy taken when the arguments were created.
        /// </summary>
        private readonly Message m_message;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsMessageEventArgs"/> class.
        /// </summary>
        public WindowsMessageEventArgs(Message message)
        {
            m_message = message;
        }

        /// <summary>
        /// The windows message that was received.
        /// </summary>
        public Message Message
        {
            get { return m_message; }
        }
    }
}
