/*
 * Fetches a web page once, in the constructor, and lists the Atom and RSS feeds that its link tags
 * advertise. The page text is cached in strPage, and both public methods work only on that text.
 * GetCandidates scans each link tag and pulls its type, title and href attributes through
 * GetProperty. GetSelectedFeed builds on that list and lets the user pick one in a dialog.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Input;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.NPResources;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace Nokia.NokiaPhotos.Data
{
	public class NPWebFeedAutoDiscovery
	{
		private string feedUri;
		private string strPage = "";
		public NPWebFeedAutoDiscovery(string uri)
		{
            try
            {
                // The request blocks, so the wait cursor is shown and the finally block clears it
                // even when a call throws.
                Mouse.OverrideCursor = Cursors.Wait;

                System.Net.WebRequest req = System.Net.WebRequest.Create(uri);
                this.feedUri = uri;
                WebResponse response = req.GetResponse();
                Stream stream = response.GetResponseStream();
                // The body is always decoded as UTF-8, whatever charset the response declares.
                Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                StreamReader readStream = new StreamReader(stream, encode);
                strPage = readStream.ReadToEnd();
                readStream.Close();
                response.Close();
            }
            catch (Exception)
            {
                // Any failure leaves the page empty, which both public methods treat as having
                // nothing to search.
                strPage = "";
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
		}

        #region Public Methods
		// Return the list of all feed candidates (name/address pairs) 
		// in this page. 
		public List<NPFeedCandidate> GetCandidates()
		{
			List<NPFeedCandidate> candidateList = new List<NPFeedCandidate>();
			if (strPage == "")
                return candidateList;

			int i = 0;
			int last = -1;
			while (i >= 0)
			{
				last = strPage.IndexOf("<link", i);
				if (last < 0)
					break;
				int end = strPage.IndexOf(">", last + 1);
				if (end < 0)
					break;

				// Example: `<link type="application/rss+xml" title="News" href="/feed">` yields
				// the candidate ("News", "/feed"), with href kept as written.
				string link = strPage.Substring(last, end - last + 1);
				string type = GetProperty(link, "type");
				if (type == "application/atom+xml" || type == "application/rss+xml")
				{
					string name = GetProperty(link, "title");
					// remove amp; from name
					name = name.Replace("amp;", "");
					// remove &amp; from address
					string address = GetProperty(link, "href");
					address = address.Replace("&amp;", "&");
					// Links that lack a title or an href are dropped.
					if (name != "" && address != "")
						candidateList.Add(new NPFeedCandidate(name, address));
				}
				i = end + 1;
			}
			return candidateList;
		}

		// Display a dialog box with the list of feed candidates 
		// and return the bookmarkable address of the user selection.
		public string GetSelectedFeed()
		{
			// Null means the page was not fetched, while an empty string means the dialog was
			// cancelled.
			if (strPage == "")
				return null;

			List<NPFeedCandidate> candidateList = GetCandidates();
			// remove CRLF from name
			foreach (NPFeedCandidate c in candidateList)
			{
				c.Name = c.Name.Replace("\n", " ");
				c.Name = c.Name.Replace("\r", " ");
			}
			// The placeholder row has an empty address, so the dialog still has something to show.
			if (candidateList.Count == 0)
                candidateList.Add(new NPFeedCandidate(NPResourceUtilities.GetUIString("IDS_NO_WEBFEEDS"), ""));

			NPWebFeedSelectorDialog WFS = new NPWebFeedSelectorDialog(candidateList);
			if (WFS.NPShowDialog())
				return WFS.GetSelection();
			else
				return "";
		}
        #endregion Public Methods

        #region Private Methods
        // Return the value of a property in a link tag. 
		private string GetProperty(string link, string prop)
		{
			// Matches the attribute name, optional spaces around "=", then either a double-quoted
			// value, which may hold spaces, or a run of non-space characters; both branches
			// capture into group 1.
			Regex re = new Regex(prop + "\\s*=\\s*(?:\"(?<1>[^\"]*)\"|(?<1>\\S+))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
			Match m = re.Match(link);
			if (m.Success)
				return m.Groups[1].Value;
			else
				return "";
		}
        #endregion Private Methods
	}

	/// <summary>
	/// A title and address pair; Name is settable so that line breaks can be replaced, and Address
	/// is read-only.
	/// </summary>
	public class NPFeedCandidate
	{
		private string _name = "";
		private string _address = "";
		public NPFeedCandidate(string name, string address)
		{
			_name = name;
			_address = address;
		}
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		public string Address
		{
			get
			{
				return _address;
			}
		}
	}

}
