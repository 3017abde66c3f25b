namespace ZenneTia.TordaBex.Optimize.Shared.Business.Interfaces
{
    /// <summary>
    /// Interface for tap lock control
    /// </summary>
    public interface ITapLockMixin
    {
        /// <summary>
        /// Mixin variables
        /// </summary>
        TapLockMixinVars TapLockMixinVars { get; set; }
    }

    /// <summary>
    /// TapLockMixin variables
    /// Because this is a struct, the property returns a copy; set Locked by assigning the whole
    /// value back.
    /// </summary>
    public struct TapLockMixinVars
    {
        /// <summary>
        /// Indicates whether to lock tap operation or not
        /// </summary>
        public bool Locked;
    }

    /// <summary>
    /// Tap Lock Mixin extensions
    /// </summary>
    public static class TapLockMixinExtensions
    {
        /// <summary>
        /// Acquires tap lock
        /// </summary>
        /// <param name="obj">tap lock mixin</param>
        /// <returns>whether to lock or not</returns>
        public static bool AcquireTapLock(this ITapLockMixin obj)
        {
            var mixin = obj.TapLockMixinVars;
            // If already locked, this returns false and writes nothing. Otherwise it sets Locked
            // on the local copy, writes the copy back through the property, and the chain
            // evaluates to true.
            return !mixin.Locked && (mixin.Locked = true) && (obj.TapLockMixinVars = mixin).Locked;
        }

        /// <summary>
        /// Releases Tap Lock
        /// </summary>
        /// <param name="obj">tap lock mixin</param>
        public static void ReleaseTapLock(this ITapLockMixin obj)
        {
            // The property yields a copy, so the change takes effect only when it is assigned
            // back.
            var mixin = obj.TapLockMixinVars;
            mixin.Locked = false;
            obj.TapLockMixinVars = mixin;
        }
    }
}
