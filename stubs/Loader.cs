// Stand-in for the game's loading of a mod folder: About.xml, patches applied to the core defs,
// Keyed strings, the mod's assembly from Assemblies/, and the comps each def names.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Verse
{
    public static class ModLoader
    {
        private const string CoreDefs = "<Defs><ThingDef><defName>Human</defName><label>human</label><comps /></ThingDef></Defs>";

        /// <summary>Loads the mod in folder and returns its name from About.xml.</summary>
        public static string Load(string folder)
        {
            var about = new XmlDocument();
            about.Load(Path.Combine(folder, "About", "About.xml"));
            var defs = new XmlDocument();
            defs.LoadXml(CoreDefs);
            foreach (string file in Directory.GetFiles(Path.Combine(folder, "Patches"), "*.xml"))
            {
                var patch = new XmlDocument();
                patch.Load(file);
                // Only PatchOperationAdd is applied, appending the value's children to each node
                // the xpath selects; the game also runs its other PatchOperation classes, which
                // are skipped here.
                foreach (XmlElement operation in patch.SelectNodes("Patch/Operation[@Class='PatchOperationAdd']"))
                {
                    foreach (XmlNode target in defs.SelectNodes(operation["xpath"].InnerText))
                    {
                        foreach (XmlNode child in operation["value"].ChildNodes)
                        {
                            target.AppendChild(defs.ImportNode(child, true));
                        }
                    }
                }
            }
            // Fixed English strings set before the mod's Keyed files, which may override them; the
            // game reads these keys from its language files.
            Translator.keyed["CancelButton"] = "Cancel";
            Translator.keyed["CloseButton"] = "Close";
            foreach (string file in Directory.GetFiles(Path.Combine(folder, "Languages", "English", "Keyed"), "*.xml"))
            {
                var strings = new XmlDocument();
                strings.Load(file);
                foreach (XmlElement entry in strings.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    Translator.keyed[entry.Name] = entry.InnerText;
                }
            }
            Assembly[] modAssemblies = Directory.GetFiles(Path.Combine(folder, "Assemblies"), "*.dll").Select(LoadOnce).ToArray();
            foreach (XmlElement node in defs.SelectNodes("Defs/ThingDef"))
            {
                var def = new ThingDef { defName = node["defName"].InnerText, label = node["label"].InnerText };
                foreach (XmlNode compClass in node.SelectNodes("comps/li/compClass"))
                {
                    def.comps.Add(modAssemblies.Select(assembly => assembly.GetType(compClass.InnerText)).FirstOrDefault(type => type != null));
                }
                DefDatabase<ThingDef>.Add(def);
            }
            return about.DocumentElement["name"].InnerText;
        }

        private static Assembly LoadOnce(string path)
        {
            string name = AssemblyName.GetAssemblyName(path).Name;
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => assembly.GetName().Name == name) ?? Assembly.LoadFrom(path);
        }
    }
}
