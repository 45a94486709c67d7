/*
 * Specialises the visualisation guard for the TX document: Check re-examines autotexts and fields
 * only while the guard is enabled and no key is held down on the document's RC.
 */
using System;

using TalleRia.InterActive.Internal;
using TalleRia.InterActive.TextInterface;

namespace TalleRia.InterActive.Editor.Internal.Tx
{
	public class TxVisualisationGuard : VisualisationGuard
	{
		public TxVisualisationGuard()
		{
			TxDocumentLog.MethodTrace("TxVisualisationGuard", "TxVisualisationGuard");

			this.AutotextHighlightColor = 50000;
		}

		public override void Check()
		{
			using(new TxDocumentLog("TxVisualisationGuard", "Check"))
			{
				try
				{
					if (!this.Enabled)
					{
						return;
					}

					if (!((TxDocument)this.Document).RC.IsKeyDown)
					{
						((TxDocument)this.Document).CheckAutotextsAndFields();
					}

					return;
				}
				catch (Exception e)
				{
					TxDocumentLog.Trace("TxVisualisationGuard", "Check", e.ToString(), SmIaErrorLevel.Error);
					// Rethrows after logging so the caller still sees the original exception and
					// stack trace.
					throw;
				}
			}
		}

		public void SetVisGuard(bool running)
		{
			this.running = running;
		}
	}
}
