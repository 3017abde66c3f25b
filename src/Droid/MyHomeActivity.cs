/*
 * Registers this AppCompat activity in Shared.App.activity from OnCreate and OnStart, so code
 * showing dialogs or toasts through that static reaches a live window. OnDestroy clears the
 * registration only when this is still the registered activity. Unlike MyBaseActivity, OnResume
 * registers only into an empty slot. Exceptions in each lifecycle step go to Global.LogException.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    public class MyHomeActivity : AppCompatActivity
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
            catch (Exception ex)
            {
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
				// OnStart has already registered this instance before any resume that follows a
				// stop, so this test only decides pause-then-resume cases. In those cases, an
				// activity that registered in the meantime and has not cleared itself keeps the
				// slot.
				if (Shared.App.activity == null)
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
				// Pausing does not unregister this activity.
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
				// Comparing with this instance keeps a newer activity's registration when this
				// older one is destroyed after it.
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
