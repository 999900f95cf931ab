/*
 * Lets the user type a licence key, looks it up through the activation service on every change and
 * shows whether the key is valid, which company it is for and when it expires. The LicenceKey
 * setter is the single place that refreshes the cached licence details and raises change
 * notifications for every dependent property, including the computed visibility and expiry-string
 * ones. The Activate command hands the cached details to the service. On success it installs a new
 * home presenter; otherwise it shows a localized warning. An optional back button returns to the
 * global settings screen.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Licences.Entities;
using Almevo.DiabetesCare.Shell.Commands;
using Almevo.DiabetesCare.Shell.Presenters.Infrastructure;
using Almevo.DiabetesCare.Shell.Views;
using StructureMap;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    internal class ActivationPresenter : AbstractPresenter, ILocTechRes
    {
        private readonly IActivationService _activationService;
        /// <summary>
        /// Caches the service's answer for the current key. Null means no valid licence, and every
        /// validity-dependent property reads this field or the values copied from it.
        /// </summary>
        private LicenceDetails _licenceDetails;

        public ActivationPresenter(IApplicationContext applicationContext, bool showBackButton)
            : base(applicationContext)
        {
            _activationService = ObjectFactory.GetInstance<IActivationService>();
            SetView(new ActivationView());

            if (showBackButton)
            {
                // The back button is only added when the caller asks for it, and it runs the
                // BackToSettings command.
                AddButton(LocalizedTechnicalTextsService.Loc(this,"TxtBackToSettings"), "Media/back.png", BackToSettings);
            }
        }

        public ICommand BackToSettings
        {
            get
            {
                // A new command is built on each read; executing it opens a fresh settings
                // presenter.
                return new DelegateCommand(() => ApplicationContext.Open(new GlobalSettingsPresenter(ApplicationContext)));
            }
        }

        private string _licenceKey;
        public string LicenceKey
        {
            get { return _licenceKey; }
            set
            {
                _licenceKey = value;
                // Every assignment asks the service again, even when the same text is set twice. A
                // null answer is treated as an invalid key and clears the company and expiry.
                _licenceDetails = _activationService.GetActivationDetails(_licenceKey);

                if (_licenceDetails != null)
                {
                    IsKeyValid = true;
                    LicencedCompany = _licenceDetails.Company;
                    LicenceExpiryDate = _licenceDetails.Expiry;
                }
                else
                {
                    IsKeyValid = false;
                    LicencedCompany = "";
                    LicenceExpiryDate = null;
                }

                // The dependent properties are auto-properties or computed getters that raise
                // nothing themselves, so the setter announces all of them here. A property left
                // out of this list would keep showing its old value in the view.
                this.OnPropertyChanged(e => e.LicenceKey);
                this.OnPropertyChanged(e => e.IsKeyValid);
                this.OnPropertyChanged(e => e.CorrectKeyVisibility);
                this.OnPropertyChanged(e => e.WrongKeyVisibility);
                this.OnPropertyChanged(e => e.LicencedCompany);
                this.OnPropertyChanged(e => e.LicenceExpiryDate);
                this.OnPropertyChanged(e => e.LicenceExpiryDateStr);
            }
        }

        public string LicencedCompany { get; set; }

        public DateTime? LicenceExpiryDate { get; set; }

        public string LicenceExpiryDateStr
        {
            get
            {
                // Reads the formatted expiry straight from the cached details, so it only changes
                // when LicenceKey is set.
                return _licenceDetails != null ? _licenceDetails.ExpiryString : "";
            }
        }

        public bool IsKeyValid { get; set; }

        public Visibility CorrectKeyVisibility
        {
            get
            {
                return (IsKeyValid) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility WrongKeyVisibility
        {
            get
            {
                // An empty key counts as neither right nor wrong, so both markers stay hidden
                // until something is typed. Hidden, unlike Collapsed, keeps their layout space.
                return (!IsKeyValid && !string.IsNullOrEmpty(LicenceKey)) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public ICommand Activate
        { 
            get
            {
                return new DelegateCommand(() =>
                {
                    // The service receives whatever details the last key lookup cached.
                    if (_activationService.Activate(_licenceDetails))
                    {
                        var presenter = new HomePresenter(ApplicationContext, false);
                        // The new presenter is registered as home before it is opened, so later
                        // navigation home reaches it.
                        ApplicationContext.ReplaceHomePresenter(presenter);
                        ApplicationContext.Open(presenter);

                    }
                    else
                    {
                        MessageBox.Show(LocalizedTechnicalTextsService.Loc(this, "TxtActivationError"),
                                        LocalizedTechnicalTextsService.Loc(this, "TxtInformation"), MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation);
                    }
                });
            }
        }

        /// <summary>
        /// Inserts a dash after each fourth character while fewer than 23 characters have been
        /// read. For example, a 24-character key becomes six groups of four joined by five dashes,
        /// because at count 24 the limit is passed and no dash follows.
        /// </summary>
        private string SplitIntoSections(string key)
        {
            var sb = new StringBuilder();
            var c = 0;

            foreach (var p in key)
            {
                sb.Append(p);
                c++;
                if (c%4 == 0 && c < 23) sb.Append("-");
            }
            return sb.ToString();
        }
    }
}
