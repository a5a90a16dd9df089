// Commands of the configuration wizard, the pre-configuration import, the IED name dialog and the
// update tool. The windows open through "click <node> <verb>", "create <parent> <type>" and
// "wizard-create <parent> <type>"; the program runs the message loop until they are closed.
// For a run that ends by itself, set the environment variable TIGERHOST_AUTO to "finish"
// (Finish / OK) or "close" (close the window): each window that opens is then answered that way
// after a second, and what it showed is printed.
using System;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;

namespace TigerHost
{
    public static partial class Program
    {
        static DialogAnswers autoAnswer;

        static void Cmd_import(string[] args)
        {
            PCMNavigatorStructureObject node = Node(args[0]);
            ObjectType.ImportConfigurationFromWizard(node, args[1]);
            Print("OrderCode", node.Dso.GetPropertyValue("OrderCode"));
            Print("IEDType", node.Dso.GetPropertyValue("IEDType"));
            Print("AD file", ConPackUtilities.GetADFilePath(node));
            Print("Device file", ConPackUtilities.GetDeviceFilePath(node));
        }

        /// <summary>As "create", then lets the wizard run and tells whether the new node is still there.</summary>
        static void Cmd_wizard_create(string[] args)
        {
            IPCMNavigatorStructureObject created = Create(Node(args[0]), args[1]);
            RunWindows();
            Print(created.Caption + " still under " + args[0], Node(args[0]).Children.Contains(created));
        }

        /// <summary>Pumps messages until no window is shown any more (the wizard opens through BeginInvoke).</summary>
        public static void RunWindows()
        {
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            while (Application.OpenForms.Cast<Form>().Any(f => f.Visible));
        }

        /// <summary>With TIGERHOST_AUTO set, answers each window that opens after a second and prints what it showed.</summary>
        static void StartAutoAnswer()
        {
            string mode = Environment.GetEnvironmentVariable("TIGERHOST_AUTO");
            if (string.IsNullOrEmpty(mode))
                return;
            autoAnswer = new DialogAnswers(new string[0]) { Interval = 1000 };
            autoAnswer.Default = form =>
            {
                Console.WriteLine("window \"" + form.Text + "\" showed: " + string.Join(" | ", Descendants(form).Select(c => c.Text).Where(t => t.Length > 0)) + "; " + mode);
                if (mode == "finish" && form is PCMConfigurationWizard wizard)
                    wizard.Finish();
                else if (mode == "finish" && form.AcceptButton != null)
                    form.AcceptButton.PerformClick();
                else
                    form.Close();
            };
        }
    }
}
