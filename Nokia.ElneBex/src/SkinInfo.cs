using System.IO;
using System.Windows.Media.Imaging;
using System;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Represents a skin that can be installed in a device.
    /// </summary>
    [Serializable]
    public class SkinInfo
    {
        private string path;
        private string skinName = "";
        private MemoryStream imageStream;

        private Version version;
        private bool active;

        /// <summary>
        /// The image stream is not set here; call SetImageStream before reading Thumbnail.
        /// </summary>
        public SkinInfo(string skinName, string path, Version version)
        {
            this.path = path;
            this.skinName = skinName;
            this.version = version;
        }

        public void SetImageStream(MemoryStream stream)
        {
            imageStream = stream;
        }

        /// <summary>
        /// Gets or sets the name of the skin.
        /// </summary>
        /// <value>The name of the skin.</value>
        public String Name
        {
            get { return skinName; }
            set { skinName = value; }
        }

        /// <summary>
        /// Gets or sets the path of the skin.
        /// </summary>
        /// <value>The path of the skin.</value>
        public String Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Gets or sets the version of the skin.
        /// </summary>
        /// <value>The version of the skin.</value>
        public Version Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// Gets the thumbnail of the skin.
        /// </summary>
        /// <value>The thumbnail of the skin.</value>
        public BitmapImage Thumbnail
        {
            get 
            {
                if (imageStream != null)
                {
                    // A new BitmapImage is built from the shared stream on every read, so repeated
                    // reads decode the image again.
                    BitmapImage b = new BitmapImage();
                    // Rewinds first because an earlier decode leaves the stream positioned at its
                    // end.
                    imageStream.Seek(0, SeekOrigin.Begin);
                    b.BeginInit();
                    b.StreamSource = imageStream;
                    b.EndInit();
                    return b;
                }
                // With no stream set, callers get null instead of an image.
                return null;
            }
        }


        /// <summary>
        /// Gets or sets the skin is active flag.
        /// </summary>        
        public bool IsActive
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary>
        /// Gets the skin name.
        /// </summary>
        /// <returns>skin name</returns>
        public override string ToString()
        {
            // Returns the name so the object displays as its skin name when shown as text.
            return skinName;
        }
    }
}
