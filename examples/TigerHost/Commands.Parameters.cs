// Commands of parameter type data and parameter menus of function nodes, logical nodes and IEDs.
using System;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PST;

namespace TigerHost
{
    public static partial class Program
    {
        /// <summary>
        /// `parameters &lt;node&gt;`: prints the parameter type data the object type gives for the
        /// node, one line each.
        /// </summary>
        static void Cmd_parameters(string[] args)
        {
            PrintParameters(ObjectType.GetParameters(Node(args[0])));
        }

        /// <summary>
        /// `menu &lt;node&gt;`: prints the node's parameter menu tree, starting with no indent.
        /// </summary>
        static void Cmd_menu(string[] args)
        {
            PrintMenu(ObjectType.GetMenu(Node(args[0])), "");
        }

        static void Cmd_ln_parameters(string[] args)
        {
            string folder;
            // The resource folder the parameters were read from comes back through the out
            // argument.
            IParameterTypeData[] parameters = ObjectType.GetParametersForLNs(Node(args[0]), out folder);
            Print("resource folder", folder);
            PrintParameters(parameters);
            // Both readers keep their results in the same per-IED cache: release it so the texts are read.
            ObjectType.ReleaseTypedataReferences(Node(args[0]));
            Console.WriteLine("-- language mapped");
            PrintParameters(ObjectType.GetLanguageMappedParametersForLNs(Node(args[0]), out folder));
        }

        static void Cmd_ln_menu(string[] args)
        {
            string folder;
            var node = Node(args[0]);
            // IED nodes get the language-mapped menus, all other nodes the plain ones; both give
            // the resource folder.
            IParameterMenu menu = node.Dso.DataStructureObjectType == DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.IED
                ? ObjectType.GetLanguageMappedMenusForLNs(node, out folder)
                : ObjectType.GetMenusForLNs(node, out folder);
            Print("resource folder", folder);
            PrintMenu(menu, "");
        }

        /// <summary>
        /// A null array prints a placeholder, an empty one prints nothing; each element is cast to
        /// ParameterData, so another IParameterTypeData implementation would throw
        /// InvalidCastException.
        /// </summary>
        static void PrintParameters(IParameterTypeData[] parameters)
        {
            if (parameters == null)
            {
                Console.WriteLine("(no parameters)");
                return;
            }
            foreach (ParameterData p in parameters)
                Console.WriteLine(p.NativeName + " [" + p.Category + "] " + p.Caption + (p.MaximumValue == null ? "" : " max " + p.MaximumValue));
        }

        /// <summary>
        /// Depth-first: each menu prints before its children, and each level adds two spaces of
        /// indent; a linked parameter follows an arrow.
        /// </summary>
        static void PrintMenu(IParameterMenu menu, string indent)
        {
            if (menu == null)
            {
                Console.WriteLine("(no menu)");
                return;
            }
            Console.WriteLine(indent + menu.Caption + (menu.LinkedParameter == null ? "" : " -> " + menu.LinkedParameter));
            foreach (IParameterMenu child in menu.Menus)
                PrintMenu(child, indent + "  ");
        }
    }
}
