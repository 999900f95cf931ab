namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// What every presenter is; screens pass themselves on as one when the way back depends on
    /// which presenter they are.
    /// </summary>
    public interface IPresenter
    {
    }
}
