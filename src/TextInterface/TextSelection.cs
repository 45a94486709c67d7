/*
 * A stored selection of a document, and the factory that makes a document's areas, area collection
 * and visualisation guard.
 */
using System;
using TalleRia.InterActive.Internal;

namespace TalleRia.InterActive.Editor.TextInterface
{
	public abstract class TextSelection
	{
		public abstract void Store();
		public abstract void Restore();
		public abstract bool HasSelectionChanged();
	}

	[Serializable()]
	public abstract class Factory
	{
		public abstract Area NewArea(int id, AreaType type, TextDocument doc, object info);
		public abstract AreaCollection NewAreaCollection(TextDocument doc);
		public abstract VisualisationGuard NewVisualisationGuard(TextDocument doc);
	}
}
