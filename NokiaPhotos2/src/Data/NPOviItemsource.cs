using System.Collections.ObjectModel;
using Nokia.NokiaPhotos.Controllers;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// Top-level source of one Ovi share account (or a placeholder when there is no account);
    /// the account's channels are its sub items.
    /// </summary>
    public class NPOviItemsource : NPSourceItem
    {
        private ObservableCollection<NPSourceItem> _subitems = new ObservableCollection<NPSourceItem>();

        public NPOviItemsource(string name, NPMainLevelItemSources host, NPOviAccount account)
        {
            _name = _location = name;
            m_bDisplaysObjects = false;
            m_eType = ENPSourceItemType.OVIMainItem;
            if (account != null)
            {
                account.LoadChannels();
                foreach (NPOviChannel channel in account.GetChannels())
                {
                    _subitems.Add(new NPOviSourceItem(channel.Name, this));
                }
            }
        }

        public override ObservableCollection<NPSourceItem> SubItems
        {
            get { return _subitems; }
        }
    }
}
