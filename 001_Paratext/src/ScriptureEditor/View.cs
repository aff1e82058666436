/*
 * ScriptureView bundles a view name, forward and reverse XSLT, CSS and a ScriptureViewSettings
 * object, and its fields cannot change after construction. ScriptureViewSource builds these views
 * from embedded resources, from folders, or from instances passed in. Two views count as equal
 * when their names match, whatever their content. The class also reads the base CSS that all views
 * share from an embedded resource. It gathers localization keys for the view name and for any keys
 * found in its transforms. ScriptureViewSettings holds per-view flags, and its field initializers
 * give the defaults used when no settings file is loaded.
 */
namespace Paratext.ScriptureEditor
{
	using System.Collections.Generic;
	using System.Reflection;
	using System.IO;
	using System.Xml.Serialization;
	using FormattedEditor;
	using NetLoc;
	using Utilities;

    /// <summary>
    /// This is an XSLT view over USFM text. Scripture editor utilizes ScriptureView objects for storing
    /// and communicating information about display of the selected view to the user.
    /// </summary>
	public class ScriptureView
	{
        /// <summary>
        /// Name for the view, which is shown to user.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The XSLT to transform USFM to the displayed rich text. Can be null if both XsltForward and XsltReverse are null.
        /// </summary>
        public readonly string XsltForward = null;

        /// <summary>
        /// The XSLT to transform the displayed rich text to USFM. Can be null if both XsltForward and XsltReverse are null.
        /// </summary>
        public readonly string XsltReverse = null;

        /// <summary>
        /// CSS for the rich text. Can be null.
        /// </summary>
        public readonly string Css = null;

        /// <summary>
        /// Additional settings for the view.
        /// </summary>
        public readonly ScriptureViewSettings Settings = null;

        /// <summary>
        /// Create a ScriptureView.
        /// </summary>
        /// <param name="name">Name to be displayed to the user.</param>
        /// <param name="xsltForward">XLST for trasformation to paraview format, including top-level tag wrapping the whole bits.</param>
        /// <param name="xsltReverse">Reverse transformation.</param>
        /// <param name="css">The CSS for this view.</param>
        /// <param name="settings"></param>
        public ScriptureView(string name, string xsltForward, string xsltReverse, string css,
            ScriptureViewSettings settings)
		{
			Name = name;
			XsltForward = xsltForward;
			XsltReverse = xsltReverse;
            Css = css;
            Settings = settings;
		}

        /// <summary>
        /// Returns CSS that is common  to all Scripture Views.
        /// </summary>
        public static string ScriptureBaseCSS
        {
            get
            {
                // The resource ScriptureBase.css is looked up under the namespace of
                // ScriptureView. It is read again on every access and not cached.
                Assembly assembly = Assembly.GetExecutingAssembly();
                using (TextReader reader = new StreamReader(assembly.GetManifestResourceStream(
                    typeof(ScriptureView), "ScriptureBase.css")))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Return LocKey to localize the Name
        /// </summary>
        public LocKey NameLocKey
        {
            get
            {
                // The key is the name with the prefix ScriptureView., and the default text is the
                // plain name. A view named Basic yields key ScriptureView.Basic with default text
                // Basic.
                return new LocKey("ScriptureView."+ Name, Name);
            }
        }

        public override bool Equals(object obj)
        {
            // Equality uses only Name, which matches GetHashCode below. Views with equal names but
            // different XSLT or CSS are therefore treated as equal in lists and dictionaries.
            return (obj is ScriptureView) && (obj as ScriptureView).Name == Name;
        }

        public override int GetHashCode()
        {
            // Name must be non-null when the view is hashed, because its hash code is taken
            // directly.
            return Name.GetHashCode();
        }

        public List<LocKey> GetLocKeys()
        {
            // A missing transform is passed as an empty string, so the search always receives two
            // inputs.
            return XsltExtensions.FindXsltLocKeys(
                    new string[] { XsltForward ?? "", XsltReverse ?? "" });
        }
    }

    /// <summary>
    /// Additional ScriptureView settings.
    /// </summary>
    public class ScriptureViewSettings
    {
        /// <summary>
        /// True if the view is frequently used. USFM for the frequently used views are pre-calculated,
        /// so that the user should see the view faster.
        /// </summary>
        public bool FrequentlyUsed = false;

        /// <summary>
        /// True if only a small portion of text is editable,
        /// and the rest is fixed.
        /// </summary>
        public bool PartiallyEditable = false;

        /// <summary>
        /// Should the reference mapping be performed when the view is selected?
        /// </summary>
        public bool DoMapping = true;

        /// <summary>
        /// In the forward transform, insert a <see cref="MarkerPopupControl"/>at the end of each paragraph,
        /// whose style contains MarkerPopupControl.MagicMarker string.
        /// </summary>
        public bool UseMarkerPopup = true;

        /// <summary>
        /// Whether to allow inserting footnotes while this view is active.
        /// </summary>
        public bool AllowsInsertNote = true;

        /// <summary>
        /// Whether to allow inserting backslash while this view is active.
        /// May be overrided by other settings.
        /// </summary>
        public bool AllowsBackslash = true;

        /// <summary>
        /// If false, we will not attempt to transform from XHTML to USFM, if XsltReverse is absent.
        /// Actually doesn't have an effect when a passed reverse XSLT is null
        /// (in that case backward transform is skipped anyway).
        /// </summary>
        public bool AcceptsUsfm = true;

        /// <summary>
        /// If false, automatic reformatting after typing any text is forbidden,
        /// </summary>
        public bool AutomaticReformating = true;
    }
}
