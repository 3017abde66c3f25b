namespace ZenneTia.TordaBex.Optimize.Shared.Business.Interfaces
{

    public interface ITapLockMixin
    {
        TapLockMixinVars TapLockMixinVars { get; set; }

    }

    /// <summary>
    /// Because this is a struct, the property returns a copy; set Locked by assigning the whole
    /// value back.
    /// </summary>
    public struct TapLockMixinVars
    {
        public bool Locked;
    }
}
