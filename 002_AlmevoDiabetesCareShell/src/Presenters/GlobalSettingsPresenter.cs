/*
 * Backs the global settings screen and hosts a patient-norms editor, a `PatientSettingsPresenter`
 * built with `Guid.Empty`, whose view body is exposed through `NormsControl`. The constructor
 * reads the licence details and the current metrics configuration once, and both the metric list
 * and the reset command work from that stored list. The commands open other presenters through
 * `ApplicationContext.Open`, vacuum the database or reset the metrics configuration. Changing
 * `CurrentCulture` switches the language on a background thread from `ServiceBroker`. It sends the
 * screen updates back through `UIDispatcher` and locks the back button and the view body until the
 * new home presenter is in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Commons.Repositories;
using Almevo.DiabetesCare.Commons.Services;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Almevo.DiabetesCare.Entities;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Globalization.MetricsLocalization;
using Almevo.DiabetesCare.Globalization.MetricsLocalization.Configurations;
using Almevo.DiabetesCare.Licences.Entities;
using Almevo.DiabetesCare.Shell.Commands;
using Almevo.DiabetesCare.Shell.Presenters.Infrastructure;
using Almevo.DiabetesCare.Shell.Views;
using Almevo.DiabetesCare.Shell.Views.Dialogs;
using StructureMap;

namespace Almevo.DiabetesCare.Shell.Presenters {
    internal class GlobalSettingsPresenter : AbstractOneStepNavigationPresenter, ILocTechRes {
        /// <summary>
        /// Nested presenter whose view body is shown inside this screen through `NormsControl`.
        /// </summary>
        readonly PatientSettingsPresenter _normsSettings;

        readonly LicenceDetails _licenceDetails;

        /// <summary>
        /// Read once in the constructor; `LocalizableMetrics` and the reset command's can-execute
        /// both use this stored list rather than querying the configuration again.
        /// </summary>
        private readonly List<LocalizableMetric> _currentMetricsConfiguration;

        private Visibility _languageLoadingVisibility = Visibility.Hidden;

        private Visibility _databaseDeletingVisibility = Visibility.Hidden;

        public GlobalSettingsPresenter(IApplicationContext applicationContext) : base(
            applicationContext) {
            _normsSettings = new PatientSettingsPresenter(ApplicationContext, Guid.Empty);
            
            SetView(new GlobalSettingsView());

            // Localized once here; `CurrentCulture` disables and re-enables the back button by
            // this exact string, so both calls must use the same value.
            _backButtonLabel = LocalizedTechnicalTextsService.Loc(this, "TxtBackToPatientsList");


            IActivationService _activationService = ObjectFactory.GetInstance<IActivationService>();
            // Read once at construction; `RefreshLicenseButton` opens the activation screen rather
            // than updating this field.
            this._licenceDetails = _activationService.GetActivationDetails();

            _currentMetricsConfiguration = GlobalizationService.MetricsConfig.GetCurrentMetricsConfiguration();
            
        }

        public object LocalizableMetrics
        {
            get
            {

                 // Builds anonymous objects, so the view binds by the names `MetricLabel`,
                 // `Metric` and `UnitsValues`; each unit key maps to the localized text of its
                 // resource key. For example, a name key that localizes to "Glucose" gives the
                 // label "Glucose:". Every read rebuilds and relocalizes the whole list.
                 var items = _currentMetricsConfiguration
                    .Select(metric => new
                                      {
                                          MetricLabel = LocalizedTechnicalTextsService.Loc(this, metric.MetricNameResourceKey) + ":", 
                                          Metric = metric, 
                                          UnitsValues = metric.AvailableUnits.ToDictionary(i => i.Key, i => LocalizedTechnicalTextsService.Loc(this, i.Value))
                                      })
                    .ToList();
                return items;
            }
        }

        public Visibility LanguageLoadingVisibility {
            get { return _languageLoadingVisibility; }
            set {
                _languageLoadingVisibility = value;
                // Notifies bindings so the loading indicator appears or hides as soon as the value
                // changes.
                this.OnPropertyChanged(p => p.LanguageLoadingVisibility);
            }
        }

        public Visibility DatabaseDeletingVisibility {
            get { return _databaseDeletingVisibility; }
            set {
                _databaseDeletingVisibility = value;
                this.OnPropertyChanged(p => p.DatabaseDeletingVisibility);
            }
        }

        private readonly string _backButtonLabel;

        public LicenceDetails licenceDetails {
            get { return _licenceDetails; }
        }
        public ICommand RefreshLicenseButton {
            // Each read of the property creates a new command instance.
            get { return new DelegateCommand(() => ApplicationContext.Open(new ActivationPresenter(ApplicationContext, true))); }
        }

        public ICommand SetupSharing {
            get { return new DelegateCommand(() => ApplicationContext.Open(new SetupSharingPresenter(ApplicationContext))); }
        }

        public ICommand Export {
            get { return new DelegateCommand(() => ApplicationContext.Open(new ExportPresenter(ApplicationContext))); }
        }

        public ICommand Import {
            get { return new DelegateCommand(() => ApplicationContext.Open(new ImportPresenter(ApplicationContext))); }
        }

        public ICommand Optimize {
            get { return new DelegateCommand(() => {
                                                 // The vacuum runs synchronously on the calling
                                                 // thread, so the confirmation box appears only after
                                                 // it returns.
                                                 NHibernateHelper.VacuumDatabase();
                                                 MessageBox.Show(LocalizedTechnicalTextsService.Loc(this, "TxtDataBaseOptimized"),
                                                                   LocalizedTechnicalTextsService.Loc(this, "TxtOptimalizationFinished"), 
                                                                   MessageBoxButton.OK, 
                                                                   MessageBoxImage.Information);
                                             }); }
        }

        public void DeleteDataBase() {
            NHibernateHelper.DeleteDatabase();
        }

        public Control NormsControl {
            // Yields null when either the nested presenter or its view is absent, so the host
            // shows nothing instead of failing.
            get { return _normsSettings != null && _normsSettings.View != null ? _normsSettings.View.Body : null; }
        }

        public string PrintTemplate {
            get {
                var repo = ObjectFactory.GetInstance<ISettingsRepository>();
                var value = repo.GetKey("PrintTemplate");
                // Only four template names are accepted on read; the setter stores any string, so
                // for example a stored "bar" is reported as "custom".
                if(value.Equals("economic") || 
                   value.Equals("pie") || 
                   value.Equals("column") || 
                   value.Equals("custom")
                  ) {
                    return value;
                }
                else {
                    return "custom";
                }
            }
            set {
                var repo = ObjectFactory.GetInstance<ISettingsRepository>();
                repo.SetKey("PrintTemplate", value);
                this.OnPropertyChanged(p => p.PrintTemplate);
            }
        }

        public string CurrentCulture
        {
            get { return GlobalizationService.CurrentCultureName;}
            set
            {
                var oldValue = CurrentCulture;
                try
                {
                    // Returning here before anything is disabled means choosing the same culture
                    // starts no thread and leaves the screen usable.
                    if (oldValue == value) return;
                    
                    // The back button and the body are locked before the thread starts, and only
                    // the second dispatcher call unlocks them.
                    DisableButton(_backButtonLabel);
                    View.Body.IsEnabled = false;
                    LanguageLoadingVisibility = Visibility.Visible;

                    ServiceBroker.RunInThread("ChangeLanguage", true,
                                              delegate {
                                                           // Runs on the worker thread; the home presenter is
                                                           // rebuilt afterwards on the UI thread, so it is
                                                           // built under the new culture.
                                                           GlobalizationService.CurrentCultureName = value;
                                                           ApplicationContext.UIDispatcher.Invoke(
                                                                                                  new Action(
                                                                                                       () =>{
                                                                                                                ApplicationContext.ReplaceHomePresenter(new HomePresenter(ApplicationContext));
                                                                                                                LanguageLoadingVisibility = Visibility.Hidden;
                                                                                                            }));
                                                           // `Invoke` waits for the first delegate to finish,
                                                           // so the screen is re-enabled only after the home
                                                           // presenter has been replaced.
                                                           ApplicationContext.UIDispatcher.Invoke(
                                                                                                  new Action(
                                                                                                          () =>{
                                                                                                                    EnableButton(_backButtonLabel);
                                                                                                                    View.Body.IsEnabled = true;
                                                                                                                }));
                                                       });
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public ICommand ResetMetricsConfiguration {
            get {
                // Can execute only while at least one metric in the stored snapshot has a custom
                // unit.
                return new DelegateCommand(
                    GlobalizationService.ResetMetricsConfiguration,
                    () => _currentMetricsConfiguration .Any(lm => lm.HasCustomUnit));
            }
        }
    }
}
