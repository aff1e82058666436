/*
 * ScriptureViewSource finds display views in three places, searched in a fixed order: name
 * prefixes of resources embedded in this assembly, folders on disk, and ScriptureView instances
 * passed in directly. A view name is the file name, minus its extension, of any .xslt, .css or
 * .xml file, with reverse transforms skipped. Loading a name reads name.xslt, name-Reverse.xslt,
 * name.css and name.xml through one of two loader methods, then deserializes the settings. A name
 * that matches nothing resolves to DefaultView. DefaultView must also be set before loading a view
 * with no transforms of its own, because such a view borrows the default view's XSLT. Nothing is
 * cached, so every lookup rescans the resources and folders.
 */
namespace Paratext.ScriptureEditor
{
	using System.IO;
	using System.Reflection;
	using System;
	using System.Collections.Generic;
    using System.Linq;
	using Utilities;
	using NetLoc;

    public class ScriptureViewSource
    {
        /// <summary>
        /// A delegate to load a file.
        /// </summary>
        /// <param name="path">Directory or resource path to the file (depends on implementation).</param>
        /// <param name="name">File name.</param>
        /// <returns>File contents.</returns>
        private delegate string LoadDelegate(string path, string name);

        private List<string> resourcePaths; // resource name prefixes in this assembly
        private List<string> directories;   // absolute paths in the file system

        private List<ScriptureView> extraViews;
        private ScriptureView defaultView = null;

        public ScriptureViewSource(bool includeStandardViews, params ScriptureView[] extraViews)
            : this(includeStandardViews, new List<string>(), new List<string>(), extraViews)
        { }

        public ScriptureViewSource(bool includeStandardViews, List<string> resourcePaths,
            List<string> directories, params ScriptureView[] extraViews)
        {
            // The list passed in is stored by reference. Adding the standard prefix therefore also
            // changes the caller's list, and later changes by the caller are seen here.
            this.resourcePaths = resourcePaths;
            if (includeStandardViews)
                resourcePaths.Add("Paratext.ScriptureViews.");  // resource name prefix in this assembly
            this.directories = directories;

            // The extra views are copied into a new list, so later changes to the params array do
            // not affect this source.
            this.extraViews = new List<ScriptureView>(extraViews);
        }

        [Localize]
        private static List<LocKey> FindScriptureViewLocKeys()
        {
            // Only the standard embedded views are enumerated here, so views from folders or extra
            // views get no keys from this method.
            var standardViews = new ScriptureViewSource(true, new ScriptureView[] { });

            List<LocKey> result = new List<LocKey>();
            foreach (ScriptureView view in standardViews.GetAllViews())
                result.Add(view.NameLocKey);

            return result;
        }

        public ScriptureView DefaultView
        {
            get { return defaultView; }
            set { defaultView = value; }
        }

        /// <summary>
        /// Get a list of all view names.
        /// </summary>
        /// <returns>List of view names.</returns>
        public List<string> GetAllViewNames()
        {
            List<string> result = new List<string>();

            // Names are appended in search order without removing duplicates, so a name found in
            // two places appears twice.
            foreach (string path in resourcePaths)
                result.AddRange(GetViewNamesFromResourcePath(path));

            foreach (string dir in directories)
                result.AddRange(GetViewNamesFromDirectory(dir));

            foreach (ScriptureView view in extraViews)
                result.Add(view.Name);

            return result;
        }

        /// <summary>
        /// Get all ScriptureView objects in this source.
        /// </summary>
        /// <returns>The list of ScriptureViews.</returns>
        public List<ScriptureView> GetAllViews()
        {
            List<ScriptureView> result = new List<ScriptureView>();
            foreach (string viewName in this.GetAllViewNames())
            {
                // Each name is resolved again through GetViewByName. A name present in several
                // places therefore yields its highest-priority view each time.
                result.Add(this.GetViewByName(viewName));
            }
            return result;
        }

        /// <summary>
        /// Get view by name. Returns the default view if the view is not found.
        /// </summary>
        /// <param name="name">Name to look for.</param>
        /// <returns>Corresponding ScriptureView, or the default view if not found.</returns>
        public ScriptureView GetViewByName(string name)
        {
            // Find exact resource for the given name.
            foreach (string resourcePath in this.resourcePaths)
            {
                // Resource paths are tried before folders, and folders before extra views, so the
                // first source that lists the name wins.
                if (GetViewNamesFromResourcePath(resourcePath).Contains(name))
                    return this.CreateFromResources(resourcePath, name);
            }

            // Find file in a directory for the given name.
            foreach (string dir in this.directories)
            {
                if (GetViewNamesFromDirectory(dir).Contains(name))
                    return this.CreateFromFiles(dir, name);
            }

            // Special case for extra views, which are passed in explicitly as instances.
            foreach (ScriptureView view in this.extraViews)
            {
                if (view.Name == name)
                    return view;
            }

            // This is null if no default view has been set.
            return this.defaultView;
        }

        public List<LocKey> GetLocKeys()
        {
            List<LocKey> result = new List<LocKey>();
            foreach (ScriptureView view in GetAllViews())
                result.AddRange(view.GetLocKeys());

            return result;
        }

        #region Private members

        private ScriptureView CreateFromResources(string resourcePath, string name)
        {
            return CreateByName(new LoadDelegate(LoadResource), resourcePath, name);
        }

        private ScriptureView CreateFromFiles(string path, string name)
        {
            return CreateByName(new LoadDelegate(LoadFile), path, name);
        }

        private ScriptureView CreateByName(LoadDelegate loadDelegate, string path, string name)
        {
            // Every part is optional, because each loader returns null for a missing file. A view
            // can therefore consist of only CSS or only a settings file.
            string xsltForward = loadDelegate(path, name + ".xslt");
            string xsltReverse = loadDelegate(path, name + "-Reverse.xslt");
            string css = loadDelegate(path, name + ".css");
            string text = loadDelegate(path, name + ".xml");

            // A name whose only file is a reverse transform produces no view, and null is returned
            // to the caller.
            if (xsltForward == null && css == null && text == null)
                return null;

            // When there is no settings file, a new ScriptureViewSettings with its field defaults
            // is used.
            ScriptureViewSettings settings = new ScriptureViewSettings();

            if (text != null)
            {
                using (StringReader sr = new StringReader(text))
                {
                    var xs = Memento.CreateXmlSerializer(typeof(ScriptureViewSettings));
                    settings = (ScriptureViewSettings)xs.Deserialize(sr);
                }
            }

            // A view with neither transform borrows both from DefaultView, so DefaultView has to
            // be set first.
            if (xsltForward == null && xsltReverse == null)
            {
                xsltForward = DefaultView.XsltForward;
                xsltReverse = DefaultView.XsltReverse;
            }

            return new ScriptureView(name, xsltForward, xsltReverse, css, settings);
        }

        /// <summary>
        /// Get view names from a resource path.
        /// </summary>
        /// <param name="resourcePath">Resource name prefix inside this assembly.</param>
        /// <returns></returns>
        private static List<string> GetViewNamesFromResourcePath(string resourcePath)
        {
            List<string> fileNames = new List<string>();
            foreach (string resource in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                // A matching resource keeps only the part after the prefix. With the standard
                // prefix, Paratext.ScriptureViews.Basic.css becomes Basic.css and then the name
                // Basic.
                if (resource.StartsWith(resourcePath))
                    fileNames.Add(resource.Substring(resourcePath.Length));
            }

            return GetViewNamesFromFileList(fileNames.ToArray());
        }

        /// <summary>
        /// Get view names from a directory.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        private static List<string> GetViewNamesFromDirectory(string dir)
        {
            // A missing folder contributes no names instead of failing.
            if (!Directory.Exists(dir))
                return new List<string>();

            return GetViewNamesFromFileList(Directory.GetFiles(dir));
        }

        private static List<string> GetViewNamesFromFileList(string[] fileNames)
        {
            List<string> result = new List<string>();
            foreach (string fileName in fileNames)
            {
                // Any path containing -Reverse is skipped. A reverse transform alone never creates
                // a name, and its forward partner supplies the name instead.
                if (fileName.Contains("-Reverse"))
                    continue;

                string viewName = Path.GetFileNameWithoutExtension(fileName);
                if (result.Contains(viewName))
                    continue;

                // Only these three extensions count, and the test is case-sensitive. For
                // Basic.xslt, Basic-Reverse.xslt and Basic.css the result is just Basic.
                if (fileName.EndsWith(".xslt")
                     || fileName.EndsWith(".css")
                     || fileName.EndsWith(".xml"))
                {
                    if (!result.Contains(viewName))
                        result.Add(viewName);
                }
            }

            return result;
        }

        private static string LoadFile(string path, string name)
        {
            string fn = Path.Combine(path, name);
            // A missing file is reported as null, which CreateByName treats as an absent part.
            if (!File.Exists(fn))
                return null;

            using (StreamReader sr = File.OpenText(fn))
                return sr.ReadToEnd();
        }

        private static string LoadResource(string path, string name)
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // The prefix and the file name are joined directly, so a prefix has to end with a
                // dot, as the standard one does.
                Stream stream = assembly.GetManifestResourceStream(path + name);

                // A missing resource gives a null stream, which is mapped to null just like a
                // missing file.
                if (stream == null)
                    return null;

                using (TextReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
            catch (System.IO.FileNotFoundException)
            {
                return null;
            }
        }

        #endregion
    }

}
