namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Base of the panels that a screen embeds through their View.Body; the shell never opens
    /// them, so their toolbar stays unused.
    /// </summary>
    public abstract class AbstractPartialPresenter : AbstractPresenter
    {
        protected AbstractPartialPresenter(IApplicationContext applicationContext)
            : base(applicationContext)
        {
        }
    }
}
