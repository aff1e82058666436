/*
 * Pairs what a list control shows with the value it stands for, plus an optional key for sorting.
 * DisplayValueList builds these pairs, fills or binds ComboBox, ToolStripComboBox and ListBox
 * controls, and maps between display and value. Each mapping is a linear search that returns the
 * first match.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ElleTro.Library
{
    public class DisplayValue : IComparable<DisplayValue>
    {
        public IComparable Display;
        public object Value;

        /// <summary>
        /// If Sort is null, then Display is used for sorting instead.
        /// </summary>
        public IComparable Sort;

        public string DisplayMember
        {
            get { return Display.ToString(); }
        }

        public object ValueMember
        {
            get { return Value; }
        }

        /// <summary>
        /// With no separate sort key, the display object itself is used for sorting.
        /// </summary>
        public DisplayValue(IComparable display, object value) : this(display, value, display) { }

        public DisplayValue(IComparable display, object value, IComparable sort)
        {
            Display = display;
            Value = value;
            Sort = sort;
        }

        public override string ToString()
        {
            return Display.ToString();
        }

        public int CompareTo(DisplayValue other)
        {
            // An item with a null Sort orders before one that has a Sort, and two nulls compare
            // equal. When only other.Sort is null, the result is whatever Sort.CompareTo(null)
            // returns.
            if (this.Sort == null)
            {
                if (other.Sort != null) return -1;
                return 0;
            }
            return Sort.CompareTo(other.Sort);
        }
    }

    public class DisplayValueList : List<DisplayValue>
    {
        public void Add(IComparable display, object value)
        {
            this.Add(new DisplayValue(display, value));
        }

        public void Add(IComparable display, object value, IComparable sort)
        {
            this.Add(new DisplayValue(display, value, sort));
        }

        public void AddToComboBox(ComboBox comboBox)
        {
            foreach (DisplayValue item in this)
            {
                // Only Display goes into the combo box, so SelectedItem is the display object; map
                // it back with DisplayToValue. AddToListBox adds the whole pair instead, shown
                // through ToString.
                comboBox.Items.Add(item.Display);
            }
        }

        public void AddToListBox(ListBox listBox)
        {
            foreach (DisplayValue item in this)
            {
                listBox.Items.Add(item);
            }
        }

        public void BindToComboBox(ComboBox comboBox)
        {
            // The member names are strings that must match the DisplayMember and ValueMember
            // property names above.
            comboBox.DataSource = this;
            comboBox.DisplayMember = "DisplayMember";
            comboBox.ValueMember = "ValueMember";
        }

        public void AddToComboBox(ToolStripComboBox comboBox)
        {
            foreach (DisplayValue item in this)
            {
                comboBox.Items.Add(item.Display);
            }
        }

        public IComparable ValueToDisplay(object value)
        {
            int i = LookupValueIndex(value);
            if (i != -1)
            {
                return this[i].Display;
            }
            return null;
        }

        public object DisplayToValue(object display)
        {
            int i = LookupDisplayIndex(display);
            if (i != -1)
            {
                return this[i].Value;
            }
            return null;
        }

        public int LookupDisplayIndex(object display)
        {
            return this.FindIndex(delegate(DisplayValue dv)
            {
                // object.Equals copes with nulls and uses the stored object's Equals, so a boxed
                // int 1 doesn't match a long 1.
                return object.Equals(dv.Display, display);
            });
        }

        public int LookupValueIndex(object value)
        {
            return this.FindIndex(delegate(DisplayValue dv)
            {
                return object.Equals(dv.Value, value);
            });
        }

        /// <summary>
        /// Returns defIndex if not found.
        /// </summary>
        public int LookupValueIndex(object value, int defIndex)
        {
            // Lets callers choose a fallback selection, such as 0 for the first entry, instead of
            // -1.
            int index = this.FindIndex(delegate(DisplayValue dv)
            {
                return object.Equals(dv.Value, value);
            });

            if (index >= 0)
            {
                return index;
            }
            return defIndex;
        }
    }
}
