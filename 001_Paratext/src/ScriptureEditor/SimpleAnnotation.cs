/*
 * SimpleAnnotationSource keeps annotations in a public list that callers fill directly, and
 * returns the ones that belong to one text and verse. SimpleAnnotation is a read-only record of a
 * text name, a selection, a style, an icon and hover text. Its Click does nothing unless a
 * subclass overrides it.
 */
using System;
using System.Collections.Generic;

namespace Paratext.ScriptureEditor
{
	public class SimpleAnnotationSource : AnnotationSource
	{
		public event EventHandler<AnnotationsChangedEventArgs> AnnotationsChanged
		{
			// Handlers are neither stored nor raised, so subscribers are never told when the list
			// changes.
			add { }
			remove { }
		}

		public List<Annotation> Annotations = new List<Annotation>();

		private string css = null;

		public List<Annotation> GetAnnotations(string textName, VerseRef verseRef)
		{
			return Annotations.FindAll(
				delegate(Annotation t)
				{
					// A match needs the same text name and an equal verse reference. The
					// selection's start position and text play no part.
					return t.ScrTextName == textName
						&& t.ScriptureSelection.VerseRef.Equals(verseRef);
				}
			);
		}

		public string Css
		{
			get { return css; }
			set { css = value; }
		}
	}

	public class SimpleAnnotation : Annotation
	{
		private string textName;
		private ScriptureSelection scriptureSelection;
		private string style;
		private string icon;
		private string hoverText;

		public SimpleAnnotation(string textName,
			ScriptureSelection scriptureSelection,
			string style, string icon, string hoverText)
		{
			this.textName = textName;
			this.scriptureSelection = scriptureSelection;
			this.style = style;
			this.icon = icon;
			this.hoverText = hoverText;
		}

		public string ScrTextName
		{
			get { return textName; }
		}

		public ScriptureSelection ScriptureSelection
		{
			get { return scriptureSelection; }
		}

		public string Style
		{
			get { return style; }
		}

		public string Icon
		{
			get { return icon; }
		}

		public virtual void Click(int button, bool onIcon,
			System.Windows.Forms.Control control, System.Drawing.Point point)
		{
		}

		public string HoverText
		{
			get { return hoverText; }
		}


	}
}
