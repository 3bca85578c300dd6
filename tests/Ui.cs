using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace tests
{
    /// <summary>Answers modal windows as a user would, from the message loop that shows them.</summary>
    static class Ui
    {
        public static void Answer(Func<Form, bool> match, Action<Form> act)
        {
            Timer t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(match);
                if (f == null || !f.Visible) return;
                t.Stop();
                act(f);
            };
            t.Start();
        }

        public static void Answer<T>(Action<T> act) where T : Form
        {
            Answer(f => f is T, f => act((T)f));
        }

        /// <summary>Answers the next message box; the function returns its text.</summary>
        public static Func<string> AnswerMessage(DialogResult result)
        {
            List<string> texts = AnswerMessages(result);
            return () => texts.FirstOrDefault();
        }

        /// <summary>Answers the next message boxes in turn; the list gets their texts.</summary>
        public static List<string> AnswerMessages(params DialogResult[] results)
        {
            List<string> texts = new List<string>();
            Timer t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(m => m.GetType().Name == "MessageBoxForm" && m.Visible && m.DialogResult == DialogResult.None);
                if (f == null) return;
                texts.Add(Db.Field<string>(f, "msgbox_text"));
                f.DialogResult = results[texts.Count - 1];
                if (texts.Count == results.Length) t.Stop();
            };
            t.Start();
            return texts;
        }

        /// <summary>Runs a method of a form as its own buttons and menus do.</summary>
        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
        }
    }
}
