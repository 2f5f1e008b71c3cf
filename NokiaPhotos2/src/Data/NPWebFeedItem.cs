/*
 * A plain bag of string fields for one imported web-feed entry, covering the text, the links, the
 * dates and the content. Every field starts as an empty string, so reading a property gives ""
 * rather than null until a setter assigns something. The setters accept null. ImportDate is the
 * one field with a computed default. It holds the local time when the object was created, in the
 * round-trip "o" format, which includes the time-zone offset.
 */
using System;

namespace Nokia.NokiaPhotos.Data
{
    public class NPWebFeedItem
    {
        private string title = "";
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        private string description = "";
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        private string link = "";
        public string Link
        {
            get { return link; }
            set { link = value; }
        }

        private string author = "";
        public string Author
        {
            get { return author; }
            set { author = value; }
        }

        private string comments = "";
        public string Comments
        {
            get { return comments; }
            set { comments = value; }
        }

        private string pubdate = "";
        public string PubDate
        {
            get { return pubdate; }
            set { pubdate = value; }
        }

        /// <summary>
        /// Set when the object is constructed, not when the entry is stored, so a later assignment
        /// overwrites it.
        /// </summary>
        private string importdate = DateTime.Now.ToString("o");
        public string ImportDate
        {
            get { return importdate; }
            set { importdate = value; }
        }

        private string guid = "";
        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }

        private string contentURL = "";
        public string ContentURL
        {
            get { return contentURL; }
            set { contentURL = value; }
        }

        private string thumbnailURL = "";
        public string ThumbnailURL
        {
            get { return thumbnailURL; }
            set { thumbnailURL = value; }
        }

        private string dateTaken = "";
        public string DateTaken
        {
            get { return dateTaken; }
            set { dateTaken = value; }
        }

        private string content = "";
        public string Content
        {
            get { return content; }
            set { content = value; }
        }
    }
}
