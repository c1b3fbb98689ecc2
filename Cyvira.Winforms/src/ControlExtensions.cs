using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Cyvira.Devices.Common.Extensions;

namespace Cyvira.Winforms
{
    /// <summary>
    /// Extensions for winforms
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// Inokes an action in a thread safe method through the use of the 
        /// desired control
        /// </summary>
        /// <param name="uiElement"></param>
        /// <param name="updater"></param>
        public static void SafeInvoke(this Control uiElement, Action updater)
        {
            if (uiElement == null)
            { throw new ArgumentNullException("uiElement"); }

            if (uiElement.InvokeRequired)
            {
                if (uiElement.IsDisposed)
                {
                    return;
                }

                // Exceptions from Invoke are swallowed, including those thrown by the updater and
                // those raised when the handle is torn down mid-call.
                try
                {
                    // Invoke blocks the calling thread until the UI thread has run the updater, so
                    // the caller sees the update done before continuing.
                    uiElement.Invoke(updater);
                }

                catch
                {
                }

                return;
            }

            // On the UI thread the updater runs inline, but nothing runs once the control is
            // disposed.
            if (uiElement.IsDisposed) { return; }
            updater.Invoke();
        }

        /// <summary>
        /// Appends string to text box without issuing a carriage return and scrolls to
        /// the bottom of the text box.
        /// </summary>
        /// <param name="uiElement"></param>
        /// <param name="text"></param>
        public static void SafeAppend(this RichTextBox uiElement, string text)
        {
            SafeInvoke(uiElement, () =>
            {
                uiElement.AppendText(text);
                uiElement.ScrollToCaret();
                uiElement.Refresh();
            });
        }

        /// <summary>
        /// Appends a string to a rich text box and colors it and scrolls to the bottom if 
        /// the text box.
        /// </summary>
        /// <param name="uiElement"></param>
        /// <param name="text"></param>
        /// <param name="color"></param>
        public static void SafeAppend(this RichTextBox uiElement, string text, Color color)
        {
            SafeInvoke(uiElement, () =>
            {
                // An empty string or a lone line break just adds a new line, with no coloring.
                if (text == "" || text == "\r\n")
                {
                    uiElement.AppendText("\r\n");
                }
                else
                {
                    // Line breaks are turned into '|' so the text can be split into lines; a '|'
                    // already in the text also splits it.
                    var s = text.Replace("\r\n", "|");
                    foreach (var t in s.SplitAndTrim('|'))
                    {
                        var start = uiElement.Text.Length;
                        // A line break follows each piece only when the text held one; "a\r\nb"
                        // appends "a\r\n" then "b\r\n".
                        uiElement.AppendText(t + (s.Contains("|") ? "\r\n" : ""));
                        try
                        {
                            // Find selects the first match of the piece after the old end, so the
                            // color is applied to that selection.
                            if (uiElement.Find(t, start, uiElement.Text.Length, RichTextBoxFinds.None) >= 0)
                            {
                                uiElement.SelectionColor = color;
                            }
                            // Moving the caret to the end keeps later appends from taking on the
                            // selection's color.
                            uiElement.Select(uiElement.Text.Length, 0);
                        }
                        catch
                        {
                        }
                        uiElement.ScrollToCaret();
                        uiElement.Refresh();
                    }
                }
            });
        }

        /// <summary>
        /// Sets text of text box in a thread safe manner
        /// </summary>
        /// <param name="uiElement"></param>
        /// <param name="text"></param>
        public static void SafeText(this TextBox uiElement, string text)
        {
            SafeInvoke(uiElement, () => uiElement.Text = text);
        }

        /// <summary>
        /// Sets text of button in a thread safe manner
        /// </summary>
        /// <param name="uiElement"></param>
        /// <param name="text"></param>
        public static void SafeText(this Button uiElement, string text)
        {
            SafeInvoke(uiElement, () => uiElement.Text = text);
        }

        /// <summary>
        /// Sets text of label in a thread safe manner
        /// </summary>
        /// <param name="uiElement"></param>
        /// <param name="text"></param>
        public static void SafeText(this Label uiElement, string text)
        {
            SafeInvoke(uiElement, () => uiElement.Text = text);
        }

        /// <summary>
        /// Runs an action as a task
        /// </summary>
        /// <param name="control"></param>
        /// <param name="action"></param>
        /// <param name="errorCallback"></param>
        public static void RunAsTask(this Control control, Action action, Action<Exception> errorCallback)
        {
            // The task only hops back to the UI thread, so the action runs on the UI thread and
            // blocks it. SafeInvoke swallows what Invoke throws, so the action's own exception is
            // kept and thrown again on the task, which then faults.
            ExceptionDispatchInfo error = null;
            var t = new Task(() =>
            {
                SafeInvoke(control, () => { try { action.Invoke(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } });
                error?.Throw();
            });
            t.ContinueWith(task =>
            {
                // The continuation runs on a pool thread, so the callback must marshal itself to
                // touch controls.
                if (errorCallback != null) errorCallback.Invoke(task.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
            t.Start();
        }
    }
}
