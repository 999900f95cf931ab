/*
 * Offers the user an application update. Update applies it behind a progress dialog, and Postpone
 * defers it by PostponeDays and opens a new home screen. UpdateManager.Instance is shared state:
 * the constructor points its Progress callback at UpdateProgress, which moves each percentage onto
 * the UI dispatcher. ApplyUpdated runs on a thread-pool thread through delegate BeginInvoke, and
 * UpdateCompleted re-posts itself to the dialog's dispatcher before reading the outcome. On
 * success with an update still available, UpdateAction is queued for application exit and the app
 * shuts down; otherwise the dialog closes and a localized failure message appears.
 */
namespace Almevo.DiabetesCare.Shell.Presenters
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Commands;
    using Globalization;
    using Infrastructure;
    using ShellLogic.Services;
    using Views;
    using Views.Dialogs;

    public class UpdatePresenter : AbstractPresenter, ILocTechRes
    {
        private DownloadUpdateProgress _downloadUpdateProgress;
        /// <summary>
        /// Starts at one day, and PostponeDays exposes it only as whole days.
        /// </summary>
        private TimeSpan _postponeDays;

        public UpdatePresenter(IApplicationContext applicationContext)
            : base(applicationContext)
        {
            SetView(new UpdateView(), null);
            // Progress can be reported from the worker thread, so UpdateProgress must marshal it.
            UpdateManager.Instance.Progress = UpdateProgress;
            _postponeDays = TimeSpan.FromDays(1);
        }

        public ICommand Update
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        DownloadUpdateProgress view = new DownloadUpdateProgress();
                        // The work starts only once the dialog has loaded, so the modal window
                        // exists when completion arrives; the view travels as the async state.
                        view.Loaded += (sender, e) =>
                            {
                                Action applyUpdates = () => UpdateManager.Instance.ApplyUpdated();
                                applyUpdates.BeginInvoke(
                                    UpdateCompleted, view
                                    );
                            };
                        view.DataContext = this;
                        view.Topmost = true;
                        // Blocks until the dialog is closed or the application shuts down.
                        view.ShowDialog();
                    }
                    );
            }
        }

        /// <summary>
        /// On the normal path this runs twice: first on the pool thread, where CheckAccess is
        /// false, then on the dialog's dispatcher.
        /// </summary>
        private void UpdateCompleted(IAsyncResult result)
        {
            var view = result.AsyncState as Window;
            if (view != null)
            {
                if (view.Dispatcher.CheckAccess())
                {
                    // EndInvoke throws what ApplyUpdated threw; such an update counts as failed.
                    var applied = true;
                    // The async delegate is recovered from the AsyncResult so EndInvoke can be
                    // called and any exception observed.
                    try { ((Action)((System.Runtime.Remoting.Messaging.AsyncResult)result).AsyncDelegate).EndInvoke(result); }
                    catch (Exception) { applied = false; }
                    if (applied && UpdateManager.Instance.UpdateAvailable)
                    {
                        // Hooking Exit defers UpdateAction until Shutdown has closed the windows.
                        Application.Current.Exit += (sender, e) => UpdateManager.Instance.UpdateAction();
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        view.Close();
                        MessageBox.Show(
                            LocalizedTechnicalTextsService.Loc(this, "TxtApplicationUpdateCheckFailed")
                            );
                    }
                }
                else
                {
                    // Send is the highest dispatcher priority, so completion is handled ahead of
                    // queued UI work.
                    view.Dispatcher.BeginInvoke(
                        DispatcherPriority.Send, new AsyncCallback(UpdateCompleted), result
                        );
                }
            }
        }

        public ICommand Postpone
        {
            get { return new DelegateCommand(() =>
                                                 {
                                                     UpdateManager.Instance.PosponeUpdate(_postponeDays);
                                                     var homePresenter = new HomePresenter(
                                                         ApplicationContext, false
                                                         );
                                                     // The new home presenter is registered before it is
                                                     // opened.
                                                     ApplicationContext.ReplaceHomePresenter(homePresenter);
                                                     ApplicationContext.Open(homePresenter);
                                                 }, () => PostponeDays != 0);
                }
        }

        public string Progress { get; set; }

        private void UpdateProgress(int progress)
        {
            if (ApplicationContext.UIDispatcher.CheckAccess())
            {
                // For example, 42 becomes "42%".
                Progress = string.Format("{0}%", progress);
                this.OnPropertyChanged(p => p.Progress);
            }
            else
            {
                ApplicationContext.UIDispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action<int>(UpdateProgress), progress);
            }
        }

        public string CurrentVersion
        {
            get
            {
                // This is the version of the assembly that contains this presenter.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string NewVersion
        {
            get { return UpdateManager.Instance.VersionInfo.LatestVersion.ToString(); }
        }

        public int PostponeDays 
        {
            // Days returns only the whole-day component; since the setter takes an int, the value
            // round-trips exactly.
            get { return _postponeDays.Days; }
            set
            {
                _postponeDays = TimeSpan.FromDays(value);
                this.OnPropertyChanged(p => p.PostponeDays);
            }
        }
    }
}
