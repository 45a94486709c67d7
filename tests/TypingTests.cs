/*
 * Checks that TxDocument keeps area positions in step with text edits. The edits arrive through
 * key events raised by TestDocument.Type, through AlignAreas, or through a loss of focus in the
 * middle of a keystroke. Further tests cover the Locked counter and the VisualisationGuard it
 * switches, the MarkAreas and ColourAreas settings read in a separate application domain, and the
 * trace output written on method entry, exit and errors.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using TalleRia.InterActive.Editor.Internal.Tx;
using TalleRia.InterActive.Editor.TextInterface;
using Xunit;

/// <summary>Typing moves areas, locking and visualisation, logging.</summary>
public class TypingTests
{
	[Fact]
	public void TypingMovesGrowsAndShrinksAreas()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta gamma", out tx);
		TxArea beta = TestDocument.Area(doc, AreaType.Hybrid, 6, 10);
		// Reading HasTextChanged resets it. Inserting the area sets it, the second read is false,
		// and the next typed text sets it again.
		Assert.True(doc.HasTextChanged);
		Assert.False(doc.HasTextChanged);
		tx.SelStart = 0;
		// Typing "xx" before the area shifts 6..10 to 8..12.
		TestDocument.Type(tx, "xx");
		Assert.Equal(new[] { 8, 12 }, new[] { beta.StartPosition, beta.EndPosition });
		Assert.True(doc.HasTextChanged);
		tx.SelStart = 10;
		// Text typed inside the area grows its end (12 + 3 = 15), but text typed at the end, 15,
		// stays outside.
		TestDocument.Type(tx, "yyy");
		Assert.Equal(new[] { 8, 15 }, new[] { beta.StartPosition, beta.EndPosition });
		tx.SelStart = 15;
		TestDocument.Type(tx, "z");
		Assert.Equal(new[] { 8, 15 }, new[] { beta.StartPosition, beta.EndPosition });
		// Deleting 9..12 inside the area removes three characters, so the end goes back to 12.
		// Deleting 0..2 before it shifts the area to 6..10, which holds "byta".
		tx.SelStart = 9;
		tx.SelLength = 3;
		TestDocument.Type(tx, "");
		Assert.Equal(new[] { 8, 12 }, new[] { beta.StartPosition, beta.EndPosition });
		tx.SelStart = 0;
		tx.SelLength = 2;
		TestDocument.Type(tx, "");
		Assert.Equal("byta", tx.Text.Substring(beta.StartPosition, beta.EndPosition - beta.StartPosition));
		// After each key up no key is held and no lock is left over.
		Assert.False(doc.RC.IsKeyDown);
		Assert.Equal(0, doc.Locked);
	}

	[Fact]
	public void AlignAreasShiftsAsTypingDoes()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta gamma", out tx);
		TxArea beta = TestDocument.Area(doc, AreaType.Hybrid, 6, 10);
		// The text is changed without key events, so the area stays at 6..10 until AlignAreas is
		// told that two characters were inserted at 0.
		tx.Text = "xxalpha beta gamma";
		doc.AlignAreas(0, 2, 0);
		Assert.Equal(new[] { 8, 12 }, new[] { beta.StartPosition, beta.EndPosition });
		// A position beyond the 18-character text throws, and so does a negative third argument.
		Assert.Throws<ArgumentOutOfRangeException>(() => doc.AlignAreas(99, 1, 0));
		Assert.Throws<ArgumentOutOfRangeException>(() => doc.AlignAreas(0, 1, -1));
	}

	[Fact]
	public void LosingFocusForcesTheKeyUp()
	{
		// A shown form is needed so that focus can move, and DoEvents lets the focus messages be
		// handled before the asserts.
		Form form = new Form();
		RichTextBox box = new RichTextBox();
		TextBox other = new TextBox();
		form.Controls.Add(box);
		form.Controls.Add(other);
		form.Show();
		RichTextBoxControl tx = new RichTextBoxControl(box);
		TxDocument doc = new TxDocument(obj => tx);
		Assert.True(doc.Initialize(form, null));
		tx.Text = "alpha beta";
		TxArea beta = TestDocument.Area(doc, AreaType.Hybrid, 6, 10);
		box.Focus();
		Application.DoEvents();
		tx.SelStart = 0;
		// Only the key down is raised, so the document still counts a key as held after the text
		// changes.
		TestDocument.Raise(box, "OnKeyDown", Keys.A);
		tx.SelText = "xx";
		Assert.True(doc.RC.IsKeyDown);
		// Moving focus to the other control ends the key, and the two inserted characters are then
		// applied to beta.
		other.Focus();
		Application.DoEvents();
		Assert.False(doc.RC.IsKeyDown);
		Assert.Equal(8, beta.StartPosition);
		form.Close();
	}

	[Fact]
	public void LocksSwitchTheGuard()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta gamma", out tx);
		TxAutotextArea autotext = (TxAutotextArea)TestDocument.Area(doc, AreaType.Autotext, 11, 11);
		autotext.SetAutotextFromString("text", false, false);
		tx.SelStart = 12;
		tx.SelText = "X";
		// Each increment adds a lock. At any count above zero the guard is disabled, and the
		// changed autotext survives both CheckAutotextsAndFields and Check.
		doc.Locked++;
		doc.Locked++;
		Assert.False(doc.VisualisationGuard.Enabled);
		doc.CheckAutotextsAndFields();
		doc.Locked--;
		Assert.False(doc.VisualisationGuard.Enabled);
		doc.VisualisationGuard.Check();
		Assert.NotNull(doc.GetArea(autotext.Id));
		// Decrementing past zero leaves Locked at 0, which enables the guard again, and its Check
		// then removes the edited autotext.
		doc.Locked -= 5;
		Assert.Equal(0, doc.Locked);
		Assert.True(doc.VisualisationGuard.Enabled);
		doc.VisualisationGuard.Check();
		Assert.Null(doc.GetArea(autotext.Id));
	}

	/// <summary>the application settings are read from the configuration file of a second domain</summary>
	[Fact]
	public void SettingsMarkAndColourAreas()
	{
		// The settings live in a temporary configuration file that is read only by the new domain
		// created with it.
		string config = Path.GetTempFileName();
		File.WriteAllText(config, "<configuration><appSettings><add key=\"MarkAreas\" value=\"1\"/><add key=\"ColourAreas\" value=\"1\"/></appSettings></configuration>");
		AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
		AppDomain domain = AppDomain.CreateDomain("settings", null, setup);
		// MarkAndColour is static so that DoCallBack can run it in the other domain, and its
		// results come back through that domain's named data.
		domain.DoCallBack(MarkAndColour);
		Assert.Equal("[1] beta [xy]", domain.GetData("text"));
		Assert.Equal((uint)10051, domain.GetData("colour"));
		// The domain is unloaded before its configuration file is deleted.
		AppDomain.Unload(domain);
		File.Delete(config);
	}

	static void MarkAndColour()
	{
		RichTextBoxControl tx;
		TxDocument doc = TestDocument.Create("alpha beta ", out tx);
		TestDocument.Area(doc, AreaType.Hybrid, 0, 5);
		// The factory creates a dictation area with id 51 on an empty range at 9, and text is then
		// set into it.
		TxDictationArea coloured = (TxDictationArea)doc.GetFactory().NewArea(51, AreaType.Dictation, doc, doc.RC.CreateRange(9, 9));
		coloured.SetText("x");
		coloured.SetTextFromTo("y", 3, 3);
		AppDomain.CurrentDomain.SetData("text", tx.Text);
		// The colour is read with the character at 10 selected.
		tx.SelStart = 10;
		tx.SelLength = 1;
		AppDomain.CurrentDomain.SetData("colour", tx.ForeColor);
	}

	[Fact]
	public void LogTracesEntryExitAndLevels()
	{
		StringWriter log = new StringWriter();
		TextWriterTraceListener listener = new TextWriterTraceListener(log);
		// The listener is removed in the finally block so that later tests do not write into this
		// writer.
		Trace.Listeners.Add(listener);
		try
		{
			RichTextBoxControl tx;
			TxDocument doc = TestDocument.Create("alpha", out tx);
			doc.ClearSelection(Direction.Forward);
			Assert.Throws<IaTxException>(() => doc.FindText("", Direction.Forward));
		}
		finally
		{
			Trace.Listeners.Remove(listener);
		}
		string text = log.ToString();
		// The entry line carries the argument, here Forward, and the empty search is logged at
		// Major level before the exception.
		Assert.Contains("Editor.TxDoc: [Debug] TxDocument.ClearSelection: enter Forward", text);
		Assert.Contains("Editor.TxDoc: [Debug] TxDocument.ClearSelection: exit", text);
		Assert.Contains("Editor.TxDoc: [Major] TxDocument.FindText: no text provided", text);
	}
}
