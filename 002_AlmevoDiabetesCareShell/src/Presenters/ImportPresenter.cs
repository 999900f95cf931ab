/*
 * Runs a database import: the user picks Override or Keep and may give a password, and `DoImport`
 * opens a file dialog whose filter depends on whether a password was entered. The chosen file goes
 * to a `DatabaseImporter` on a background thread. `IsWorking` is switched on and off through the
 * UI dispatcher around the import, and `ImportFinished` reports the result. The back button is
 * disabled while the import is in progress and re-enabled on cancel or completion.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Commons.Services;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Commands;
using Almevo.DiabetesCare.Shell.Presenters.Infrastructure;
using Almevo.DiabetesCare.Shell.Views;

namespace Almevo.DiabetesCare.Shell.Presenters {
    internal class ImportPresenter : AbstractPresenter, ILocTechRes {
        /// <summary>
        /// The same label is used to add the button and later to disable and enable it, so they
        /// must match.
        /// </summary>
        private readonly string BACK_BTN_LABEL = LocalizedTechnicalTextsService.Loc("TxtBackToSettings");

        public ImportPresenter(IApplicationContext applicationContext) : base(applicationContext) {
            AddButton(BACK_BTN_LABEL, "Media/back.png", BackToSettings);

            SetView(new ImportView(), View.ToolbarElements);
        }

        public ICommand BackToSettings {
            get { return new DelegateCommand(() => ApplicationContext.Open(new GlobalSettingsPresenter(ApplicationContext))); }
        }

        /// <summary>
        /// `Override` is passed to the importer; `Keep` only takes part in the command's
        /// can-execute check.
        /// </summary>
        public bool Override { get; set; }
        public bool Keep { get; set; }
        /// <summary>
        /// Plain auto-property, so every change is followed by an explicit `OnPropertyChanged` to
        /// update bindings.
        /// </summary>
        public bool IsWorking { get; set; }
        public string Password { set; get; }

        public ICommand DoImport {
            get {
                return new DelegateCommand(
                    () => {
                        DisableButton(BACK_BTN_LABEL);
                        System.Windows.Forms.OpenFileDialog openFile = new System.Windows.Forms.OpenFileDialog();

                        // A null or empty password selects the XML filter; any password selects
                        // the encrypted-file filter.
                        if (string.IsNullOrEmpty(Password)) {
                            openFile.Filter = "GlucoContro XML|*.xml";
                        } else {
                            openFile.Filter = "GlucoContro Encrypted Database|*.bdenc";
                        }

                        openFile.Title = LocalizedTechnicalTextsService.Loc(this, "TxtChooseDatabaseFile");
                        
                        if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                            // Takes `Override` and `Password` as they are when the file is chosen;
                            // changes made later do not reach this import.
                            DatabaseImporter importer = new DatabaseImporter { Override = Override, Password = Password };

                            // Written on the worker thread and read in the second `Invoke`. That
                            // call runs synchronously after `Import` returns, so it sees the final
                            // value.
                            bool result = false;
                            ServiceBroker.RunInThread(
                                "Import",
                                true,
                                delegate {
                                             ApplicationContext.UIDispatcher.Invoke(
                                                 new Action(() => {
                                                                  IsWorking = true;
                                                                  OnPropertyChanged(p => p.IsWorking);
                                                              }));
                                             result = importer.Import(openFile.FileName);
                                             ApplicationContext.UIDispatcher.Invoke(
                                                 new Action(() => {
                                                                  IsWorking = false;
                                                                  OnPropertyChanged(p => p.IsWorking);
                                                          
                                                                  ImportFinished(result);
                                                              }));
                                         });
                        } else {
                            // The button was disabled before the dialog opened, so cancelling must
                            // re-enable it here.
                            EnableButton(BACK_BTN_LABEL);
                        }
                    },
                    () => Override || Keep);
            }
        }

        void ImportFinished(bool result) {
            if(result) {
                MessageBox.Show(
                    Application.Current.MainWindow,
                    LocalizedTechnicalTextsService.Loc(this, "TxtDataImported"),
                    "GlucoContro", MessageBoxButton.OK, MessageBoxImage.Information);
            } else {
                // A failed import shows four localized paragraphs separated by blank lines.
                string messageText = LocalizedTechnicalTextsService.Loc(this, "TxtWrongFileFormat") + Environment.NewLine + Environment.NewLine
                    + Environment.NewLine + LocalizedTechnicalTextsService.Loc(this, "TxtSelectedFileWrong") + Environment.NewLine + Environment.NewLine
                    + LocalizedTechnicalTextsService.Loc(this, "TxtSelectedFileNotCompatible") + Environment.NewLine + Environment.NewLine
                    + LocalizedTechnicalTextsService.Loc(this, "TxtSelectedFileEncrypted");

                MessageBox.Show(Application.Current.MainWindow, messageText,
                                LocalizedTechnicalTextsService.Loc(this, "TxtExportProblem"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }   
            
            // Runs after both success and failure, ending the lock started in `DoImport`.
            EnableButton(BACK_BTN_LABEL);
        }
    }
}
