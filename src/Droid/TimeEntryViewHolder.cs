/*
 * Holds the views and positions of one row in a grouped time-entry list; deriving from
 * Java.Lang.Object lets it be passed to Android APIs that take Java objects.
 */
using System;
using Android.Widget;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    public class TimeEntryViewHolder : Java.Lang.Object
    {
        public int groupPosition;
        public TextView lblListHeader;
        public TextView headerHourText;
        public ImageView cancelButton;
        public int childPosition;
        public TextView projectTypeText;
        public Spinner groupSpinner;

        public Spinner taskSpinner;

        public EditText commentsText;

        public EditText hoursText;

    }
}
