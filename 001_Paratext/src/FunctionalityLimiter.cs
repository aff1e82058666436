/*
 * Finds the buttons, tool strip items and combo boxes on each registered form, records them in a
 * UTF-8 text file keyed by form name and control path, and hides and disables the ones the file
 * marks with an asterisk while safe mode is on. SetupForm must run for a form first: it walks the
 * control tree, copies the unsafe flags from the file onto the found items, applies them, and
 * rewrites that form's entries in the file. The form's Load and Disposed events keep the list of
 * live forms current, so changing SafeMode re-reads the file and reapplies the flags to every
 * loaded form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;

namespace Paratext
{
    /// <summary>
    /// This class is used to disable elements of the program with the intent of allowing a user to "repair"
    /// their settings, in cases where they may have changed a setting that puts them in a bad state.
    /// </summary>
    public class FunctionalityLimiter
    {
        /// <summary>
        /// With a null data path no file is read or written, so no item is ever flagged unsafe and
        /// this shared instance finds controls but never hides any of them.
        /// </summary>
        public static FunctionalityLimiter Default = new FunctionalityLimiter(null, false);
        private string dataPath;
        private bool safeMode = false;
        /// <summary>
        /// Forms whose Load event has fired and that have not yet been disposed; only these are
        /// updated when SafeMode changes.
        /// </summary>
        private List<Form> loadedForms = new List<Form>();
        /// <summary>
        /// The controls found on each form by SetupForm, kept until the form is disposed so later
        /// updates reuse them instead of walking the tree again.
        /// </summary>
        private Dictionary<Form, List<ControlItem>> formItemMap = new Dictionary<Form, List<ControlItem>>();

        public FunctionalityLimiter(String dataPath, bool safeMode)
        {
            this.dataPath = dataPath;
            this.safeMode = safeMode;
        }

        public void SetupForm(Form form)
        {
            // A form joins the list only after Load, so a SafeMode change before then leaves it
            // alone; its first state comes from the UpdateForm call below.
            // A dialog closed and shown again loads again, and is listed once.
            form.Load += delegate(object sender, EventArgs e) { if (!loadedForms.Contains(form)) loadedForms.Add(form); };
            // Dropping the map entry releases the form's items and makes IsControlBlocked return
            // false for that form. A closed dialog that is not disposed can be shown again, so it
            // keeps both.
            form.Disposed += delegate(object sender, EventArgs e) { loadedForms.Remove(form); formItemMap.Remove(form); };
            // SetupForm must be called once per form: a second call while the form is still mapped
            // makes Dictionary.Add in UpdateForm throw.
            UpdateForm(form, true);
        }

        /// <summary>
        /// Returns true only when the component was found on this form, is flagged unsafe and safe
        /// mode is on; unknown forms or components give false, and components are matched by
        /// reference.
        /// </summary>
        public bool IsControlBlocked(Form form, Component control)
        {
            List<ControlItem> items;
            if (!formItemMap.TryGetValue(form, out items)) return false;

            foreach (ControlItem controlItem in items)
                if (controlItem.Control == control)
                    return controlItem.Unsafe && safeMode;

            return false;
        }

        public bool SafeMode
        {
            get { return safeMode; }
            set { 
                // Every change re-reads the data file, so asterisks edited while the program runs
                // take effect at the next toggle.
                safeMode = value;
                foreach (Form form in loadedForms)
                    UpdateForm(form, false);
                // Raised only after all loaded forms have been updated.
                if (SafeModeChanged != null)
                    SafeModeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// initializing is true only when called from SetupForm: the item list is then built,
        /// stored and written to the file; otherwise the stored list is reused and the file is left
        /// alone.
        /// </summary>
        private void UpdateForm(Form form, bool initializing)
        {
            // Read on every call; the list is empty when dataPath is null or the file does not
            // exist.
            List<ControlItem> dataItems = LoadData(dataPath);

            List<ControlItem> foundItems;
            if (initializing)
            {
                foundItems = FindControlItems(form);
                formItemMap.Add(form, foundItems);
            }
            else
            {
                foundItems = formItemMap[form];
            }

            // Lookup is by Key (form/path); two file lines with the same form and path make Add
            // throw.
            Dictionary<string, ControlItem> itemMap = new Dictionary<string, ControlItem>();
            foreach (ControlItem item in dataItems)
                itemMap.Add(item.Key, item);
            foreach (ControlItem item in foundItems)
            {
                // Items absent from the file keep their current flag, which is false for newly
                // found controls.
                if (itemMap.ContainsKey(item.Key))
                    item.Unsafe = itemMap[item.Key].Unsafe;
                // Only unsafe items are touched: with safe mode on they are hidden and disabled,
                // with it off they are shown and enabled; other controls keep whatever state the
                // form gave them.
                if (item.Unsafe)
                {
                    bool enable = !safeMode;
                    if (item.Control is Control)
                    {
                        (item.Control as Control).Visible = enable;
                        (item.Control as Control).Enabled = enable;
                    }
                    else if (item.Control is ToolStripItem)
                    {
                        (item.Control as ToolStripItem).Visible = enable;
                        (item.Control as ToolStripItem).Enabled = enable;
                    }
                }
            }

            // Rewrites the file so this form's entries list exactly the controls now on it, in
            // tree order; parsed lines of other forms are kept, while comment and malformed lines
            // are dropped and SaveData writes a fresh header.
            if (initializing && dataPath != null)
            {
                List<ControlItem> items = new List<ControlItem>();
                // filter out the old items for this form
                foreach (ControlItem item in dataItems)
                    if (item.Form != form.Name)
                        items.Add(item);
                dataItems = items;
                // add the found items and write them out
                dataItems.AddRange(foundItems);
                // Groups entries by form name, then by Order, so found items keep their tree order
                // and other forms keep their file order.
                dataItems.Sort();
                SaveData(dataItems, dataPath);
            }
        }

        /// <summary>
        /// Starts a depth-first walk from each top-level control with empty prefixes, so paths are
        /// relative to the form.
        /// </summary>
        private List<ControlItem> FindControlItems(Form form)
        {
            List<ControlItem> items = new List<ControlItem>();
            foreach (Control control in form.Controls)
                FindControlItems(items, control, form.Name, "", "");

            return items;
        }

        /// <summary>
        /// Path joins control names and Name joins visible texts with "/" down the tree; e.g. a
        /// strip named menu holding item file holding item exit with text "E&amp;xit" gives Path
        /// "menu/file/exit", a Name ending in "/E&amp;xit", and Key "FormName/menu/file/exit".
        /// </summary>
        private void FindControlItems(List<ControlItem> items, Component control, string formName, string pathPrefix, string namePrefix)
        {
            // Components that are neither a Control nor a ToolStripItem return here, before being
            // recorded or walked.
            string name = "";
            string controlText = "";
            if (control is Control)
            {
                name = (control as Control).Name;
                controlText = (control as Control).Text;
            }
            else if (control is ToolStripItem)
            {
                name = (control as ToolStripItem).Name;
                controlText = (control as ToolStripItem).Text;
            }
            else
                return;

            // Separators get fixed text so they count as having text and can be recorded when
            // named.
            if (control is ToolStripSeparator)
                controlText = "---";

            // Make sure controlText is single line
            controlText = controlText.Replace("\n", @"\n").Replace("\r", @"\r");
            // Empty text is written as "." so the description field in the file is never empty;
            // Name is only written out, never used for matching.
            bool textFound = (controlText != "");
            if (!textFound)
                controlText = ".";        // match any text

            // Unnamed components are never recorded, but their children are still walked and get
            // an empty path segment, e.g. "parent//child".
            if (name != "")
            {
                bool editable = false;
                // ToolStrip has text for most but not all items
                editable |= textFound && control is ToolStripItem;
                // Button has text and used in many cases where ToolStripItem is not
                editable |= textFound && control is Button;
                // ComboBox
                editable |= control is ComboBox;

                // So named ToolStripItems and Buttons with text, and named ComboBoxes with or
                // without text, are recorded.
                if (editable)
                {
                    ControlItem item = new ControlItem();
                    item.Form = formName;
                    item.Path = pathPrefix + name;
                    item.Name = namePrefix + controlText;
                    // Position in discovery order within this form, used by the sort so the file
                    // follows the tree.
                    item.Order = items.Count;
                    item.Control = control;
                    items.Add(item);
                }
            }

            if (control is Control)
            {
                foreach (Control subControl in (control as Control).Controls)
                    FindControlItems(items, subControl, formName, pathPrefix + name + "/", namePrefix + controlText + "/");
            }

            // A ToolStrip is also a Control, so both its Controls and its Items are walked.
            if (control is ToolStrip)
            {
                foreach (ToolStripItem item in (control as ToolStrip).Items)
                    FindControlItems(items, item, formName, pathPrefix + name + "/", namePrefix + controlText + "/");
            }

            // Drop-down menu items are walked into their submenus.
            if (control is ToolStripDropDownItem)
            {
                foreach (ToolStripItem item in (control as ToolStripDropDownItem).DropDownItems)
                    FindControlItems(items, item, formName, pathPrefix + name + "/", namePrefix + controlText + "/");
            }
        }

        /// <summary>
        /// Each accepted line holds form, path and description split at the first two spaces, e.g.
        /// "*Main menu/exit E&amp;xit" gives Unsafe true, Form "Main", Path "menu/exit", Name
        /// "E&amp;xit"; lines starting with # and lines with fewer than two spaces are skipped, so
        /// form names and paths must not contain spaces.
        /// </summary>
        private List<ControlItem> LoadData(string path)
        {
            List<ControlItem> items = new List<ControlItem>();

            if (path != null && File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    ControlItem item = new ControlItem();

                    string lineLeft = line;
                    // # marks commented entries
                    if (lineLeft.StartsWith("#"))
                        continue;

                    // * marks a control as unsafe and therefore subject to disabling in safe mode
                    if (lineLeft.StartsWith("*"))
                    {
                        item.Unsafe = true;
                        lineLeft = lineLeft.Substring(1);
                    }

                    // parse into 3 fields
                    int space = lineLeft.IndexOf(" ");
                    if (space < 0)
                        continue;
                    item.Form = lineLeft.Substring(0, space);
                    lineLeft = lineLeft.Substring(space + 1);

                    space = lineLeft.IndexOf(" ");
                    if (space < 0)
                        continue;
                    item.Path = lineLeft.Substring(0, space);
                    lineLeft = lineLeft.Substring(space + 1);

                    item.Name = lineLeft;
                    // Counts accepted lines only, so skipped lines leave no gaps.
                    item.Order = items.Count;
                    items.Add(item);
                }
            }
            
            return items;
        }

        /// <summary>
        /// One entry per recorded control, coming either from the form tree (Control set) or from
        /// the file (Control left null).
        /// </summary>
        private class ControlItem : IComparable<ControlItem>
        {
            public bool Unsafe;
            public string Form;
            public string Path;
            public string Name;
            public int Order;
            public Component Control;

            public string Key { get { return Form + "/" + Path; } }

            /// <summary>
            /// Orders by form name, then Order, which keeps each form's entries together when
            /// written.
            /// </summary>
            public int CompareTo(ControlItem other)
            {
                if (other.Form != Form)
                    return Form.CompareTo(other.Form);
                return Order.CompareTo(other.Order);
            }

            public override string ToString()
            {
                return Key + (Unsafe ? "(Unsafe)" : "");
            }
        }

        public event EventHandler SafeModeChanged;

        /// <summary>
        /// Overwrites the whole file; the # header line is skipped by LoadData when read back.
        /// </summary>
        private void SaveData(List<ControlItem> items, string path)
        {
            using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
            {
                // Put a comment line at the top of the file
                writer.WriteLine("# Put an asterisk (*) before any controls that should be disabled in Safe Mode");
                
                // Now write each item
                foreach (ControlItem item in items)
                {
                    // Lines that start with asterisks denote unsafe controls
                    if (item.Unsafe)
                        writer.Write("*");

                    // Form name, control path, human readable description
                    // Form name and control path are required for lookup since there might be
                    // multiple controls with the same definition elsewhere in the form or a
                    // template format could ever be used twice in a single form
                    writer.WriteLine("{0} {1} {2}", item.Form, item.Path, item.Name);
                }
            }
        }
    }
}
