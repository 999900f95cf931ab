using System;
using System.Windows.Input;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Commands;
using Almevo.DiabetesCare.Shell.Presenters;
using Almevo.DiabetesCare.ShellLogic.Views;

namespace Almevo.DiabetesCare.ShellLogic.Presenters
{
    /// <summary>
    /// Base of the wizards, the screens that lead through a sequence of steps: the current step's
    /// view, Next, which runs the step's action, and Cancel, back to the screen the wizard was
    /// started from (the first wizard's, when one wizard leads on to another).
    /// </summary>
    internal abstract class AbstractWizardPrezenter : AbstractPresenter, ILocTechRes
    {
        private readonly AbstractPresenter _start;
        private Action _next;

        protected AbstractWizardPrezenter(IApplicationContext applicationContext)
            : base(applicationContext)
        {
            var wizard = applicationContext.CurrentPresenter as AbstractWizardPrezenter;
            _start = wizard != null ? wizard._start : applicationContext.CurrentPresenter;
            SetView(new WizardView());
        }

        /// <summary>
        /// A step without a DataContext of its own binds to the wizard.
        /// </summary>
        public object CurrentStep { get; private set; }

        public string Message { get; private set; }

        public bool IsWorking { get; private set; }

        public ICommand Next
        {
            get { return new DelegateCommand(() => _next(), () => !IsWorking && _next != null); }
        }

        public ICommand Cancel
        {
            get { return new DelegateCommand(Leave, () => !IsWorking); }
        }

        public void ShowStep(object step, Action next)
        {
            CurrentStep = step;
            _next = next;
            Message = null;
            OnPropertyChanged(string.Empty);
        }

        protected virtual void Leave()
        {
            ApplicationContext.Open(_start);
        }

        /// <summary>
        /// Runs work on a worker thread while the step shows it is busy. Back on the UI thread, done
        /// runs when work returned true; otherwise the step shows the text of failureKey, or the
        /// message of what work threw.
        /// </summary>
        protected void RunInThread(Func<bool> work, Action done, string failureKey)
        {
            IsWorking = true;
            Message = null;
            OnPropertyChanged(string.Empty);
            ServiceBroker.RunInThread(GetType().Name, true, () =>
                {
                    string message;
                    try
                    {
                        message = work() ? null : LocalizedTechnicalTextsService.Loc(this, failureKey);
                    }
                    catch (Exception e)
                    {
                        message = e.Message;
                    }
                    ApplicationContext.UIDispatcher.Invoke((Action)(() =>
                        {
                            IsWorking = false;
                            Message = message;
                            OnPropertyChanged(string.Empty);
                            if (message == null)
                                done();
                        }));
                });
        }
    }
}
