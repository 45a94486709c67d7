/*
 * Keeps a copy of the text control's selection start and length so it can later be put back or
 * compared with the live selection. Store has to run first, because until then Restore and
 * HasSelectionChanged work with the values the constructor left.
 */
using System;
using TalleRia.InterActive.Editor;
using TalleRia.InterActive.Editor.TextInterface;


namespace TalleRia.InterActive.Editor.Internal.Tx
{
    /// <summary>
    /// Implements internal selection management for Textcontrol based editors 
    /// Type: private, general
    /// </summary>
    public sealed class InternalTxSelection : TextSelection
    {
        #region Fields

        /// <summary>
        /// Last stored selection. It is -1 after the parameterless constructor and 0 after the
        /// document constructor until Store runs.
        /// </summary>
        private int             start;
        private int             len;
        private TxDocument      m_doc;

        #endregion //Fields

        #region Constructors
        
        /// <summary>
        /// constructor
        /// </summary>
        /// 
        public InternalTxSelection()
        {
            start   = -1;
            len     = -1;
            m_doc   = null;
        }
        
        /// <summary>
        /// constructor
        /// </summary>
        /// 
        public InternalTxSelection(TxDocument doc)
        {
            // start and len keep their default 0 here, so calling Restore before Store puts the
            // caret at the document start with nothing selected.
            m_doc   = doc;
        }
        #endregion //Constructors

        #region IA Callback
        #endregion IA Callback

        #region Methods
        /// <summary>
        /// Store current selection to internal variables
        /// </summary>
        public override void Store()
        {
            using(new TxDocumentLog("InternalTxSelection", "Store"))
            {
                start   = m_doc.TX.SelStart;
                len     = m_doc.TX.SelLength;
            }
        }

        /// <summary>
        /// Restore selection from internal variables
        /// </summary>
        public override void Restore()
        {
            using(new TxDocumentLog("InternalTxSelection", "Restore"))
            {
                m_doc.TX.SelStart   = start;
                m_doc.TX.SelLength  = len;
            }
        }

        /// <summary>
        /// Check if selection has changed
        /// </summary>
        /// <returns>true if selection has changed</returns>
        public override bool HasSelectionChanged()
        {
            using(new TxDocumentLog("InternalTxSelection", "HasSelectionChanged"))
            {
                // A difference in either value counts as a change. Example: stored 10/0, with the
                // caret now at 10 and 3 characters selected, gives true.
                return (m_doc.TX.SelStart != start  ||  m_doc.TX.SelLength != len);
            }
        }
        #endregion Methods
    }// class InternalTxSelection
}
