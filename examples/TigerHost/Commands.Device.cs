// Commands of the device jobs (10, 11, 12, 16): the device stand-in's values and files, and verbs whose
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
            using (AnswerDialogs(args.Skip(2).ToArray()))
                Cmd_click(args);
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible))
                Print("open window", form.Text);
        }

        // gde-test <node> <file>: "GDE Read Test" with the file, then "GDE Write Test"; shows what the device holds.
        static void Cmd_gde_test(string[] args)
        {
            using (AnswerDialogs(args[1]))
            {
                Cmd_click(new[] { args[0], "GDE Read Test" });
                Cmd_click(new[] { args[0], "GDE Write Test" });
            }
            var cds = (ConfigurationDataServer)Kernel.GetServiceTool("ConfigurationDataServer");
            var display = (LHMIDisplay)cds.GetRootIEDObject(Node(args[0])).LHMIDisplay;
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
            using (AnswerDialogs(args[1], args[2]))
            {
                Cmd_click(new[] { args[0], "Load ACT layout.." });
                Cmd_click(new[] { args[0], "Save ACT layout.." });
            }
            Print("same content", System.IO.File.Exists(args[2]) && System.IO.File.ReadAllBytes(args[1]).SequenceEqual(System.IO.File.ReadAllBytes(args[2])));
        }

        /// <summary>
        /// Answers the modal dialogs that open from now until disposed: a file dialog gets the next file (or is
        /// cancelled), a message box its Yes or OK button (else its first), any other window is read and closed.
        /// The captions and texts of the answered message boxes and the texts of the closed windows are kept.
        /// </summary>
        public static DialogAnswers AnswerDialogs(params string[] files)
        {
            return new DialogAnswers(files);
        }

        /// <summary>Answers modal dialogs from a timer of the UI thread.</summary>
        public sealed class DialogAnswers : IDisposable
        {
            private readonly Queue<string> files;
            private readonly Timer timer = new Timer { Interval = 100 };
            private readonly List<Form> openBefore = Application.OpenForms.Cast<Form>().ToList();
            private Form answered;

            public DialogAnswers(IEnumerable<string> files)
            {
                this.files = new Queue<string>(files.Select(System.IO.Path.GetFullPath));
                timer.Tick += Answer;
                timer.Start();
            }

            /// <summary>"caption: text" of each message box answered so far.</summary>
            public List<string> MessageBoxes { get; } = new List<string>();

            /// <summary>The text of each other window closed so far (its rich text box, else its caption).</summary>
            public List<string> Windows { get; } = new List<string>();

            private void Answer(object sender, EventArgs e)
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !openBefore.Contains(f));
                if (form == null || form == answered)
                    return;
                answered = form;
                List<Control> controls = Descendants(form).ToList();
                ComboBox fileName = controls.OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                Button button;
                // A message box; Mono's keeps its text in this field.
                FieldInfo messageText = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (fileName == null && messageText == null)
                {
                    RichTextBox text = controls.OfType<RichTextBox>().FirstOrDefault();
                    Windows.Add(text != null ? text.Text : form.Text);
                    Console.WriteLine("window: " + Windows.Last());
                    form.BeginInvoke((Action)form.Close);
                    return;
                }
                if (fileName == null)
                {
                    MessageBoxes.Add(form.Text + ": " + messageText.GetValue(form));
                    Console.WriteLine("message box: " + MessageBoxes.Last());
                    List<Button> buttons = controls.OfType<Button>().ToList();
                    button = buttons.FirstOrDefault(b => b.Text.Replace("&", "") == "Yes" || b.Text == "OK") ?? buttons.First();
                }
                else if (files.Count > 0)
                {
                    fileName.Text = files.Dequeue();
                    button = (Button)form.AcceptButton;
                }
                else
                    button = (Button)form.CancelButton;
                // Clicked after this tick returns, so that a dialog the click opens is answered too.
                form.BeginInvoke((Action)button.PerformClick);
            }

            private static IEnumerable<Control> Descendants(Control control)
            {
                foreach (Control child in control.Controls)
                {
                    yield return child;
                    foreach (Control grandChild in Descendants(child))
                        yield return grandChild;
                }
            }

            public void Dispose()
            {
                timer.Dispose();
            }
        }
    }
}
