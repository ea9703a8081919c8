using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace ReaderSuite.Tests
{
    /// <summary>The wait loop of the fixtures' WaitFor.</summary>
    public static class Polling
    {
        /// <summary>Asks aCheck every 50 ms until it holds (true) or aSeconds have passed (false).</summary>
        public static bool Until(Func<bool> aCheck, int aSeconds)
        {
            DateTime end = DateTime.Now.AddSeconds(aSeconds);
            while (DateTime.Now < end)
            {
                if (aCheck())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }
    }

    /// <summary>
    /// Runs a form on its own STA thread with a message loop, as Main does, and lets a test act on
    /// it there: click its buttons, read its private controls, and answer its message boxes.
    /// </summary>
    public sealed class FormHarness<T> : IDisposable where T : Form
    {
        private readonly Thread prThread;
        private readonly ManualResetEvent prReady = new ManualResetEvent(false);

        public FormHarness(Func<T> aCreate)
        {
            prThread = new Thread(() =>
            {
                Form = aCreate();
                Form.Shown += (s, e) => prReady.Set();
                Application.Run(Form);
            });
            prThread.SetApartmentState(ApartmentState.STA);
            prThread.IsBackground = true;
            prThread.Start();
            // The first Mono window of a new machine can take minutes (font caches are built).
            if (!prReady.WaitOne(TimeSpan.FromMinutes(5)))
            {
                throw new TimeoutException("The form did not open");
            }
        }

        public T Form { get; private set; }

        /// <summary>Runs aAction on the form's thread and returns its result.</summary>
        public TResult Ui<TResult>(Func<TResult> aAction)
        {
            return (TResult)Form.Invoke(aAction);
        }

        public void Ui(Action aAction)
        {
            Form.Invoke(aAction);
        }

        /// <summary>A private field of the form (its controls are fields).</summary>
        public TField Field<TField>(string aName)
        {
            FieldInfo field = typeof(T).GetField(aName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return Ui(() => (TField)field.GetValue(Form));
        }

        /// <summary>Clicks a button as a user would; a message box it opens stays open.</summary>
        public void Click(string aButton)
        {
            Button button = Field<Button>(aButton);
            Form.BeginInvoke(new Action(button.PerformClick));
            Ui(() => 0);
        }

        /// <summary>Waits until aCondition (run on the form's thread) holds.</summary>
        public bool WaitFor(Func<bool> aCondition, int aSeconds = 20)
        {
            return Polling.Until(() => Ui(aCondition), aSeconds);
        }

        /// <summary>
        /// Waits for a message box, closes it and returns its caption and text ("" when none
        /// opened within aSeconds).
        /// </summary>
        public string TakeMessageBox(int aSeconds = 10)
        {
            string text = null;
            bool taken = Polling.Until(() => (text = Ui(() =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null)
                {
                    return null;
                }
                FieldInfo message = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                string result = box.Text + ": " + (message == null ? "" : message.GetValue(box));
                box.Close();
                return result;
            })) != null, aSeconds);
            if (!taken)
            {
                return "";
            }
            // Wait until the box's modal loop has returned, so the form's own code after
            // MessageBox.Show has run before the test goes on.
            WaitFor(() => new StackTrace().GetFrames().Count(f => f.GetMethod().Name == "RunLoop") < 2);
            return text;
        }

        public void Dispose()
        {
            try
            {
                Form.Invoke(new Action(Form.Close));
            }
            catch (Exception)
            {
            }
            prThread.Join(TimeSpan.FromSeconds(10));
            // The form's fonts are finalized here, while no other test draws: libgdiplus frees
            // fonts unsafely when a finalizer runs beside a thread drawing text.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
