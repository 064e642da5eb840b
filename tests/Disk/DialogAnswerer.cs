using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace ElriBex.Tests.Disk
{
    /// <summary>
    /// Answers the dialogs (login dialog, message boxes) the code under test opens: polls
    /// Application.OpenForms from its own thread and hands each new form, on the form's own thread,
    /// to the given answer. Under Mono a MessageBox is also a Form in OpenForms.
    /// </summary>
    public sealed class DialogAnswerer : IDisposable
    {
        private readonly List<Form> seen = new List<Form>();
        private readonly Thread thread;
        private volatile bool stop;

        /// <summary>Captions of the answered forms, in order.</summary>
        public List<string> Captions = new List<string>();

        /// <summary>What is done with each new form; may be replaced while running.</summary>
        public Action<Form> Answer;

        public DialogAnswerer(Action<Form> answer)
        {
            Answer = answer;
            thread = new Thread(() =>
            {
                while (!stop)
                {
                    Thread.Sleep(50);
                    Form[] forms;
                    try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                    catch (InvalidOperationException) { continue; }
                    foreach (Form f in forms.Where(f => !seen.Contains(f) && f.IsHandleCreated && f.Visible))
                    {
                        seen.Add(f);
                        lock (Captions) Captions.Add(f.Text);
                        Action<Form> a = Answer;
                        try { f.BeginInvoke((MethodInvoker)(() => { try { a(f); } catch (Exception) { f.Close(); } })); }
                        catch (InvalidOperationException) { }
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Clicks the form's button for the given result (Mono's message box buttons carry only their text).</summary>
        public static void Click(Form f, DialogResult result)
        {
            f.Controls.OfType<Button>().First(b => b.DialogResult == result || b.Text == result.ToString()).PerformClick();
        }

        /// <summary>Types name and password into the login dialog and clicks OK.</summary>
        public static void Login(Form f, string user, string password)
        {
            TextBox[] boxes = f.Controls.OfType<TextBox>().ToArray();
            boxes[0].Text = user;
            boxes[1].Text = password;
            Click(f, DialogResult.OK);
        }

        public void Dispose()
        {
            stop = true;
            thread.Join();
        }
    }
}
