/*
 * Holds an absolute selection start and length, so TxArea can save the text control's selection
 * before changing text and write the same numbers back afterwards.
 */
namespace TalleRia.InterActive.Editor.Internal.Tx
{
	using TalleRia.InterActive.Editor.TextInterface;

	/// <summary>
	/// stores a selection (start and length) of the document
	/// </summary>
	public class TxSelection
	{
		/// <summary>
		/// position of selection start
		/// </summary>
		public int iSelStart;

		/// <summary>
		/// length of selection
		/// </summary>
		public int iSelLength;

		/// <summary>
		/// constructor
		/// </summary>
		public TxSelection(int Start, int Length)
		{
			this.iSelStart = Start;
			this.iSelLength = Length;
		}	//TxSelection
	}
};
