/*
 * A list of rows that also carries one set of string header fields, such as title, hours and task,
 * so one object holds both a group's items and its labels.
 */
using System.Collections.Generic;

namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class ExpandableTableModel<T> : List<T>
    {
        public string Title { get; set; }
        public string ProjectType { get; set; }
        public string Hours { get; set; }
        public string Task { get; set; }
        public string TaskGroup { get; set; }
        public string Comments { get; set; }
        public string CellId { get; set; }
        public string HeaderId { get; set; }
        public string SystemManaged { get; set; }

        /// <summary>
        /// Copies the given items into the new list; the parameterless form starts empty with every
        /// header field null.
        /// </summary>
        public ExpandableTableModel(IEnumerable<T> collection) : base(collection) { }
        public ExpandableTableModel() : base() { }
    }
}
