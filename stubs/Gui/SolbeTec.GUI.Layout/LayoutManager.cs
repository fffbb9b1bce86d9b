// Stands in for the GUI toolkit's layout manager (SolbeTec.GUI.Layout.LayoutManager): makes the gadgets
// of a named layout. A plugin ships its layouts in a skin folder of its bundle (a "gui" plugin); the
// start hands each skin folder to AddSkinFolder. A layout is the file <name>.json there, in its plainest
// form: a gadget, or an array of them, each
//   { "type": "ScrollPanel", "name": "onboarding_ins", "children": [ ... ], "<Property>": value }
// where type is a gadget class (any loaded assembly) and the other keys set its public properties.
using System.Reflection;
using System.Text.Json;

namespace SolbeTec.GUI.Layout
{
    public static class LayoutManager
    {
        private static readonly List<string> ms_folders = new List<string>();

        public static void AddSkinFolder(string _folder)
        {
            if (!ms_folders.Contains(_folder))
                ms_folders.Add(_folder);
        }

        /// <summary>How much the layout is scaled on the screen (headless: not at all).</summary>
        public static float AbsoluteScale => 1.0f;

        /// <summary>The top gadgets of the layout; empty when no skin folder holds it.</summary>
        public static LayoutGadgets CreateLayout(string _name) => new LayoutGadgets(CreateGadgets(_name));

        /// <summary>The file of the name in the skin folders (the one added last), or null when none holds it.</summary>
        public static string FindSkinFile(string _name) => ms_folders.Select(f => Path.Combine(f, _name)).LastOrDefault(File.Exists);

        /// <summary>The id of a named layout (its name).</summary>
        public static LayoutID RetrieveLayoutID(string _name) => new LayoutID(_name);

        /// <summary>A layout in the toolkit's XML form (&lt;name&gt;.xml in a skin folder), or null when none ships.</summary>
        public static System.Xml.XmlElement RetrieveLayout(LayoutID _id)
        {
            var path = ms_folders.Select(f => Path.Combine(f, _id?.Name + ".xml")).LastOrDefault(File.Exists);
            if (path == null)
                return null;
            var doc = new System.Xml.XmlDocument();
            doc.Load(path);
            return doc.DocumentElement;
        }

        /// <summary>Adds the layout's gadgets to the gadget as its children.</summary>
        public static void AddLayout(IGadget _gadget, LayoutID _id)
        {
            if (_gadget is GUIBase parent && _id != null)
                foreach (var child in CreateGadgets(_id.Name))
                    parent.AddGadget(child);
        }

        /// <summary>
        /// Adds the gadgets of a layout in the XML form (RetrieveLayout) to the gadget: each child element is a gadget
        /// of the type it names, e.g. &lt;StackPanel name="root_panel"/&gt;, its other attributes setting its public
        /// properties, its child elements its children.
        /// </summary>
        public static void AddLayout(GUIBase _gadget, System.Xml.XmlElement _node)
        {
            foreach (var element in _node?.ChildNodes.OfType<System.Xml.XmlElement>() ?? Enumerable.Empty<System.Xml.XmlElement>())
            {
                var type = FindGadgetType(element.Name) ?? throw new InvalidOperationException($"Layout gadget type not found: {element.Name}");
                var child = (GUIBase)Activator.CreateInstance(type);
                foreach (System.Xml.XmlAttribute attribute in element.Attributes)
                {
                    if (attribute.Name == "name")
                        child.LayoutID = new LayoutID(attribute.Value);
                    else if (type.GetProperty(attribute.Name, BindingFlags.Public | BindingFlags.Instance) is { CanWrite: true } member)
                        member.SetValue(child, Convert.ChangeType(attribute.Value, member.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
                }
                _gadget.AddGadget(child);
                AddLayout(child, element);
            }
        }

        public static void BasicLoad<T>(T _gadget, System.Xml.XmlElement _node) where T : GUIBase
        {
        }

        /// <summary>Adds the gadgets of the layout (the XML form, RetrieveLayout) to the gadget.</summary>
        public static void BasicAddLayout<T>(T _gadget, System.Xml.XmlElement _node, LayoutInstanceID _instance, bool _children = false) where T : GUIBase
        {
            AddLayout(_gadget, _node);
        }

        public static System.Xml.XmlElement BasicSave(GUIBase _gadget, System.Xml.XmlElement _parentNode, System.Xml.XmlDocument _document) => SaveGadget(_gadget, _parentNode, _document);

        public static System.Xml.XmlElement SaveGadget(GUIBase _gadget, System.Xml.XmlElement _parentNode, System.Xml.XmlDocument _document)
        {
            var node = _document.CreateElement(_gadget.GetType().Name);
            node.SetAttribute("name", _gadget.LayoutID.Name);
            _parentNode?.AppendChild(node);
            return node;
        }

        private static List<GUIBase> CreateGadgets(string _name)
        {
            var result = new List<GUIBase>();
            var path = ms_folders.Select(f => Path.Combine(f, _name + ".json")).LastOrDefault(File.Exists);
            if (path == null)
                return result;

            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            if (doc.RootElement.ValueKind == JsonValueKind.Array)
                result.AddRange(doc.RootElement.EnumerateArray().Select(Create));
            else
                result.Add(Create(doc.RootElement));
            return result;
        }

        private static GUIBase Create(JsonElement _element)
        {
            var typeName = _element.GetProperty("type").GetString();
            var type = FindGadgetType(typeName) ?? throw new InvalidOperationException($"Layout gadget type not found: {typeName}");
            var gadget = (GUIBase)Activator.CreateInstance(type);
            foreach (var property in _element.EnumerateObject())
            {
                switch (property.Name)
                {
                    case "type":
                        break;
                    case "name":
                        gadget.LayoutID = new LayoutID(property.Value.GetString());
                        break;
                    case "children":
                        foreach (var child in property.Value.EnumerateArray())
                            gadget.AddGadget(Create(child));
                        break;
                    default:
                        var member = type.GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                        if (member?.CanWrite == true)
                            member.SetValue(gadget, property.Value.Deserialize(member.PropertyType));
                        break;
                }
            }
            // Made from the layout, the gadget hears that its layout is created (as the toolkit's layout loading tells it).
            gadget.LayoutCreated();
            return gadget;
        }

        private static Type FindGadgetType(string _name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                var match = types.FirstOrDefault(t => t.Name == _name && typeof(GUIBase).IsAssignableFrom(t) && !t.IsAbstract);
                if (match != null)
                    return match;
            }
            return null;
        }

        /// <summary>A new layout document (its root Layout element), for a gadget to save its layout in.</summary>
        public static System.Xml.XmlDocument CreateLayoutDocument()
        {
            var document = new System.Xml.XmlDocument();
            document.AppendChild(document.CreateElement("Layout"));
            return document;
        }

        /// <summary>A node of the layout document for the gadget of the id (an element of its name under the root).</summary>
        public static System.Xml.XmlElement CreateLayoutNode(System.Xml.XmlDocument _document, LayoutID _id)
        {
            var node = _document.CreateElement(string.IsNullOrEmpty(_id?.Name) ? "Gadget" : _id.Name);
            (_document.DocumentElement ?? (System.Xml.XmlNode)_document).AppendChild(node);
            return node;
        }
    }
}
