/*
 * The properties a style may have; each is one bit, so a style holds any set of them.
 */
using System;

namespace Paratext
{
	[Flags]
	public enum TextProperties
	{
		scVerse = 0x1,
		scChapter = 0x2,
		scParagraph = 0x4,
		scPublishable = 0x8,
		scVernacular = 0x10,
		scPoetic = 0x20,
		scLevel_1 = 0x40,
		scLevel_2 = 0x80,
		scLevel_3 = 0x100,
		scLevel_4 = 0x200,
		scLevel_5 = 0x400,
		scCrossReference = 0x800,
		scNonpublishable = 0x1000,
		scNonvernacular = 0x2000,
		scBook = 0x4000,
		scNote = 0x8000
	}
}
