/*
 * Data records exchanged with the editor's hosts, and the namespaces that the editor's files name.
 */
namespace TalleRia.Interop
{
	public static class SmIaInternalTI
	{
		/// <summary>
		/// A piece of text from..to beside an area or the cursor, with the id of the innermost area
		/// holding it (TextDocument.NoArea outside any area).
		/// </summary>
		public struct SSurroundingData
		{
			public int areaId;
			public int from;
			public int to;
			public string text;
		}
	}
}

namespace TalleRia.InterActive.TextInterface
{
}

namespace TalleRia.InterActive.Editor.Internal
{
	/// <summary>
	/// Marks the autotext areas of the editor's own implementation.
	/// </summary>
	public interface IInternalAutotextArea
	{
	}
}
