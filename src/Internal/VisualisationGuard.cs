/*
 * Watches how a document's areas are shown. The document marks the guard as running while it is
 * locked; the guard is enabled only when switched on and not running.
 */
using System;
using TalleRia.InterActive.Editor.TextInterface;

namespace TalleRia.InterActive.Internal
{
	public abstract class VisualisationGuard
	{
		/// <summary>set while the document is locked</summary>
		protected bool running = false;
		private bool enabled = true;
		private TextDocument document;
		private int autotextHighlightColor;

		public void Initialize(TextDocument doc)
		{
			if (doc == null)
			{
				throw new ArgumentNullException("VisualisationGuard, Initialize: TextDocument is null");
			}
			document = doc;
		}

		public TextDocument Document
		{
			get { return document; }
		}

		public bool Enabled
		{
			get { return enabled && !running; }
			set { enabled = value; }
		}

		/// <summary>background colour of autotext; with bit 0x1000000 set, autotext is not highlighted</summary>
		public int AutotextHighlightColor
		{
			get { return autotextHighlightColor; }
			set { autotextHighlightColor = value; }
		}

		public abstract void Check();
	}
}
