/*
 * Two one-way converters that turn a PatientSummary into display text for the patient list,
 * returning the localized "TxtNoDataShortcut" text when the field is missing. A null value
 * converts to null, and ConvertBack always throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Presenters;

namespace Almevo.DiabetesCare.Shell.Views {
	public class AddressConverter : IValueConverter, ILocTechRes {
		private string _original = string.Empty;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (value == null) return null;

			PatientSummary s = (PatientSummary)value;

			// The no-data text is used only when both Street and City are empty.
			if (String.IsNullOrEmpty(s.Street) && String.IsNullOrEmpty(s.City)) {
				return LocalizedTechnicalTextsService.Loc(this, "TxtNoDataShortcut");
			} else {
				// Street "Main St 1" with City "Bern" gives "Main St 1, Bern"; an empty Street
				// gives just "Bern".
				String street = s.Street;
				if (String.IsNullOrEmpty(street) == false) street += ", ";
				street += s.City;
				return street;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}

	public class GlucoseTypeConverter : IValueConverter, ILocTechRes {

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (value == null) return null;
            
			PatientSummary s = (PatientSummary)value;

			// Null or empty Type falls back to the no-data text; any other value is shown as it
			// is.
			if (String.IsNullOrEmpty(s.Type)) {
				return LocalizedTechnicalTextsService.Loc(this, "TxtNoDataShortcut");
			}
			else {
				return s.Type;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}

}
