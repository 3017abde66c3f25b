using System;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.OS;
using Android.Graphics;
using RestSharp;
using Android.Graphics.Drawables;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    // You can specify additional application information in this attribute
    [Application]
    public class Global : Application
	{
		/// <summary>
		/// Gets or sets the user_details.
		/// </summary>
		/// <value>The user_details.</value>
		public ISharedPreferences user_details { get; set; }
		/// <summary>
		/// Gets or sets the toast.
		/// </summary>
		/// <value>The toast.</value>
		Toast toast { get; set; }
		/// <summary>
		/// Gets or sets the progress dialog.
		/// </summary>
		/// <value>The progress dialog.</value>
		ProgressDialog progressDialog { get; set; }
		/// <summary>
		/// Variable to get is done button pressed or not.
		/// </summary>
		public static bool isFromDoneButton = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="ZenneTia.TordaBex.Optimize.Droid.Global"/> class.
		/// </summary>
		/// <param name="handle">Handle.</param>
		/// <param name="transfer">Transfer.</param>
		public Global(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) 
        {
			// All user fields live in the private "UserDetails" preferences file.
			user_details = Android.App.Application.Context.GetSharedPreferences("UserDetails", FileCreationMode.Private);
        }

		/// <summary>
		/// Initializeds the global variable.
		/// </summary>
		public void InitializedAllGlobalVariable()
        {
            try
            { 
				Shared.App.TimeEntryList = null;
				Shared.App.KPIChartDataList = null;
				Shared.App.AllocatedProjectList = null;
				Shared.App.UserDetails = null;
				Shared.App.LastOptimizeUseDate = null;
				// Keys are blanked to an empty string rather than removed. Each Commit writes to
				// disk synchronously, one key at a time.
				user_details.Edit().PutString("RecordId", "").Commit();
				user_details.Edit().PutString("UserName", "").Commit();
				user_details.Edit().PutString("FirstName", "").Commit();
				user_details.Edit().PutString("LastName", "").Commit();
				user_details.Edit().PutString("Name", "").Commit();
				user_details.Edit().PutString("Email", "").Commit();
				user_details.Edit().PutString("Mobile", "").Commit();
				user_details.Edit().PutString("PasswordExpiry", "").Commit();
				user_details.Edit().PutString("ProfileUrl", "").Commit();
				user_details.Edit().PutString("DueTimeEntryCount", "").Commit();
				user_details.Edit().PutString("Password", "").Commit();
				user_details.Edit().PutString("LastOptimizeUseDate", "").Commit();
            }
            catch (Exception ex)
            {
                LogException(ex, "InitializedAllGlobalVariable");
            }
        }

		/// <summary>
		/// Checks the internet.
		/// </summary>
		/// <returns><c>true</c>, if internet was checked, <c>false</c> otherwise.</returns>
		public bool CheckInternet()
        {
            try
            {
				var reachability = new Reachability.Net.XamarinAndroid.Reachability("http://www.bing.com");
				bool isReachable = reachability.IsHostReachable("www.google.com");
				// The shared NetworkStatus flag mirrors the result, so other code can read the
				// last check without probing again.
				if (isReachable) Shared.App.NetworkStatus = true; else Shared.App.NetworkStatus = false;
				return isReachable;
            }
            catch (Exception ex)
            {
                LogException(ex, "CheckInternet");
                return false;
            }
        }

		/// <summary>
		/// Shows the toast message here.
		/// </summary>
		/// <param name="msg">Message.</param>
		/// <param name="isShort">If set to <c>true</c> short.</param>
		public void ShowToastMessageHere(string msg, bool isShort)
		{
			try
			{
				if (Shared.App.activity != null)
				{
					Shared.App.activity.RunOnUiThread(() =>
					{
						try
						{
							// Cancelling the previous toast lets a new message replace it at once
							// instead of queueing behind it.
							if (toast != null)
							{
								toast.Cancel();
								toast = null;
							}
							View view = Shared.App.activity.LayoutInflater.Inflate(Resource.Layout.ToastLayout, null);
							TextView message_TextView = view.FindViewById<TextView>(Resource.Id.message_toast);
							message_TextView.Text = msg;
							toast = new Toast(Shared.App.activity);
							toast.View = view;
							if (isShort) toast.Duration = ToastLength.Short;
							else toast.Duration = ToastLength.Long;
							// The toast sits at the bottom, offset 152 pixels upward.
							toast.SetGravity(GravityFlags.Bottom, 0, 152);
							toast.Show();
						}
						catch (Exception ex)
						{
							LogException(ex, "ShowToastMessageHere inner");
						}
					});
				}
			}
			catch (Exception ex)
			{
				LogException(ex, "ShowToastMessageHere");
			}
		}

		/// <summary>
		/// Shows the hide progress.
		/// </summary>
		/// <param name="toShow">If set to <c>true</c> to show.</param>
		public void ShowHideProgress(bool toShow)
		{
			try
			{
				if (toShow)
				{
					// Only one progress dialog exists at a time, so repeated show calls do nothing
					// until a hide.
					if (progressDialog == null)
					{
						progressDialog = ProgressDialog.Show(Shared.App.activity, "", "Please wait..", true);
						progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
					}
				}
				else
				{
					if (progressDialog != null)
					{
						if (progressDialog.IsShowing) progressDialog.Dismiss();
						// Resetting to null lets the next show call create a fresh dialog.
						progressDialog = null;
					}
				}
			}
			catch (Exception ex)
			{
				LogException(ex, "ShowHideProgress");
			}
		}

		/// <summary>
		/// Shows the hide progress with message.
		/// </summary>
		/// <param name="toShow">If set to <c>true</c> to show.</param>
		/// <param name="msg">Message.</param>
		public void ShowHideProgressWithMsg(bool toShow, string msg)
		{
			try
			{
				if (toShow)
				{
					if (progressDialog == null)
					{
						// The message is used only when the dialog is created. A show call while
						// one is already up keeps the old text.
						progressDialog = ProgressDialog.Show(Shared.App.activity, "", msg, true);
						progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
					}
				}
				else
				{
					if(progressDialog != null)
					{
						if (progressDialog.IsShowing) progressDialog.Dismiss();
						progressDialog = null;
					}	
				}
			}
			catch (Exception ex)
			{
				LogException(ex, "ShowHideProgress");
			}
		}

		/// <summary>
		/// Shows the alert dialog.
		/// </summary>
		/// <param name="msg">Message.</param>
		public void ShowAlertDialog(string msg, bool isNavigate)
		{
			try
			{
				// Alerts are skipped when no activity is registered and on the Splash and Login
				// pages.
				if (Shared.App.activity != null && Shared.App.currentPage != "Splash" && Shared.App.currentPage != "Login")
				{
					AlertDialog.Builder builder;
					// The custom dialog theme is applied only on API 21 and later.
					if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
					{
						builder = new AlertDialog.Builder(Shared.App.activity, Resource.Style.MyDialogTheme);
					}
					else
					{
						builder = new AlertDialog.Builder(Shared.App.activity);
					}
					builder.SetMessage(msg);
					// The button's behaviour is chosen by exact string match, so callers must pass
					// this text verbatim.
					if (msg == "New update is available to download. Please update your app to get the latest features, improvements and bug fixes of Optimize")
					{
						builder.SetPositiveButton("UPDATE", (sen, ev) =>
						{
							try
							{
								if (isNavigate)
								{
									string packageName = PackageName;
									try
									{
										Intent intent = new Intent(Intent.ActionView);
										intent.SetFlags(ActivityFlags.NewTask);
										intent.SetData(Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + packageName));
										Android.App.Application.Context.StartActivity(intent);
									}
									catch (System.Exception)
									{
										// If starting from the application context throws, the
										// activity is launched from this Global instance instead.
										StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + packageName)));
									}
								}
							}
							catch (Exception ex)
							{
								LogException(ex, "ShowAlertDialog UPDATE");
							}
						});
					}
					else if (msg == "Session terminated, Profile is active on another device.")
					{
						builder.SetPositiveButton("OK", (sen, ev) =>
						{
							try
							{
								if (isNavigate)
								{
									var myProfileVM = Shared.App.Locator.MyProfileVM;
									// The order matters: user data is cleared first, then the
									// login screen starts, then FinishAffinity closes the rest of
									// the task's activities.
									myProfileVM.ClearUserSpecificDBCommand.Execute(null);
									InitializedAllGlobalVariable();
									Shared.App.activity.StartActivity(new Intent(Shared.App.activity, typeof(LoginActivity)));
									Shared.App.activity.FinishAffinity();
								}
							}
							catch (Exception ex)
							{
								LogException(ex, "ShowAlertDialog OK");
							}
						});
					}
					else
					{
						builder.SetPositiveButton("OK", (sen, ev) =>
						{
							try
							{

							}
							catch (Exception ex)
							{
								LogException(ex, "ShowAlertDialog OK");
							}
						});
					}
					// The dialog is built and shown on the UI thread of the currently registered
					// activity.
					Shared.App.activity.RunOnUiThread(() =>
					{
						try
						{
							AlertDialog dialog = builder.Create();
							dialog.SetCanceledOnTouchOutside(false);
							// The dialog cannot be dismissed by back or outside taps, so the
							// positive button is the only way out.
							dialog.SetCancelable(false);
							if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop) dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
							dialog.Show();
						}
						catch (Exception ex)
						{
							LogException(ex, "ShowAlertDialog Inner");

						}
					});
				}
			}
			catch (Exception ex)
			{
				LogException(ex, "ShowAlertDialog");
			}
		}

		/// <summary>
		/// Logs the exception.
		/// </summary>
		/// <param name="exc">Exc.</param>
		/// <param name="source">Source.</param>
		public void LogException(Exception exc, string source)
		{
			try
			{
			}
			catch(Exception)
			{

			}
        }

		/// <summary>
		/// Froms the unix time.
		/// </summary>
		/// <returns>The unix time.</returns>
		/// <param name="unixTimeMillis">Unix time timamp.</param>
		public DateTime FromUnixTime(long unixTimeMillis)
		{
			try
			{
				// The input is milliseconds since the epoch in UTC. For example, 86400000 gives
				// 1970-01-02 00:00 UTC. The result is the device's local time, as the calendar's
				// dates are, so a day keeps its date east of UTC too.
				var unixYearZero = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				return unixYearZero.AddMilliseconds(unixTimeMillis).ToLocalTime();
			}
			catch (Exception)
			{
				// On overflow the current local time is returned instead of throwing.
				return DateTime.Now;
			}
		}

		/// <summary>
		/// Appends the message notification.
		/// </summary>
		/// <param name="myFirebaseMessagingService">My firebase messaging service.</param>
		/// <param name="noti_text">Noti text.</param>
		/// <param name="title">Title.</param>
		/// <param name="navigateToNotification">If set to <c>true</c> navigate to notification.</param>
		/// <param name="notiType">Noti type.</param>
		public void AppendMessageNotification(MyFirebaseMessagingService myFirebaseMessagingService, string noti_text, string title, bool navigateToNotification, short notiType)
		{
			try
			{
				Notification.Builder builder = new Notification.Builder(myFirebaseMessagingService)
					.SetContentTitle(title)
					.SetContentText(noti_text)
					.SetSmallIcon(Resource.Mipmap.icon)
					.SetAutoCancel(true);

				Intent resultIntent = new Intent(myFirebaseMessagingService, typeof(SplashActivity));

				// Request code 0 with UpdateCurrent reuses one pending intent, which always opens
				// SplashActivity.
				PendingIntent pendingIntent = PendingIntent.GetActivity(myFirebaseMessagingService, 0, resultIntent, PendingIntentFlags.UpdateCurrent);

				builder.SetContentIntent(pendingIntent);
				Notification notification = builder.Build();
				notification.Defaults |= NotificationDefaults.Sound;
				notification.Defaults |= NotificationDefaults.Vibrate;

				NotificationManager manager = (NotificationManager)myFirebaseMessagingService.GetSystemService(Context.NotificationService);
				// The fixed id 1 makes each new notification replace the previous one instead of
				// stacking.
				manager.Notify(1, notification);
			}
			catch (Exception ex)
			{
				LogException(ex, "AppendMessageNotification");
			}
		}
	}
}
