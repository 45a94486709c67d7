/*
 * Hybrid area that adds nothing to TxArea except that it reports AreaType.Hybrid and implements
 * IHybridArea, so callers can tell it apart.
 */
using System;
using TalleRia.InterActive.Editor;
using TalleRia.InterActive.Editor.TextInterface;


namespace TalleRia.InterActive.Editor.Internal.Tx
{
  /// <summary>
  /// Represents an hybrid area.
  /// </summary>
  public class TxHybridArea : TxArea, IHybridArea
  {
    /// <summary>
    /// Get the type of the Area.
    /// </summary>
    public override AreaType Type
    {
      get { return AreaType.Hybrid; }
    }
  }//TxHybridArea
}
