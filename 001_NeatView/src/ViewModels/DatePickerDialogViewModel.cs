/*
 * Backs a month-view date picker dialog by keeping a selected date and a displayed month, and
 * exposing a grid of day cells built from them. The month commands change the displayed month,
 * which refreshes the header text and rebuilds the grid. Selecting a day updates SelectedDate,
 * then either jumps to that day's month or just re-marks the existing cells. OK and Cancel close
 * the dialog with true or false, and Enter and Esc map to them.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace NeatView.ViewModels
{
	public class DatePickerDialogViewModel : DialogViewModel<DatePickerDialog>
	{
		#region Constructors

		public DatePickerDialogViewModel(DateTime? initialDate = null)
		{
			// The time part is dropped so that comparisons against grid dates, which are all at
			// midnight, can match.
			_selectedDate = (initialDate ?? DateTime.Today).Date;
			// _displayMonth is always the first of a month, so AddMonths and the grid anchoring
			// work from day 1.
			_displayMonth = new DateTime(_selectedDate.Year, _selectedDate.Month, 1);

			RebuildDays();
		}

		#endregion


		#region Public Properties

		public override string Title => NeatLoc.Get("NeatView.DatePicker.Title");

		public override object Icon => FlatIcon.Get("CalendarIcon");

		public DateTime SelectedDate
		{
			get { return this._selectedDate; }
			set
			{
				// Normalizing here means setting the same day with a different time raises no
				// change notification.
				value = value.Date;

				if (value == this._selectedDate)
					return;

				this._selectedDate = value;
				RaisePropertyChanged(() => this.SelectedDate);
			}
		}

		public string MonthYearText => _displayMonth.ToString("MMMM yyyy", CultureInfo.CurrentCulture);

		public List<string> WeekDayNames
		{
			get
			{
				DateTimeFormatInfo dtf = CultureInfo.CurrentCulture.DateTimeFormat;
				List<string> names = new List<string>();
				for (int i = 0; i < 7; i++)
				{
					// CurrentCulture.DateTimeFormat.FirstDayOfWeek es el mismo que usa la grilla de días,
					// así que el orden de los encabezados queda alineado con las columnas.
					names.Add(dtf.AbbreviatedDayNames[((int)dtf.FirstDayOfWeek + i) % 7]);
				}
				return names;
			}
		}

		public List<DayCellViewModel> Days
		{
			get { return this._days; }
			private set
			{
				this._days = value;
				RaisePropertyChanged(() => this.Days);
			}
		}

		#endregion


		#region Public Commands

		/// <summary>
		/// Each get returns a new command instance.
		/// </summary>
		public ICommand PreviousMonthCommand => new DelegateCommand(() => ShowMonth(_displayMonth.AddMonths(-1)));

		public ICommand NextMonthCommand => new DelegateCommand(() => ShowMonth(_displayMonth.AddMonths(1)));

		public ICommand TodayCommand => new DelegateCommand(() => SelectDay(DateTime.Today));

		public ICommand SelectDayCommand => new RelayCommand<DayCellViewModel>(cell => SelectDay(cell.Date));

		public ICommand OkCommand => new DelegateCommand(() => CloseDialog(true));

		public ICommand CancelCommand => new DelegateCommand(() => CloseDialog(false));

		#endregion


		#region Non-Public Properties

		protected override ICommand EnterCommand => OkCommand;

		protected override ICommand EscCommand => CancelCommand;

		#endregion


		#region Non-Public Methods

		void SelectDay(DateTime date)
		{
			this.SelectedDate = date;

			// Si el día seleccionado cae fuera del mes mostrado, saltamos a ese mes;
			// RebuildDays marcará el día y lo mostrará como seleccionado.
			if (date.Year != _displayMonth.Year || date.Month != _displayMonth.Month)
			{
				// SelectedDate is already set, so the rebuilt grid marks the new day as selected.
				ShowMonth(new DateTime(date.Year, date.Month, 1));
				return;
			}

			// This is reached only when the month is unchanged, so cells are re-marked in place
			// instead of being rebuilt.
			foreach (DayCellViewModel day in _days)
				day.IsSelected = (day.Date == this.SelectedDate);
		}

		void ShowMonth(DateTime month)
		{
			_displayMonth = month;
			RaisePropertyChanged(() => this.MonthYearText);
			RebuildDays();
		}

		void RebuildDays()
		{
			// Ancla la grilla de 6 semanas (42 celdas) al primer día de la semana.
			DayOfWeek firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			// Example: if the month starts on Wednesday (3) and the culture starts weeks on Monday
			// (1), (3 - 1 + 7) % 7 = 2, so the grid begins two days earlier, on a Monday.
			int lead = ((int)_displayMonth.DayOfWeek - (int)firstDay + 7) % 7;
			DateTime gridStart = _displayMonth.AddDays(-lead);
			DateTime today = DateTime.Today;

			var days = new List<DayCellViewModel>(42);
			// 42 cells always cover the month, since at most 6 lead days plus 31 days gives 37.
			for (int i = 0; i < 42; i++)
			{
				DateTime date = gridStart.AddDays(i);
				days.Add(new DayCellViewModel(date)
				{
					IsCurrentMonth = date.Month == _displayMonth.Month,
					IsToday = (date == today),
					IsSelected = (date == this.SelectedDate)
				});
			}

			// The whole list is replaced so that the Days notification makes the view rebind.
			this.Days = days;
		}

		#endregion


		#region Private Data Members

		DateTime _selectedDate;
		DateTime _displayMonth;

		List<DayCellViewModel> _days;

		#endregion
	}


	public class DayCellViewModel : ViewModelBase
	{
		public DayCellViewModel(DateTime date)
		{
			this.Date = date;
		}

		public DateTime Date { get; }

		public string Label => this.Date.Day.ToString(CultureInfo.CurrentCulture);

		/// <summary>
		/// IsCurrentMonth and IsToday raise no notifications and are only set when the cell is
		/// built in RebuildDays.
		/// </summary>
		public bool IsCurrentMonth { get; set; }

		public bool IsToday { get; set; }

		public bool IsSelected
		{
			get { return this._isSelected; }
			set
			{
				// The guard means that SelectDay's loop over all cells notifies only those whose
				// state flips.
				if (value == this._isSelected)
					return;

				this._isSelected = value;
				RaisePropertyChanged(() => this.IsSelected);
			}
		}

		bool _isSelected;
	}
}
