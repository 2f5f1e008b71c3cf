using System;

namespace Nokia.ElneBex
{
  /// <summary>
  /// Context ID attribute assigns context ID for events interface, which is declared
  /// </summary>
  public class ContextIdAttribute : Attribute
  {
    int _contextId;

    public int ContextId {
      get { return _contextId; }
    }

    /// <summary>
    /// Stores the ID as given; no range or uniqueness check is made.
    /// </summary>
    public ContextIdAttribute(int contextId)
    {
      _contextId = contextId;
    }
  }
}
