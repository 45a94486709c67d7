using System;
using System.IO;
using TalleRia.InterActive.Editor.Internal.Tx;
using TalleRia.InterActive.Editor.TextInterface;
using Xunit;

public class DocumentTests
{
	[Fact]
	public void InitializeRebuildsAreasFromMetadataFile()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta gamma", out tx);
		Assert.False(tx.HideSelection);
		Assert.False(tx.AllowUndo);
		TxArea dictation = TestDocument.Area(doc, AreaType.Dictation, 0, 5);
		TxArea hybrid = TestDocument.Area(doc, AreaType.Hybrid, 6, 10);
		hybrid["colour"] = "red";
		string meta = Path.GetTempFileName();
		doc.Save(Path.GetTempFileName(), meta);

		RichTextBoxControl tx2 = new RichTextBoxControl(new System.Windows.Forms.RichTextBox());
		tx2.Text = "alpha beta gamma";
		TxDocument doc2 = new TxDocument(obj => tx2);
		Assert.True(doc2.Initialize(tx2.Box, meta));
		TxArea loaded = (TxArea)doc2.GetArea(hybrid.Id);
		Assert.Equal(AreaType.Hybrid, loaded.Type);
		Assert.Equal(6, loaded.StartPosition);
		Assert.Equal(10, loaded.EndPosition);
		Assert.Equal("red", loaded["colour"]);
		Assert.Equal(AreaType.Dictation, doc2.GetArea(dictation.Id).Type);
	}
}
