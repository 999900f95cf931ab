/*
 * Code-behind for the visit details view. Its edit handler treats DataContext as the
 * PatientVisitDetailsPresenter and asks it to open the editor for the visit being shown.
 */
namespace Almevo.DiabetesCare.Shell.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using DomainModel.Patients.Entities;
    using DomainModel.Readings.Entities;
    using DomainModel.Repositories.Infrastructure;
    using Presenters;
    using StructureMap;

    /// <summary>
    /// Interaction logic for PatientVisitDetailsView.xaml
    /// </summary>
    internal partial class PatientVisitDetailsView
    {
        public PatientVisitDetailsView()
        {
            this.InitializeComponent();
        }

        private void EditVisit_Click(object sender, RoutedEventArgs e)
        {
            // A direct cast, so a DataContext of another type throws InvalidCastException.
            var presenter = (PatientVisitDetailsPresenter)DataContext;
            presenter.GotoCommentEdit(presenter.Comment.Id);
        }
    }
}
