/*
 * Holds weblog account settings and follows the progress of a weblog post. NPWeblogAccount copies
 * an account from and to LBDomainObjectsLib account objects, holding its weblogs as NPWeblog
 * entries, and WeblogAccounts is an ObservableCollection of accounts that raises change
 * notifications. PostingListener subscribes to a posting service's OnEvent in its constructor, and
 * its handler updates shared state (item count, in-progress flag, progress text, error) from the
 * thread raising the events. Work runs on a BackgroundWorker, polls that state every 100 ms and
 * reports progress until posting ends or is cancelled. Dispose removes the subscription.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

/// <summary>
/// Class to manage data related to weblog account.
/// </summary>
namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Represents a weblog account.
    /// </summary>
    public class NPWeblogAccount
    {
        int _WAUID;
        string _URL;
        string _Title;
        string _Username;
        string _Password;
        string _feedURL;
        WeblogList _Weblogs;
        bool _SelectedAccount;
        int _ImageSize;
        /// <summary>
        /// Only stored and copied by this class; the Password value is handled the same way
        /// whatever this flag says.
        /// </summary>
        bool _PasswordEncrypted;

        /// <summary>
        /// Default constructor
        /// </summary>
        public NPWeblogAccount()
        {
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="WAUID">Weblog account UID</param>
        /// <param name="URL">Weblog account URL</param>
        /// <param name="Title">Weblog account Title</param>
        /// <param name="Username">Weblog account Username</param>
        /// <param name="Password">Weblog account Password</param>
        /// <param name="Selected">Selected status of the account</param>
        /// <param name="ImgSize">Size of the favoured image.</param>
        /// <param name="Webl">Collection of of weblogs in this account</param>
        /// <param name="feedURL">Feed URL of the account</param>
        public NPWeblogAccount(int WAUID, string URL, string Title, string Username, string Password, bool Selected, int ImgSize, WeblogList Webl, string feedURL)
        {
            // Fields are assigned directly, so URL and Username are not trimmed, the weblog list
            // is kept by reference, and PasswordEncrypted stays false.
            this._WAUID = WAUID;
            this._URL = URL;
            this._Title = Title;
            this._Username = Username;
            this._Password = Password;
            this._SelectedAccount = Selected;
            this._ImageSize = ImgSize;
            this._Weblogs = Webl;
            this._feedURL = feedURL;
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="acc">ILBWeblogAccount reference instance</param>
        /// <param name="wauid">weblog account uid</param>
        public NPWeblogAccount(LBDomainObjectsLib.ILBWeblogAccount acc, int wauid)
        {
            // Weblogs are read by index through ILBObjectEnum, and each is wrapped as an NPWeblog
            // tagged with the wauid argument rather than a value read from acc. FeedURL is not
            // read from acc and stays null, and URL and Username are kept untrimmed.
            _WAUID = wauid;
            _URL = acc.URL;
            _Title = acc.Title;
            _Username = acc.Username;
            _Password = acc.Password;
            _SelectedAccount = acc.SelectedAccount;
            _ImageSize = acc.ImageSize;
            WeblogList lWebLogs = new WeblogList();
            for (int j = 0; j < ((LBEnumLib.ILBObjectEnum)acc.Weblogs).GetCount(); j++)
            {
                LBDomainObjectsLib.ILBWeblogs lWeblog = (LBDomainObjectsLib.ILBWeblogs)((LBEnumLib.ILBObjectEnum)acc.Weblogs).GetAt(j);
                lWebLogs.Add(new NPWeblog(lWeblog, wauid));
            }
            _Weblogs = lWebLogs;
        }

        /// <summary>
        /// Shallow copy: the clone shares the same WeblogList instance, so adding or removing
        /// weblogs on the clone also changes the original. PasswordEncrypted is copied and
        /// stays the same on the clone.
        /// </summary>
        public NPWeblogAccount Clone()
        {
            // Going through the property setters means URL and Username are trimmed again on the
            // clone, and a null URL or Username throws NullReferenceException here.
            NPWeblogAccount newInstance = new NPWeblogAccount()
            {
                WAUID = this.WAUID,
                URL = this.URL,
                Title = this.Title,
                Username = this.Username,
                Password = this.Password,
                SelectedAccount = this.SelectedAccount,
                ImageSize = this.ImageSize,
                Weblogs = this.Weblogs,
                FeedURL = this.FeedURL,
                PasswordEncrypted = this.PasswordEncrypted
            };
            return newInstance;
        }
        /// <summary>
        /// Gets/Sets the weblog Account UID.
        /// </summary>
        public int WAUID
        {
            get { return _WAUID; }
            set { _WAUID = value; }
        }

        /// <summary>
        /// Gets/Sets the Weblog account URL
        /// </summary>
        public string URL
        {
            get { return _URL; }
            // Surrounding whitespace is trimmed on assignment, so a null value throws
            // NullReferenceException; the constructors write the field directly and skip this
            // step.
            set { _URL = value;
                _URL = _URL.Trim();
            }
        }

        /// <summary>
        /// Gets/Sets the web eblog account title.
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        /// <summary>
        /// Gets/Sets the web log accoutn username
        /// </summary>
        public string Username
        {
            get { return _Username; }
            // Trimmed like URL, with the same NullReferenceException on null.
            set { _Username = value; 
                _Username = _Username.Trim();}
        }

        /// <summary>
        /// Gets/Sets the Weblog account password.
        /// </summary>
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        /// <summary>
        /// Flag that lets keep track if we encrypted or plain 
        /// text  password is stored.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("flag")]
        public bool PasswordEncrypted
        {
            get { return _PasswordEncrypted; }
            set { _PasswordEncrypted = value; }
        }

        /// <summary>
        /// Gets/Sets the value of selected status of the account.
        /// </summary>
        public bool SelectedAccount
        {
            get { return _SelectedAccount; }
            set { _SelectedAccount = value; }
        }

        /// <summary>
        /// Gets/Sets ImageSize value.
        /// </summary>
        public int ImageSize
        {
            get { return _ImageSize; }
            set { _ImageSize = value; }
        }

        /// <summary>
        /// Gets/Sets the weblog account weblogs.
        /// </summary>
        public WeblogList Weblogs
        {
            get { return _Weblogs; }
            set { _Weblogs = value; }
        }

        /// <summary>
        /// Not copied into the object built by LBWeblogAccount.
        /// </summary>
        public string FeedURL
        {
            get { return _feedURL; }
            set { _feedURL = value; }
        }


        /// <summary>
        /// Gets the ILBWeblogAccount instance.
        /// </summary>
        public LBDomainObjectsLib.ILBWeblogAccount LBWeblogAccount
        {
            // A new LB account object is built on each read, so changes made to the returned
            // object do not reach this instance. FeedURL and PasswordEncrypted are not copied, and
            // a null Weblogs gives an empty enum.
            get
            {
                LBDomainObjectsLib.ILBWeblogAccount lWebAcc = new LBDomainObjectsLib.LBWeblogAccountClass();
                lWebAcc.ImageSize = ImageSize;
                lWebAcc.SelectedAccount = SelectedAccount;
                lWebAcc.Title = Title;
                lWebAcc.Username = Username;
                lWebAcc.Password = Password;
                lWebAcc.URL = URL;
                lWebAcc.WAUID = WAUID;
                LBEnumLib.ILBObjectEnum lWlogs = new LBEnumLib.LBNormalObjectEnumClass();
                if (Weblogs != null)
                {
                    foreach (NPWeblog lWeb in Weblogs)
                    {
                        LBDomainObjectsLib.ILBWeblogs lWeblog = new LBDomainObjectsLib.LBWeblogsClass();
                        lWeblog.URL = lWeb.URL;
                        lWeblog.WAUID = lWeb.WAUID;
                        // Each weblog is copied with WLUID set to 0, whatever it held before.
                        lWeblog.WLUID = 0;
                        lWeblog.Title = lWeb.Title;
                        lWeblog.SelectedWeblog = lWeb.SelectedWeblog;
                        lWeblog.WeblogIndex = lWeb.WeblogIndex;
                        lWlogs.Add(lWeblog);
                    }
                }
                lWebAcc.Weblogs = lWlogs;
                return lWebAcc;
            }
        }
    }

    /// <summary>
    /// Represents a collection of NPWeblogAccount objects.
    /// </summary>
    [Serializable]
    public class WeblogAccounts : System.Collections.ObjectModel.ObservableCollection<NPWeblogAccount>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public WeblogAccounts()
        {
        }
    }

    /// <summary>
    /// Publish request wrapper.
    /// </summary>
    public class PostingListener : Nokia.NokiaPhotos.ClassLibrary.NPWorkerClient
    {
        /// <summary>
        /// EventType values in the old wrapper event namespace, matched in the IMItem branch of
        /// poster_OnEvent.
        /// </summary>
        const int TransferWrapperEventItemDone = 2;
        const int TransferWrapperEventTransferError = 3;

        LBWeblogServiceLib.LBWeblogPostingServiceClass poster;
        System.Exception exp;
        /// <summary>
        /// Count of finished items; the event handler writes it through Interlocked and Work reads
        /// it without locking.
        /// </summary>
        int currentItem;
        /// <summary>
        /// 1 while posting is under way; the handler sets it to 0 on completion or error, which
        /// ends Work's loop.
        /// </summary>
        int postingInProgress;
        int totalCount;
        /// <summary>
        /// Raw ErrorXML text from a wrapper error event, exposed through ErrorString.
        /// </summary>
        string errString;
        /// <summary>
        /// Text sent with each progress report; it is replaced by the completion text, or by Work
        /// when the item count changes.
        /// </summary>
        string progString;
        public string ErrorString
        {
            get
            {
                return errString;
            }
        }
        public delegate void NoParamDelegate();

        /// <summary>
        /// Listens to the posting service for one post of totalCount items; progressText is shown
        /// until the first item is done.
        /// </summary>
        public PostingListener(LBWeblogServiceLib.LBWeblogPostingServiceClass poster, int totalCount, string progressText)
        {
            this.poster = poster;
            this.totalCount = totalCount;
            this.progString = progressText;
            this.postingInProgress = 1;
            // Subscribes at construction; Dispose must be called to detach, otherwise the poster
            // keeps this listener referenced through the event.
            this.poster.OnEvent += poster_OnEvent;
        }

        void poster_OnEvent(object piEvent)
        {
            // Copies the UI thread's cultures onto the thread raising the event, so
            // culture-dependent lookups below match the UI thread.
            if (Thread.CurrentThread.CurrentUICulture != NPUIGlobals.MainWindow.Dispatcher.Thread.CurrentUICulture)
            {
                Thread.CurrentThread.CurrentUICulture = NPUIGlobals.MainWindow.Dispatcher.Thread.CurrentUICulture;
                Thread.CurrentThread.CurrentCulture = NPUIGlobals.MainWindow.Dispatcher.Thread.CurrentCulture;
            }
            if (piEvent is LBWeblogServiceLib.ILBWeblogPostingEvent)
            {
                LBWeblogServiceLib.ILBWeblogPostingEvent _event = ((LBWeblogServiceLib.ILBWeblogPostingEvent)piEvent);
                System.Diagnostics.Trace.WriteLine("event received from transfer:\n" + _event.ToString());
                // For posting-service events, a Transfer resets the count to 0 and the first
                // ItemDone raises it to 1. TransferCompleted sets the completion text and clears
                // postingInProgress. TransferError records a generic error and clears it too.
                switch (_event.Type)
                {
                    case (int)LBWeblogServiceLib.ELBWeblogPostingEventType.eLBWPEvent_Transfer:
                        Interlocked.Exchange(ref this.currentItem, 0);
                        break;
                    case (int)LBWeblogServiceLib.ELBWeblogPostingEventType.eLBWPEvent_TransferCompleted:
                        Interlocked.Exchange<string>(ref progString, NPResources.NPResourceUtilities.GetUIString("dia_pub_webprogress_complete_string"));
                        Interlocked.Exchange(ref this.postingInProgress, 0);
                        break;
                    case (int)LBWeblogServiceLib.ELBWeblogPostingEventType.eLBWPEvent_TransferError:
                        exp = new System.Exception(NPResources.NPResourceUtilities.GetUIString("dia_pub_posttoweb_error"));
                        Interlocked.Exchange(ref this.postingInProgress, 0);
                        break;
                    case (int)LBWeblogServiceLib.ELBWeblogPostingEventType.eLBWPEvent_ItemDone:
                        // Only an ItemDone arriving while the count is 0 moves it; later ones of
                        // this kind leave the count unchanged.
                        if (this.currentItem == 0)
                            Interlocked.Exchange(ref this.currentItem, 1);
                        break;
                }
                return;
            }
            else if (piEvent is Nokia.MPlatform.MItems.IMItem)
            {
                Nokia.MPlatform.MItems.IMItem _event = ((Nokia.MPlatform.MItems.IMItem)piEvent);
                System.Diagnostics.Trace.WriteLine("IMItem event received from transfer:\n" + _event.ToString(2));

                int type = DataStoreLib.MDataStoreUtils.GetIntProperty(_event, "EventType", MPlatformConstants.TransferEventNamespaces.OLDWRAPPEREVENTS);
                switch (type)
                {
                    case TransferWrapperEventItemDone:
                        // Takes the service's own Done value rather than incrementing, and stops
                        // updating once currentItem reaches totalCount, which Work also sets on
                        // cancel.
                        if (currentItem < totalCount)
                            Interlocked.Exchange(ref this.currentItem, DataStoreLib.MDataStoreUtils.GetIntProperty(_event, "Done", MPlatformConstants.TransferEventNamespaces.OLDWRAPPEREVENTS));
                        break;
                    case TransferWrapperEventTransferError:
                        // Keeps the raw ErrorXML text for ErrorString and wraps it in an
                        // MPlatformException for Work to throw.
                        this.errString = (string)_event.Properties["ErrorXML", MPlatformConstants.TransferEventNamespaces.OLDWRAPPEREVENTS];
                        exp = new ClassLibrary.MPlatformException(this.errString);
                        Interlocked.Exchange(ref this.postingInProgress, 0);
                        break;
                }
                return;
            }
        }

        /// <summary>
        /// Waits until the posting is finished, reporting its progress.
        /// </summary>
        /// <param name="param">work parameter</param>
        /// <param name="worker">background worker running the work</param>
        /// <param name="e">work event arguments</param>
        /// <returns>object</returns>
        public override object Work(object param, System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e)
        {
            // Copies the UI cultures onto the worker thread for the same reason as in
            // poster_OnEvent, since progress strings are looked up here.
            if (Thread.CurrentThread.CurrentUICulture != NPUIGlobals.MainWindow.Dispatcher.Thread.CurrentUICulture)
            {
                Thread.CurrentThread.CurrentUICulture = NPUIGlobals.MainWindow.Dispatcher.Thread.CurrentUICulture;
                Thread.CurrentThread.CurrentCulture = NPUIGlobals.MainWindow.Dispatcher.Thread.CurrentCulture;
            }
            while (this.postingInProgress > 0)
            {
                // On cancellation all items are marked done, 100 is reported with the cancelling
                // text, and the poster is asked to cancel. The loop then ends without waiting for
                // a completion event, and e.Cancel marks the work as cancelled.
                if (worker.CancellationPending)
                {
                    this.currentItem = totalCount;
                    worker.ReportProgress(100, NPResources.NPResourceUtilities.GetUIString("dia_pub_webprogress_cancelling_string"));
                    poster.Cancel();
                    e.Cancel = true;
                    break;
                }
                // Takes a snapshot of the count before sleeping. If an event changed it meanwhile,
                // the posting template is filled in, for example <COUNT> 2 and <TOTAL> 5.
                int current = currentItem;
                System.Threading.Thread.Sleep(100);
                if (currentItem != current)
                {
                    progString = NPResources.NPResourceUtilities.GetUIString("dia_pub_webprogress_posting_string");
                    progString = progString.Replace("<COUNT>", currentItem.ToString());
                    progString = progString.Replace("<TOTAL>", totalCount.ToString());
                }
                // While running, the item still in flight is not counted: with 4 items and
                // currentItem 3 the report is (3-1)*100/4 = 50. A zero total sends no report,
                // avoiding division by zero.
                if (totalCount > 0)
                    worker.ReportProgress(((currentItem > 0 ? currentItem - 1 : currentItem) * 100) / totalCount, progString);
            }
            // A cancelled run sends no final report. Otherwise the report is
            // currentItem*100/totalCount, for example 75 for 3 of 4, or 100 when there are no
            // items.
            if (!e.Cancel)
            {
                if (totalCount > 0)
                    worker.ReportProgress((currentItem) * 100 / totalCount, progString);
                else
                    worker.ReportProgress(100, progString);
            }
            // An error recorded by the event handler is rethrown to Work's caller after the final
            // progress report has been sent.
            if (exp != null)
            {
                throw exp;
            }
            System.Threading.Thread.Sleep(1000);
            return null;
        }

        /// <summary>
        /// Only detaches from the poster's OnEvent; the poster itself is neither cancelled nor
        /// released here.
        /// </summary>
        public override void Dispose()
        {
            poster.OnEvent -= poster_OnEvent;
        }
    }
}
