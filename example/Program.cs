/*
 * Example: a window with the rich-text control, a TxDocument on it, some text, and an area made
 * from a selection; what the document holds is printed.
 */
using System;
using System.Windows.Forms;
using TalleRia.InterActive.Editor.Internal.Tx;
using TalleRia.InterActive.Editor.TextInterface;

static class Program
{
	[STAThread]
	static void Main()
	{
		Form form = new Form();
		form.Text = "TxDocument example";
		RichTextBox box = new RichTextBox();
		box.Dock = DockStyle.Fill;
		form.Controls.Add(box);
		RichTextBoxControl control = new RichTextBoxControl(box);
		TxDocument doc = new TxDocument(obj => control);

		form.Load += delegate
		{
			Console.WriteLine("Initialize: " + doc.Initialize(form, null));
			control.Text = "The quick brown fox jumps over the lazy dog.";
			control.SelStart = 4;
			control.SelLength = 11;
			ISplitInfo left, right;
			IHybridArea area = doc.InternalCreateAreaFromSelection(out left, out right);
			Console.WriteLine("area " + area.Id + " " + area.Type + " " + area.StartPosition + ".." + area.EndPosition
				+ ": \"" + control.Text.Substring(area.StartPosition, area.EndPosition - area.StartPosition) + "\"");
			string meta;
			doc.SaveMetaDataToString(out meta);
			Console.WriteLine("text: " + control.Text);
			Console.WriteLine("metadata: " + meta);
		};
		Application.Run(form);
	}
}
