// Commands of the device: the device stand-in's values and files, and verbs whose
// dialogs are answered here, as a user at the screen would answer them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.Services;

namespace TigerHost
{
    public static partial class Program
    {
        /// <summary>The device stand-in of the IED node of that caption.</summary>
        public static Device DeviceOf(string iedCaption)
        {
            return ((CommunicationServer)Kernel.GetServiceTool("CommunicationServer"))[iedCaption];
        }

        // device <node> [<name>]: the node's device, a parameter value or file of it, or (without a name) its files.
        static void Cmd_device(string[] args)
        {
            Device device = DeviceOf(args[0]);
            string name = args.Length > 1 ? args[1] : "";
            Print("online", device.Online);
            if (device.Parameters.TryGetValue(name, out object value))
                Print(name, value);
            else if (device.Files.TryGetValue(name, out byte[] content))
                Print(name, Encoding.UTF8.GetString(content));
            else
                Print("files", device.Files.Keys);
        }

        // click-file <node> <verb> [<file>...]: clicks the verb, answering its file dialogs with the files in
        // turn and its message boxes with their first button; then lists the windows left open.
        static void Cmd_click_file(string[] args)
        {
            Click(args[0], args[1], args.Skip(2).ToArray());
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible))
                Print("open window", form.Text);
        }

        // gde-test <node> <file>: "GDE Read Test" with the file, then "GDE Write Test"; shows what the device holds.
        static void Cmd_gde_test(string[] args)
        {
            Click(args[0], "GDE Read Test", args[1]);
            Click(args[0], "GDE Write Test");
            var display = (LHMIDisplay)Cds.GetRootIEDObject(Node(args[0])).LHMIDisplay;
            Print("display configuration", display.FileName + ", " + display.Configuration?.Length + " bytes");
            Print("satellites", display.Satellites.Keys);
            Print("device files", DeviceOf(args[0]).Files.Keys);
        }

        // act-layout <node> <layout file> <saved file>: "Load ACT layout.." from one file, "Save ACT layout.." to the other.
        static void Cmd_act_layout(string[] args)
        {
            // As a host does, the node the verbs are used on is the selected one.
            ((DRAVEVIO.PCM.PCMInterfaces.PCMNavigatorStructure)Kernel.Navigator.ActiveStructure).SelectedObject = Node(args[0]);
            System.IO.File.Delete(args[2]);
            Click(args[0], "Load ACT layout..", args[1]);
            Click(args[0], "Save ACT layout..", args[2]);
            Print("same content", System.IO.File.Exists(args[2]) && System.IO.File.ReadAllBytes(args[1]).SequenceEqual(System.IO.File.ReadAllBytes(args[2])));
        }

        /// <summary>Clicks the node's verb while DialogAnswers answers its dialogs with the files; returns the answers.</summary>
        public static DialogAnswers Click(string node, string verb, params string[] files)
        {
            using (DialogAnswers answers = new DialogAnswers(files))
            {
                Cmd_click(new[] { node, verb });
                return answers;
            }
        }

        static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        /// <summary>
        /// Answers the modal dialogs that open from now until disposed, one at a time from a timer of the UI thread:
        /// each goes to the next of the given answers; when none is left, a file dialog gets the next file (or is
        /// cancelled), a message box its Yes or OK button (else its first), any other window is read and closed, and
        /// the texts of both are kept. With Default set, every window that opens, modal or not, goes to it instead.
        /// </summary>
        public sealed class DialogAnswers : IDisposable
        {
            private readonly Queue<string> files;
            private readonly Timer timer = new Timer { Interval = 100 };
            private readonly List<Form> openBefore = Application.OpenForms.Cast<Form>().ToList();
            private Form answered;

            public DialogAnswers(IEnumerable<string> files, params Action<Form>[] answers)
            {
                this.files = new Queue<string>(files.Select(System.IO.Path.GetFullPath));
                Answers = new Queue<Action<Form>>(answers);
                timer.Tick += Answer;
                timer.Start();
            }

            /// <summary>The given answers not used yet.</summary>
            public Queue<Action<Form>> Answers { get; }

            /// <summary>The answer of every window, in place of the others.</summary>
            public Action<Form> Default { get; set; }

            /// <summary>Milliseconds from one look for a window to the next (100).</summary>
            public int Interval { set { timer.Interval = value; } }

            /// <summary>"caption: text" of each message box answered so far.</summary>
            public List<string> MessageBoxes { get; } = new List<string>();

            /// <summary>The text of each other window closed so far (its rich text box, else its caption).</summary>
            public List<string> Windows { get; } = new List<string>();

            private void Answer(object sender, EventArgs e)
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !openBefore.Contains(f) && (f.Modal || Default != null));
                if (form == null || form == answered)
                    return;
                answered = form;
                Action<Form> answer = Default ?? (Answers.Count > 0 ? Answers.Dequeue() : AnswerDialog);
                // Answered after this tick returns, so that a dialog the answer opens is answered too; the form
                // may be answered again once the answer is done (a dialog shown again).
                form.BeginInvoke((Action)(() => { answer(form); answered = null; }));
            }

            private void AnswerDialog(Form form)
            {
                List<Control> controls = Descendants(form).ToList();
                ComboBox fileName = controls.OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                // A message box; Mono's keeps its text in this field.
                FieldInfo messageText = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (fileName == null && messageText == null)
                {
                    RichTextBox text = controls.OfType<RichTextBox>().FirstOrDefault();
                    Windows.Add(text != null ? text.Text : form.Text);
                    Console.WriteLine("window: " + Windows.Last());
                    form.Close();
                }
                else if (fileName == null)
                {
                    MessageBoxes.Add(form.Text + ": " + messageText.GetValue(form));
                    Console.WriteLine("message box: " + MessageBoxes.Last());
                    List<Button> buttons = controls.OfType<Button>().ToList();
                    (buttons.FirstOrDefault(b => b.Text.Replace("&", "") == "Yes" || b.Text == "OK") ?? buttons.First()).PerformClick();
                }
                else if (files.Count > 0)
                {
                    fileName.Text = files.Dequeue();
                    ((Button)form.AcceptButton).PerformClick();
                }
                else
                    ((Button)form.CancelButton).PerformClick();
            }

            public void Dispose()
            {
                timer.Dispose();
            }
        }
    }
}
