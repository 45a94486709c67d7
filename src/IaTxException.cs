using System;
using System.Runtime.InteropServices;
using TalleRia.InterActive.Internal;

namespace TalleRia.InterActive.Editor.Internal.Tx
{
    /// <summary>
    /// IA Future TX specific exception. 
    /// Type: public, Tx-specific
    /// </summary>
    [ComVisible(false)]
    public sealed class IaTxException : IaException
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <remarks>
        /// </remarks>
        public IaTxException() : base()
        {
        }
        /// <summary>
        /// ctor with errorcode 
        /// </summary>
        /// <param name="iaTxErrorCode">IATxError</param>
        /// <remarks>
        /// </remarks>
		public IaTxException(int iaTxErrorCode) : base(iaTxErrorCode)
        {
        }
        /// <summary>
        /// ctor with errortext
        /// </summary>
        /// <param name="strErrorText">text</param>
        /// <remarks>
        /// </remarks>
		public IaTxException(String strErrorText) : base(strErrorText)
        {
        }
        /// <summary>
        /// ctor2 with error code and text
        /// </summary>
        /// <param name="iaTxErrorCode">IATxError</param>	
        /// <param name="strErrorText">text</param>
        /// <remarks>
        /// </remarks>
		public IaTxException(int iaTxErrorCode, string strErrorText) : base(iaTxErrorCode, strErrorText)
        {
        }
    }//IaTxDocumentException
}
