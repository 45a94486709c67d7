/*
 * Base class of a document with typed areas. It keeps the areas in the collection that the
 * document's factory makes, hands out area ids, finds areas, their children and parents, and saves
 * and loads the areas as XML metadata together with the document's Guid, RecoveryId and area id
 * counter. The text itself and the selection are left to the derived document.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using TalleRia.InterActive.Internal;
using SmIaInternalTI = TalleRia.Interop.SmIaInternalTI;

namespace TalleRia.InterActive.Editor.TextInterface
{
	public abstract class TextDocument : SmIaTextDocumentBase, IDisposable
	{
		/// <summary>id that stands for no area</summary>
		public const int NoArea = -1;

		protected AreaCollection areaCollection;
		/// <summary>last id handed out by GetNextAreaId</summary>
		protected int areaIdCounter = 0;
		/// <summary>the document's format strings, indexed by Format</summary>
		protected string[] formatStringTable = new string[Enum.GetValues(typeof(Format)).Length];
		private VisualisationGuard visualisationGuard;
		private string guid = System.Guid.NewGuid().ToString();
		private string recoveryId = System.Guid.NewGuid().ToString();

		protected TextDocument()
		{
			areaCollection = GetFactory().NewAreaCollection(this);
			visualisationGuard = GetFactory().NewVisualisationGuard(this);
			formatStringTable[(int)Format.Paragraph] = DefaultParagraph();
		}

		#region members of the derived document
		public abstract int TextLength { get; }
		public abstract bool HasTextChanged { get; }
		protected abstract int SelectionStart { get; set; }
		protected abstract int SelectionEnd { get; set; }
		public abstract TextSelection GetTextSelection(bool store);
		public abstract void Dispose();
		public abstract bool Initialize(object obj, object metaData);
		public abstract bool HasSelectionChanged();
		public abstract void ClearSelection(Direction dir);
		public abstract bool IsSelection();
		public abstract bool FindText(string text, Direction direction);
		public abstract Factory GetFactory();
		public abstract string GetTextBetweenAreas(int fromId, int toId);
		public abstract CursorPosition GetRelativeCursorPos(int areaId);
		public abstract IArea GetCurrentArea(ref CursorPosition cursorPosition);
		public abstract void GetAreaSurroundings(int id, int maxWordsBefore, int maxWordsAfter, ref string text, ref int cursorPositionInText);
		public abstract void GetSurroundings(int leftPos, int rightPos, int maxWordsBefore, int maxWordsAfter, out SmIaInternalTI.SSurroundingData[] leftData, out SmIaInternalTI.SSurroundingData[] rightData);
		public abstract void GetCursorSurroundings(int maxWordsBefore, int maxWordsAfter, ref string text, ref int cursorPositionInText);
		public abstract void SaveToMemory(out byte[] documentData, out byte[] metaData);
		public abstract void RemoveAdditionalMetaData();
		public abstract void LoadFromMemory(ref byte[] documentData, ref byte[] metaData);
		public abstract void Save(string fileName, object metaData);
		public abstract ISplitInfo SplitArea(object pos, out IDeletionInfo deletionInfo);
		public abstract ISplitInfo SplitArea(int areaId, int pos, bool includeSplitPosition);
		public abstract void AlignAreas(int cursorPosition, int textDelta, int selLength);
		public abstract IHybridArea InternalCreateAreaFromSelection(out ISplitInfo leftSplitInfo, out ISplitInfo rightSplitInfo);
		public abstract void GetActualCursorPosition(out int startPos, out int endPos);
		public abstract void SetActualCursorPosition(int startPos, int endPos);
		protected abstract string DefaultParagraph();
		protected abstract string GetRawText(int fromPos, int toPos);
		protected abstract IArea GetAreaAt(int pos, ref CursorPosition cursorPosition);
		#endregion

		public VisualisationGuard VisualisationGuard
		{
			get { return visualisationGuard; }
		}

		public string Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		public string RecoveryId
		{
			get { return recoveryId; }
			set { recoveryId = value; }
		}

		public int GetNextAreaId()
		{
			return ++areaIdCounter;
		}

		/// <summary>the area with the id, or null</summary>
		public IArea GetArea(int id)
		{
			return areaCollection.GetArea(id);
		}

		/// <summary>the areas of the given types</summary>
		public IAreaCollection GetAreas(AreaType type, bool sorted)
		{
			return areaCollection.GetSlave(new AreaCollection.AreaFilterOptions(type, false, sorted, Direction.Ignore, false, null));
		}

		/// <summary>the areas of the given types at the current selection</summary>
		public AreaCollection GetSelection(AreaType type)
		{
			return areaCollection.GetSlave(new AreaCollection.AreaFilterOptions(type, true, true, Direction.Ignore, false, null));
		}

		/// <summary>
		/// Deletes the area with the id, with or without its text, and drops it from the document.
		/// </summary>
		public void DeleteArea(int id, bool deleteText)
		{
			Area area = areaCollection.GetArea(id);
			if (area == null)
			{
				return;
			}
			area.Delete(deleteText);
			areaCollection.Remove(area);
		}

		/// <summary>
		/// Drops all areas of the given types, leaving the text.
		/// </summary>
		public void CleanUp(AreaType type)
		{
			foreach (Area area in new ArrayList(areaCollection.RawAreaArrayList))
			{
				if ((area.Type & type) == area.Type)
				{
					DeleteArea(area.Id, false);
				}
			}
		}

		/// <summary>
		/// Creates an area of the type over info (a range of the derived document) with the next id
		/// and registers it. A dictation area around the new area's start is split there first.
		/// </summary>
		public IArea InsertAreaAt(AreaType type, object info, out ISplitInfo splitInfo, out IDeletionInfo deletionInfo)
		{
			splitInfo = null;
			deletionInfo = null;
			Area area = GetFactory().NewArea(GetNextAreaId(), type, this, info);
			CursorPosition cp = CursorPosition.Outside;
			IArea outer = GetAreaAt(area.StartPosition, ref cp);
			if (outer != null && cp == CursorPosition.Middle && outer.Type == AreaType.Dictation)
			{
				splitInfo = SplitArea(outer.Id, area.StartPosition - outer.StartPosition, true);
			}
			areaCollection.Add(area);
			return area;
		}

		/// <summary>
		/// The areas inside the parent (bounds included), sorted by start; only the outermost of
		/// them unless recursive. types, if not null, lists the area types to return.
		/// </summary>
		public override ArrayList GetChildren(IArea parent, AreaType[] types, bool recursive)
		{
			ArrayList inside = new ArrayList();
			foreach (Area a in areaCollection.RawAreaArrayList)
			{
				if (a != parent && a.StartPosition >= parent.StartPosition && a.EndPosition <= parent.EndPosition)
				{
					inside.Add(a);
				}
			}
			ArrayList children = new ArrayList();
			foreach (Area a in inside)
			{
				bool nested = false;
				foreach (Area b in inside)
				{
					nested |= b != a && b.StartPosition <= a.StartPosition && b.EndPosition >= a.EndPosition
						&& (b.StartPosition != a.StartPosition || b.EndPosition != a.EndPosition);
				}
				if ((recursive || !nested) && (types == null || Array.IndexOf(types, a.Type) >= 0))
				{
					children.Add(a);
				}
			}
			return children;
		}

		/// <summary>
		/// The innermost area of the type that holds the child, or null.
		/// </summary>
		public IArea GetParent(IArea child, AreaType type)
		{
			return Innermost(child.StartPosition, child.EndPosition, type, child);
		}

		private IArea Innermost(int from, int to, AreaType type, IArea except)
		{
			Area found = null;
			foreach (Area a in areaCollection.RawAreaArrayList)
			{
				if (a != except && (a.Type & type) == a.Type && a.StartPosition <= from && a.EndPosition >= to
					&& (found == null || (a.StartPosition >= found.StartPosition && a.EndPosition <= found.EndPosition)))
				{
					found = a;
				}
			}
			return found;
		}

		/// <summary>
		/// The text from..to in pieces cut at area borders, each with the innermost area holding it
		/// (NoArea outside any area).
		/// </summary>
		protected SmIaInternalTI.SSurroundingData[] BuildSurroundingAreaStruct(int from, int to)
		{
			ArrayList cuts = new ArrayList();
			cuts.Add(from);
			cuts.Add(to);
			foreach (Area a in areaCollection.RawAreaArrayList)
			{
				foreach (int pos in new int[] { a.StartPosition, a.EndPosition })
				{
					if (pos > from && pos < to && !cuts.Contains(pos))
					{
						cuts.Add(pos);
					}
				}
			}
			cuts.Sort();
			ArrayList data = new ArrayList();
			for (int i = 1; i < cuts.Count; i++)
			{
				SmIaInternalTI.SSurroundingData d = new SmIaInternalTI.SSurroundingData();
				d.from = (int)cuts[i - 1];
				d.to = (int)cuts[i];
				d.text = GetRawText(d.from, d.to);
				IArea area = Innermost(d.from, d.to, AreaType.All, null);
				d.areaId = (area != null ? area.Id : NoArea);
				data.Add(d);
			}
			return (SmIaInternalTI.SSurroundingData[])data.ToArray(typeof(SmIaInternalTI.SSurroundingData));
		}

		/// <summary>
		/// Lets the visualisation guard tidy the areas before they are saved.
		/// </summary>
		public virtual void BeforeSave()
		{
			visualisationGuard.Check();
		}

		#region metadata
		/// <summary>
		/// The metadata of a file lies in the XML file of the same name with the extension .xml,
		/// which is the file itself for a metadata file named so, and a file apart for a document.
		/// </summary>
		private static string MetaDataFile(string fileName)
		{
			return Path.ChangeExtension(fileName, ".xml");
		}

		public void SaveMetaData(string fileName)
		{
			string meta;
			SaveMetaDataToString(out meta);
			File.WriteAllText(MetaDataFile(fileName), meta, Encoding.ASCII);
		}

		/// <summary>
		/// Writes the document's ids and its areas as XML. Characters outside ASCII are written as
		/// character references, so the text holds one byte per character.
		/// </summary>
		public void SaveMetaDataToString(out string metaData)
		{
			MemoryStream stream = new MemoryStream();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = Encoding.ASCII;
			using (XmlWriter w = XmlWriter.Create(stream, settings))
			{
				w.WriteStartElement("MetaData");
				w.WriteAttributeString("guid", Guid);
				w.WriteAttributeString("recoveryId", RecoveryId);
				w.WriteAttributeString("areaIdCounter", areaIdCounter.ToString());
				foreach (Area a in areaCollection.RawAreaArrayList)
				{
					w.WriteStartElement("Area");
					w.WriteAttributeString("id", a.Id.ToString());
					w.WriteAttributeString("type", a.Type.ToString());
					w.WriteAttributeString("from", a.StartPosition.ToString());
					w.WriteAttributeString("to", a.EndPosition.ToString());
					w.WriteAttributeString("attributes", AttributesToString(a.Attributes));
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			metaData = Encoding.ASCII.GetString(stream.ToArray());
		}

		public bool LoadMetaData(string fileName, out AreaData[] areaData)
		{
			areaData = null;
			try
			{
				return LoadMetaDataFromString(File.ReadAllText(MetaDataFile(fileName), Encoding.ASCII), out areaData);
			}
			catch (IOException)
			{
				return false;
			}
		}

		/// <summary>
		/// Reads metadata written by SaveMetaDataToString: the document takes the saved Guid,
		/// RecoveryId and area id counter, and the areas come back as AreaData. Returns false, with
		/// areaData null, for text that is not such metadata.
		/// </summary>
		public bool LoadMetaDataFromString(string metaData, out AreaData[] areaData)
		{
			areaData = null;
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(metaData);
				XmlElement root = xml.DocumentElement;
				if (root.Name != "MetaData")
				{
					return false;
				}
				XmlNodeList nodes = root.SelectNodes("Area");
				AreaData[] data = new AreaData[nodes.Count];
				for (int i = 0; i < data.Length; i++)
				{
					XmlElement e = (XmlElement)nodes[i];
					data[i].id = int.Parse(e.GetAttribute("id"));
					data[i].type = (AreaType)Enum.Parse(typeof(AreaType), e.GetAttribute("type"));
					data[i].from = int.Parse(e.GetAttribute("from"));
					data[i].to = int.Parse(e.GetAttribute("to"));
					data[i].attributes = e.GetAttribute("attributes");
				}
				int counter = int.Parse(root.GetAttribute("areaIdCounter"));
				Guid = root.GetAttribute("guid");
				RecoveryId = root.GetAttribute("recoveryId");
				areaIdCounter = counter;
				areaData = data;
				return true;
			}
			catch (Exception e)
			{
				if (e is XmlException || e is FormatException || e is ArgumentException || e is OverflowException)
				{
					TextDocumentLog.Trace("Editor", "TextDocument", "LoadMetaDataFromString", e.Message, SmIaErrorLevel.Major);
					return false;
				}
				throw;
			}
		}
		#endregion
	}
}
