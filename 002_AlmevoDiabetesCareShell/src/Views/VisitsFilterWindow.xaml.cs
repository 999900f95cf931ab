/*
 * A dialog for choosing which visits to filter by: each CheckBox under Visits carries a visit Guid
 * in its CommandParameter. On load, boxes whose Guid was passed in by the opener are ticked. On
 * confirm, the ticked Guids are collected and written to the PatientHomePresenter in DataContext.
 * The dialog then closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Almevo.DiabetesCare.Shell.Presenters;

namespace Almevo.DiabetesCare.Shell.Views
{
    /// <summary>
    /// Interaction logic for VisitsFilterWindow.xaml
    /// </summary>
    public partial class VisitsFilterWindow
    {
        private List<Guid> _IdChecked = new List<Guid>();
        
        public VisitsFilterWindow()
        {
            InitializeComponent();
        }

        // form opener sets the current selected values in the listnox
        public VisitsFilterWindow(IList<Guid> selectedVisitsFiltering) 
        {
            InitializeComponent();
            // Only a List<Guid> is kept; any other IList implementation falls back to an empty
            // list, so no box starts ticked.
            _IdChecked = selectedVisitsFiltering as List<Guid> ?? new List<Guid>();
            // Ticking waits for Loaded because the visual tree holding the checkboxes is not
            // searchable before then. The parameterless constructor skips this, leaving boxes as
            // declared.
            Loaded += VisitsFilterWindow_Loaded;
        }

        private void VisitsFilterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SetCheckedVisits();
        }

        private void SetCheckedVisits()
        {
            List<CheckBox> children = FindVisualChildren<CheckBox>(Visits);
            foreach (CheckBox child in children)
            {
                if (_IdChecked.Contains((Guid)child.CommandParameter))
                    child.IsChecked = true;
                else
                {
                    child.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Depth-first recursive walk that adds each node before its descendants; it returns an
        /// empty list, never null, for a null root.
        /// </summary>
        private static List<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            List<T> list = new List<T>();
			if (depObj != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
					if (child != null && child is T)
					{
						list.Add((T)child);
					}
					List<T> childOfChildren = FindVisualChildren<T>(child);
                    if (childOfChildren != null && childOfChildren.Count() > 0)
					{
					    foreach (T item in childOfChildren)
					    {
                            list.Add(item);
					    }
					}
				}
			}
			return list;
		}

        /// <summary>
        /// Copies GlobalCheck's state to every box, including null when GlobalCheck is
        /// indeterminate.
        /// </summary>
        private void CheckAll(object sender, EventArgs e)
        {
            List<CheckBox> children = FindVisualChildren<CheckBox>(Visits);
            foreach (CheckBox child in children)
            {
                if (child.IsChecked.HasValue && child.IsChecked.Value)
                {
                    child.IsChecked = GlobalCheck.IsChecked;
                }
                else
                {
                    child.IsChecked = GlobalCheck.IsChecked;
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilt from scratch, so a list passed to the constructor is not modified.
            _IdChecked = new List<Guid>();
            List<CheckBox> children = FindVisualChildren<CheckBox>(Visits);
            foreach (CheckBox child in children)
            {
                if (child.IsChecked.HasValue && child.IsChecked.Value)
                {
                    _IdChecked.Add((Guid)child.CommandParameter);
                }
            }
            // With 5 boxes and 5 ticked, the index becomes 1 and no Guids are passed. With 2 of 5
            // ticked, the index becomes 0 and SetVisitsFilter receives those 2 Guids. Zero boxes
            // also counts as all ticked.
            if (children.Count == _IdChecked.Count)
                ((PatientHomePresenter)DataContext).ComboBoxVisitFilterSelectedIndex = 1;
            else
            {
                ((PatientHomePresenter)DataContext).ComboBoxVisitFilterSelectedIndex =
                    0;
                ((PatientHomePresenter)DataContext).SetVisitsFilter(_IdChecked);
            }
            DialogResult = true;
            Close();
        }
    }
}
