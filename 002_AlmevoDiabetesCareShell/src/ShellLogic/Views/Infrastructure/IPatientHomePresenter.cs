namespace Almevo.DiabetesCare.ShellLogic.Views.Infrastructure
{
    /// <summary>
    /// A patient's home screen.
    /// </summary>
    internal interface IPatientHomePresenter
    {
    }
}
