/*
 * Checks that documents and their areas survive saving and loading. The text is written as RTF and
 * the areas as separate metadata, to files, to memory or to a string. Reading them into a second
 * document rebuilds each area's type, range, id and attributes. NewDocument hands the TxDocument
 * constructor a lambda that ignores its argument and returns a fresh control; a lambda that throws
 * makes Initialize return false.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using TalleRia.InterActive.Editor.Internal.Tx;
using TalleRia.InterActive.Editor.TextInterface;
using Xunit;

/// <summary>Open, save and load.</summary>
public class DocumentTests
{
	static string TempFile(string extension)
	{
		// The "N" format gives 32 hex digits without hyphens, so each call yields a new file name.
		return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
	}

	static TxDocument NewDocument(string text, out RichTextBoxControl tx)
	{
		RichTextBoxControl control = new RichTextBoxControl(new RichTextBox());
		control.Text = text;
		tx = control;
		return new TxDocument(obj => control);
	}

	[Fact]
	public void InitializeRebuildsAreasFromMetadataFile()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta gamma", out tx);
		TxArea dictation = TestDocument.Area(doc, AreaType.Dictation, 0, 5);
		TxArea hybrid = TestDocument.Area(doc, AreaType.Hybrid, 6, 10);
		TxArea autotext = TestDocument.Area(doc, AreaType.Autotext, 11, 16);
		// The value holds a semicolon, an equals sign and a backslash, and must come back
		// unchanged from the metadata.
		hybrid["colour"] = "red;=\\";
		string meta = TempFile(".xml");
		doc.Save(TempFile(".tx"), meta);

		TxDocument doc2 = NewDocument("alpha beta gamma", out tx);
		// Besides rebuilding the areas, Initialize turns HideSelection and AllowUndo off on the
		// control.
		Assert.True(doc2.Initialize(tx.Box, meta));
		Assert.False(tx.HideSelection);
		Assert.False(tx.AllowUndo);
		TxArea loaded = (TxArea)doc2.GetArea(hybrid.Id);
		Assert.IsType<TxHybridArea>(loaded);
		Assert.Equal(new[] { 6, 10 }, new[] { loaded.StartPosition, loaded.EndPosition });
		Assert.Equal("red;=\\", loaded["colour"]);
		Assert.IsType<TxDictationArea>(doc2.GetArea(dictation.Id));
		TxAutotextArea renewed = (TxAutotextArea)doc2.GetArea(autotext.Id);
		Assert.False(renewed.HasChanged);
		// Position 12 lies inside the reloaded autotext 11-16, so replacing that character marks
		// it changed.
		tx.SelStart = 12;
		tx.SelLength = 1;
		tx.SelText = "X";
		Assert.True(renewed.HasChanged);
	}

	[Fact]
	public void InitializeFailsOnBadMetadataOrControl()
	{
		string meta = TempFile(".xml");
		File.WriteAllText(meta, "no metadata");
		RichTextBoxControl tx;
		// Unreadable metadata and a throwing control both give false, while an empty metadata path
		// is accepted.
		Assert.False(NewDocument("text", out tx).Initialize(tx.Box, meta));
		Assert.False(new TxDocument(obj => { throw new InvalidOperationException(); }).Initialize(null, null));
		Assert.True(NewDocument("text", out tx).Initialize(tx.Box, ""));
	}

	[Fact]
	public void SaveToMemoryAndLoadFromMemoryRoundTrip()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta\ngamma", out tx);
		TestDocument.Area(doc, AreaType.Dictation, 0, 5)["k"] = "v";
		TestDocument.Area(doc, AreaType.Hybrid, 11, 16);
		byte[] data, meta;
		doc.SaveToMemory(out data, out meta);

		RichTextBoxControl tx2;
		TxDocument doc2 = TestDocument.Create("other", out tx2);
		TestDocument.Area(doc2, AreaType.Bitmap, 0, 2);
		// Loading replaces doc2's own text and its bitmap area; only the two saved areas come
		// back, with their ids 1 and 2 and the attribute k.
		doc2.LoadFromMemory(ref data, ref meta);
		Assert.Equal("alpha beta\ngamma", tx2.Text);
		ArrayList areas = new ArrayList();
		foreach (TxArea a in doc2.GetAreas(AreaType.All, true))
		{
			areas.Add(a.Type + " " + a.StartPosition + "-" + a.EndPosition + " " + a.Id + " " + a["k"]);
		}
		Assert.Equal(new[] { "Dictation 0-5 1 v", "Hybrid 11-16 2 " }, areas.ToArray());

		byte[] empty = new byte[0];
		// An empty buffer is refused with ArgumentException, and junk must throw without leaving a
		// lock.
		Assert.Throws<ArgumentException>(() => doc2.LoadFromMemory(ref empty, ref meta));
		byte[] junk = { 1, 2, 3 };
		Assert.ThrowsAny<Exception>(() => doc2.LoadFromMemory(ref junk, ref meta));
		Assert.Equal(0, doc2.Locked);
	}

	[Fact]
	public void SaveWritesTxWithMetadataFileOrRtfWithMetadataApart()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta", out tx);
		TestDocument.Area(doc, AreaType.Dictation, 6, 10);
		string file = TempFile(".tx"), meta = TempFile(".xml");
		doc.Save(file, meta);
		Assert.StartsWith("{\\rtf", File.ReadAllText(file));
		Assert.Contains("type=\"Dictation\" from=\"6\" to=\"10\"", File.ReadAllText(meta));

		string rtf = TempFile(".rtf");
		// Without a metadata path, the metadata is written next to the file under the same name
		// with the .xml extension.
		doc.Save(rtf, null);
		Assert.StartsWith("{\\rtf", File.ReadAllText(rtf));
		Assert.Contains("from=\"6\"", File.ReadAllText(Path.ChangeExtension(rtf, ".xml")));
		Assert.Throws<ArgumentNullException>(() => doc.Save(null, meta));
	}

	[Fact]
	public void LoadAreaDataKeepsOrTakesDocumentIds()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta", out tx);
		TestDocument.Area(doc, AreaType.JumpPoint, 0, 5)["SmIaDisplayName"] = "...";
		string saved;
		doc.SaveMetaDataToString(out saved);

		TxDocument other = TestDocument.Create("x", out tx);
		string guid = other.Guid, recovery = other.RecoveryId;
		AreaData[] data;
		// With the flag true, the document keeps its own Guid and RecoveryId; with false below, it
		// takes those of the saved document.
		Assert.True(other.LoadAreaDataFromString(saved, out data, true));
		Assert.Equal(AreaType.JumpPoint, data[0].type);
		Assert.Equal(new[] { 0, 5 }, new[] { data[0].from, data[0].to });
		Assert.Equal(guid, other.Guid);
		Assert.Equal(recovery, other.RecoveryId);
		Assert.Equal(1, other.GetNextAreaId());

		string file = TempFile(".xml");
		File.WriteAllText(file, saved);
		Assert.True(other.LoadAreaData(file, out data, false));
		Assert.Equal(doc.Guid, other.Guid);
		Assert.Equal(doc.RecoveryId, other.RecoveryId);
		Assert.Equal(2, other.GetNextAreaId());

		Hashtable attributes = new Hashtable();
		Assert.True(other.AttribFromString(data[0].attributes, attributes));
		Assert.Equal("...", attributes["SmIaDisplayName"]);
		// A string without a key and value pair does not parse, and an empty metadata string gives
		// false with a null array.
		Assert.False(other.AttribFromString("key", attributes));
		Assert.False(other.LoadAreaDataFromString("", out data, true));
		Assert.Null(data);
	}

	[Fact]
	public void RemoveAdditionalMetaDataStopsTrackingRanges()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta", out tx);
		TxArea area = TestDocument.Area(doc, AreaType.Dictation, 6, 10);
		doc.RemoveAdditionalMetaData();
		tx.SelStart = 0;
		// After RemoveAdditionalMetaData, typing in front of the area no longer moves its start
		// from 6.
		TestDocument.Type(tx, "xx");
		Assert.Equal(6, area.StartPosition);
	}
}
