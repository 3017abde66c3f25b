/*
 * Shows a date-picker dialog seeded from the time-entry view model's selected date. The dialog is
 * bounded below by the first day of the month two months back, and above by a limit chosen from
 * the view model's server-date check. NewInstance stores a callback, and the framework then calls
 * OnCreateDialog. The fragment passes itself as the listener, so the dialog reports the pick to
 * OnDateSet, which builds a DateTime and hands it to the callback or shows a toast. Each step logs
 * its exceptions through the Global application object instead of throwing.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using ZenneTia.TordaBex.Optimize.Shared;
using static Android.App.TimePickerDialog;
using Java.Lang;
using Exception = System.Exception;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    public class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        /// <summary>
        /// Evaluates to "X:DATEPICKERFRAGMENT".
        /// </summary>
        public static readonly string TAG = "X:" + typeof(DatePickerFragment).Name.ToUpper();
        DatePickerDialog dialog;
        /// <summary>
        /// Resolved from App.Locator on every access, so the fragment always reads the view model
        /// held there rather than a copy of its own.
        /// </summary>
        TimeEntryViewModel Vm => App.Locator.TimeEntryVM;

        /// <summary>
        /// Starts as an empty delegate and NewInstance overwrites it; a null callback passed there
        /// makes OnDateSet throw, which its catch logs.
        /// </summary>
        Action<DateTime> _dateSelectedHandler = delegate { };

        public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected)
        {
            try
            {
                DatePickerFragment fragment = new DatePickerFragment();
                fragment._dateSelectedHandler = onDateSelected;
                return fragment;
            }
            catch(Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "NewInstance");
                return null;
            }            
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            try
            {
                // new DateTime() is DateTime.MinValue (1 January of year 1), and TryParse also
                // leaves that value after a failed parse, so an empty or unreadable SelectedDate
                // seeds the dialog with year 1.
                DateTime currently = new DateTime();

                if(!string.IsNullOrEmpty(Vm.SelectedDate))
                    DateTime.TryParse(Vm.SelectedDate, out currently);

                //OS 21 issue
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    // DatePickerDialog counts months from zero, so a DateTime month of 5 (May) is
                    // passed as 4.
                    dialog = new DatePickerDialog(Activity,
                        16974394, this, currently.Year, currently.Month - 1, currently.Day);
                }
                else
                {
                    dialog = new DatePickerDialog(Activity,
                        Android.App.AlertDialog.ThemeHoloLight, this, currently.Year, currently.Month - 1, currently.Day);
                }

                DateTime unixEpoch = new DateTime(1970, 1, 1);
                DateTime maxDate;

                //min date - 2month-1
                DateTime dateNow = DateTime.Now;
                // First day of the current month, moved two months back: on 15 May this gives 1
                // March.
                var minDate = new DateTime(dateNow.Year, dateNow.Month, 1).AddMonths(-2);

                var validateDate = Vm.validateServerDate();
                var utcNow = DateTime.UtcNow;
                // UTC moved back five hours when IsDaylightSavingTime reports true, otherwise six;
                // its date becomes the upper limit when the server-date check fails.
                var serverTime = utcNow.IsDaylightSavingTime() ? utcNow.AddHours(-5) : utcNow.AddHours(-6);
                if(validateDate)
                {
                    // DayOfWeek runs from Sunday = 0 to Saturday = 6, so daySpan is 6 - 3 = 3 on a
                    // Wednesday, 0 on a Saturday (today itself) and 6 on a Sunday.
                    int daySpan = (int)DayOfWeek.Saturday - (int)DateTime.Now.Date.DayOfWeek;
                    DateTime comingSaturday = DateTime.Now.Date.AddDays(daySpan);

                    maxDate = comingSaturday;
                }
                else
                {
                    maxDate = serverTime.Date;
                }

                // The picker takes milliseconds since 1 January 1970 UTC. These come from local
                // dates, so the local offset is taken off to land on their local midnight.
                long minDateLong = (long)(minDate.Date - unixEpoch.Date - TimeZoneInfo.Local.GetUtcOffset(minDate.Date)).TotalMilliseconds;
                // Example: local midnight on 2 January 1970 in a zone at UTC+2 gives 86,400,000 ms
                // minus 7,200,000, which is 79,200,000, that midnight expressed in UTC.
                long maxDateLong = (long)(maxDate.Date - unixEpoch.Date - TimeZoneInfo.Local.GetUtcOffset(maxDate.Date)).TotalMilliseconds;

                dialog.DatePicker.MinDate = minDateLong;
                dialog.DatePicker.MaxDate = maxDateLong;
                dialog.SetTitle("");

                return dialog;
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "OnCreateDialog");
                return null;
            }
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // Calendar month is zero-based, this is corrected here

            try
            {
                // DateTime throws ArgumentOutOfRangeException for an impossible day, and the catch
                // below logs it without calling the handler.
                DateTime selectedDate = new DateTime(year, monthOfYear + 1, dayOfMonth);

                if (selectedDate.Month <= DateTime.Now.Month - 2 || selectedDate.Date.DayOfWeek <= DayOfWeek.Saturday)
                {
                    // The callback supplied to NewInstance receives the date with its time at
                    // midnight.
                    _dateSelectedHandler(selectedDate);
                }
                else
                {
                    ((Global)Android.App.Application.Context).ShowToastMessageHere("Time entry cannot be filled for past dates!", true);
                }
            }
            catch(Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "OnDateSet");
            }
        }
    }
}
