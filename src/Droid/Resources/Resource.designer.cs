#pragma warning disable 1591
// Made by make_resource_designer.py from the files and ids under Resources/, as aapt makes R.
namespace ZenneTia.TordaBex.Optimize.Droid
{
    public partial class Resource
    {
        public partial class Color
        {
            public const int colorIcon = 2130771968;
            public const int colorPrimary = 2130771969;
        }

        public partial class Drawable
        {
            public const int abc_ic_ab_back_material = 2130837504;
            public const int Loading_Animation = 2130837505;
            public const int presetcellorder = 2130837506;
            public const int todayscellborder = 2130837507;
            public const int VisibilityFalse = 2130837508;
            public const int VisibilityTrue = 2130837509;
        }

        public partial class Id
        {
            public const int action_Hours = 2130903040;
            public const int appversion = 2130903041;
            public const int btnLogin = 2130903042;
            public const int cancelButton = 2130903043;
            public const int commentsText = 2130903044;
            public const int commonProjectsList = 2130903045;
            public const int commonProjectsTitle = 2130903046;
            public const int companyInternalButton = 2130903047;
            public const int copyNextButton = 2130903048;
            public const int copyPreviousButton = 2130903049;
            public const int due_count_layout_QF = 2130903050;
            public const int due_count_text_QF = 2130903051;
            public const int due_date_layout_QF = 2130903052;
            public const int fabMenuCustom = 2130903053;
            public const int groupSpinner = 2130903054;
            public const int headerHourText = 2130903055;
            public const int helpingHandsButton = 2130903056;
            public const int homepager = 2130903057;
            public const int hoursText = 2130903058;
            public const int iBtnIHClose = 2130903059;
            public const int imageView_splash = 2130903060;
            public const int imgClose = 2130903061;
            public const int ivInfoBtn = 2130903062;
            public const int lastThreeMonthButton = 2130903063;
            public const int lblListHeader = 2130903064;
            public const int login_email = 2130903065;
            public const int login_password = 2130903066;
            public const int logoutButton = 2130903067;
            public const int message_toast = 2130903068;
            public const int monthButton = 2130903069;
            public const int monthTxtView = 2130903070;
            public const int my_profile_layout_QF = 2130903071;
            public const int my_report_layout_QF = 2130903072;
            public const int myreportlayout = 2130903073;
            public const int nav_header_user_name = 2130903074;
            public const int nextDayButton = 2130903075;
            public const int noDataTxtView = 2130903076;
            public const int piechartview = 2130903077;
            public const int previousDayButton = 2130903078;
            public const int profileEmailText = 2130903079;
            public const int profileImageView = 2130903080;
            public const int profileMenuAction = 2130903081;
            public const int profileNameText = 2130903082;
            public const int profilePasswordExpiryText = 2130903083;
            public const int profilePhoneText = 2130903084;
            public const int profileUserNameText = 2130903085;
            public const int projectSpinner = 2130903086;
            public const int projectTypeText = 2130903087;
            public const int QuickLinkListItemImage = 2130903088;
            public const int QuickLinkListItemTitle = 2130903089;
            public const int saveButton = 2130903090;
            public const int selectedDateText = 2130903091;
            public const int sfcalendar = 2130903092;
            public const int tabs = 2130903093;
            public const int taskSpinner = 2130903094;
            public const int textView1 = 2130903095;
            public const int textView2 = 2130903096;
            public const int textView3 = 2130903097;
            public const int textView4 = 2130903098;
            public const int textViewEmployeeName = 2130903099;
            public const int textViewName = 2130903100;
            public const int threeMonthsTxtView = 2130903101;
            public const int time_entry_layout_QF = 2130903102;
            public const int timeEntryListView = 2130903103;
            public const int toolbar = 2130903104;
            public const int totalHoursText = 2130903105;
            public const int tvDDText = 2130903106;
            public const int tvEn = 2130903107;
            public const int tvInId = 2130903108;
            public const int tvProject = 2130903109;
            public const int tvSt = 2130903110;
            public const int txtVwTotalHours = 2130903111;
            public const int weekButton = 2130903112;
            public const int weekendSwitch = 2130903113;
            public const int weekTxtView = 2130903114;
        }

        public partial class Layout
        {
            public const int activity_login = 2130968576;
            public const int activity_my_profile = 2130968577;
            public const int activity_my_report = 2130968578;
            public const int activity_splash = 2130968579;
            public const int activity_time_entry = 2130968580;
            public const int common_projects = 2130968581;
            public const int Consumes_Sale_Debrief = 2130968582;
            public const int homepage = 2130968583;
            public const int InternalHolderDetails = 2130968584;
            public const int InternalHolderListHolder = 2130968585;
            public const int list_group = 2130968586;
            public const int list_item = 2130968587;
            public const int MyUtilizationFragment = 2130968588;
            public const int profile_action = 2130968589;
            public const int project_info = 2130968590;
            public const int QuickLinkListItem = 2130968591;
            public const int QuickLinksFragment = 2130968592;
            public const int spinner_textview_layout = 2130968593;
            public const int ToastLayout = 2130968594;
            public const int total_hours_action = 2130968595;
        }

        public partial class Menu
        {
            public const int action_menu = 2131034112;
            public const int menu = 2131034113;
        }

        public partial class Mipmap
        {
            public const int icon = 2131099648;
        }

        public partial class String
        {
            public const int app_name = 2131165184;
        }

        public partial class Style
        {
            public const int AppBaseTheme = 2131230720;
            public const int MyDialogTheme = 2131230721;
            public const int Theme_Splash_Main = 2131230722;
        }
    }
}
