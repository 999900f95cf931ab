using System;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Export screen, the counterpart of the import screen.
    /// </summary>
    internal class ExportPresenter : AbstractPresenter
    {
        public ExportPresenter(IApplicationContext applicationContext)
            : base(applicationContext)
        {
            throw new NotImplementedException();
        }
    }
}
