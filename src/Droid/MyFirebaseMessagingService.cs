using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Media;
using Firebase.Messaging;
using Android.Graphics;
using ME.Leolin.Shortcutbadger;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// My firebase messaging service.
    /// </summary>
	[Service]
	[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
		/// <summary>
		/// Called when [message received].
		/// </summary>
		/// <param name="message">Message.</param>
		public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                // Notification payloads take this branch. Data-only messages are handled from the
                // key/value map.
                if (message.GetNotification() != null)
                {
					SendNotification(message.GetNotification().Body, "Notif from Firebase", true, 0);
                }
                else
                {
					// Keys are handled in enumeration order. A "type" entry posts one notification
					// and a "badge" entry sets the launcher count.
					foreach (var item in message.Data)
                    {
                        if (item.Key == "type")
                        {
							// The body is the last data entry that is neither the type nor the badge,
							// wherever the map puts them.
							var body = message.Data.LastOrDefault(x => x.Key != "type" && x.Key != "badge").Value;
							if (item.Value == "2")
							{
								SendNotification(body, "Session Expired", false, 2);
							}
							else if (item.Value == "1")
							{
								SendNotification(body, "Password Changed", false, 1);
							}
							else
							{
								SendNotification(body, "Due Time Entry", false, 3);
							}

                        }
						
						if (item.Key == "badge")
						{
							// A non-numeric badge value makes int.Parse throw. The outer catch
							// then ends the loop and skips the remaining keys.
							ShortcutBadger.ApplyCount(this, int.Parse(item.Value));
						}
                    }
                }
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "OnMessageReceived");
            }
        }

		/// <summary>
		/// Sends the notification.
		/// </summary>
		/// <param name="messageBody">Message body.</param>
		/// <param name="title">Title.</param>
		/// <param name="navigateToNotification">If set to <c>true</c> navigate to notification.</param>
		/// <param name="notiType">Noti type.</param>
		void SendNotification(string messageBody, string title, bool navigateToNotification, short notiType)
        {
            try
            {
				((Global)ApplicationContext).AppendMessageNotification(this, messageBody, title, navigateToNotification, notiType);
            }
            catch (Exception ex)
            {
                ((Global)Android.App.Application.Context).LogException(ex, "SendNotification");
            }
        }
    }
}
