/*
 * Sends each message this native window receives through the registered hook delegates, in the
 * order they were added, stopping at the first that sets handled, and falls back to default
 * processing when none does. AddHook, RemoveHook and WndProc share one lock on the list, so edits
 * wait until a dispatch finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Windows.Forms;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    /// <summary>
    /// 消息钩子
    /// </summary>
    public class MessageWindow : NativeWindow
    {
        /// <summary>
        /// 钩子列表存储
        /// </summary>
        readonly List<WndProcHookDelegate> m_handlerlist = new List<WndProcHookDelegate>();
        /// <summary>
        /// 添加钩子
        /// </summary>
        /// <param name="method"></param>
        public void AddHook(WndProcHookDelegate method)
        {
            lock (((ICollection)m_handlerlist).SyncRoot)
            {
                // Duplicates are allowed, so the same delegate added twice runs twice per message.
                m_handlerlist.Add(method);
            }
        }
        /// <summary>
        /// 移除钩子
        /// </summary>
        /// <param name="method"></param>
        public void RemoveHook(WndProcHookDelegate method)
        {
            lock (((ICollection)m_handlerlist).SyncRoot)
            {
                // Removes only the first equal delegate; removing one never added does nothing.
                m_handlerlist.Remove(method);
            }
        }
        /// <summary>
        /// 重写窗口过程,依次交给已添加的钩子处理窗口消息
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // One flag is passed by ref through every hook, so any hook can claim the message.
            bool handled = false;
            lock (((ICollection)m_handlerlist).SyncRoot)
            {
                //依次执行委托
                foreach (WndProcHookDelegate h in m_handlerlist)
                {
                    // Hook return values are discarded. A hook must not call AddHook or
                    // RemoveHook, since the lock lets the same thread back in and changing the
                    // list during foreach throws.
                    h(m.HWnd, m.Msg, m.WParam, m.LParam, ref handled);
                    if (handled)//如果已处理,则直接退出
                        break;
                }
            }
            // Default processing runs only when no hook claimed the message.
            if (!handled)//如果钩子内均未处理该事件
                base.WndProc(ref m);//提交给默认处理
        }
        /// <summary>
        /// 钩子事件委托
        /// </summary>
        public delegate IntPtr WndProcHookDelegate(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);
    }
}
