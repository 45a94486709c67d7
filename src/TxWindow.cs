/*
 * Subclasses the editor control's native window so that, on losing focus, a key still marked as
 * held on the document's RC is forced up before normal message handling.
 */
using System;
using System.Windows.Forms;

using TalleRia.InterActive.Internal;

namespace TalleRia.InterActive.Editor.Internal.Tx
{
	public class TxWindow : NativeWindow
	{
		const int WM_KILLFOCUS = 8;

		private TxDocument m_oTxDocument;

		public TxWindow(TxDocument a_oTxDocument,
                        IntPtr a_oHandle)
		{
			m_oTxDocument = a_oTxDocument;

			AssignHandle(a_oHandle);
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_KILLFOCUS)
			{
				TxDocumentLog.Trace("TxWindow", "WndProc", m.ToString(), SmIaErrorLevel.Info);
		
				if (m_oTxDocument.RC.IsKeyDown)
				{
					m_oTxDocument.RC.ForceKeyUp();
				}
			}

			// Every message, kill-focus included, still reaches the default handling.
			base.WndProc(ref m);
		}
	}
}
