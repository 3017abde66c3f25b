/*
 * Binds a list of Project items to a list view, showing each row's task name when the mode string
 * equals "Company Meeting" and its project name otherwise. GetView inflates or reuses a row,
 * caches its text view in a holder kept in the row's Tag, and makes the adapter that text view's
 * touch listener. OnTouch catches presses on the row's right-hand drawable and opens a modal
 * details dialog, finding the item by matching the row's shown text back against the same list.
 * The constructor sets the list and mode once, and both paths share them.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ZenneTia.TordaBex.Optimize.Shared;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    public class CompanyInternalAdapter : BaseAdapter, View.IOnTouchListener
    {
        ObservableCollection<Project> commonProjectList = new ObservableCollection<Project>();
        /// <summary>
        /// Compared exactly and case-sensitively against "Company Meeting"; any other value,
        /// including empty, selects project-name mode.
        /// </summary>
        string param = string.Empty;
        public CompanyInternalAdapter(ObservableCollection<Project> commonProjectList, string param)
        {
            this.param = param;
            this.commonProjectList = commonProjectList;
        }

        /// <summary>
        /// Returns the position converted to a Java object, not the Project stored at that
        /// position.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            try
            {
                return position;
            }
            catch (Exception ex)
            {
                (Android.App.Application.Context as Global).LogException(ex, "GetItem");
                return null;
            }
        }

        /// <summary>
        /// Ids equal positions, so an item's id changes if items before it are added or removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            try
            {
                return position;
            }
            catch (Exception ex)
            {
                (Android.App.Application.Context as Global).LogException(ex, "GetItemId");
                return 0;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            try
            {
                View view = convertView;
                CompanyInternalAdapterViewHolder holder = null;
                // A recycled view is reused only if its Tag holds a holder; otherwise a fresh row
                // is inflated.
                if (view != null)
                    holder = view.Tag as CompanyInternalAdapterViewHolder;

                if (holder == null)
                {
                    holder = new CompanyInternalAdapterViewHolder();

                    global::Android.Views.LayoutInflater inflater = App.activity.GetSystemService(global::Android.Content.Context.LayoutInflaterService).JavaCast<global::Android.Views.LayoutInflater>();

                    // Passing parent with attachToRoot false applies the XML layout parameters
                    // while leaving it to the list view to add the row.
                    view = inflater.Inflate(Resource.Layout.InternalHolderListHolder, parent, false);
                    holder.Data = view.FindViewById<TextView>(Resource.Id.textView1);
                    // Only newly inflated rows get the listener; recycled rows keep the one set
                    // when they were created.
                    holder.Data.SetOnTouchListener(this);
                    view.Tag = holder;
                }
                // OnTouch later looks items up by this same displayed text, so both branches must
                // stay in step with the lookups there.
                if (param == "Company Meeting")
                    holder.Data.Text = commonProjectList[position].TaskName;
                else
                    holder.Data.Text = commonProjectList[position].ProjectName;
                return view;
            }
            catch (Exception ex)
            {
                (Android.App.Application.Context as Global).LogException(ex, "GetView");
                return null;
            }
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            try
            {
                // Index 2 of the compound drawables array (left, top, right, bottom) is the
                // right-hand drawable.
                int index = 2;
                // A touch counts as on the drawable when its raw X is at least the view's right
                // edge minus the drawable width, e.g. Right 600 and width 48 means RawX of 552 or
                // more; a missing right drawable throws, and the catch returns false.
                if (e.RawX >= (v.Right - v.FindViewById<TextView>(Resource.Id.textView1).GetCompoundDrawables()[index].Bounds.Width()))
                {
                    // Only Down opens the dialog; other actions inside the zone still return true
                    // so the gesture is consumed there.
                    if (e.Action == MotionEventActions.Down)
                    {
                        #region Confirmation Dialog Box view
                        Android.App.Dialog alertDialog = new Android.App.Dialog(App.activity);
                        alertDialog.SetContentView(Resource.Layout.InternalHolderDetails);
                        // With both cancel options off, the close icon is the only way out of the
                        // dialog.
                        alertDialog.SetCanceledOnTouchOutside(false);
                        alertDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
                        alertDialog.SetCancelable(false);

                        ImageView iBtnIHClose = (ImageView)alertDialog.FindViewById(Resource.Id.iBtnIHClose);
                        TextView textView1 = (TextView)alertDialog.FindViewById(Resource.Id.textView1);
                        TextView textViewEmployeename = (TextView)alertDialog.FindViewById(Resource.Id.textViewEmployeeName);
                        TextView textView2 = (TextView)alertDialog.FindViewById(Resource.Id.textView2);
                        TextView textView3 = (TextView)alertDialog.FindViewById(Resource.Id.textView3);
                        TextView textView4 = (TextView)alertDialog.FindViewById(Resource.Id.textView4);
                        TextView textViewName = (TextView)alertDialog.FindViewById(Resource.Id.textViewName);

                        if (param == "Company Meeting")
                        {
                            textViewEmployeename.Visibility = ViewStates.Gone;
                            textView2.Visibility = ViewStates.Gone;
                            textView3.Visibility = ViewStates.Gone;
                            textView4.Visibility = ViewStates.Gone;
                            textViewName.Visibility = ViewStates.Gone;
                            // The first item whose TaskName equals the row text supplies the
                            // description, so duplicate task names all show the first one's
                            // details.
                            string taskDetail = commonProjectList.Where(x => x.TaskName == ((TextView)v).Text).Select(x => x.Description).FirstOrDefault();
                            textView1.Text = taskDetail;
                            textView1.Gravity = GravityFlags.Center;
                            // Returning here skips Show, so an empty or missing description gives
                            // only a toast and the dialog is never displayed.
                            if (string.IsNullOrEmpty(taskDetail))
                            {
                                (Android.App.Application.Context as Global).ShowToastMessageHere("No details for the project", true);
                                return true;
                            }
                        }
                        else
                        {
                            // Each of these three lookups independently takes the first project
                            // with a matching name.
                            textViewEmployeename.Text = commonProjectList.Where(x => x.ProjectName == ((TextView)v).Text).Select(x => x.ProjectManager).FirstOrDefault();
                            textView1.Text = commonProjectList.Where(x => x.ProjectName == ((TextView)v).Text).Select(x => x.TririgaId).FirstOrDefault().ToString();
                            textViewName.Text = commonProjectList.Where(x => x.ProjectName == ((TextView)v).Text).Select(x => x.ProjectName).FirstOrDefault().ToString();
                        }

                        alertDialog.Show();
                        // Clearing the captured variable after Dismiss makes later clicks do
                        // nothing.
                        iBtnIHClose.Click += delegate
                        {
                            try
                            {
                                if (alertDialog != null)
                                {
                                    alertDialog.Dismiss();
                                    alertDialog = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                (Android.App.Application.Context as Global).LogException(ex, "OnTouch Inner");
                            }
                        };

                        #endregion

                        return true;
                    }
                    return true;
                }
                // Returning false outside the drawable zone leaves the touch to the view's normal
                // handling.
                return false;
            }
            catch (Exception ex)
            {
                (Android.App.Application.Context as Global).LogException(ex, "OnTouch");
                return false;
            }
        }

        public override int Count
        {
            get
            {
                try
                {
                    // A null list is reported as zero rows.
                    if (commonProjectList != null)
                        return commonProjectList.Count;
                    else
                        return 0;
                }
                catch (Exception ex)
                {
                    (Android.App.Application.Context as Global).LogException(ex, "GetView");
                    return 0;
                }
            }
        }
    }
    /// <summary>
    /// Derives from Java.Lang.Object so it can be stored in View.Tag.
    /// </summary>
    class CompanyInternalAdapterViewHolder : Java.Lang.Object
    {
        public TextView Data { get; set; }
    }
}
