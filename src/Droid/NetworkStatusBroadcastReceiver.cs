/*
 * Raises ConnectionStatusChanged for each broadcast this receiver gets, without passing any
 * details from the intent. Subscribers must read the network state themselves.
 */
using System;

using Android.App;
using Android.Content;
using Android.Net;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// Network status broadcast receiver.
    /// </summary>
    [BroadcastReceiver]
    public class NetworkStatusBroadcastReceiver: BroadcastReceiver
    {
        /// <summary>
        /// Occurs when connection status changed.
        /// </summary>
        public event EventHandler ConnectionStatusChanged;

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // With no subscribers, the null-conditional call does nothing.
                ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ((Global)Application.Context).LogException(ex, "OnReceive");
            }
        }
    }
}
