using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Almevo.DiabetesCare.Commons.Repositories;
using Almevo.DiabetesCare.Commons.Services;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Commands;
using Almevo.DiabetesCare.Shell.Views;
using StructureMap;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Export screen, the counterpart of the import screen: writes the whole database to a file
    /// the import reads, encrypted when a password is given, and records the day in the
    /// LastExport setting the home screen's reminder reads. Back returns to the screen that
    /// opened it.
    /// </summary>
    internal class ExportPresenter : AbstractPresenter, ILocTechRes
    {
        private readonly AbstractPresenter _previous;

        public ExportPresenter(IApplicationContext applicationContext)
            : base(applicationContext)
        {
            _previous = applicationContext.CurrentPresenter;
            AddButton(this.Loc("TxtBack"), "Media/back.png", Back);
            SetView(new ExportView());
        }

        public ICommand Back
        {
            get { return new DelegateCommand(() => ApplicationContext.Open(_previous)); }
        }

        public string Password { get; set; }

        public ICommand DoExport
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        // The same file types the import offers for a password or none.
                        var sfd = new System.Windows.Forms.SaveFileDialog
                            {
                                AddExtension = true,
                                OverwritePrompt = true,
                                Filter = string.IsNullOrEmpty(Password) ? "GlucoContro XML|*.xml" : "GlucoContro Encrypted Database|*.bdenc"
                            };
                        if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                            return;
                        DatabaseFile.Write(sfd.FileName, Password);
                        // Written as the home screen parses it.
                        ObjectFactory.GetInstance<ISettingsRepository>().SetKey("LastExport", DateTime.Now.Date.ToString(CultureInfo.InvariantCulture));
                        MessageBox.Show(Application.Current.MainWindow, this.Loc("TxtDataExported"), "GlucoContro",
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                    });
            }
        }
    }
}
