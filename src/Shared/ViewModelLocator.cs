/*
 * Registers the app's view models with the SimpleIoc container and exposes each one through a
 * property that resolves it from the common service locator. The constructor must run before any
 * property is read, because it sets the locator provider and the registrations that the getters
 * rely on. SimpleIocServiceLocator connects ServiceLocator.Current to SimpleIoc.Default. Since
 * GetInstance without a key returns SimpleIoc's cached instance, every read of a property yields
 * the same view model object.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using ZenneTia.TordaBex.Optimize.Shared.ViewModel;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class ViewModelLocator:ICleanup
    {
        public ViewModelLocator()
        {
            // The lambda runs on each read of ServiceLocator.Current and creates a fresh wrapper,
            // but every wrapper forwards to the same SimpleIoc.Default container.
            ServiceLocator.SetLocatorProvider(() => new SimpleIocServiceLocator());
            // Registration only records the type; SimpleIoc creates each instance on its first
            // request.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<LoginViewModel>();
            SimpleIoc.Default.Register<TimeEntryViewModel>();
            SimpleIoc.Default.Register<MyProfileViewModel>();
            SimpleIoc.Default.Register<HelpingHandViewModel>();
            SimpleIoc.Default.Register<DueDate_MyReportViewModel>();
            SimpleIoc.Default.Register<QuickLinksViewModel>();
            SimpleIoc.Default.Register<DashboardViewModel>();
        }


        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public LoginViewModel Login
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LoginViewModel>();
            }
        }


        public TimeEntryViewModel TimeEntryVM
        {
            get { return ServiceLocator.Current.GetInstance<TimeEntryViewModel>(); }
        }

        public MyProfileViewModel MyProfileVM
        {
            get { return ServiceLocator.Current.GetInstance<MyProfileViewModel>(); }
        }

        public HelpingHandViewModel HelpingHand
        {
            get { return ServiceLocator.Current.GetInstance<HelpingHandViewModel>(); }
        }

       public DueDate_MyReportViewModel DueDateMyReportVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DueDate_MyReportViewModel>();
            }
        }

        public QuickLinksViewModel QuickLinksVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<QuickLinksViewModel>();
            }
        }

        public DashboardViewModel DashboardVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DashboardViewModel>();
            }
        }

        /// <summary>
        /// Holds no work, so calling it leaves every registered view model and its state untouched.
        /// </summary>
        public void Cleanup()
        {
            
        }
    }

    /// <summary>
    /// SimpleIoc of MvvmLightLibsStd10 no longer implements IServiceLocator, so this hands the
    /// locator's calls to it.
    /// </summary>
    class SimpleIocServiceLocator : ServiceLocatorImplBase
    {
        /// <summary>
        /// The key passes through unchanged, so a null key resolves the default instance for the
        /// type.
        /// </summary>
        protected override object DoGetInstance(Type serviceType, string key) => SimpleIoc.Default.GetInstance(serviceType, key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => SimpleIoc.Default.GetAllInstances(serviceType);
    }
}
