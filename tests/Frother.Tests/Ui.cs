using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Frother.Tests
{
    /// <summary>
    /// Runs WinForms code on one long-lived UI thread, and reaches a form's controls and handlers
    /// the way a user does: its menu items and lists.
    /// </summary>
    public static class Ui
    {
        private static readonly object Lock = new object();
        private static Thread _thread;
        private static Action _work;
        private static Exception _error;
        private static readonly AutoResetEvent Start = new AutoResetEvent(false);
        private static readonly AutoResetEvent Done = new AutoResetEvent(false);

        public static void Run(Action action)
        {
            lock (Lock)
            {
                if (_thread == null)
                {
                    _thread = new Thread(Loop) { IsBackground = true };
                    _thread.SetApartmentState(ApartmentState.STA);
                    _thread.Start();
                }
                _work = action;
                _error = null;
                Start.Set();
                Assert.True(Done.WaitOne(120000), "UI work timed out");
                if (_error != null)
                    throw new Exception("UI thread: " + _error.Message, _error);
            }
        }

        private static void Loop()
        {
            while (true)
            {
                Start.WaitOne();
                try
                {
                    _work();
                }
                catch (Exception e)
                {
                    _error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                }
                UseUpQuits();
                Done.Set();
            }
        }

        /// <summary>
        /// A form that ends the program (Application.Exit) leaves quit messages in this thread's
        /// queue, each of which would end the next modal dialog at once; they are used up here by
        /// dialogs that close themselves, until one stays open long enough to do so.
        /// </summary>
        private static void UseUpQuits()
        {
            bool ran = false;
            while (!ran)
            {
                using (Form probe = new Form())
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 1 })
                {
                    timer.Tick += delegate
                    {
                        timer.Stop();
                        ran = true;
                        probe.Close();
                    };
                    timer.Start();
                    probe.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Pumps messages until the condition holds.
        /// </summary>
        public static void Until(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "condition not met in time");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Once a form whose type has the given name is open and shown, runs the action on it from
        /// a timer, so that a modal dialog that the next call opens can be used and closed.
        /// </summary>
        public static void WhenOpen(string typeName, Action<Form> action)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name == typeName && form.Visible)
                    {
                        timer.Dispose();
                        action(form);
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Presses the button of the next message box whose text is the given one.
        /// </summary>
        public static void Answer(string button)
        {
            WhenOpen("MessageBoxForm", form => Descendants(form).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick());
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control inner in Descendants(child))
                    yield return inner;
            }
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        public static void Click(object owner, string menuItem)
        {
            Field<MenuItem>(owner, menuItem).PerformClick();
        }

        public static void Call(object owner, string method, params object[] arguments)
        {
            owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, arguments);
        }
    }
}
