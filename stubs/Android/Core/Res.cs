// Stand-in of the resource table: maps the app's Resource.designer.cs ids to the files and names
// under Resources/, as aapt's R does on Android, and reads the values files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace StandIn
{
    public static class Res
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        public static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";
        static readonly Dictionary<(string, int), string> names = new Dictionary<(string, int), string>();
        static readonly Dictionary<(string, string), int> ids = new Dictionary<(string, string), int>();

        public static string Dir { get; private set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Reads the nested classes of the app's Resource class (Layout, Id, Drawable, ...).</summary>
        public static void Load(Assembly app)
        {
            var resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
            foreach (var kind in resource.GetNestedTypes())
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int id = (int)field.GetValue(null);
                    names[(kind.Name, id)] = field.Name;
                    ids[(kind.Name, field.Name)] = id;
                }
            Dir = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
        }

        public static string Name(string kind, int id) => names.TryGetValue((kind, id), out var name) ? name : null;

        public static int Id(string kind, string name) => ids.TryGetValue((kind, name), out var id) ? id : 0;

        /// <summary>The file of a resource: aapt wants lower-case names, the code uses mixed case.</summary>
        public static string File(string folder, string name)
        {
            var dir = Path.Combine(Dir, folder);
            if (name == null || !Directory.Exists(dir))
                return null;
            return Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        public static XElement Xml(string folder, int id, string kind)
        {
            var file = File(folder, Name(kind, id));
            if (file == null)
                throw new Android.Content.Res.ResourcesNotFoundException("Resource ID #0x" + id.ToString("x"));
            return XDocument.Load(file).Root;
        }

        /// <summary>Resolves "@+id/name", "@drawable/name", ... to the id in the app's table.</summary>
        public static int Ref(string value)
        {
            if (string.IsNullOrEmpty(value) || !value.StartsWith("@"))
                return 0;
            var parts = value.TrimStart('@', '+').Split('/');
            string kind = char.ToUpperInvariant(parts[0][0]) + parts[0].Substring(1);
            return Id(kind, parts[1]);
        }

        /// <summary>The text of a "@string/name" reference, or the value itself.</summary>
        public static string Text(string value)
        {
            if (value != null && value.StartsWith("@string/"))
                return Value("string", value.Substring(8));
            return value;
        }

        public static string Value(string element, string name)
        {
            var dir = Path.Combine(Dir, "values");
            if (!Directory.Exists(dir))
                return null;
            foreach (var file in Directory.GetFiles(dir, "*.xml"))
                foreach (var e in XDocument.Load(file).Root.Elements(element))
                    if ((string)e.Attribute("name") == name)
                        return e.Value;
            return null;
        }

        public static string Attr(XElement e, string name) => (string)e.Attribute(AndroidNs + name) ?? (string)e.Attribute(AppNs + name);
    }
}
