/*
 * Shows one visit, a PatientComment loaded by id, with its readings import sets, and offers
 * commands to delete the visit, withdraw one device's readings, open the readings tab filtered to
 * this visit, or go back. The import-sets and comments repositories come from ObjectFactory; the
 * caller supplies the readings repository and the home presenter. All navigation and refreshing of
 * other screens goes through that home presenter. ImportSets is loaded lazily and cached, and
 * clearing the cache and raising a change notification makes bindings re-query the repository.
 */
namespace Almevo.DiabetesCare.Shell.Presenters
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using Commands;
    using Commons;
    using DomainModel.Patients.Entities;
    using DomainModel.Readings.Entities;
    using DomainModel.Repositories.Infrastructure;
    using StructureMap;
    using Views;
    using Views.Dialogs;


    internal class PatientVisitDetailsPresenter : AbstractPartialPresenter
    {
        private readonly PatientHomePresenter _patientHomePresenter;
        private readonly IReadingsImportSetsRepository _importSetsRepository;
        private readonly ICommentsRepository _visitsRepository;

        private readonly PatientComment _visit;
        private readonly IReadingsRepository _readingsRepository;
        /// <summary>
        /// Cache behind ImportSets; null means not loaded yet or invalidated after a withdrawal.
        /// </summary>
        private IList<ReadingsImportSet> _importSets;

        public PatientVisitDetailsPresenter(IApplicationContext applicationContext, Guid visitId, PatientHomePresenter homePresenter, IReadingsRepository readingsRepository)
            : base(applicationContext)
        {
            _importSetsRepository = ObjectFactory.GetInstance<IReadingsImportSetsRepository>();
            _visitsRepository = ObjectFactory.GetInstance<ICommentsRepository>();

            // The visit is fetched once here, and Comment and every command use this instance;
            // this presenter does not reload it later.
            _visit = _visitsRepository.Get(visitId);

            _patientHomePresenter = homePresenter;

            _readingsRepository = readingsRepository;

            var view = new PatientVisitDetailsView();
            view.Loaded += (s, a) =>
                {
                };
            SetView(view);

            // Notifies bindings so ImportSets is read, which triggers the first load.
            OnPropertyChanged(p => p.ImportSets);
        }

        /// <summary>
        /// Each read of the property builds a new DelegateCommand around the same presenter state.
        /// </summary>
        public ICommand DeleteVisit
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    var confirmationView = new ConfirmDeleteVisit();
                    // ShowDialog returns bool?, so both false and null count as a cancel.
                    if (confirmationView.ShowDialog() == true)
                    {
                        // Held in memory too with the cache on, the visit's readings go from
                        // there through the readings repository.
                        foreach (var importSet in ImportSets)
                            _readingsRepository.RemoveReadingsByVisitAndDevice(_visit.Id, importSet.DeviceSerialNumber);
                        // Readings are removed for each device's import set before the visit
                        // itself is deleted.
                        _visitsRepository.Delete(_visit.Id);
                        _patientHomePresenter.GoToVisitsList(true);
                    }
                }
                                           );
            }
        }

        public ICommand BackToVisits
        {
            get { return new DelegateCommand(() => _patientHomePresenter.GoToVisitsList(false)); }
        }

        public ICommand GoToVisitReadings
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    _patientHomePresenter.SetVisitsFilter(new List<Guid>{_visit.Id});
                    _patientHomePresenter.GotoReadingsTab();
                }, () => ImportSets.Count > 0
                );
            }
        }

        public ICommand WithdrawResults
        {
            get
            {
                // The parameter is a device serial number, the same key as
                // ReadingsImportSet.DeviceSerialNumber used when deleting the visit.
                return new DelegateCommand<string>(DeviceSN =>
                {
                    var confirmationView = new ConfirmResultsWithdraw();
                    if (confirmationView.ShowDialog() == true)
                    {
                        _readingsRepository.RemoveReadingsByVisitAndDevice(_visit.Id, DeviceSN);
                        // Dropping the cache and notifying makes the list reload, so the withdrawn
                        // device's set disappears.
                        _importSets = null;
                        OnPropertyChanged(p => p.ImportSets);
                        _patientHomePresenter.Refresh(true);
                        _patientHomePresenter.SetCalendarDates();
                        _patientHomePresenter.Devices.RefreshSets();
                    }
                }
                );
            }
        }

        public IList<ReadingsImportSet> ImportSets
        {
            get
            {
                if (_importSets == null)
                    _importSets = _importSetsRepository.FindReadingsImportSets(_visit.Id);
                return _importSets;
            }
        }

        public PatientComment Comment
        {
            get { return _visit; }
        }

        public void GotoCommentEdit(Guid commentGuid)
        {
            // Passes this presenter along with the id to the home presenter's edit navigation.
            _patientHomePresenter.GoToVisitEdit(commentGuid, this);
        }
    }
}
