/*
 * A source of annotations for the texts shown: the annotations of a verse, the CSS of their
 * styles, and notice when they change.
 */
using System;
using System.Collections.Generic;

namespace Paratext.ScriptureEditor
{
	public interface AnnotationSource
	{
		event EventHandler<AnnotationsChangedEventArgs> AnnotationsChanged;

		List<Annotation> GetAnnotations(string textName, VerseRef verseRef);

		string Css { get; }
	}
}
