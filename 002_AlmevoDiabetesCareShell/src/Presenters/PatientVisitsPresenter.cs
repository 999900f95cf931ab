/*
 * Lists one patient's visits for a WPF view, loading them once from the comments repository and
 * filtering them in memory. The visit list is cached in a field at construction and is reloaded
 * only by RefreshVisitsList, which then raises change notifications so the view rereads Comments
 * and the date bounds. Setting VisitsTextFilter also raises a change for Comments, whose getter
 * rebuilds the filtered, newest-first list on every read. Commands hand visit creation, editing
 * and details to the patient home presenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Reports;
using Almevo.DiabetesCare.Shell.Commands;
using StructureMap;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    internal class PatientVisitsPresenter : AbstractPartialPresenter, ILocTechRes
    {   
        private readonly Guid _patientId;
        
        private readonly ICommentsRepository _commentsRepository;

        private int _page;
        private const int PageSize = 50;

        private readonly string VISITSEARCH_WATERMARK = LocalizedTechnicalTextsService.Loc("TxtSearchVisit");
        private readonly PatientHomePresenter _patientHomePresenter;
        private string _visitsTextFilter;
        private IList<PatientComment> _patientVisits;

        public PatientVisitsPresenter(IApplicationContext applicationContext,Guid patientId, PatientHomePresenter homePresenter)
            : base(applicationContext)
        {
            _patientHomePresenter = homePresenter;
            _patientId = patientId;
            _commentsRepository = ObjectFactory.GetInstance<ICommentsRepository>();
            // Visits are read once here, so later changes show only after RefreshVisitsList.
            _patientVisits = _commentsRepository.FindVisits(_patientId);
            CurrentPatient = ObjectFactory.GetInstance<IPatientRepository>().Get(patientId);
            SetView(new Views.PatientVisitsView());
        }

        #region Searching

        /// <summary>
        /// Doubled spaces in the filter split into empty words, and an empty word matches every
        /// visit, so extra spaces don't narrow the results.
        /// </summary>
        public string VisitsTextFilter
        {
            set
            {
                // Text equal to the localized search watermark becomes a null filter, so every
                // visit shows. The value must not be null, since Equals is called on it.
                _visitsTextFilter = value.Equals(VISITSEARCH_WATERMARK) ? null : value;
                this.OnPropertyChanged(p => p.Comments);
            }
            get { return _visitsTextFilter; }
        }

        #endregion

        #region Comments List

        public DateTime? MaxDate
        {
            // Both date bounds query the repository on every read instead of using the cached
            // list.
            get { return _commentsRepository.GetVisitsMaxDate(_patientId); }
        }

        public DateTime? MinDate
        {
            get { return _commentsRepository.GetVisitsMinDate(_patientId); }
        }


        public IList<PatientComment> Comments
        {
            get
            {
                // The thread culture is aligned with the application culture before any dates are
                // formatted. Day names, month names and short date order then match the chosen
                // language when the filter compares them.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name != GlobalizationService.CurrentCultureName)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = GlobalizationService.CurrentCultureInfo;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = GlobalizationService.CurrentCultureInfo;
                }

                // A visit is kept only when every word of the filter occurs in its long date or
                // its short date, in any case, so "3 may" needs both words to match. Dashes count
                // as spaces, which lets a typed date like 3-5-2024 match word by word.
                return _patientVisits.
                Where(v =>
                      string.IsNullOrEmpty(_visitsTextFilter) ||
                      _visitsTextFilter.ToLower().Replace('-', ' ').Split(' ').All(w =>
                                                                         v.Timestamp.ToString("dddd, d MMMM yyyy").ToLower().
                                                                             Contains(w) ||
                                                                         v.Timestamp.ToShortDateString().Contains(w)))
                                                                         .OrderByDescending(v => v.Timestamp)
                .ToList();
            }
        }

        /// <summary>
        /// Reloads the cached visits, then notifies Comments and both date bounds, since all three
        /// depend on the visit data.
        /// </summary>
        public void RefreshVisitsList()
        {
            _patientVisits = _commentsRepository.FindVisits(_patientId);
            this.OnPropertyChanged(p => p.Comments);
            this.OnPropertyChanged(p => p.MinDate);
            this.OnPropertyChanged(p => p.MaxDate);
        }

        #endregion

        #region new/detail/edit Comment from list

        /// <summary>
        /// Each read builds a new command. Creation reuses the edit navigation with Guid.Empty in
        /// place of a visit id.
        /// </summary>
        public ICommand CreateVisit
        {
            get
            {
                return new DelegateCommand(
                  () =>
                  {
                      _patientHomePresenter.GoToVisitEdit(Guid.Empty, this);
                  });
            }
        }

        /// <summary>
        /// The comment Guid comes from the command parameter and goes to the home presenter
        /// together with this presenter.
        /// </summary>
        public ICommand GotoCommentEdit
        {
            get
            {
                return new DelegateCommand<Guid>(commentGuid => _patientHomePresenter.GoToVisitEdit(commentGuid, this));
            }
        }

        /// <summary>
        /// Unlike the edit command, the details command doesn't pass this presenter.
        /// </summary>
        public ICommand GotoCommentDetails
        {
            get
            {
                return new DelegateCommand<Guid>(commentGuid => _patientHomePresenter.GoToVisitDetails(commentGuid));
            }
        }

        #endregion

        #region Patient

        /// <summary>
        /// Loaded once in the constructor from the patient repository.
        /// </summary>
        public Patient CurrentPatient { get; private set; }

        #endregion
    }
}
