using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace ObveRix.Utilities
{
    /// <summary>
    /// Hidden top-level window on a thread of its own with its own message loop, so that
    /// broadcasts such as WM_DEVICECHANGE, which reach only top-level windows, arrive without a
    /// form. The window is created when WindowHandle or WatchMessage is first used; when that is on a Windows Forms
    /// thread, the window stays on that thread.
    /// </summary>
    internal static class MessageEvents
    {
        private static readonly object syncRoot = new object();
        private static readonly List<int> watchedMessages = new List<int>();
        private static MessageWindow window;

        /// <summary>
        /// Raised synchronously on the window's thread from its window procedure, so handlers
        /// may still read the memory the message's LParam points at.
        /// </summary>
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public static IntPtr WindowHandle
        {
            get
            {
                EnsureWindow();
                return window.Handle;
            }
        }

        /// <summary>
        /// Raise MessageReceived for this message number from now on.
        /// </summary>
        public static void WatchMessage(int message)
        {
            EnsureWindow();
            lock (watchedMessages)
            {
                if (!watchedMessages.Contains(message))
                    watchedMessages.Add(message);
            }
        }

        /// <summary>
        /// Starts the window thread once and waits until its handle exists.
        /// </summary>
        private static void EnsureWindow()
        {
            lock (syncRoot)
            {
                if (window != null)
                    return;

                // On a Windows Forms thread the window shares that thread's message loop: Mono's X11 driver hangs when a
                // second thread pumps messages beside it (a scrolling text box waits for an X event the other takes).
                if (SynchronizationContext.Current is WindowsFormsSynchronizationContext)
                {
                    MessageWindow uiWindow = new MessageWindow();
                    uiWindow.CreateHandle(new CreateParams { Caption = "" });
                    window = uiWindow;
                    return;
                }

                using (ManualResetEvent created = new ManualResetEvent(false))
                {
                    MessageWindow newWindow = new MessageWindow();
                    Exception error = null;
                    Thread thread = new Thread(delegate()
                    {
                        try
                        {
                            // No WS_VISIBLE style, so the window stays hidden; no parent, so it is
                            // top-level. Mono needs a caption here.
                            CreateParams cp = new CreateParams();
                            cp.Caption = "";
                            newWindow.CreateHandle(cp);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        created.Set();
                        if (error == null)
                            Application.Run();
                    });
                    thread.Name = "MessageEvents";
                    thread.IsBackground = true;
                    thread.Start();
                    created.WaitOne();

                    if (error != null)
                        throw error;
                    window = newWindow;
                }
            }
        }

        private static void OnMessageReceived(MessageReceivedEventArgs e)
        {
            EventHandler<MessageReceivedEventArgs> handler = MessageReceived;
            if (handler != null)
                handler(null, e);
        }

        private static bool IsWatched(int message)
        {
            lock (watchedMessages)
                return watchedMessages.Contains(message);
        }

        private sealed class MessageWindow : NativeWindow
        {
            protected override void WndProc(ref Message m)
            {
                if (IsWatched(m.Msg))
                    OnMessageReceived(new MessageReceivedEventArgs(m));

                base.WndProc(ref m);
            }
        }
    }
}
