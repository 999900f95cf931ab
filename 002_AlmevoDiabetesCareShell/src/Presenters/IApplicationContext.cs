using System.Windows.Threading;
using Almevo.DiabetesCare.Shell.Events;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// The shell that hosts the presenters: navigation, the home screen, restart, the UI
    /// dispatcher, the sharing settings and the event aggregator.
    /// </summary>
    public interface IApplicationContext
    {
        void Open<TPresenter>(TPresenter presenter) where TPresenter : AbstractPresenter;

        /// <summary>
        /// Makes the given presenter the one that NavigateHome shows, without opening it.
        /// </summary>
        void ReplaceHomePresenter(AbstractPresenter homePresenter);

        void NavigateHome(bool refresh = false);

        void Restart();

        AbstractPresenter CurrentPresenter { get; }

        Dispatcher UIDispatcher { get; }

        IDatabaseSharingConfig DatabaseSharingConfig { get; }

        IEventAggregator EventAggregator { get; }
    }
}
