using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    /// <summary>
    /// obtains resources from assembly embedded resource or (if existing) from the file system based on config
    /// </summary>
    public static class TRxModuleUtility
    {
        /// <summary>
        /// Indexed by the integer value of TRxConfig, so the rows must follow the enum's order.
        /// Each row lists the resource folders to search, most specific first, ending with "All".
        /// </summary>
        static string[][] configPaths =
        {
            new string[] {"All"},
            new string[] {"B20", "All"},
            new string[] {"B20_Combo", "B20", "All"}, 
            new string[] {"B20_4FD", "B20", "All"},
            new string[] {"B22", "All"}, 
            new string[] {"B22_Combo", "B22", "All"},
            new string[] {"B22_4FD", "B22", "All"},
            new string[] {"C20_11", "All"},
            new string[] {"C20_12", "All"},
            new string[] {"C20_13", "C20_12", "All"},
            new string[] {"C25_21", "C20_13", "C20_12", "All"},
        };

        /// <summary>
        /// Resource names are read once and kept for the process.
        /// </summary>
        static string[] cachedResources = null;
        public static Stream ReadFromFileOrEmbeddedResource(string baseName, TRxConfig trxConfig)
        {
            return ReadFromFileOrEmbeddedResource(baseName, null, trxConfig);
        }
        public static Stream ReadFromFileOrEmbeddedResource(string baseName, string fileName, TRxConfig trxConfig)
        {
            // An explicit file that exists takes precedence over any resource.
            if (fileName != null && File.Exists(fileName))
            {
                return File.OpenRead(fileName);
            }
            Assembly a = Assembly.GetExecutingAssembly();
            if (cachedResources == null)
                cachedResources = a.GetManifestResourceNames();
            // This is a substring match, so any resource name containing baseName is a candidate.
            var resourceList = cachedResources.Where(item=> item.Contains(baseName)).Select(item=>item).ToArray();
            string [] configPath = configPaths[(int)trxConfig];
            // The outer loop over the configuration path makes an earlier folder win. Within one
            // folder, the first match in manifest order wins.
            for(int p = 0; p<configPath.Length; p++)
            {
                for (int i = 0; i < resourceList.Length; i++)
                {
                    string finalResourceName = resourceList[i];
                    if (finalResourceName.Contains("." + configPath[p] + "."))
                    {// We have found it based on the configuration path!
                        // Let's see if we should load this as a file instead of a resource (for first pass code changes prior to archiving, to save compilation time.
                        string pathHeadInStackTrace = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                        string localName = (string)finalResourceName.Clone(); // might or might not be a local file
                        // The resource name is mapped to a backslash path under the assembly's
                        // directory. A file there is used instead of the embedded copy.
                        localName = localName.Replace(baseName, string.Empty);
                        localName = localName.Replace(a.GetName().Name + ".Modules", pathHeadInStackTrace);
                        localName = localName.Replace('.', '\\'); // converts the dots back to backslashes
                        localName += baseName; // Put the baseName back, now we have local path validated
                        if (File.Exists(localName))
                            return File.OpenRead(localName);//use a stream to read it instead of embedded resource
                        else //else, use the embedded resource
                            return a.GetManifestResourceStream(finalResourceName);
                    }
                }
            }
            // Reached when no candidate lies in any folder of the configuration's path.
            throw new Exception(String.Format("Could not find resource {0} for configuration {1}", baseName, trxConfig));
        }
        public static AlignmentOptionsBase ReadAlignmentOptions(string filename, System.Type optionType, TRxConfig cfg)
        {
            if (optionType == null)
                return null;
            var doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the document are not
            // fetched.
            doc.XmlResolver = null;
            //read XML file as an embedded resource, not just from file
            var stream = ReadFromFileOrEmbeddedResource(filename, cfg);
            if (stream == null)
                return null;
            doc.Load(stream);
            // Only direct children of the root are searched, matching the type's short name; the
            // first match wins.
            var optionsBase = doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(
                elem => elem.Name == optionType.Name);
            if (optionsBase == null)
                return null;
            var s = new XmlSerializer(optionType);
            return (AlignmentOptionsBase)s.Deserialize(new XmlNodeReader(optionsBase));
        }
        public static AlignmentOptionsBase ReadAlignmentOptions(System.Type optionType, TRxConfig cfg)
        {
            return ReadAlignmentOptions("AlignmentOptions.xml", optionType, cfg);
        }
        public static AlignmentOptionsBase ReadAlignmentVerifyOptions(System.Type optionType, TRxConfig cfg)
        {
            return ReadAlignmentOptions("AlignmentOption_Verify.xml", optionType, cfg);
        }
        /// <summary>
        ///     This method creates a deep copy of an object. It serializes the object and then deserializes it 
        ///     producing a completely independent, deep copy of the object. See MSDN for further details 
        ///     on what Serialization is all about.
        /// </summary>
        /// <typeparam name="T">Type of the object to be deeply cloned</typeparam>
        /// <param name="obj">The object to be deeply cloned</param>
        /// <returns>reference to new cloned object</returns>
        public static T DeepClone<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                // T and everything it references must be marked [Serializable], or BinaryFormatter
                // throws a SerializationException here.
                formatter.Serialize(ms, obj);
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }

    }
}
