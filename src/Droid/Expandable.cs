using System;

namespace ZenneTia.TordaBex.Optimize.Droid
{
    /// <summary>
    /// Class to allow for Expanded List Items for Grouped Listview
    /// </summary>
    public class Expandable
    {
        /// <summary>
        /// Title and Type are both plain strings; nothing here restricts what values Type may hold.
        /// </summary>
        public string Title { get; set; }
        public string Type { get; set; }
    }
}
