// Example commands for the dispatchers the object type hands out, the SCL type
// data of a node, and the property-grid editors.
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.SCL;
using DRAVEVIO.PCM.PCMInterfaces;

namespace TigerHost
{
    public static partial class Program
    {
        /// <summary>
        /// Gives the runtime class's full name, or "null" for a null reference, so the output shows
        /// which concrete class each getter handed back and not just its declared interface.
        /// </summary>
        static string ClassOf(object o) => o == null ? "null" : o.GetType().FullName;

        /// <summary>
        /// `dispatchers &lt;node&gt;`: prints the frame version, then the class each dispatcher,
        /// broker or capability getter returns; the getters that take a node get the one found by
        /// caption in args[0]. The last two lines print the selected interface versions as values,
        /// not as class names.
        /// </summary>
        static void Cmd_dispatchers(string[] args)
        {
            // An unknown caption makes Node throw ArgumentException, which Main reports as an
            // error with exit code 1.
            PCMNavigatorStructureObject node = Node(args[0]);
            Print("PCMFrameVersion", Kernel.PCMFrameVersion);
            Print("GetSignalMonitoringDispatcher", ClassOf(ObjectType.GetSignalMonitoringDispatcher()));
            Print("GetDRDispatcher", ClassOf(ObjectType.GetDRDispatcher()));
            Print("GetPCMACTDispatcher", ClassOf(ObjectType.GetPCMACTDispatcher(node)));
            Print("GetPCMConfigurationDispatcher", ClassOf(ObjectType.GetPCMConfigurationDispatcher(node)));
            Print("GetCDSTypeData", ClassOf(ObjectType.GetCDSTypeData(node)));
            Print("GetLCTDispatcher", ClassOf(ObjectType.GetLCTDispatcher()));
            Print("GetDispatcherBroker", ClassOf(ObjectType.GetDispatcherBroker()));
            Print("GetTypeDataBroker", ClassOf(ObjectType.GetTypeDataBroker()));
            Print("GetDispatcher", ClassOf(ObjectType.GetDispatcher()));
            Print("GetTransactionDispatcher", ClassOf(ObjectType.GetTransactionDispatcher(node)));
            Print("GetIEDUMDispatcher", ClassOf(ObjectType.GetIEDUMDispatcher()));
            Print("GetIEDUMTypeDataBroker", ClassOf(ObjectType.GetIEDUMTypeDataBroker()));
            Print("GetIEDConfigurationMigration", ClassOf(ObjectType.GetIEDConfigurationMigration()));
            Print("PCMCapability", ClassOf(ObjectType.PCMCapability()));
            Print("GetEventListDispatcher", ClassOf(ObjectType.GetEventListDispatcher(node)));
            Print("GetPCMGDECapability", ClassOf(ObjectType.GetPCMGDECapability()));
            Print("GetSelectedIPCMParameterDispatcherInterfaceVersion", ObjectType.GetSelectedIPCMParameterDispatcherInterfaceVersion());
            Print("GetSelectedInterfaceVersion", ObjectType.GetSelectedInterfaceVersion(node));
        }

        /// <summary>
        /// `scl-typedata &lt;node&gt;`: asks twice for the same node's SCL type data so the two
        /// results can be compared.
        /// </summary>
        static void Cmd_scl_typedata(string[] args)
        {
            PCMNavigatorStructureObject node = Node(args[0]);
            // The cast throws InvalidCastException if the object type hands back anything other
            // than SCLTypeData.
            var first = (SCLTypeData)ObjectType.GetSCLTypeData(node);
            var second = (SCLTypeData)ObjectType.GetSCLTypeData(node);
            Print("PCMFrameVersion", Kernel.PCMFrameVersion);
            Print("type data", ClassOf(second));
            Print("AD document", second.AdTypeData.BaseURI);
            // True when the second call returned the very AD document object of the first, false
            // when the document was built anew.
            Print("document reused", ReferenceEquals(first.AdTypeData, second.AdTypeData));
        }

        // Opens a property grid on the node's property bag, with one fixed-choice property
        // (SingleChoiceEditor + SingleChoiceConverter) and one whose choices come from the node
        // (SingleChoiceDynamicEditor); prints what the grid shows and closes it after [seconds] (default 5).
        static void Cmd_property_grid(string[] args)
        {
            PCMNavigatorStructureObject node = Node(args[0]);
            // Cast to the concrete DataStructureObject, whose CreatePropertySpec and
            // SetPropertyValue are used to add the three properties below.
            var dso = (DataStructureObject)node.Dso;
            // Each EnumeratedValue pairs a value with its display text; the first one is stored as
            // the starting value.
            EnumeratedValue[] terminologies = { new EnumeratedValue("IEC", "IEC symbols"), new EnumeratedValue("ANSI", "ANSI symbols") };
            dso.CreatePropertySpec(new PropertySpec("Terminology", typeof(EnumeratedValue))
            {
                Attributes = new Attribute[]
                {
                    new EnumeratedValuesAttribute(terminologies),
                    new EditorAttribute(typeof(SingleChoiceEditor), typeof(UITypeEditor)),
                    new TypeConverterAttribute(typeof(SingleChoiceConverter))
                }
            });
            dso.SetPropertyValue("Terminology", terminologies[0]);
            // Hidden from the grid by BrowsableAttribute.No; it holds the choices that
            // SelectedRevision's DynamicEnumeratedValuesAttribute names by property name.
            dso.CreatePropertySpec(new PropertySpec("Revisions", typeof(string[])) { Attributes = new Attribute[] { BrowsableAttribute.No } });
            dso.SetPropertyValue("Revisions", new[] { "4.0", "1.0" });
            dso.CreatePropertySpec(new PropertySpec("SelectedRevision", typeof(string))
            {
                Attributes = new Attribute[]
                {
                    new DynamicEnumeratedValuesAttribute("Revisions"),
                    new EditorAttribute(typeof(SingleChoiceDynamicEditor), typeof(UITypeEditor))
                }
            });
            dso.SetPropertyValue("SelectedRevision", "4.0");

            // The PropertyBag wraps the node's data object so that the grid shows its property
            // specs as rows.
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = new PropertyBag(dso) };
            var form = new Form { Text = "Properties - " + node.Caption, Width = 420, Height = 360 };
            form.Controls.Add(grid);
            // Climbs from the selected item to the grid's root, then flattens one level of
            // categories, so a row is returned whether it sits inside a category or at the top; it
            // needs a selected item, so it is only called once the form is shown.
            GridItem[] Items()
            {
                GridItem root = grid.SelectedGridItem;
                while (root.Parent != null)
                    root = root.Parent;
                return root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItemType == GridItemType.Category ? c.GridItems.Cast<GridItem>() : new[] { c }).ToArray();
            }
            // Select the fixed-choice row so the grid shows its drop-down button.
            form.Shown += (s, e) => grid.SelectedGridItem = Items().First(i => i.Label == "Terminology");
            // Seconds from args[1] times 1000, e.g. "3" gives 3000 ms and no argument gives 5000;
            // a non-number makes int.Parse throw.
            var timer = new Timer { Interval = 1000 * (args.Length > 1 ? int.Parse(args[1]) : 5) };
            timer.Tick += (s, e) =>
            {
                // Stopped first so that the tick's body runs only once.
                timer.Stop();
                foreach (GridItem item in Items())
                {
                    PropertyDescriptor p = item.PropertyDescriptor;
                    UITypeEditor editor = (UITypeEditor)p.GetEditor(typeof(UITypeEditor));
                    // Each row prints its value through its converter, plus the editor class and
                    // its edit style when the property has a UITypeEditor.
                    Print(item.Label, p.Converter.ConvertToString(item.Value) + (editor == null ? "" : "  [" + editor.GetType().Name + ", " + editor.GetEditStyle() + "]"));
                }
                // Closing the form ends Application.Run below, and the command returns.
                form.Close();
            };
            timer.Start();
            // Runs the message loop on this thread and blocks until the form is closed.
            Application.Run(form);
        }
    }
}
