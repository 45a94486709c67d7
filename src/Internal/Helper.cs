/*
 * Small position helpers.
 */
using System;

namespace TalleRia.InterActive.Internal
{
	public static class Helper
	{
		/// <summary>
		/// Length of the overlap of start1..end1 and start2..end2: positive when they overlap, 0
		/// when they touch, negative when they are apart.
		/// </summary>
		public static int Intersection(int start1, int end1, int start2, int end2)
		{
			int start, end;
			return Intersection(start1, end1, start2, end2, out start, out end);
		}

		/// <summary>
		/// As above, giving the overlap's start and end.
		/// </summary>
		public static int Intersection(int start1, int end1, int start2, int end2, out int start, out int end)
		{
			start = Math.Max(start1, start2);
			end = Math.Min(end1, end2);
			return end - start;
		}
	}
}
