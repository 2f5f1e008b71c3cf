/*
 * Keeps the user's weblog accounts in an XML file and turns them into what the blog-post and
 * account UI shows. NPWeblogController loads the accounts into a WeblogAccounts collection and
 * flattens each account's weblogs into one observable Weblogs list. That list is rebuilt after
 * every load, save or server read. Server reads run on thread-pool threads and report back through
 * an AsyncOperation, so completion and progress handlers run on the caller's context. Cancelling
 * is done by id through a shared locked list. NPBlogPostObject and NPWebAccountUIObject are the
 * per-row models that the dialogs bind to.
 */
namespace Nokia.NokiaPhotos.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Threading;
    using LBEnumLib;
    using LBWeblogServiceLib;
    using Nokia.MPlatform.MItems;
    using Nokia.NokiaPhotos.ClassLibrary;
    using Nokia.NokiaPhotos.Dialogs;

    /// <summary>
    /// One weblog of a weblog account.
    /// </summary>
    public class NPWeblog
    {
        public NPWeblog()
        {
        }

        /// <summary>
        /// Copies the server's weblog fields; wauid ties the weblog to its account, which
        /// GetAccount later uses to find the account again.
        /// </summary>
        public NPWeblog(LBDomainObjectsLib.ILBWeblogs weblog, int wauid)
        {
            Title = weblog.Title;
            URL = weblog.URL;
            WAUID = wauid;
            WeblogIndex = weblog.WeblogIndex;
            SelectedWeblog = weblog.SelectedWeblog;
        }

        public string Title { get; set; }
        public string URL { get; set; }
        public int WAUID { get; set; }
        /// <summary>The weblog's position in the list the server gives for the account.</summary>
        public int WeblogIndex { get; set; }
        public bool SelectedWeblog { get; set; }
    }

    /// <summary>
    /// The weblogs of one account.
    /// </summary>
    public class WeblogList : List<NPWeblog>
    {
    }

    /// <summary>
    /// One selected item as it goes into a blog post: its caption and whether its tags and
    /// location go with it.
    /// </summary>
    public class NPBlogPostObject
    {
        private const string NamespaceMdE = "http://sw.nokia.com/MdE";
        private const string NamespaceGeo = "http://www.w3.org/2003/01/geo/wgs84_pos#";

        public NPBlogPostObject(IMItem item, string title, string description, string tags)
        {
            Item = item;
            Title = title;
            Description = description;
            Tags = tags;
            // Tags are included by default only when there are some; null or "" starts unticked.
            IncludeTags = !string.IsNullOrEmpty(tags);
            // Location is offered only when both latitude and longitude keys exist in the geo
            // namespace; an item with a lat key but no long key gets false.
            IncludeLocation = item.Properties.KeyExists("lat", NamespaceGeo) && item.Properties.KeyExists("long", NamespaceGeo);
        }

        public IMItem Item { get; private set; }
        public string Title { get; set; }
        /// <summary>The caption posted with the item.</summary>
        public string Description { get; set; }
        public string Tags { get; set; }
        public bool? IncludeTags { get; set; }
        public bool? IncludeLocation { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }

    /// <summary>
    /// A weblog or sharing-service account as a row of the web account manager.
    /// </summary>
    public class NPWebAccountUIObject : INotifyPropertyChanged
    {
        private string _userName;
        private string _password;
        private int _imageSize;
        private System.Windows.Visibility _detailVisibility = System.Windows.Visibility.Visible;

        /// <summary>
        /// Assigns the backing fields directly, so building a row never marks it dirty or raises
        /// PropertyChanged.
        /// </summary>
        public NPWebAccountUIObject(int id, string title, string userName, string password, int imageSize, object account)
        {
            ID = id;
            Title = title;
            _userName = userName;
            _password = password;
            _imageSize = imageSize;
            AccountObject = account;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int ID { get; set; }
        public string Title { get; private set; }
        public object AccountObject { get; private set; }
        /// <summary>Set when anything was edited; the manager then saves the account.</summary>
        public bool IsDirty { get; private set; }
        /// <summary>Set when the user name or password was edited, which must be checked with the server.</summary>
        public bool ServerConnectionNeeded { get; private set; }

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    // A changed credential both marks the row for saving and calls for a server
                    // check; the private setters leave both flags set for the life of the row.
                    IsDirty = ServerConnectionNeeded = true;
                    OnPropertyChanged("UserName");
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    IsDirty = ServerConnectionNeeded = true;
                    OnPropertyChanged("Password");
                }
            }
        }

        public int ImageSize
        {
            get { return _imageSize; }
            set
            {
                if (_imageSize != value)
                {
                    _imageSize = value;
                    // A new image size needs no server check, so only IsDirty is set.
                    IsDirty = true;
                    OnPropertyChanged("ImageSize");
                }
            }
        }

        public System.Windows.Visibility DetailVisibility
        {
            get { return _detailVisibility; }
            set
            {
                // Raises PropertyChanged on every set, even when the value is the same, unlike the
                // other setters.
                _detailVisibility = value;
                OnPropertyChanged("DetailVisibility");
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// The user's weblog accounts (saved in the user's application data) and posting to them
    /// through the weblog posting service.
    /// </summary>
    public class NPWeblogController
    {
        public class CreateNPBlogPostObjectsProgressEventArgs : ProgressChangedEventArgs
        {
            public CreateNPBlogPostObjectsProgressEventArgs(int progressPercentage, NPBlogPostObject blogPostObject, object userState)
                : base(progressPercentage, userState)
            {
                BlogPostObject = blogPostObject;
            }

            public NPBlogPostObject BlogPostObject { get; private set; }
        }

        public class CreateNPBlogPostObjectsCompletedEventArgs : AsyncCompletedEventArgs
        {
            public CreateNPBlogPostObjectsCompletedEventArgs(Exception error, bool cancelled, object userState)
                : base(error, cancelled, userState)
            {
            }
        }

        public delegate void CreateNPBlogPostObjectsProgressEventHandler(CreateNPBlogPostObjectsProgressEventArgs e);
        public delegate void CreateNPBlogPostObjectsCompletedEventHandler(object sender, CreateNPBlogPostObjectsCompletedEventArgs e);

        public event AsyncCompletedEventHandler RefreshAccountsCompleted;
        public event CreateNPBlogPostObjectsProgressEventHandler CreateNPBlogPostObjectsProgress;
        public event CreateNPBlogPostObjectsCompletedEventHandler CreateNPBlogPostObjectsCompleted;

        /// <summary>
        /// The posting service; the blog post dialog hands it the post.
        /// </summary>
        public ILBWeblogPostingService postService;

        private string _accountFile;
        private WeblogAccounts _accounts = new WeblogAccounts();
        private ObservableCollection<NPWeblog> _weblogs = new ObservableCollection<NPWeblog>();
        private readonly List<string> _cancelled = new List<string>();

        /// <summary>
        /// Loads the accounts. Null arguments take the user's account file and a new posting
        /// service.
        /// </summary>
        public void Init(string accountFile, ILBWeblogPostingService service)
        {
            // A null accountFile selects a file under the local application data folder;
            // CreateDirectory does nothing if the folder already exists, so repeated Init calls
            // are harmless.
            if (accountFile == null)
            {
                string dataPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Nokia"), "NokiaPhotos");
                Directory.CreateDirectory(dataPath);
                accountFile = Path.Combine(dataPath, "WeblogAccounts.xml");
            }
            _accountFile = accountFile;
            postService = service ?? new LBWeblogPostingServiceClass();
            // The order matters: Weblogs is derived from the loaded accounts, so it is rebuilt
            // only after the load.
            LoadAccounts();
            RebuildWeblogs();
        }

        /// <summary>
        /// Opens the blog post dialog for the current selection.
        /// </summary>
        public void PostSelection()
        {
            NPBlogPostDialog dialog = new NPBlogPostDialog(this);
            dialog.Owner = NPUIGlobals.MainWindow;
            dialog.ShowDialog();
        }

        public WeblogAccounts Accounts
        {
            get { return _accounts; }
        }

        /// <summary>
        /// The weblogs of all accounts, in account order.
        /// </summary>
        public ObservableCollection<NPWeblog> Weblogs
        {
            get { return _weblogs; }
        }

        /// <summary>
        /// Index in Weblogs of the weblog posted to last; setting it marks that weblog and its
        /// account as the selected ones and saves them.
        /// </summary>
        public int SelectedWeblog
        {
            get { return GetSelectedWeblogIndex(); }
            set
            {
                // Marks at most one weblog. If value is out of range, for example -1, every weblog
                // is unmarked.
                for (int i = 0; i < _weblogs.Count; i++)
                {
                    _weblogs[i].SelectedWeblog = (i == value);
                }
                // With no weblog chosen, no account is marked selected either; otherwise each
                // account whose WAUID matches the chosen weblog is marked.
                NPWeblog selected = value >= 0 && value < _weblogs.Count ? _weblogs[value] : null;
                foreach (NPWeblogAccount account in _accounts)
                {
                    account.SelectedAccount = selected != null && account.WAUID == selected.WAUID;
                }
                SaveAccounts();
            }
        }

        /// <summary>
        /// Returns the first marked weblog. With none marked it returns 0, so the first weblog then
        /// reads as selected even right after SelectedWeblog was set to -1.
        /// </summary>
        public int GetSelectedWeblogIndex()
        {
            for (int i = 0; i < _weblogs.Count; i++)
            {
                if (_weblogs[i].SelectedWeblog)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Matches on WAUID and returns the first hit, or null when no account has the weblog's
        /// WAUID.
        /// </summary>
        public NPWeblogAccount GetAccount(NPWeblog weblog)
        {
            foreach (NPWeblogAccount account in _accounts)
            {
                if (account.WAUID == weblog.WAUID)
                {
                    return account;
                }
            }
            return null;
        }

        public void DeleteAccount(NPWeblogAccount account)
        {
            // The change is saved before Weblogs is rebuilt, so the list never shows weblogs of an
            // account that was just removed.
            _accounts.Remove(account);
            SaveAccounts();
            RebuildWeblogs();
        }

        /// <summary>
        /// Saves an edited (or new) account. With connectToServer its weblogs are read again from
        /// the server first; false when the server refuses the account, which is then left as
        /// saved before.
        /// </summary>
        public bool UpdateAccount(NPWeblogAccount account, bool connectToServer)
        {
            // An account not yet in the collection is treated as new and gets a fresh WAUID before
            // it is added, so its weblogs can point back to it.
            if (!_accounts.Contains(account))
            {
                account.WAUID = NextWAUID();
                _accounts.Add(account);
            }
            if (connectToServer)
            {
                try
                {
                    // ReadWeblogs keeps the old selection by title, so it must run while
                    // account.Weblogs still holds the earlier list.
                    account.Weblogs = ReadWeblogs(account);
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                    // Reloading from the file drops every unsaved change in memory, including a
                    // new account added just above; the caller's account object then is no longer
                    // in Accounts.
                    LoadAccounts();
                    RebuildWeblogs();
                    return false;
                }
            }
            // SaveAccounts is outside the try, so a failed write throws to the caller instead of
            // returning false.
            SaveAccounts();
            RebuildWeblogs();
            return true;
        }

        /// <summary>
        /// Reads the accounts and each account's weblogs from its server in the background, and
        /// raises RefreshAccountsCompleted on the caller's thread, where Weblogs is rebuilt. An account whose server cannot
        /// be reached keeps the weblogs saved before.
        /// </summary>
        public void RefreshAccountsAsync(string id)
        {
            // The operation captures the caller's synchronization context; the completion posted
            // later runs there.
            AsyncOperation operation = AsyncOperationManager.CreateOperation(id);
            ThreadPool.QueueUserWorkItem(delegate
            {
                Exception error = null;
                try
                {
                    // The accounts are read from the file again on the worker thread, so edits
                    // made in memory but not saved are replaced.
                    LoadAccounts();
                    foreach (NPWeblogAccount account in _accounts)
                    {
                        // Cancellation is checked only between accounts; a server read that has
                        // started is not interrupted.
                        if (IsCancelled(id))
                        {
                            break;
                        }
                        try
                        {
                            account.Weblogs = ReadWeblogs(account);
                        }
                        catch (Exception ex)
                        {
                            // A failed read for one account is logged and that account keeps its
                            // saved weblogs; the other accounts are still read.
                            NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                        }
                    }
                    // Only a load or save failure escapes to the outer catch and is reported as
                    // the operation's Error.
                    SaveAccounts();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                operation.PostOperationCompleted(delegate(object state)
                {
                    // Weblogs is rebuilt on the caller's context rather than the worker thread,
                    // because it is an ObservableCollection that the UI binds to.
                    RebuildWeblogs();
                    if (RefreshAccountsCompleted != null)
                    {
                        RefreshAccountsCompleted(this, (AsyncCompletedEventArgs)state);
                    }
                }, new AsyncCompletedEventArgs(error, TakeCancelled(id), id));
            });
        }

        /// <summary>
        /// Makes a post object of each item in the background; each is reported through
        /// CreateNPBlogPostObjectsProgress on the caller's thread, then the end through
        /// CreateNPBlogPostObjectsCompleted.
        /// </summary>
        public void CreateNPBlogPostObjectsAsync(ObservableCollection<NPObject> objects, string id)
        {
            AsyncOperation operation = AsyncOperationManager.CreateOperation(id);
            // The post objects are built on the caller's thread from the NPObjects; the worker
            // thread only hands them out one by one.
            List<NPBlogPostObject> postObjects = new List<NPBlogPostObject>();
            foreach (NPObject obj in objects)
            {
                postObjects.Add(new NPBlogPostObject(obj.Item, obj.Title, obj.Description, obj.ContentTags));
            }
            ThreadPool.QueueUserWorkItem(delegate
            {
                for (int i = 0; i < postObjects.Count && !IsCancelled(id); i++)
                {
                    // Percent is (i + 1) * 100 / count in integer math; with 3 items the reports
                    // are 33, 66 and 100. An empty list skips the loop, so there is no division by
                    // zero.
                    CreateNPBlogPostObjectsProgressEventArgs progress = new CreateNPBlogPostObjectsProgressEventArgs((i + 1) * 100 / postObjects.Count, postObjects[i], id);
                    // Each progress report is queued separately to the caller's context; those
                    // already queued are still delivered after a cancel.
                    operation.Post(delegate(object state)
                    {
                        if (CreateNPBlogPostObjectsProgress != null)
                        {
                            CreateNPBlogPostObjectsProgress((CreateNPBlogPostObjectsProgressEventArgs)state);
                        }
                    }, progress);
                }
                operation.PostOperationCompleted(delegate(object state)
                {
                    if (CreateNPBlogPostObjectsCompleted != null)
                    {
                        CreateNPBlogPostObjectsCompleted(this, (CreateNPBlogPostObjectsCompletedEventArgs)state);
                    }
                }, new CreateNPBlogPostObjectsCompletedEventArgs(null, TakeCancelled(id), id));
            });
        }

        /// <summary>
        /// An id may be added more than once; TakeCancelled removes only one entry per call.
        /// </summary>
        public void CancelAsync(string id)
        {
            lock (_cancelled)
            {
                _cancelled.Add(id);
            }
        }

        /// <summary>
        /// Locked because the worker threads and the caller's thread read and change the list
        /// concurrently.
        /// </summary>
        private bool IsCancelled(string id)
        {
            lock (_cancelled)
            {
                return _cancelled.Contains(id);
            }
        }

        private bool TakeCancelled(string id)
        {
            lock (_cancelled)
            {
                return _cancelled.Remove(id);
            }
        }

        /// <summary>
        /// Asks the posting service for the account's weblogs and wraps each one with the account's
        /// WAUID. Exceptions from the service reach the caller.
        /// </summary>
        private WeblogList ReadWeblogs(NPWeblogAccount account)
        {
            WeblogList weblogs = new WeblogList();
            ILBObjectEnum list = postService.GetWeblogs(account.LBWeblogAccount);
            for (int i = 0; i < list.GetCount(); i++)
            {
                NPWeblog weblog = new NPWeblog((LBDomainObjectsLib.ILBWeblogs)list.GetAt(i), account.WAUID);
                // The earlier selection is carried over by title, using the first old weblog with
                // that title. A weblog renamed on the server loses its mark.
                NPWeblog before = account.Weblogs == null ? null : account.Weblogs.Find(w => w.Title == weblog.Title);
                weblog.SelectedWeblog = before != null && before.SelectedWeblog;
                weblogs.Add(weblog);
            }
            return weblogs;
        }

        /// <summary>
        /// Returns one more than the highest WAUID in use: 1 when there are no accounts, 5 for
        /// WAUIDs 1 and 4. Ids freed by deleting an account can come back.
        /// </summary>
        private int NextWAUID()
        {
            int max = 0;
            foreach (NPWeblogAccount account in _accounts)
            {
                max = Math.Max(max, account.WAUID);
            }
            return max + 1;
        }

        /// <summary>
        /// Flattens the weblogs in account order; an account whose Weblogs is null adds nothing.
        /// </summary>
        private void RebuildWeblogs()
        {
            _weblogs.Clear();
            foreach (NPWeblogAccount account in _accounts)
            {
                if (account.Weblogs != null)
                {
                    foreach (NPWeblog weblog in account.Weblogs)
                    {
                        _weblogs.Add(weblog);
                    }
                }
            }
        }

        private void LoadAccounts()
        {
            System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(WeblogAccounts));
            try
            {
                // A missing file means no accounts yet, not an error.
                if (File.Exists(_accountFile))
                {
                    using (FileStream file = new FileStream(_accountFile, FileMode.Open, FileAccess.Read))
                    {
                        _accounts = (WeblogAccounts)reader.Deserialize(file);
                    }
                }
                else
                {
                    _accounts = new WeblogAccounts();
                }
            }
            catch (Exception ex)
            {
                // An unreadable or invalid file is logged, and an empty collection is used instead
                // of failing.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                _accounts = new WeblogAccounts();
            }
        }

        private void SaveAccounts()
        {
            System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(WeblogAccounts));
            // StreamWriter overwrites the whole file. Failures are not caught here, so they reach
            // the caller.
            using (StreamWriter file = new StreamWriter(_accountFile))
            {
                writer.Serialize(file, _accounts);
            }
        }
    }
}
