/*
 * Copies the album, folder, item-type, keyword, network-area and tag settings out of a filter
 * controller or another settings object. Equals compares them field by field with either kind of
 * object. ToString lists whichever of the six values are non-null.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Nokia.Photos
{
    class NPFilterSettings
    {
        #region Constructor, etc.

        /// <summary>
        /// Each value is taken by plain assignment, so no list is cloned here and this object
        /// shares list instances with the controller it came from.
        /// </summary>
        public NPFilterSettings(NPFilterController controller)
        {
            AlbumGuids = controller.AlbumGuids;
            Folder = controller.Folder;
            ItemTypes = controller.ItemTypes;
            Keywords = controller.Keywords;
            SameNetworkArea = controller.SameNetworkArea;
            TagGuids = controller.TagGuids;
        }

        /// <summary>
        /// Copies by the same plain assignment as the controller constructor, so both settings
        /// objects share the same lists.
        /// </summary>
        public NPFilterSettings(NPFilterSettings settings)
        {
            AlbumGuids = settings.AlbumGuids;
            Folder = settings.Folder;
            ItemTypes = settings.ItemTypes;
            Keywords = settings.Keywords;
            SameNetworkArea = settings.SameNetworkArea;
            TagGuids = settings.TagGuids;
        }

        /// <summary>
        /// Accepts a controller as well as another settings object, so either kind can be compared
        /// with one call.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is NPFilterSettings)
            {
                NPFilterSettings rhs = (NPFilterSettings)obj;
                // All six values must match. Lists go through NPFilterController.IsEqual, the two
                // strings through value equality with ==, and ItemTypes through its own IsEqual.
                return NPFilterController.IsEqual(AlbumGuids, rhs.AlbumGuids)
                    && (Folder == rhs.Folder)
                    && (ItemTypes.IsEqual(rhs.ItemTypes))
                    && (Keywords == rhs.Keywords)
                    && NPFilterController.IsEqual(SameNetworkArea, rhs.SameNetworkArea)
                    && NPFilterController.IsEqual(TagGuids, rhs.TagGuids);
            }
            if (obj is NPFilterController)
            {
                NPFilterController rhs = (NPFilterController)obj;
                return NPFilterController.IsEqual(AlbumGuids, rhs.AlbumGuids)
                    && (Folder == rhs.Folder)
                    && (ItemTypes.IsEqual(rhs.ItemTypes))
                    && (Keywords == rhs.Keywords)
                    && NPFilterController.IsEqual(SameNetworkArea, rhs.SameNetworkArea)
                    && NPFilterController.IsEqual(TagGuids, rhs.TagGuids);
            }
            // Any other argument, null included, falls back to object reference equality and so
            // gives false, because neither type check passed and obj cannot be this instance.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Emits one "Name = value" line per non-null property, each ending with a newline. List
        /// values print through List.ToString, which gives the type name rather than the elements.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            if (AlbumGuids != null)
            {
                sb.AppendFormat("AlbumGuids = {0}\n", AlbumGuids);
            }

            if (Folder != null)
            {
                sb.AppendFormat("Folder = {0}\n", Folder);
            }

            if (ItemTypes != null)
            {
                sb.AppendFormat("ItemTypes = {0}\n", ItemTypes);
            }

            if (Keywords != null)
            {
                sb.AppendFormat("Keywords = {0}\n", Keywords);
            }

            if (SameNetworkArea != null)
            {
                sb.AppendFormat("SameNetworkArea = {0}\n", SameNetworkArea);
            }

            if (TagGuids != null)
            {
                sb.AppendFormat("TagGuids = {0}\n", TagGuids);
            }

            return sb.ToString();
        }
        #endregion Constructor, etc.

        #region Public properties

        public List<string> AlbumGuids
        {
            set { m_AlbumGuids = value; }
            get { return m_AlbumGuids; }
        }

        public string Folder
        {
            set { m_strFolder = value; }
            get { return m_strFolder; }
        }

        public NPItemTypes ItemTypes
        {
            set { m_ItemTypes = value; }
            get { return m_ItemTypes; }
        }

        public string Keywords
        {
            set { m_strKeywords = value; }
            get { return m_strKeywords; }
        }

        public List<string> SameNetworkArea
        {
            set { m_SameNetworkArea = value; }
            get { return m_SameNetworkArea; }
        }

        /// <summary>
        /// Tags are held as a list of string lists, the same shape as NPFilterData.ListOfLists.
        /// </summary>
        public List<List<string>> TagGuids
        {
            set { m_TagGuids = value; }
            get { return m_TagGuids; }
        }

        #endregion Public properties

        #region Private variables

        /// <summary>
        /// Backing fields for the properties above; no setter checks or copies the value it stores.
        /// </summary>
        private List<string> m_AlbumGuids;
        private string m_strFolder;
        private NPItemTypes m_ItemTypes;
        private string m_strKeywords;
        private List<string> m_SameNetworkArea;
        private List<List<string>> m_TagGuids;

        #endregion Private variables
    }
}
