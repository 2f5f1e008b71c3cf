/*
 * Downloads a feed from a URI and turns it into an NPWebFeed whose items each point at one
 * picture, reading RSS 2.0, RSS 1.0 (RDF) and Atom documents. GetFeed captures the calling
 * thread's dispatcher and runs FetchFeed on a BackgroundWorker; FetchFeed calls GetFeedDirect and
 * then raises FeedReadyEvent back on that dispatcher. GetFeedDirect rebuilds the shared reader and
 * document through PrepareReader and picks a branch by the root element name. For items without a
 * direct media URL it parses their HTML body to find img tags, splitting an item with several
 * images into several entries. GetFeedType and GetFeedTitle reuse the reader and document left by
 * the last PrepareReader call.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml;

using System.ComponentModel;
using System.Windows.Threading;

using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>    
	/// This class is for reading a web feed and returns web feed object. 
    /// (RSS, atom, etc . . . )
    /// </summary>
    public class NPWebFeedReader
    {
    	/// <summary>
    	/// Delegate for the feed ready event.
    	/// </summary>
    	/// <param name="e"></param>
    	public delegate void FeedReadyDelegate(FeedReadyEventArgs e);
        
    	/// <summary>
    	/// Event for the feed ready event.
    	/// </summary>
        public event FeedReadyDelegate FeedReadyEvent;
        
        /// <summary>
        /// URI given to XmlReader.Create; set once in the constructor and also passed to the
        /// NPWebFeed that GetFeedDirect builds.
        /// </summary>
        private string feedUri;
        /// <summary>
        /// Reader settings are rebuilt together with the reader on each PrepareReader call.
        /// </summary>
        private XmlReaderSettings settings;
        /// <summary>
        /// Recreated by PrepareReader on every GetFeedDirect call and only read by GetFeedType and
        /// GetFeedTitle, so before the first GetFeedDirect it is null and those two methods return
        /// Unknown and "".
        /// </summary>
        private XmlReader xmlTextReader;
        /// <summary>
        /// Replaced on every PrepareReader call, even when the reader could not be created; the
        /// Load calls in this class fill it from the reader above.
        /// </summary>
        private XmlDocument xmlDoc;
        
        /// <summary>
        /// Dispatcher of the thread that called GetFeed; FetchFeed runs on the worker thread and
        /// uses it to raise FeedReadyEvent back on that thread, so FetchFeed depends on GetFeed
        /// having set it first.
        /// </summary>
        private Dispatcher _uiDisp = null;
        
        /// <summary>
        /// A new worker is created on each GetFeed call, so overlapping calls each get their own
        /// worker but share the reader, document and dispatcher fields above.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="uri"></param>
        public NPWebFeedReader(string uri)
        {
            // No I/O happens here; the URI is first opened when GetFeedDirect calls PrepareReader.
            feedUri = uri;
        }
        
        /// <summary>
        /// Gets the feed.
        /// </summary>
        public void GetFeed()
        {
        	// Captured before the worker starts, because inside DoWork CurrentDispatcher would
        	// belong to the worker thread rather than the caller.
        	_uiDisp = Dispatcher.CurrentDispatcher;

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = false;
            backgroundWorker.WorkerSupportsCancellation = false;
            backgroundWorker.DoWork += new DoWorkEventHandler(FetchFeed);
            // Returns at once; the parsed feed arrives later through FeedReadyEvent.
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Prepare reader.
        /// </summary>
        private void PrepareReader()
        {
            settings = new XmlReaderSettings();
            // No DTD or schema validation is done on the feed.
            settings.ValidationType = ValidationType.None;

            try
            {
                // XmlReader.Create resolves the URI through its resolver; any exception here
                // leaves the reader null, which GetFeedDirect turns into a null result.
                xmlTextReader = XmlReader.Create(feedUri, settings);

            }
            catch (Exception)
            {
                xmlTextReader = null;
            }
            
            // The document is replaced whether or not the reader could be created.
            xmlDoc = new XmlDocument();

        }
        
        /// <summary>
        /// A delegate for control handling.
        /// </summary>
		public delegate void NoParamDelegate();
		
        /// <summary>
        /// Fetches the feed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void FetchFeed(object sender, DoWorkEventArgs e)
        {            
        	FeedReadyEventArgs args = new FeedReadyEventArgs();
        
        	// Runs on the worker thread, so download and parsing do not block the caller; a null
        	// Feed here means the reader could not be created.
        	args.Feed = GetFeedDirect();

        	// Invoke is synchronous: the worker waits until the handlers have run on the
        	// dispatcher thread, and an exception thrown by a handler is logged instead of being
        	// passed back to the worker.
        	_uiDisp.Invoke(DispatcherPriority.Normal, new NoParamDelegate(delegate() {
        	try{
            	FeedReadyEvent(args);
        	}catch(Exception ex){NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);}
        	}));

        }
       
        /// <summary>
        /// Gets the feed direct.
        /// </summary>
        /// <returns></returns>
        public NPWebFeed GetFeedDirect()
        {
            // Resets reader and document, so each call reads the feed again from the URI.
            PrepareReader();

            if (xmlTextReader == null)
            {
                return null;
            }

            NPWebFeed feed = new NPWebFeed(feedUri);

            // Only XmlException is caught here; it stops parsing, records the message and returns
            // the feed with whatever items were added before the failure.
            try
            {
                xmlDoc.Load(xmlTextReader);
                // The prefixes bound here serve only the XPath queries below; matching goes by
                // namespace URI, so the feed may use other prefixes for the same namespaces.
                XmlNamespaceManager xmlnsm = new XmlNamespaceManager(xmlDoc.NameTable);

                xmlnsm.AddNamespace("media", "http://search.yahoo.com/mrss/");
                xmlnsm.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
                xmlnsm.AddNamespace("at", "http://www.sixapart.com/ns/at");

                // The branch is chosen by the root element's qualified name, rss, rdf:RDF or feed;
                // any other root adds no items and sets no error message.
                if (xmlDoc.DocumentElement.Name == "rss")
                {
                    // Version 2.0
                    feed.FeedType = ENPWebFeedType.RSS;
                    xmlnsm.AddNamespace("content", "http://purl.org/rss/1.0/modules/content/");

                    // Root attributes are kept so their xmlns declarations can be copied onto the
                    // wrapper element built for item bodies below.
                    XmlAttributeCollection attrs = xmlDoc.DocumentElement.Attributes;

                    // Unprefixed XPath without a namespace manager matches only elements in no
                    // namespace, which is where RSS 2.0 places rss, channel and item.
                    XmlNodeList channels = xmlDoc.SelectNodes("rss/channel");
                    foreach (XmlNode channel in channels)
                    {
                        foreach (XmlNode node in channel.ChildNodes)
                        {
                            // Title and item are matched by the qualified name as written; if
                            // several channels or titles exist, the last title read wins.
                            if (node.Name == "title")
                            {
                                feed.Title = node.InnerText;
                            }
                            else if (node.Name == "item")
                            {
                                // each item (content) of feed
                                NPWebFeedItem feedItem = new NPWebFeedItem();
                                
                                // get item title
                                XmlNode titleElement = node.SelectSingleNode("title", xmlnsm);
                                feedItem.Title = titleElement != null ? titleElement.InnerText : "";

                                // get item link
                                XmlNode linkElement = node.SelectSingleNode("link", xmlnsm);
                                feedItem.Link = linkElement != null ? linkElement.InnerText : "";
                                string itemLink = feedItem.Link;

                                // get image thumbnail
                                XmlNode imgElement = node.SelectSingleNode("media:thumbnail", xmlnsm);
                                // A thumbnail or content element without a url attribute gives
                                // an empty URL.
                                feedItem.ThumbnailURL = imgElement != null && imgElement.Attributes["url"] != null ? imgElement.Attributes["url"].InnerText : "";
                                
                                // get image content url
                                imgElement = node.SelectSingleNode("media:content", xmlnsm);
                                // The url of media:content becomes ContentURL here; the type check
                                // below may still replace it.
                                feedItem.ContentURL = imgElement != null && imgElement.Attributes["url"] != null ? imgElement.Attributes["url"].InnerText : "";
                                
                                // A media:content element without a type attribute, or a missing
                                // element, gives an empty type.
                                string imgType = imgElement != null && imgElement.Attributes["type"] != null ? imgElement.Attributes["type"].InnerText : "";

                                // Example: type video/mp4 replaces ContentURL with the thumbnail
                                // URL, which may itself be empty; type image/jpeg or no type keeps
                                // the media:content URL.
                                if (imgType != "image/jpeg" && imgType != "")
                                {
                                    feedItem.ContentURL = feedItem.ThumbnailURL;
                                }

                                // get date taken
                                XmlNode dateElement = node.SelectSingleNode("dc:date.Taken", xmlnsm);
                                // date.Taken is a single local name in the dc namespace, not a
                                // nested path; a missing element gives an empty string.
                                feedItem.DateTaken = dateElement != null ? dateElement.InnerText : "";

                                // get pub date
                                dateElement = node.SelectSingleNode("pubDate", xmlnsm);
                                feedItem.PubDate = dateElement != null ? dateElement.InnerText : "";

                                // get content (<description>)
                                XmlNode descriptionNode = node.SelectSingleNode("description", xmlnsm);
                                feedItem.Content = descriptionNode != null ? descriptionNode.InnerText : "";

                                // An item with a media URL is added as is; otherwise its body is
                                // searched for img tags and the item is kept only if at least one
                                // is found.
                                if (feedItem.ContentURL.Length > 0)
                                {
                                    // add content only if it is a picture
                                    feed.Items.Add(feedItem);
                                }
                                else
                                {
                                    // content:encoded is preferred, with description as the
                                    // fallback body.
                                    XmlNode contentNode = node.SelectSingleNode("content:encoded", xmlnsm);

                                    bool bAddItem = false;
                                    if (contentNode == null)
                                    {
                                        contentNode = node.SelectSingleNode("description", xmlnsm);
                                    }

                                    if (contentNode != null)
                                    {
                                        try
                                        {
                                            // The body's InnerText is the HTML markup after entity
                                            // decoding; it is wrapped in a div carrying the root's
                                            // xmlns declarations, so prefixed tags inside still
                                            // resolve when parsed as XML.
                                            string contentText = "<div ";
                                            foreach (XmlAttribute att in attrs)
                                            {
                                                if (att.Name.Contains("xmlns"))
                                                    contentText += " " + att.Name + "=\"" + att.Value + "\"";
                                            }
                                            contentText += ">" + contentNode.InnerText + "</div>";

                                            feedItem.Content = contentText;

                                            // search images in the content
                                            XmlDocument doc = new XmlDocument();
                                            // HTML that is not well-formed XML, such as an
                                            // unclosed br tag, throws XmlException here and is
                                            // handled by the catch below.
                                            doc.LoadXml(contentText);

                                            XmlNodeList images = doc.GetElementsByTagName("img");

                                            // One image: the item takes its src and is added after
                                            // the try. Example: a single img with src a.jpg gives
                                            // one item whose ContentURL is a.jpg.
                                            if (images.Count == 1)
                                            {
                                                // An img with no src attribute gives an empty URL.
                                                feedItem.ContentURL = ((XmlElement)images[0]).GetAttribute("src");
                                                bAddItem = true;
                                            }
                                            // Several images: the item is added now with the first
                                            // src, and each further img becomes a new item sharing
                                            // title, body and link; bAddItem stays false so the
                                            // first is not added twice. Example: three images give
                                            // three items.
                                            if (images.Count > 1)
                                            {
                                                bAddItem = false;
                                                //let's add the first and put the rest as new entries
                                                feedItem.ContentURL = ((XmlElement)images[0]).GetAttribute("src");
                                                feed.Items.Add(feedItem);
                                                for (int i = 1; i < images.Count; i++)
                                                {
                                                    // The extra items get only URL, title, body and
                                                    // link; dates and thumbnail stay unset.
                                                    NPWebFeedItem tempFeedItem = new NPWebFeedItem();
                                                    tempFeedItem.ContentURL = ((XmlElement)images[i]).GetAttribute("src");
                                                    tempFeedItem.Title = feedItem.Title;
                                                    tempFeedItem.Content = contentText;
                                                    tempFeedItem.Link = itemLink;
                                                    feed.Items.Add(tempFeedItem);
                                                }
                                            }

                                        }
                                        catch (XmlException ex)
                                        {
                                            // The item is dropped and parsing continues with the
                                            // next one; each failing item overwrites ErrorMessage,
                                            // so only the last failure is kept.
                                            feedItem.ContentURL = "";
                                            feed.ErrorMessage = "Xml parsing error: " + ex.Message;
                                        }
                                    }
                                    else
                                    {
                                        feedItem.ContentURL = "";
                                    }
                                    // Reached true only in the one-image case; the several-image
                                    // case has already added its items.
                                    if (bAddItem)
                                    {
                                        // add content only if it is a picture
                                        feed.Items.Add(feedItem);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (xmlDoc.DocumentElement.Name == "rdf:RDF")
                {
                    // version 1.0
                    feed.FeedType = ENPWebFeedType.RSS;
                    xmlnsm.AddNamespace("content", "http://purl.org/rss/1.0/modules/content/");
                    xmlnsm.AddNamespace("rdf", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
                    xmlnsm.AddNamespace("rss", "http://purl.org/rss/1.0/");

                    XmlAttributeCollection attrs = xmlDoc.DocumentElement.Attributes;

                    // In RSS 1.0 the elements live in the rss namespace, so every query needs the
                    // rss prefix; the channel holds only metadata here.
                    XmlNodeList channels = xmlDoc.SelectNodes("rdf:RDF/rss:channel", xmlnsm);
                    foreach (XmlNode channel in channels)
                    {
                        foreach (XmlNode node in channel.ChildNodes)
                        {
                            if (node.Name == "title")
                            {
                                feed.Title = node.InnerText;
                                // Only the first title child of each channel is taken.
                                break;
                            }
                        }
                    }


                    // Items are siblings of the channel under the root, not children of it as in
                    // RSS 2.0.
                    XmlNodeList nodes = xmlDoc.SelectNodes("rdf:RDF/rss:item", xmlnsm);
                    foreach (XmlNode node in nodes)
                    {
                        // Name is the qualified name as written in the feed, so this matches items
                        // written without a prefix.
                        if (node.Name == "item")
                        {
                            // each item (content) of feed
                            NPWebFeedItem feedItem = new NPWebFeedItem();
                            
                            // get item title
                            XmlNode titleElement = node.SelectSingleNode("rss:title", xmlnsm);
                            feedItem.Title = titleElement != null ? titleElement.InnerText : "";

                            // get item link
                            XmlNode linkElement = node.SelectSingleNode("rss:link", xmlnsm);
                            feedItem.Link = linkElement != null ? linkElement.InnerText : "";
                            string itemLink = feedItem.Link;

                            // get pub date
                            XmlNode dateElement = node.SelectSingleNode("dc:date", xmlnsm);
                            // RSS 1.0 carries its date in dc:date; no DateTaken, thumbnail or
                            // media:content is read in this branch.
                            feedItem.PubDate = dateElement != null ? dateElement.InnerText : "";

                            // get content (<description>)
                            XmlNode descriptionNode = node.SelectSingleNode("rss:description", xmlnsm);
                            feedItem.Content = descriptionNode != null ? descriptionNode.InnerText : "";

                            if (feedItem.ContentURL.Length > 0)
                            {
                                // add content only if it is a picture
                                feed.Items.Add(feedItem);
                            }
                            else
                            {
                                // Only content:encoded is searched here, with no description
                                // fallback, so an item without it is dropped.
                                XmlNode contentNode = node.SelectSingleNode("content:encoded", xmlnsm);
                                bool bAddItem = false;
                                if (contentNode != null)
                                {
                                    try
                                    {
                                        // Same div wrapping, image search and splitting as the RSS
                                        // 2.0 branch.
                                        string contentText = "<div ";
                                        foreach (XmlAttribute att in attrs)
                                        {
                                            if (att.Name.Contains("xmlns"))
                                                contentText += " " + att.Name + "=\"" + att.Value + "\"";
                                        }
                                        contentText += ">" + contentNode.InnerText + "</div>";

                                        feedItem.Content = contentText;

                                        // search images in the content
                                        XmlDocument doc = new XmlDocument();
                                        doc.LoadXml(contentText);

                                        XmlNodeList images = doc.GetElementsByTagName("img");

                                        if (images.Count == 1)
                                        {
                                            feedItem.ContentURL = ((XmlElement)images[0]).GetAttribute("src");
                                            bAddItem = true;
                                        }
                                        if (images.Count > 1)
                                        {
                                            bAddItem = false;
                                            //let's add the first and put the rest as new entries
                                            feedItem.ContentURL = ((XmlElement)images[0]).GetAttribute("src");
                                            feed.Items.Add(feedItem);
                                            for (int i = 1; i < images.Count; i++)
                                            {
                                                NPWebFeedItem tempFeedItem = new NPWebFeedItem();
                                                tempFeedItem.ContentURL = ((XmlElement)images[i]).GetAttribute("src");
                                                tempFeedItem.Title = feedItem.Title;
                                                tempFeedItem.Content = contentText;
                                                tempFeedItem.Link = itemLink;
                                                feed.Items.Add(tempFeedItem);
                                            }
                                        }

                                    }
                                    catch (XmlException ex)
                                    {
                                        feedItem.ContentURL = "";
                                        feed.ErrorMessage = "Xml parsing error: " + ex.Message;
                                    }
                                }
                                else
                                {
                                    feedItem.ContentURL = "";
                                }
                                if (bAddItem)
                                {
                                    // add content only if it is a picture
                                    feed.Items.Add(feedItem);
                                }
                            }
                        }
                    }

                }
                else if (xmlDoc.DocumentElement.Name == "feed")
                {
                    // Atom 1.0 Docs!
                    xmlnsm.AddNamespace("atom", "http://www.w3.org/2005/Atom");
                    // Title and content lookups below try the atom namespace first and the atom03
                    // namespace second, so entries in either namespace are read.
                    xmlnsm.AddNamespace("atom03", "http://purl.org/atom/ns#");
                    xmlnsm.AddNamespace("icbm", "http://postneo.com/icbm");
                    xmlnsm.AddNamespace("rvw", "http://purl.org/NET/RVW/0.2/");

                    feed.FeedType = ENPWebFeedType.Atom;
                    // Only direct children of the root are walked; a title child sets the feed
                    // title, the last one if there are several.
                    foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
                    {
                        if (node.Name == "title")
                        {
                            feed.Title = node.InnerText;
                        }
                        else if (node.Name == "entry")
                        {
                            // each item (content) of feed
                            NPWebFeedItem feedItem = new NPWebFeedItem();

                            // get item title
                            XmlNode titleElement = node.SelectSingleNode("atom:title", xmlnsm);
                            // Falls back to the atom03 namespace when no atom title exists.
                            if (titleElement == null)
                            {
                                titleElement = node.SelectSingleNode("atom03:title", xmlnsm);
                            }
                            feedItem.Title = titleElement != null ? titleElement.InnerText : "";

                            // get date taken
                            XmlNode dateElement = node.SelectSingleNode("dc:date.Taken", xmlnsm);
                            feedItem.DateTaken = dateElement != null ? dateElement.InnerText : "";

                            // get pub date
                            dateElement = node.SelectSingleNode("atom:published", xmlnsm);
                            if (dateElement == null)
                            {
                                // Unprefixed XPath here matches a published element in no
                                // namespace.
                                dateElement = node.SelectSingleNode("published", xmlnsm);
                            }
                            feedItem.PubDate = dateElement != null ? dateElement.InnerText : "";

                            // The alternate link is the entry's page; it also becomes the Link of
                            // any extra items split off for further images.
                            XmlNode linkElement = FindLinkNode(node, "alternate");
                            string itemLink = null;
                            if (linkElement != null)
                            {
                                // The href value serves as both Link and, until images are found,
                                // ContentURL.
                                itemLink = linkElement.Attributes["href"].Value;
                                if (itemLink != null)
                                {
                                    // temporary, let's put the link here
                                    feedItem.ContentURL = itemLink;
                                    feedItem.Link = itemLink;
                                }
                            }

                            XmlNode contentNode = node.SelectSingleNode("atom:content", xmlnsm);
                            if (contentNode == null)
                            {
                                contentNode = node.SelectSingleNode("atom03:content", xmlnsm);
                            }
                            bool bAddItem = false;
                            if (contentNode != null)
                            {
                                try
                                {
                                    string contentText = "";
                                    // xhtml content is already parsed into child nodes, so its
                                    // InnerXml is used directly; other content types hold escaped
                                    // markup, whose decoded InnerText is wrapped in a div instead.
                                    if (contentNode.InnerXml != null && contentNode.InnerXml.Length > 0 &&
                                        contentNode.Attributes["type"] != null &&
                                        contentNode.Attributes["type"].Value == "xhtml")
                                    {
                                        contentText = contentNode.InnerXml;
                                    }
                                    if (contentText == "")
                                    {
                                        contentText = "<div>" + contentNode.InnerText + "</div>";
                                    }

                                    // search images in the content
                                    XmlDocument doc = new XmlDocument();
                                    // A bare ampersand between spaces is not valid XML, so it is
                                    // escaped before parsing; example: Tom & Jerry becomes Tom
                                    // &amp; Jerry. Ampersands without spaces on both sides are
                                    // left unchanged, and Content keeps the escaped form.
                                    contentText = contentText.Replace(" & ", " &amp; ");
                                    feedItem.Content = contentText;
                                    doc.LoadXml(contentText);

                                    XmlNodeList images = doc.GetElementsByTagName("img");

                                    // Image handling below follows the RSS branches: one image
                                    // keeps the entry, several split it, none drops it.
                                    if (images.Count == 1)
                                    {
                                        feedItem.ContentURL = ((XmlElement)images[0]).GetAttribute("src");
                                        bAddItem = true;
                                    }
                                    if (images.Count > 1)
                                    {
                                        bAddItem = false;
                                        //let's add the first and put the rest as new entries
                                        feedItem.ContentURL = ((XmlElement)images[0]).GetAttribute("src");
                                        feed.Items.Add(feedItem);
                                        for (int i = 1; i < images.Count; i++)
                                        {
                                            NPWebFeedItem tempFeedItem = new NPWebFeedItem();
                                            tempFeedItem.ContentURL = ((XmlElement)images[i]).GetAttribute("src");
                                            tempFeedItem.Title = feedItem.Title;
                                            tempFeedItem.Content = contentText;
                                            tempFeedItem.Link = itemLink;
                                            feed.Items.Add(tempFeedItem);
                                        }
                                    }

                                }
                                catch (XmlException ex)
                                {
                                    feedItem.ContentURL = "";
                                    feed.ErrorMessage = "Xml parsing error: " + ex.Message;
                                }
                            }
                            else
                            {
                                // An entry without content is dropped, even if it has an alternate
                                // link.
                                feedItem.ContentURL = "";
                            }
                            if (bAddItem)
                            {
                                // add content only if it is a picture
                                feed.Items.Add(feedItem);
                            }
                        }
                    }
                }

            }
            catch (XmlException ex)
            {
                // Items added before the failure stay in the returned feed.
                feed.ErrorMessage = "Xml parsing error: " + ex.Message;
                return feed;
            }
            return feed;
        }
        
        /// <summary>
        /// Finds the link node.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="rel"></param>
        /// <returns></returns>
        private XmlNode FindLinkNode(XmlNode root, string rel)
        {
            // Returns the first direct child named exactly link whose rel attribute equals the
            // given value; links without rel are skipped, and a null root or no match gives null.
            if (root != null)
            {
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node.Name == "link" && node.Attributes["rel"] != null && node.Attributes["rel"].Value == rel)
                    {
                        return node;
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Gets the feed type. Returns RSS or Atom, Unknown otherwise.
        /// </summary>
        /// <returns></returns>
        public ENPWebFeedType GetFeedType()
        {
            if (xmlTextReader != null)
            {
                // Loads from the reader left by the last GetFeedDirect call; an RSS 1.0 root
                // rdf:RDF is reported as Unknown here even though GetFeedDirect reads it as RSS.
                xmlDoc.Load(xmlTextReader);
                if (xmlDoc.DocumentElement.Name == "rss")
                {
                    return ENPWebFeedType.RSS;
                }
                else if (xmlDoc.DocumentElement.Name == "feed")
                {
                    return ENPWebFeedType.Atom;
                }
            }
            return ENPWebFeedType.Unknown;
        }
        
        /// <summary>
        /// Gets the feed title (the latest title...searches the feed for title).
        /// </summary>
        /// <returns></returns>
        public string GetFeedTitle()
        {
            if (xmlTextReader != null)
            {
                try
                {
                    xmlDoc.Load(xmlTextReader);
                    XmlNamespaceManager xmlnsm = new XmlNamespaceManager(xmlDoc.NameTable);
                    // Only the RSS 2.0 path is searched, so Atom and RSS 1.0 feeds give an empty
                    // title; the first matching channel title is returned.
                    XmlNodeList titleNodeList = xmlDoc.SelectNodes("rss/channel/title");

                    //Get the latest title.
                    if (titleNodeList.Count == 0)
                        return "";
                    else
                        return titleNodeList.Item(0).InnerText;
                }
                catch (XmlException)
                {
                    // A document that fails to parse gives an empty title rather than an
                    // exception.
                    return "";
                }
            }
            else
            {
                return "";
            }
        }
    }
}
