namespace Almevo.DiabetesCare.Shell.Presenters
{
    using System;
    using System.Windows.Input;
    using Commands;
    using Commons;
    using DomainModel.Patients.Entities;
    using Globalization;
    using Infrastructure;
    using StructureMap;
    using Views;

    /// <summary>
    /// Presenter for PatientVisitEditView.
    /// </summary>
    internal class PatientVisitEditPresenter : AbstractPartialPresenter
    {
        private readonly ICommentsRepository _commentsRepository;
        private readonly PatientHomePresenter _patientHomePresenter;
        /// <summary>
        /// Back navigation depends on the runtime type of this presenter; only
        /// PatientVisitsPresenter and PatientVisitDetailsPresenter are handled, and any other type
        /// throws when the user goes back or saves an edit.
        /// </summary>
        private readonly IPresenter _sourcePresenter;

        /// <summary>
        /// Initializes a new instance of the <see cref="PatientVisitEditPresenter" /> class.
        /// </summary>
        /// <param name="applicationContext">The global application context.</param>
        /// <param name="visitId">Comment/Visit id. If Guid.Empty - model is brand new. Otherwise - exists.</param>
        /// <param name="homePresenter">Main patient home view.</param>
        /// <param name="srcPresenter">The presenter that opened this view.</param>
        public PatientVisitEditPresenter(IApplicationContext applicationContext, Guid visitId, 
            PatientHomePresenter homePresenter, IPresenter srcPresenter)
            : base(applicationContext)
        {
            _sourcePresenter = srcPresenter;
            _patientHomePresenter = homePresenter;

            // The view is set before Comment is loaded, so the raise on Comment below is what
            // makes the bindings read the loaded or new entity.
            SetView(new PatientVisitEditView());

            _commentsRepository = ObjectFactory.GetInstance<ICommentsRepository>();
            if (visitId != Guid.Empty)
            {// Comment exists.
                Comment = _commentsRepository.Get(visitId);
            }
            else
            {// Model is brand new.
                Comment = new PatientComment();
            }
            // Comment is a plain auto-property that raises no change notification itself, so the
            // view learns of the value only through this call.
            this.OnPropertyChanged(p => p.Comment);
        }

        /// <summary>
        /// Patient comment entity this view bound to.
        /// </summary>
        public PatientComment Comment { get; set; }

        /// <summary>
        /// Gets the visit date.
        /// </summary>
        public DateTime VisitDate
        {
            get
            {
                // A new comment has no stored time, so the current time is shown and changes on
                // each read; the real timestamp is fixed only on first save.
                if(Comment.Id != Guid.Empty)
                { // Comment exists.
                    return Comment.Timestamp;
                }
                // Brand new Comment something meaningful should be returned.
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Gets the back to visits command.
        /// </summary>
        public ICommand BackToVisits
        {
            get
            {
                return new DelegateCommand(() => BackToSourceView());
            }
        }

        /// <summary>
        /// Returns to the page that activated this presenter.
        /// </summary>
        private void BackToSourceView()
        {
            if(_sourcePresenter is PatientVisitsPresenter)
            {
                _patientHomePresenter.GoToVisitsList(false);
            }
            else if(_sourcePresenter is PatientVisitDetailsPresenter)
            {
                _patientHomePresenter.GoToVisitDetails(Comment.Id);
            }
            else
            {
                throw new NotImplementedException(
                    string.Format("Unsupported source presenter: {0}", _sourcePresenter.GetType()));
            }
        }

        /// <summary>
        /// Gets the save or update command.
        /// If Comment.Id is Guid.Empty this is brand new comment. Else - the existing one.
        /// </summary>
        public DelegateCommand SaveOrUpdateVisit
        {
            get
            {
                return new DelegateCommand(() =>
                                               {
                                                   // Here a comment counts as new when it has no
                                                   // patient yet, whereas VisitDate decides by Id.
                                                   if(Comment.PatientId == Guid.Empty)
                                                   { // New comment.
                                                       Comment.PatientId = _patientHomePresenter.Patient.Id;
                                                       // Timestamp and offset are set only on the first
                                                       // save; later edits keep the original visit time.
                                                       Comment.Timestamp = DateTime.Now;
                                                       Comment.TimestampUtcOffset = GlobalizationService.UtcOffset;
                                                       _commentsRepository.AddPatientComment(Comment.PatientId, Comment);
                                                       // A newly added comment always moves on to its
                                                       // details view, not back to the presenter that
                                                       // opened this one.
                                                       _patientHomePresenter.GoToVisitDetails(Comment.Id);
                                                   }
                                                   else
                                                   { // Existing comment.
                                                       _commentsRepository.Edit(Comment);
                                                       BackToSourceView();
                                                   }
                                               });
            }
        }
    }
}
