/*
 * Code-behind for a patient editing form. The constructor fills the form's lists and wires its
 * handlers. The birth date is picked with three year, month and day combo boxes, and CombosToDate
 * turns them into Patient.BirthDate on the AbstractEditPatientPresenter held in DataContext.
 * IsValid combines the form's binding validation with that date check. The handlers cast
 * DataContext to that presenter and read its Patient, so it must be set before Loaded and before
 * the expander first lays out.
 */
using System;
using System.Threading;
using Almevo.DiabetesCare.Shell.Presenters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.VisualStyles;
using System.Windows.Input;
using ShellLogic.Controls;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Globalization.ValidationsLocalization.PersonalIdentity;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Patients.Enums;

using Almevo.DiabetesCare.Shell.Views.Validations;
using Timer = System.Windows.Forms.Timer;

namespace Almevo.DiabetesCare.Shell.Views
{
    public partial class EditPatientView:ILocTechRes
    {
        public EditPatientView()
        {
            InitializeComponent();
            // Four patient type entries are added, and the first is selected by default.
            TypeList.Items.Add(this.Loc("TxtTypeListItem1"));
            TypeList.Items.Add(this.Loc("TxtTypeListItem2"));
            TypeList.Items.Add(this.Loc("TxtTypeListItem3"));
            TypeList.Items.Add(this.Loc("TxtTypeListItem4"));
            TypeList.SelectedIndex = 0;

            comboSeight.Items.Add(this.Loc("TxtcomboSeightItem1"));
            // For ru-RU, item 2 is left out and item 11 is added at the end. Both cultures end
            // with ten entries, but an index past the first can point to a different entry
            // depending on culture.
            if (!GlobalizationService.CurrentCultureName.Equals("ru-RU"))
            {
                comboSeight.Items.Add(this.Loc("TxtcomboSeightItem2"));
            }
            comboSeight.Items.Add(this.Loc("TxtcomboSeightItem3"));
            comboSeight.Items.Add(this.Loc("TxtcomboSeightItem4"));
            comboSeight.Items.Add(this.Loc("TxtcomboSeightItem5"));
            comboSeight.Items.Add(this.Loc("TxtcomboSeightItem6"));
            comboSeight.Items.Add(this.Loc("TxtcomboSeightItem7"));
            comboSeight.Items.Add(this.Loc("TxtcomboSeightItem8"));
            comboSeight.Items.Add(this.Loc("TxtcomboSeightItem9"));
            comboSeight.Items.Add(this.Loc("TxtcomboSeightItem10"));

            if (GlobalizationService.CurrentCultureName.Equals("ru-RU"))
            {
                comboSeight.Items.Add(this.Loc("TxtcomboSeightItem11"));
            }

            // A collapsed placeholder sits at index 0 of comboBox1 to comboBox4. It is hidden in
            // the dropdown but still counts for indexes, so the later SelectedIndex = 0 calls show
            // the placeholder text rather than a year or unit.
            var cbi = new ComboBoxItem() { Visibility = System.Windows.Visibility.Collapsed, Content = this.Loc("TxtCbiContent") };
            comboBox1.Items.Add(cbi);

            var cbii = new ComboBoxItem() { Visibility = System.Windows.Visibility.Collapsed, Content = this.Loc("TxtCbiContent") };
            comboBox2.Items.Add(cbii);

            var cbiii = new ComboBoxItem() { Visibility = System.Windows.Visibility.Collapsed, Content = this.Loc("TxtCbiContent") };
            comboBox3.Items.Add(cbiii);

            var cbiv = new ComboBoxItem() { Visibility = System.Windows.Visibility.Collapsed, Content = this.Loc("TxtCbiContent") };
            comboBox4.Items.Add(cbiv);

            // Years run from the current year down to 1901, and the loop stops before 1900. In
            // comboBoxSinceDate, index 0 is the current year.
            for (int i = DateTime.Now.Year; i > 1900; i--)
            {
                comboBoxSinceDate.Items.Add(i.ToString());
                comboBox1.Items.Add(i.ToString());
                comboBox2.Items.Add(i.ToString());
            }

            comboBoxSinceDate.SelectedIndex = 0;
            comboBox1.SelectedIndex = 0;
            comboBox2.SelectedIndex = 0;

            comboBox3.Items.Add(this.Loc("TxtComboBox3Units1"));
            comboBox3.Items.Add(this.Loc("TxtComboBox3Units2"));
            comboBox3.SelectedIndex = 0;

            comboBox4.Items.Add(this.Loc("TxtComboBox4Units1"));
            comboBox4.Items.Add(this.Loc("TxtComboBox4Units2"));
            comboBox4.SelectedIndex = 0;

            // comboYear holds int values, not strings. CombosToDate calls ToString and parses, so
            // either form works.
            for (int y = DateTime.Now.Year; y > 1900; y--)
                comboYear.Items.Add(y);

            for (int m = 1; m <= 12; m++)
                comboMonth.Items.Add(m);

            // Days are always 1 to 31 whatever the month. Impossible pairs such as month 2 with
            // day 30 fail in the DateTime constructor and are caught in CombosToDate.
            for (int d = 1; d <= 31; d++)
                comboDay.Items.Add(d);

            // Each selection change writes the birth date to the patient at once if it is valid,
            // and otherwise shows the validation text.
            comboDay.SelectionChanged += (s, e) => CombosToDate();
            comboYear.SelectionChanged += (s, e) => CombosToDate();
            comboMonth.SelectionChanged += (s, e) => CombosToDate();
            // Copies the patient's type into TypeList whenever a presenter with a non-null Patient
            // is attached.
            DataContextChanged += (sender, e) =>
            {
                if (DataContext == null) return;
                if (((AbstractEditPatientPresenter)DataContext).Patient == null)  return;

                Patient patient = ((AbstractEditPatientPresenter)DataContext).Patient;

                TypeList.SelectedValue = patient.Type;
            };

            exp.LayoutUpdated += exp_LayoutUpdated;
            Loaded += EditPatientView_Loaded;
            textBox28.PreviewTextInput += TextBox28_OnPreviewTextInput;

            NationalityComboBox.SelectionChanged += NationalityComboBox_SelectionChanged;
        }

        private void NationalityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assumes the nationality items are ComboBoxItems whose Tag names the format. A null
            // event argument is passed because no text change took place.
            LocalizedPeselFormatHelper.ApplyFormattingOnTextChanged(textBox28, null, ((ComboBoxItem)NationalityComboBox.SelectedItem).Tag.ToString());
        }

        private void exp_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires often, so _initialized limits this to the first layout after the
            // expander opens. Sex is set to None, change is raised, then the old value is restored
            // and change is raised again. This makes bindings inside the expander re-read Sex.
            if (exp.IsExpanded && !_initialized)
            {
                var s = ((AbstractEditPatientPresenter) DataContext).Patient.Sex;
                ((AbstractEditPatientPresenter)DataContext).Patient.Sex = Sex.None;
                ((AbstractEditPatientPresenter) DataContext).OnPropertyChanged(p => p.Patient);
                ((AbstractEditPatientPresenter) DataContext).Patient.Sex = s;
                ((AbstractEditPatientPresenter) DataContext).OnPropertyChanged(p => p.Patient);
                _initialized = true;
            }
        }
        void EditPatientView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // MinValue means no birth date is set, so the combos default to the current year,
            // month 1, day 1.
            if (((AbstractEditPatientPresenter) DataContext).Patient.BirthDate == DateTime.MinValue)
            {
                comboDay.SelectedIndex = 0;
                comboMonth.SelectedIndex = 0;
                comboYear.SelectedIndex = 0;
            }
            CombosToDate();

            sender.ReupdateSourceOnWindowLoad(e);
            textBox1.Focus();
        }

        public bool IsValid
        {
            get
            {
                // Because of short-circuiting, CombosToDate runs, and writes BirthDate, only when
                // the binding validation passes.
                return ValidationHelpers.IsValid(this) && CombosToDate();
            }

        }


        private bool _initialized;

        private bool CombosToDate()
        {
            // If any of the three boxes has no selection, the date is invalid and the patient is
            // not touched.
            if (comboYear.SelectedItem == null || comboMonth.SelectedItem == null || comboDay.SelectedItem == null)
                return false;

            try
            {
                DateTime date = new DateTime(int.Parse(comboYear.SelectedItem.ToString()), int.Parse(comboMonth.SelectedItem.ToString()), int.Parse(comboDay.SelectedItem.ToString()));
                // Today and later dates go through the same catch path as unparsable or impossible
                // dates. On failure, BirthDate keeps its previous value.
                if (date.Date >= DateTime.Now.Date)
                {
                    throw new Exception();
                }

                
                ((AbstractEditPatientPresenter) DataContext).Patient.BirthDate = date;
                ValidationTextBlock.Visibility = System.Windows.Visibility.Hidden;
                return true;
            }
            catch
            {
                ValidationTextBlock.Visibility = System.Windows.Visibility.Visible;
                return false;
            }
        }

        private void checkBox3_Checked(object sender, RoutedEventArgs e) {
          
        }

        private void textBox28_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // A failed check turns BirthDateEnabled on, and this handler never turns it back off.
            if (!ValidationHelpers.IsValid(textBox28))
            {
                ((AbstractEditPatientPresenter) DataContext).BirthDateEnabled = true;
            }
            LocalizedPeselFormatHelper.ApplyFormattingOnTextChanged(sender, e, ((ComboBoxItem) NationalityComboBox.SelectedItem).Tag.ToString());
        }

        private void TextBox20_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int result;
            // Any typed text that does not parse as an integer is blocked, so only digits get into
            // the box.
            if (!int.TryParse(e.Text, out result))
            {
                e.Handled = true;
            }
        }

        private void TextBox28_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // "/" is let through only when the caret is at index 6, after six characters. Every
            // other non-digit is blocked.
            if (e.Text.Equals("/") && textBox28.CaretIndex == 6)
            {
                return;
            }
            int result;
            if (!int.TryParse(e.Text, out result))
            {
                e.Handled = true;
            }
        }
    }
}
