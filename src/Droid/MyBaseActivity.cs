/*
 * Keeps Shared.App.activity pointing at the activity in front, so code that shows dialogs or
 * toasts through that static uses a live window. OnCreate, OnStart and OnResume each register this
 * instance. OnDestroy unregisters it only if it is still the registered one. Each lifecycle step
 * catches its exceptions and passes them to Global.LogException instead of letting them reach the
 * caller.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// My base activity.
    /// </summary>
    public class MyBaseActivity : Activity
    {
		/// <summary>
		/// Called when [create].
		/// </summary>
		/// <param name="bundle">Bundle.</param>
		protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
				Shared.App.activity = this;
            }
            catch (Exception ex) {
                ((Global)ApplicationContext).LogException(ex, "OnCreate");
            }
        }

		/// <summary>
		/// Called when [start].
		/// </summary>
		protected override void OnStart()
        {
            try
            {
                base.OnStart();
				Shared.App.activity = this;
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnStart");
            }
        }

		/// <summary>
		/// Called when [resume].
		/// </summary>
		protected override void OnResume()
        {
            try
            {
                base.OnResume();
				// Registering again on resume makes an activity that is returned to become the
				// target again after another activity replaced it.
				Shared.App.activity = this;
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnResume");
            }
        }

		/// <summary>
		/// Called when [pause].
		/// </summary>
		protected override void OnPause()
        {
            try
            {
                // Pausing leaves the registration in place. It changes only when another activity
                // registers or this one is destroyed.
                base.OnPause();
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnPause");
            }
        }

		/// <summary>
		/// Called when [destroy].
		/// </summary>
		protected override void OnDestroy()
        {
            try
            {
                clearReferences();
                base.OnDestroy();
            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "OnDestroy");
            }
        }

		/// <summary>
		/// Clears the reference.
		/// </summary>
		protected virtual void clearReferences()
        {
            try
            {
				// The identity check matters when a newer activity has already registered:
				// destroying this older one must not clear the newer registration.
				if (Shared.App.activity != null && Shared.App.activity.Equals(this))
                {
					Shared.App.activity = null;
                }

            }
            catch (Exception ex)
            {
                ((Global)ApplicationContext).LogException(ex, "clearReferences");
            }
        }
    }
}
