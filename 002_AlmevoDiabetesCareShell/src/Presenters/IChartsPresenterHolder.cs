namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// A screen that holds a charts panel.
    /// </summary>
    internal interface IChartsPresenterHolder
    {
        IPatientChartsPresenter ChartsPresenter { get; }
    }
}
