/*
 * Shows a wait window that starts the given action on a pool thread through the delegate's
 * BeginInvoke once the window has loaded, and refuses every close until that action has ended. The
 * completion callback hops back to the window's dispatcher thread. There it marks the window
 * finished and sets DialogResult from whether EndInvoke rethrew, which closes the window.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Runtime.Remoting.Messaging;


namespace Almevo.DiabetesCare.Shell.Views.Dialogs {
    /// <summary>
    /// Interaction logic for DatabaseSharingConfigurationInProgress.xaml
    /// </summary>
    public partial class DatabaseSharingConfigurationInProgress : Window {
        /// <summary>
        /// Stays false until the completion callback runs on the UI thread; until then the Closing
        /// handler cancels every close.
        /// </summary>
        private bool _finished;

        public DatabaseSharingConfigurationInProgress(Action operationToExecute)
        {
            InitializeComponent();

            Closing += (sender, e) => {
                if (_finished == false)
                    e.Cancel = true;
            };

            Loaded += (sender, e) => {
                            operationToExecute.BeginInvoke(OperationExecuted,null);
                       };
        }

        private void OperationExecuted(IAsyncResult result)
        {
            if (Dispatcher.CheckAccess()) {
                // Must be set before DialogResult, because setting DialogResult closes the window
                // and the Closing handler would cancel that close while this is still false.
                _finished = true;
                // EndInvoke throws what the operation threw; ShowDialog then answers false.
                try {
                    ((Action)((AsyncResult)result).AsyncDelegate).EndInvoke(result);
                    DialogResult = true;
                } catch (Exception) {
                    DialogResult = false;
                }
            } else {
                // The callback first arrives on a pool thread, so it queues itself on the UI
                // thread with the same result and takes the branch above there.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new AsyncCallback(OperationExecuted), result);
            }
        }

    }
}
