/*
 * Creates the area objects, the area collection and the visualisation guard for a document, and
 * binds each to that document before returning it. NewArea maps the requested AreaType onto one of
 * five area classes and initializes it with the id and info. Any other type is logged and rejected
 * with NotSupportedException. Each method logs its call and throws ArgumentNullException for a
 * null document.
 */
using System;
using TalleRia.InterActive.Editor;
using TalleRia.InterActive.Editor.TextInterface;
using TalleRia.InterActive.Internal;

namespace TalleRia.InterActive.Editor.Internal.Tx
{
    /// <summary>
    /// Factory class to create TX-specific areas, selections, AreaCollections
    /// Type: public, Tx-specific
    /// </summary>
    [Serializable()]
    public sealed class TxFactory : Factory
    {
        #region Overrides
        /// <summary>
        /// Creates an area for current document
        /// </summary>
        /// <param name="id">id to set</param>
        /// <param name="type">AreaType to create</param>
        /// <param name="doc">parent document</param>
        /// <param name="info">misc info</param>
        /// <returns>fresh new area</returns>
        public override Area NewArea(int id, AreaType type, TextDocument doc, object info)
        {
            // The log entry carries all four arguments, so a failed creation can be traced back to
            // its type and id.
            using (new TxDocumentLog("TxFactory", "NewArea", id, type, doc, info))
            {
                // check input
                if (doc == null)
                {
                    TxDocumentLog.Trace("TxFactory", "NewArea", "TextDocument is null", SmIaErrorLevel.Error);
                    throw new System.ArgumentNullException("TxFactory, NewArea: TextDocument is null");
                }

                // Each case assigns a fresh area and the default case throws, so area is never
                // null when Initialize runs below.
                TxArea area = null;
                switch (type)
                {
                    case AreaType.Dictation:
                        {
                            area = new TxDictationArea();
                            break;
                        }
                    case AreaType.Autotext:
                        {
                            area = new TxAutotextArea();
                            break;
                        }
                    case AreaType.JumpPoint:
                        {
                            area = new TxJumpPointArea();
                            break;
                        }
                    case AreaType.Bitmap:
                        {
                            area = new TxBitmapArea();
                            break;
                        }
                    case AreaType.Hybrid:
                        {
                            area = new TxHybridArea();
                            break;
                        }
                    default:
                        {
                            // The message goes into the trace as well as into the exception.
                            TxDocumentLog.Trace("TxFactory", "NewArea", "AreaType " + type.ToString() + " not supported by " + this.GetType().ToString(), SmIaErrorLevel.Error);
                            throw new System.NotSupportedException("AreaType " + type.ToString() + " not supported by " + this.GetType().ToString());
                        }
                }
                // The document must be a TxDocument; any other TextDocument throws
                // InvalidCastException here. For a jump point, Initialize also writes the
                // placeholder text into an empty area.
                area.Initialize((TxDocument)doc, id, info);
                return area;
            }
        }

        /// <summary>
        /// Creates an AreaCollection for current document
        /// </summary>
        /// <param name="doc">parent document</param>
        /// <returns>fresh new AreaCollection</returns>
        public override AreaCollection NewAreaCollection(TextDocument doc)
        {
            using (new TxDocumentLog("TxFactory", "NewAreaCollection", doc))
            {
                if (doc == null)
                {
                    TxDocumentLog.Trace("TxFactory", "NewAreaCollection", "TextDocument is null", SmIaErrorLevel.Error);
                    throw new System.ArgumentNullException("TxFactory, NewAreaCollection: TextDocument is null");
                }
                // Created empty and then bound to the document; the same TxDocument cast applies.
                TxAreaCollection coll   = new TxAreaCollection();
                coll.Initialize((TxDocument)doc);
                return coll;
            }
        }

        /// <summary>
        /// Creates an VisualisationGuard for current document
        /// </summary>
        /// <param name="doc">parent document</param>
        /// <returns>fresh new VisualisationGuard</returns>
        public override VisualisationGuard NewVisualisationGuard(TextDocument doc)
        {
            using (new TxDocumentLog("TxFactory", "NewVisualisationGuard", doc))
            {
                if (doc == null)
                {
                    TxDocumentLog.Trace("TxFactory", "NewVisualisationGuard", "TextDocument is null", SmIaErrorLevel.Error);
                    throw new System.ArgumentNullException("TxFactory, NewVisualisationGuard: TextDocument is null");
                }
                // The guard takes the document as a plain TextDocument, so no cast is needed here.
                TxVisualisationGuard guard = new TxVisualisationGuard();
                guard.Initialize(doc);
                return guard;
            }
        }
        #endregion //Overrides
    }//TxFactory
}
