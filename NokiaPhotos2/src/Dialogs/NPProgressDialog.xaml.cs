using System.ComponentModel;
using System.Windows;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// Progress of a long job. With a client (SetClient), StartWorking runs the client's Work on a
    /// BackgroundWorker; its ReportProgress calls move the bar (a string state becomes
    /// ProgressText), Cancel asks it to stop, and when it ends Result holds what Work returned and
    /// the dialog closes (OK unless cancelled or failed). Without a client the owner drives the
    /// bar through ProgressValue/ProgressText and hides the dialog itself.
    /// </summary>
    public partial class NPProgressDialog : NPDialogBase
    {
        private NPWorkerClient _client;
        private BackgroundWorker _worker;
        private bool _isModal = true;
        private bool? _finished;

        /// <summary>
        /// Raised when the user cancels.
        /// </summary>
        public event RoutedEventHandler Cancel;

        /// <summary>
        /// Raised when the client's work has ended.
        /// </summary>
        public event RunWorkerCompletedEventHandler BackgroundWorkCompleted;

        public NPProgressDialog()
        {
            InitializeComponent();
            ContentRendered += delegate { if (_finished.HasValue) Finish(); };
        }

        public NPProgressDialog(bool isModal)
            : this()
        {
            IsModal = isModal;
        }

        /// <summary>
        /// A dialog that is not modal has no owner, so the main window stays usable.
        /// </summary>
        public bool IsModal
        {
            get { return _isModal; }
            set
            {
                _isModal = value;
                if (!value)
                {
                    Owner = null;
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
        }

        public string ProgressMessage
        {
            get { return ProgMessage.Text; }
            set { ProgMessage.Text = value; }
        }

        public string ProgressText
        {
            get { return ProgItemText.Text; }
            set { ProgItemText.Text = value; }
        }

        public double ProgressValue
        {
            get { return ProgBar.Value; }
            set { ProgBar.Value = value; }
        }

        /// <summary>
        /// What the client's Work returned; null until it has ended.
        /// </summary>
        public object Result { get; private set; }

        public void SetClient(NPWorkerClient client)
        {
            _client = client;
        }

        public void StartWorking()
        {
            StartWorking(null);
        }

        public void StartWorking(object param)
        {
            if (_client == null)
                return;
            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += OnDoWork;
            _worker.ProgressChanged += OnProgressChanged;
            _worker.RunWorkerCompleted += OnWorkCompleted;
            _worker.RunWorkerAsync(param);
        }

        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = _client.Work(e.Argument, (BackgroundWorker)sender, e);
            }
            finally
            {
                _client.Dispose();
            }
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressValue = e.ProgressPercentage;
            if (e.UserState is string)
                ProgressText = (string)e.UserState;
        }

        private void OnWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _worker = null;
            bool ok = e.Error == null && !e.Cancelled;
            if (ok)
                Result = e.Result;
            if (BackgroundWorkCompleted != null)
                BackgroundWorkCompleted(this, e);
            NPDialogResult = ok ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Cancel;
            _finished = ok;
            // Work that ends before the dialog is shown closes it as soon as it shows.
            if (IsVisible)
                Finish();
        }

        private void Finish()
        {
            // Setting DialogResult closes a dialog shown with ShowDialog; one shown with Show is
            // closed directly.
            try
            {
                DialogResult = _finished.Value;
            }
            catch (System.InvalidOperationException)
            {
                Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (_worker != null && _worker.IsBusy)
                _worker.CancelAsync();
            if (Cancel != null)
                Cancel(this, e);
        }
    }
}
