/*
 * Level of a log message; callers give one of the named levels.
 */
namespace TalleRia.InterActive.Internal
{
	public struct SmIaErrorLevel
	{
		public static readonly SmIaErrorLevel Major = 1;
		public static readonly SmIaErrorLevel Minor = 2;
		public static readonly SmIaErrorLevel Error = 3;
		public static readonly SmIaErrorLevel Normal = 4;
		public static readonly SmIaErrorLevel Information = 5;
		/// <summary>
		/// An alias with the same level 5, so it prints as "Information".
		/// </summary>
		public static readonly SmIaErrorLevel Info = Information;
		public static readonly SmIaErrorLevel Verbose = 6;
		public static readonly SmIaErrorLevel Debug = 7;

		/// <summary>
		/// Indexed by level; entry 0 is never read, since ToString takes names only for levels 1 to
		/// 7.
		/// </summary>
		private static readonly string[] names = { "", "Major", "Minor", "Error", "Normal", "Information", "Verbose", "Debug" };
		private readonly int level;

		private SmIaErrorLevel(int level)
		{
			this.level = level;
		}

		public static implicit operator SmIaErrorLevel(int level)
		{
			return new SmIaErrorLevel(level);
		}

		public override string ToString()
		{
			// Levels outside that range print as their number, so 9 gives "9" and 0 gives "0".
			return (level > 0 && level < names.Length) ? names[level] : level.ToString();
		}
	}
}
