/*
 * Copies each refreshed Firebase instance ID token into the static DeviceToken. It also saves the
 * token under "tokenString" in the application's user_details preferences, so the token outlives
 * the process.
 */
using System;
using Android.App;
using Firebase.Iid;
using Android.Util;
using Android.Runtime;
using Android.Content;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// My firebase I id service.
    /// </summary>
	[Service]
	[IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
	public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        // Empty until a token refresh runs in this process.
        public static string DeviceToken = "";

		/// <summary>
		/// Called when [token refresh].
		/// </summary>
		public override void OnTokenRefresh()
        {
            try
            {
                // With no token yet, both the static and the saved preference keep their previous
                // values.
                if (FirebaseInstanceId.Instance.Token != null)
                {
                    DeviceToken = FirebaseInstanceId.Instance.Token;
				    ((Global)ApplicationContext).user_details.Edit().PutString("tokenString", DeviceToken).Commit();
                }
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "OnTokenRefresh");
            }
        }
    }
}
