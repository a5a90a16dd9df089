// Stand-in for the host framework (not the real host): the parameter tool's parameter data and menu builder.
using System;
using System.Collections;
using System.Resources;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;

namespace DRAVEVIO.PCM.PST
{
    /// <summary>
    /// Type data of one parameter, read from the outer XML of one AD parameter element:
    /// <code>
    /// &lt;commonSA:Parameter xmlns:commonSA="…" name="LD0.PHPTOC1.StrVal.setMag" caption="StrVal" description="StrVal_desc"
    ///     dataCategory="NoGroups" format="0.00" max="40"&gt;…&lt;/commonSA:Parameter&gt;
    /// </code>
    /// name gives NativeName (and the first IEC61850Name); dataCategory a ParameterFunction member name (other or no
    /// value: 0), except that a parameter with a groupNumber (one setting group's copy) is ACTIVE_SETTING; caption
    /// (default: name) and description are keys looked up in the resource manager, the key itself being the text when
    /// there is no manager or no entry. Child elements and the cases/nso arguments are not used.
    /// </summary>
    public class ParameterData : IParameterTypeData_v11
    {
        public ParameterData(string cases, string xml, ResourceManager resourceManager)
            : this(cases, xml, resourceManager, null)
        {
        }

        public ParameterData(string cases, string xml, ResourceManager resourceManager, IPCMNavigatorStructureObject nso)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            XmlElement parameter = document.DocumentElement;
            NativeName = parameter.GetAttribute("name");
            IEC61850Name = NativeName;
            Format = parameter.HasAttribute("format") ? parameter.GetAttribute("format") : null;
            MaximumValue = parameter.HasAttribute("max") ? parameter.GetAttribute("max") : null;
            ParameterFunction category;
            if (parameter.HasAttribute("groupNumber"))
                Category = ParameterFunction.ACTIVE_SETTING;
            else if (Enum.TryParse(parameter.GetAttribute("dataCategory"), true, out category))
                Category = category;
            Caption = ResourceText.Get(resourceManager, parameter.HasAttribute("caption") ? parameter.GetAttribute("caption") : NativeName);
            Description = ResourceText.Get(resourceManager, parameter.HasAttribute("description") ? parameter.GetAttribute("description") : null);
        }

        public string NativeName { get; }

        public string IEC61850Name { get; set; }

        public string Format { get; set; }

        public ParameterFunction Category { get; }

        public object MaximumValue { get; }

        public string Caption { get; }

        public string Description { get; }
    }

    /// <summary>One entry of a parameter menu tree; addMenu only appends, the caller sets Parent.</summary>
    public class ParameterMenu : IParameterMenu
    {
        private readonly ArrayList menus = new ArrayList();

        public ParameterMenu(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Caption { get; set; }

        public string LinkedParameter { get; set; }

        public IParameterMenu Parent { get; set; }

        public IList Menus => menus;

        public void addMenu(IParameterMenu menu)
        {
            menus.Add(menu);
        }
    }

    /// <summary>
    /// Builds a parameter menu tree from the menu fragment the object type assembles from its AD file:
    /// <code>
    /// &lt;XMLFrag xmlns:commonSA="…"&gt;&lt;commonSA:Object type="Function"&gt;&lt;commonSA:Name&gt;…&lt;/commonSA:Name&gt;&lt;commonSA:Node id="…" name="…"/&gt;
    ///   &lt;commonSA:Menu id="PHPTOC1_Settings" name="Settings"&gt;&lt;commonSA:Menu id="StrVal" name="StrVal" link="LD0.PHPTOC1.StrVal.setMag"/&gt;
    ///   &lt;/commonSA:Menu&gt;&lt;/commonSA:Object&gt;&lt;commonSA:Object type="FUNCTIONGROUP"&gt;…&lt;/commonSA:Object&gt;&lt;/XMLFrag&gt;
    /// </code>
    /// The root entry stands for the document element, with caption "". Every Menu element becomes an entry under the
    /// entry of its nearest Menu ancestor (other elements are looked through): Name is its id (else name), Caption the
    /// resource text of its name (else the name itself), LinkedParameter its link attribute (null for a sub-menu).
    /// </summary>
    public class MenuBuilder
    {
        public IParameterMenu GetMenu(XmlDocument document, ResourceManager resourceManager)
        {
            XmlElement rootElement = document.DocumentElement;
            ParameterMenu root = new ParameterMenu(rootElement == null ? "" : rootElement.LocalName);
            root.Caption = "";
            if (rootElement != null)
                AddEntries(root, rootElement, resourceManager);
            return root;
        }

        private static void AddEntries(ParameterMenu menu, XmlElement element, ResourceManager resourceManager)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null)
                    continue;
                if (child.LocalName != "Menu")
                {
                    AddEntries(menu, child, resourceManager);
                    continue;
                }
                ParameterMenu entry = new ParameterMenu(child.HasAttribute("id") ? child.GetAttribute("id") : child.GetAttribute("name"));
                entry.Caption = ResourceText.Get(resourceManager, child.GetAttribute("name"));
                entry.LinkedParameter = child.HasAttribute("link") ? child.GetAttribute("link") : null;
                entry.Parent = menu;
                menu.addMenu(entry);
                AddEntries(entry, child, resourceManager);
            }
        }
    }

    /// <summary>Looks a text up by key in an optional resource manager.</summary>
    internal static class ResourceText
    {
        /// <summary>The manager's text for the key, or the key itself when there is no manager or no entry.</summary>
        public static string Get(ResourceManager resourceManager, string key)
        {
            if (resourceManager == null || key == null)
                return key;
            try
            {
                return resourceManager.GetString(key) ?? key;
            }
            catch (MissingManifestResourceException)
            {
                return key;
            }
        }
    }
}
