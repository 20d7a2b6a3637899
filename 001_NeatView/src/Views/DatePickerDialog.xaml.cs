/*
 * Takes a view model and sets it as DataContext before InitializeComponent runs.
 */
using NeatView.ViewModels;

namespace NeatView.Views
{
    public partial class DatePickerDialog
    {
        public DatePickerDialog(DatePickerDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
