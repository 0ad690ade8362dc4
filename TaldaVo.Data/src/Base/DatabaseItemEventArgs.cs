/*
 * Event data that carries one DatabaseItem, fixed at construction and exposed read-only through
 * Item for event handlers.
 */
using System;

namespace TaldaVo.Data.Base
{
  public class DatabaseItemEventArgs : EventArgs
  {
    #region Instance Fields
    private readonly DatabaseItem m_item;
    #endregion

    public DatabaseItemEventArgs(DatabaseItem item)
    {
      m_item = item;
    }

    #region Public Properties
    public DatabaseItem Item
    {
      get { return m_item; }
    }
    #endregion
  }
}
