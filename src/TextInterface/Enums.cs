/*
 * Enumerations of the text interface: area types as flags (so a filter can hold several), cursor
 * positions relative to an area, directions, and the formats of the document's format string table.
 */
using System;

namespace TalleRia.InterActive.Editor.TextInterface
{
	/// <summary>
	/// Area types. A filter matches an area when every flag of the area's type is set in it.
	/// </summary>
	[Flags]
	public enum AreaType
	{
		Dictation	= 1,
		Autotext	= 2,
		AutoText	= Autotext,
		JumpPoint	= 4,
		Bitmap		= 8,
		Hybrid		= 16,
		/// <summary>areas that hide text behind a template or placeholder</summary>
		TextHidden	= Autotext | JumpPoint,
		All			= Dictation | Autotext | JumpPoint | Bitmap | Hybrid
	}

	/// <summary>
	/// Position of the cursor (or of a text position) relative to an area.
	/// </summary>
	public enum CursorPosition
	{
		Invalid,
		Outside,
		Start,
		Middle,
		End,
		BeforeArea,
		InsideArea,
		AfterArea
	}

	/// <summary>
	/// Direction of a search, a collapse or an area filter.
	/// </summary>
	public enum Direction
	{
		Ignore,
		Forward,
		Forwards	= Forward,
		Backward,
		Backwards	= Backward
	}

	/// <summary>
	/// Indexes of the document's format string table.
	/// </summary>
	public enum Format
	{
		Paragraph
	}
}
