/*
 * Forwards this layer's log calls to TextDocumentLog under the fixed module name "Editor.TxDoc".
 * Instances are created in using blocks around method bodies and carry the call's class, method
 * and arguments. The static MethodTrace and Trace write single entries.
 */
using System;
using System.Collections.Generic;
using TalleRia.InterActive.Editor;
using TalleRia.InterActive.Internal;


namespace TalleRia.InterActive.Editor.Internal.Tx
{
  /// <summary>
  /// Wrapper for TextDocumentLog
  /// </summary>
  internal sealed class TxDocumentLog : TextDocumentLog
  {
    /// <summary>
    /// name of The Module
    /// </summary>
    private static String ms_sModuleName = "Editor.TxDoc";

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="className">Name of the class</param>
    /// <param name="method">Method name</param>
    /// <param name="paramList">Parameter List</param>
    public TxDocumentLog(string className, string method, params object[] paramList)
      : base(ms_sModuleName, className, method, paramList)
    {
    }

    /// <summary>
    /// Logs a Message of Type "MethodTrace"
    /// </summary>
    /// <param name="className">Name of the class</param>
    /// <param name="method">Method name</param>
    /// <param name="paramList">Parameter List</param>
    public static new void MethodTrace(string className, string method, params object[] paramList)
    {
      // new hides the base static method of the same name. Callers pass no module; it is supplied
      // from ms_sModuleName.
      TextDocumentLog.MethodTrace(ms_sModuleName, className, method, paramList);
    }

    /// <summary>
    /// Logs a Message.
    /// </summary>
    /// <param name="className">Name of the class</param>
    /// <param name="method">name of the method</param>
    /// <param name="text">Text to log</param>
    /// <param name="level">Error Level</param>
    public static new void Trace(string className, string method, string text, SmIaErrorLevel level)
    {
        // Forwards like MethodTrace, but adds the message text and its error level.
        TextDocumentLog.Trace(ms_sModuleName, className, method, text, level);
    }
  }//class TxDocumentLog
}
