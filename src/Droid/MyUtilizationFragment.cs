/*
 * Shows the signed-in user's utilization as a pie chart for one of three periods (last week,
 * monthly, last three months), with a floating menu as its legend. On the first resume a
 * background task syncs projects, deleted entries and time entries from the server, then calls
 * Init on the UI thread. Later resumes and each period button call Init directly. Init has the
 * dashboard view model compute chart data for Vm.SelectedSpinnerType and replaces the plot view
 * and legend buttons, while PieViewModel builds the slices, colours and percentages. The chosen
 * period lives in the view model, so the buttons, Init and OnDetach all read or reset that one
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Clans.Fab;
using CodeBureau;
using GalaSoft.MvvmLight.Ioc;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;
using RestSharp;
using ZenneTia.TordaBex.Optimize.Shared;
using ZenneTia.TordaBex.Optimize.Shared.ViewModel;
using PlotView = OxyPlot.Xamarin.Android.PlotView;

namespace ZenneTia.TordaBex.Optimize.Droid
{
   public class MyUtilizationFragment : Android.Support.V4.App.Fragment
    {
        private PlotView Pie { get; set; }
        private FloatingActionMenu floatingMenu;
        private FloatingActionButton floatButton;
        /// <summary>
        /// Pairs each period button with the underline view that marks it as selected;
        /// ChangeButtonProperty walks this list to restyle all three buttons.
        /// </summary>
        List<SpinnerClass> buttonList = new List<SpinnerClass>();
        Button weekButton, monthButton, lastThreeMonthButton;
        StringEnum stringEnum;
        Array colorArray;
        /// <summary>
        /// Slice colours indexed by slice position, filled in OnCreate from the first four
        /// ChartColors string values.
        /// </summary>
        OxyColor[] customColors;
        TextView monthTxtView, weekTxtView, threeMonthsTxtView, noDataTxtView;
        RelativeLayout chartLayout;
        PieSeries seriesPie;
        TextView floatingLabel;
        private DashboardViewModel Vm => App.Locator.DashboardVM;

        /// <summary>
        /// The position is stored under the "position" key of Arguments, which Android keeps when
        /// it recreates the fragment.
        /// </summary>
        public static MyUtilizationFragment NewInstance(int position)
        {
            try
            {
                var fragment = new MyUtilizationFragment { Arguments = new Bundle() };

                fragment.Arguments.PutInt("position", position);
                return fragment;
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "MyUtilizationFragment");
                return null;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // Records the dashboard as the current page in the App state as soon as the
                // fragment is created.
                App.currentPage = "Dashboard";
                stringEnum = new StringEnum(typeof(OptimizeEnums.ChartColors));
                colorArray = stringEnum.GetStringValues();

                // Only four colours exist. A period with more than four positive categories makes
                // PieViewModel index past the array, and that exception is logged and leaves the
                // plot with a null model.
                customColors = new OxyColor[4];
                customColors[0] = OxyColor.Parse(colorArray.GetValue(0).ToString());
                customColors[1] = OxyColor.Parse(colorArray.GetValue(1).ToString());
                customColors[2] = OxyColor.Parse(colorArray.GetValue(2).ToString());
                customColors[3] = OxyColor.Parse(colorArray.GetValue(3).ToString());
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "OnCreate");
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                View view = inflater.Inflate(Resource.Layout.MyUtilizationFragment, container, false);
                floatingMenu = view.FindViewById<FloatingActionMenu>(Resource.Id.fabMenuCustom);

                chartLayout = view.FindViewById<RelativeLayout>(Resource.Id.piechartview);
                weekButton = view.FindViewById<Button>(Resource.Id.weekButton);
                weekButton.Click += WeekButton_Click;
                monthButton = view.FindViewById<Button>(Resource.Id.monthButton);
                monthButton.Click += MonthButton_Click;
                lastThreeMonthButton = view.FindViewById<Button>(Resource.Id.lastThreeMonthButton);
                lastThreeMonthButton.Click += LastThreeMonthButton_Click;

                weekTxtView = view.FindViewById<TextView>(Resource.Id.weekTxtView);
                monthTxtView = view.FindViewById<TextView>(Resource.Id.monthTxtView);
                threeMonthsTxtView = view.FindViewById<TextView>(Resource.Id.threeMonthsTxtView);
                noDataTxtView = view.FindViewById<TextView>(Resource.Id.noDataTxtView);
                buttonList.Add(new SpinnerClass() { SelectedButton = weekButton, SelectedTextView = weekTxtView });
                buttonList.Add(new SpinnerClass() { SelectedButton = lastThreeMonthButton, SelectedTextView = threeMonthsTxtView });
                buttonList.Add(new SpinnerClass() { SelectedButton = monthButton, SelectedTextView = monthTxtView });

                // Last week is the starting period, and the week button gets the selected styling
                // (size 13, dark text and a dark underline) to match.
                Vm.SelectedSpinnerType = "LAST WEEK";
                weekButton.TextSize = 13;
                monthButton.TextSize = 11;
                lastThreeMonthButton.TextSize = 11;
                lastThreeMonthButton.SetTextColor(Color.Rgb(189, 212, 233));
                monthButton.SetTextColor(Color.Rgb(189, 212, 233));
                weekButton.SetTextColor(Color.Rgb(9, 37, 79));
                weekTxtView.SetBackgroundColor(Color.Rgb(9,37,79));

                // The no-data text starts hidden; PieViewModel shows it when the chosen period has
                // no positive hours.
                noDataTxtView.Visibility = ViewStates.Invisible;

                chartLayout.SetHorizontalGravity(GravityFlags.CenterHorizontal);
                chartLayout.SetVerticalGravity(GravityFlags.CenterVertical);                                
                
                return view;
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "OnCreateView");
                return null;
            }
        }

        /// <summary>
        /// Set to false on the first resume, so only that resume triggers the server sync; later
        /// resumes redraw from the App.TimeEntryList already loaded.
        /// </summary>
        bool isFirst = true;
        public override void OnResume()
        {
            try
            {
                base.OnResume();
                if(isFirst)
                {
                    isFirst = false;

                    ((Global)Android.App.Application.Context).ShowHideProgress(true);
                    // The sync calls run off the UI thread in this order. A failure in any of them
                    // is logged and leaves App.TimeEntryList as it was.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            using (OptimizeAPIService service = new OptimizeAPIService())
                            {
                                service.GetSyncAllocatedProjects();
                                service.GetDeletedTimeEntries();
                                App.TimeEntryList = service.GetSyncTimeEntry();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            ((Global)Android.App.Application.Context).LogException(ex, "OnResume 11");
                        }
                    }).ContinueWith(t =>
                    {
                        // This continuation is scheduled on the UI thread's synchronization
                        // context, so Init can touch views. It runs after the sync task whether or
                        // not the sync succeeded, and it hides the progress indicator either way.
                        try
                        {
                            // No chart is built while the activity is finishing, or when no time
                            // entries have been loaded.
                            if (!Activity.IsFinishing)
                            {
                                if (App.TimeEntryList != null)
                                {
                                    Init();
                                }
                            }
                            ((Global)Android.App.Application.Context).ShowHideProgress(false);
                        }
                        catch (System.Exception ex)
                        {
                            ((Global)Android.App.Application.Context).ShowHideProgress(false);
                            ((Global)Android.App.Application.Context).LogException(ex, "OnResume 22");
                        }
                    }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    // Later resumes show no progress indicator and do no sync; the chart is
                    // redrawn from data already in memory.
                    if (!Activity.IsFinishing)
                    {
                        if (App.TimeEntryList != null)
                            Init();
                    }
                }
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "OnResume");
                ((Global)Android.App.Application.Context).ShowHideProgress(false);
            }                        
        }

        /// <summary>
        /// Rebuilds the chart for the current period. It recomputes the data and drops the old
        /// PlotView and legend buttons so they are not stacked twice. It then adds a fresh PlotView
        /// and gives it a model.
        /// </summary>
        private void Init()
        {
            try
            {
                // The command fills Vm.ChartData for the chosen period. Its list is copied into
                // App.KPIChartDataList, which becomes null when ChartData is null.
                Vm.GetKPIChartDataLocally.Execute(Vm.SelectedSpinnerType);
                App.KPIChartDataList = Vm.ChartData?.ToList();

                if (Pie != null)
                {
                    chartLayout.RemoveView(Pie);
                    Pie = null;
                }
                // Clears the previous period's legend buttons before PieViewModel adds new ones.
                floatingMenu.RemoveAllMenuButtons();
                // Pie must exist and sit in the layout before PieViewModel runs, because that
                // method sets Pie's visibility.
                Pie = new PlotView(Context);
                chartLayout.SetGravity(GravityFlags.Center);
                chartLayout.AddView(Pie);
                Pie.Model = PieViewModel();
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "Init");
            }
        }

        private PlotModel PieViewModel()
        {
            try
            {
                var plotModel = new PlotModel();

                // Slice labels sit 0.6 of the way out from the centre, and AngleSpan 360 with
                // StartAngle 0 draws a full circle.
                seriesPie = new PieSeries
                {
                    StrokeThickness = 2.0,
                    InsideLabelPosition = 0.6,
                    AngleSpan = 360,
                    StartAngle = 0
                };
                seriesPie.InsideLabelColor = OxyColor.Parse("#FFFFFF");
                seriesPie.FontWeight = 700;
                seriesPie.FontSize = 12;
                seriesPie.TickLabelDistance = 2;
                seriesPie.TickDistance = 2;
                seriesPie.TickHorizontalLength = 0;
                seriesPie.TickRadialLength = 0;

                List<KPIChartData> kpichartdatalist = new List<KPIChartData>();

                var fillColorList = new List<Android.Graphics.Color>();
                // A row becomes a slice only if its ChartType matches the selected period,
                // ignoring case, and its AvgHours is positive; with no data the list stays empty.
                if (App.KPIChartDataList != null && App.KPIChartDataList.Count != 0)
                    kpichartdatalist = App.KPIChartDataList.Where(x => x.ChartType.ToLower() == Vm.SelectedSpinnerType.ToLower() && x.AvgHours > 0).ToList();

                List<LegendModel> legendModelList = new List<LegendModel>();

                // The sum is 0 for an empty list, but the branch below is then skipped, so no
                // percentage divides by it.
                var sum = kpichartdatalist.Sum(x => x.AvgHours);

                if (kpichartdatalist != null && kpichartdatalist.Count != 0)
                {
                    noDataTxtView.Visibility = ViewStates.Invisible;
                    Pie.Visibility = ViewStates.Visible;

                    for (int i = 0; i < kpichartdatalist.Count; i++)
                    {
                        // A missing Billability label becomes an empty string, so slice and legend
                        // texts are never null.
                        if (string.IsNullOrEmpty(kpichartdatalist[i].Billability))
                            kpichartdatalist[i].Billability = string.Empty;
                        
                        seriesPie.Slices.Add(new PieSlice(kpichartdatalist[i].Billability, kpichartdatalist[i].AvgHours));                        
                        // Each slice is drawn pulled out from the centre and filled with the
                        // colour at its index.
                        seriesPie.Slices[i].IsExploded = true;
                        seriesPie.Slices[i].Fill = customColors[i];

                        var legendModel = new LegendModel();
                        legendModel.LegendText = kpichartdatalist[i].Billability;
                        legendModel.LegendColor = customColors[i].ToColor();
                        // Each share is rounded to a whole percent. Hours of 30 and 10 give a sum
                        // of 40, so 75 and 25. Math.Round rounds halves to even here, so 62.5
                        // shows as 62, and the shown shares need not total 100.
                        legendModel.AvgHrs = Math.Round(kpichartdatalist[i].AvgHours / sum * 100).ToString();

                        legendModelList.Add(legendModel);
                        fillColorList.Add(legendModel.LegendColor);
                    }

                    // Adds one menu button per legend entry, labelled like "label - 75%" and
                    // coloured like its slice.
                    foreach (var item in legendModelList)
                {
                        floatButton = new FloatingActionButton(Context);
                        floatingLabel = new TextView(Context);
                        
                        floatButton.ShowButtonInMenu(true);
                        floatButton.LabelText = item.LegendText + " - " + item.AvgHrs + "%";
                        floatButton.ColorNormal = item.LegendColor;

                        floatingLabel.Text = item.AvgHrs;
                        floatButton.LayoutParameters = new ViewGroup.LayoutParams(
                                                              ViewGroup.LayoutParams.WrapContent,
                                                              ViewGroup.LayoutParams.WrapContent);
                        floatButton.ButtonSize = 1;

                        floatButton.Visibility = ViewStates.Visible;
                        floatingMenu.AddMenuButton(floatButton);
                }

                // The series is added only when there is data; otherwise the returned model is
                // empty.
                plotModel.Series.Add(seriesPie);

                plotModel.Padding = new OxyThickness(8, 8, 8, 8);
                }
                else
                {
                    // With no qualifying rows, the no-data message replaces the plot.
                    noDataTxtView.Visibility = ViewStates.Visible;
                    Pie.Visibility = ViewStates.Invisible;
                }
                return plotModel;
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "PieViewModel");
                return null;
            }
        }

        /// <summary>
        /// Each period button sets the period, restyles the tabs, then redraws. Init reads the
        /// period, so it must be set first.
        /// </summary>
        private void LastThreeMonthButton_Click(object sender, EventArgs e)
        {
            try
            {
                // These period strings must match the ChartType values in the chart data, ignoring
                // case.
                Vm.SelectedSpinnerType = "LAST 3 MONTHS";
                ChangeButtonProperty(lastThreeMonthButton, threeMonthsTxtView);
                Init();
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "LastThreeMonthButton_Click");
            }
        }

        private void MonthButton_Click(object sender, EventArgs e)
        {
            try
            {
                Vm.SelectedSpinnerType = "MONTHLY";
                ChangeButtonProperty(monthButton, monthTxtView);
                Init();
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "MonthButton_Click");
            }
        }

        private void WeekButton_Click(object sender, EventArgs e)
        {
            try
            {
                Vm.SelectedSpinnerType = "LAST WEEK";
                ChangeButtonProperty(weekButton, weekTxtView);
                Init();
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "WeekButton_Click");
            }
        }

        /// <summary>
        /// Marks one button as selected. The matching entry gets dark text at size 13, and every
        /// other entry gets light text at size 11 and a transparent underline. The underline
        /// painted dark is the separatorView passed in, not the one paired with the button in the
        /// list, so callers must pass the matching pair.
        /// </summary>
        public void ChangeButtonProperty(Button buttonName, TextView separatorView)
        {
            try
            {
                foreach (var button in buttonList)
                {
                    if (button.SelectedButton == buttonName)
                    {
                        buttonName.SetTextColor(Color.Rgb(9, 37, 79));
                        buttonName.SetBackgroundColor(Color.Transparent);
                        buttonName.TextSize = 13;
                        separatorView.SetBackgroundColor(Color.Rgb(9, 37, 79));
                    }
                    else
                    {
                        button.SelectedButton.SetTextColor(Color.Rgb(189, 212, 233));
                        button.SelectedButton.SetBackgroundColor(Color.Transparent);
                        button.SelectedButton.TextSize = 11;
                        button.SelectedTextView.SetBackgroundColor(Color.Transparent);
                    }
                }
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "ChangeButtonProperty");
            }
        }

        /// <summary>
        /// Clears the view and colour references and resets the period to last week, because the
        /// period is held in the view model from App.Locator rather than in the fragment.
        /// </summary>
        public override void OnDetach()
        {
            try
            {
                base.OnDetach();
                Pie = null;
                floatingMenu = null;
                floatButton = null;
                weekButton = monthButton = lastThreeMonthButton = null;
                buttonList = null;
                stringEnum = null;
                colorArray = null;
                customColors = null;
                Vm.SelectedSpinnerType = "LAST WEEK";

                monthTxtView = weekTxtView = threeMonthsTxtView = noDataTxtView = null;
                chartLayout = null;
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "OnDetach");
            }
        }
    }

    /// <summary>
    /// Pairs a period button with its underline view for ChangeButtonProperty.
    /// </summary>
    class SpinnerClass
    {
        public Button SelectedButton { get; set; }
        public TextView SelectedTextView { get; set; }
    }

    /// <summary>
    /// One legend entry built per slice in PieViewModel; AvgHrs holds the rounded percentage as
    /// text, not hours.
    /// </summary>
    public class LegendModel
    {
        public string LegendText { get; set; }
        public Android.Graphics.Color LegendColor { get; set; }
        public string AvgHrs { get; set; }
    }
}
