/*
 * Supplies the rows of a project list from the time entry view model's ProjectList, one text row
 * per project with an info icon, and opens a details dialog when that icon is tapped. GetView
 * recycles rows through a holder stored in each view's Tag and copies the row text into the icon's
 * ContentDescription. The click handler reads that description back to find the matching
 * allocation in App.AllocatedProjectList for the view model's SelectedDate. Count, GetView and the
 * handler all read the view model when called, so the rows follow whatever ProjectList holds at
 * redraw time.
 */
namespace ZenneTia.TordaBex.Optimize.Droid
{
    using Android.App;
    using Android.Content;
    using Android.Graphics.Drawables;
    using Android.Views;
    using Android.Widget;
    using System;
    using System.Globalization;
    using System.Linq;
    using ZenneTia.TordaBex.Optimize.Shared;
    using Android.Graphics;
    using Android.Support.V4.Widget;
    using Android.Content.Res;
    using Android.Views.Animations;

    /// <summary>
    /// Allocated Project Adapter
    /// </summary>
    public class AllocatedProjAdapter : BaseAdapter
    {
        /// <summary>
        /// Gets Time Entry View Model
        /// </summary>
        TimeEntryViewModel Vm => App.Locator.TimeEntryVM;

        /// <summary>
        /// Allocated Project Adapter Constructor
        /// </summary>
        public AllocatedProjAdapter()
        {
        }


        /// <summary>
        /// Gets the Item information by position
        /// </summary>
        /// <param name="position">item position</param>
        /// <returns>Item</returns>
        public override Java.Lang.Object GetItem(int position)
        {
            try
            {
                // The position itself, boxed into a Java object, serves as the item; callers get
                // no project from here and read Vm.ProjectList instead.
                return position;
            }
            catch (Exception ex)
            {
                ((Global)Application.Context).LogException(ex, "GetItem");
                return null;
            }
        }

        /// <summary>
        /// Gets the Item id by position
        /// </summary>
        /// <param name="position">item position</param>
        /// <returns>Id</returns>
        public override long GetItemId(int position)
        {
            try
            {
                // Ids equal row positions, so an id names a slot in the list rather than a
                // project; after the list changes, the same id may point to another project.
                return position;
            }
            catch (Exception ex)
            {
                ((Global)Application.Context).LogException(ex, "GetItemId");
                return 0;
            }
        }


        /// <summary>
        /// Gets the Project View
        /// </summary>
        /// <param name="position">item position</param>
        /// <param name="convertView">convert view</param>
        /// <param name="parent">parent view group</param>
        /// <returns>Project View</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            try
            {
                View view = convertView;
                // A recycled row carries its holder in Tag; a null convertView or a Tag of another
                // type yields null and falls through to inflating a new row.
                AllocatedProjAdapterViewHolder holder = view != null ? view.Tag as AllocatedProjAdapterViewHolder : null;

                if (holder == null)
                {
                    holder = new AllocatedProjAdapterViewHolder();

                    var inflater = (LayoutInflater)App.activity.GetSystemService(Context.LayoutInflaterService);
                    view = inflater.Inflate(Resource.Layout.Consumes_Sale_Debrief, parent, false);
                    holder.name = view.FindViewById<TextView>(Resource.Id.tvProject);
                    holder.infoIcon = view.FindViewById<ImageView>(Resource.Id.ivInfoBtn);
                    // Removing before adding leaves the handler attached once; this runs only when
                    // a row is first built, so recycled rows keep that single handler.
                    holder.infoIcon.Click -= InfoIcon_Click;
                    holder.infoIcon.Click += InfoIcon_Click;
                    view.Tag = holder;
                }

                //fill in your items
                holder.name.Text = Vm.ProjectList[position].ToString();
                // The icon keeps the project name as its description so the shared click handler
                // can tell which row was tapped without knowing the position.
                holder.infoIcon.ContentDescription = holder.name.Text;

                // These two texts are placeholder rows with no project behind them, so they get no
                // info icon.
                if (holder.name.Text == "Select Project" || holder.name.Text == "No Projects are Allocated!")
                {
                    // Invisible rather than Gone keeps the icon's space; both branches must set
                    // visibility because a recycled view may still hold its previous row's state.
                    holder.infoIcon.Visibility = ViewStates.Invisible;
                }
                else
                {
                    holder.infoIcon.Visibility = ViewStates.Visible;
                }

                return view;
            }
            catch (Exception ex)
            {
                ((Global)Application.Context).LogException(ex, "GetView");
                return null;
            }
        }

        /// <summary>
        /// Builds a modal dialog for the tapped icon's project, using the icon's ContentDescription
        /// as the project name and SelectedDate as the day the allocation must cover.
        /// </summary>
        private void InfoIcon_Click(object sender, EventArgs e)
        {
            try
            {
                Dialog alertDialog = new Dialog(App.activity);
                alertDialog.SetContentView(Resource.Layout.project_info);
                // With neither outside touch nor back cancelling, the close image is the only way
                // the code gives to close the dialog.
                alertDialog.SetCanceledOnTouchOutside(false);
                alertDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
                alertDialog.SetCancelable(false);

                ImageView imgClose = (ImageView)alertDialog.FindViewById(Resource.Id.imgClose);
                TextView txtInId = (TextView)alertDialog.FindViewById(Resource.Id.tvInId);
                TextView txtStDate = (TextView)alertDialog.FindViewById(Resource.Id.tvSt);
                TextView txtEnDate = (TextView)alertDialog.FindViewById(Resource.Id.tvEn);
                TextView txtDD = (TextView)alertDialog.FindViewById(Resource.Id.tvDDText);

                DateTime dt;
                // If SelectedDate does not parse, dt stays DateTime.MinValue, so in practice no
                // allocation range contains it and the lookup finds nothing.
                DateTime.TryParse(Vm.SelectedDate, out dt);


                // Matches by exact name and by start and end dates that, compared by day only,
                // enclose the selected day, ends included; an allocation from the 1st to the 31st
                // matches any day in that month. The first match wins when several overlap.
                var projItem = App.AllocatedProjectList.Where(x => x.ProjectName == ((ImageView)sender).ContentDescription && (x.AllocationStartDate.Value.Date <= dt.Date) && (x.AllocationEndDate.Value.Date >= dt.Date.Date)).FirstOrDefault();

                if (projItem != null)
                {

                    // Results go through the view model and the dialog reads them back from it, so
                    // with no match the fields show values left by an earlier tap.
                    Vm.ProjectId = projItem.TririgaId.ToString();
                    // The invariant culture prints a two-digit day, an English three-letter month
                    // and a four-digit year whatever the device language.
                    Vm.ProjStartDate = projItem.AllocationStartDate.Value.Date.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
                    Vm.ProjEndDate = projItem.AllocationEndDate.Value.Date.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
                }
                txtInId.Text = Vm.ProjectId;
                txtStDate.Text = Vm.ProjStartDate;
                txtEnDate.Text = Vm.ProjEndDate;
                txtDD.Text = ((ImageView)sender).ContentDescription;

                alertDialog.Show();


                // The handler is attached after Show; clearing the captured alertDialog makes any
                // further tap on the close image do nothing.
                imgClose.Click += (object c, EventArgs d) =>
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
                        ((Global)Application.Context).LogException(ex, "InfoIcon_Click Inner");
                    }
                };
            }
            catch (Exception ex)
            {
                ((Global)Application.Context).LogException(ex, "InfoIcon_Click");
            }
        }


        /// <summary>
        /// Gets the items count
        /// </summary>
        public override int Count
        {
            get
            {
                try
                {
                    // A missing list gives zero rows rather than an error.
                    if (Vm.ProjectList != null)
                        return Vm.ProjectList.Count;

                    return 0;
                }
                catch (Exception ex)
                {
                    ((Global)Application.Context).LogException(ex, "GetView");
                    return 0;
                }
            }
        }
    }

    /// <summary>
    /// Allocated Project Adapter Holder
    /// </summary>
    class AllocatedProjAdapterViewHolder : Java.Lang.Object
    {
        /// <summary>
        /// Holder for a row's text and info icon; deriving from Java.Lang.Object lets it be stored
        /// in a View's Tag.
        /// </summary>
        public TextView name { get; set; }
        public ImageView infoIcon { get; set; }
    }

}
