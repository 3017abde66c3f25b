using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Locations;
using System.Timers;
using ZenneTia.TordaBex.Optimize.Droid.Adapters;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// Fragment with four shortcut tiles (time entry, reports, due entries, profile). It also shows
    /// a due-entry counter through the static views below.
    /// </summary>
    public class QuickLinksFragment : Android.Support.V4.App.Fragment
    {
		/// <summary>
		/// Variable to get note count scheduled for today.
		/// </summary>
		public static LinearLayout dueCountLayout;
		/// <summary>
		/// Variable to show count for note scheduled for today.
		/// </summary>
		public static TextView dueCountTextView;
		/// <summary>
		/// Instantiates this instance.
		/// </summary>
		/// <param name="position">The position.</param>
		public static QuickLinksFragment NewInstance(int position)
        {
            try
            {
                var fragment = new QuickLinksFragment();

                var args = new Bundle();
                // The caller's position is kept in the arguments bundle under "position" so it
                // survives when the fragment is re-created.
                args.PutInt("position", position);
                fragment.Arguments = args;

                return fragment;
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "QuickLinksFragment");
                // Callers get null, not an exception, if building the fragment fails.
                return null;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
				// Global.ShowAlertDialog reads this page name. It suppresses alerts only on
				// "Splash" and "Login", so this page still gets them.
				Shared.App.currentPage = "QuickLinks";
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "OnCreate");
            }
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                View view = inflater.Inflate(Resource.Layout.QuickLinksFragment, container, false);
				LinearLayout time_entry_layout = view.FindViewById<LinearLayout>(Resource.Id.time_entry_layout_QF);
				time_entry_layout.Click += TimeEntry_Click;
				LinearLayout my_profile_layout = view.FindViewById<LinearLayout>(Resource.Id.my_profile_layout_QF);
				my_profile_layout.Click += MyProfile_Click;
				RelativeLayout due_date_layout = view.FindViewById<RelativeLayout>(Resource.Id.due_date_layout_QF);
				due_date_layout.Click += DueDate_Click;
				// Both report tiles open MyReportActivity. The ContentDescription text is what
				// tells the activity which view to show, through the "page_name" extra.
				due_date_layout.ContentDescription = "DueDate";
				LinearLayout my_report_layout = view.FindViewById<LinearLayout>(Resource.Id.my_report_layout_QF);
				my_report_layout.Click += MyReport_Click;
				// This value must stay different from the due-date tile's "DueDate" so
				// MyReportActivity can tell the two apart.
				my_report_layout.ContentDescription = "MyReport";
				// These are stored in static fields so code outside the fragment can update the
				// due count. They hold this fragment's views until OnDetach clears them.
				dueCountLayout = view.FindViewById<LinearLayout>(Resource.Id.due_count_layout_QF);
				dueCountTextView = view.FindViewById<TextView>(Resource.Id.due_count_text_QF);

				return view;
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "OnCreateView");
                // Returning null leaves the fragment without a view when inflation or lookup
                // fails.
                return null;
            }
        }

		/// <summary>
		/// Called when [my report click].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		void MyReport_Click(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent(this.Activity, typeof(MyReportActivity));
				// The cast assumes the sender is a LinearLayout. Only the my-report tile is wired
				// to this handler.
				intent.PutExtra("page_name", ((LinearLayout)sender).ContentDescription);
				StartActivity(intent);
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex,"MyReport_Click");
            }
        }

		/// <summary>
		/// Called when [due date click].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		void DueDate_Click(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent(this.Activity, typeof(MyReportActivity));
				// The cast assumes the sender is a RelativeLayout, matching the due-date tile's
				// layout type.
				intent.PutExtra("page_name", ((RelativeLayout)sender).ContentDescription);
				StartActivity(intent);
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex,"DueDate_Click");
            }
        }

		/// <summary>
		/// Called when [my profile click].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		void MyProfile_Click(object sender, EventArgs e)
        {
            try
            {
                StartActivity(new Intent(this.Activity, typeof(MyProfileActivity)));
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "MyProfile_Click");
            }
        }

		/// <summary>
		/// Called when [time entry click].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		void TimeEntry_Click(object sender, EventArgs e)
        {
            try
            {
                StartActivity(new Intent(this.Activity, typeof(TimeEntryActivity)));
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "TimeEntry_Click");
            }
        }

		/// <summary>
		/// Called when [detach].
		/// </summary>
		public override void OnDetach()
		{
			try
			{
				base.OnDetach();
				// Clearing the statics drops references to this fragment's views, so outside code
				// must check for null before updating the counter.
				dueCountLayout = null;
				dueCountTextView = null;
			}
			catch (Exception ex)
			{
				((Global)Android.App.Application.Context).LogException(ex, "OnDetach");
			}
		}
	}
}
