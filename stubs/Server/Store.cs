// The REST server stand-in's data, held in memory and seeded from seed.json, where dates are day
// offsets from the day the server starts. Every answer is computed from this data and the request.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Optimize.Server
{
    public sealed class Store
    {
        public const string InternalProjectName = "ZenneTia - Internal";
        long nextRecordId = 500000;

        public List<User> Users { get; set; } = new List<User>();
        public List<ListRow> TaskGroups { get; set; } = new List<ListRow>();
        public List<ListRow> TaskTypes { get; set; } = new List<ListRow>();
        public List<Project> Projects { get; set; } = new List<Project>();
        public List<Allocation> Allocations { get; set; } = new List<Allocation>();
        public List<Entry> Entries { get; set; } = new List<Entry>();

        static DateTime Now => new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);

        /// <summary>Reads the seed: allocation and entry dates are day offsets from today.</summary>
        public static Store Load(string file, DateTime today)
        {
            var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(file));
            var loaded = Now;
            foreach (var p in store.Projects)
                p.LastModifiedDate = loaded;
            foreach (var a in store.Allocations)
            {
                a.AllocationStartDate = today.Date.AddDays(a.StartOffset);
                a.AllocationEndDate = today.Date.AddDays(a.EndOffset);
                a.ProjectPlanStart = a.AllocationStartDate.Value;
                a.ProjectPlanEnd = a.AllocationEndDate.Value;
                a.LastModifiedDate = loaded;
            }
            foreach (var e in store.Entries)
            {
                e.RecordId = store.nextRecordId++;
                e.Date = today.Date.AddDays(e.DayOffset);
                e.LastModifiedDate = e.Date.AddHours(18) < loaded ? e.Date.AddHours(18) : loaded;
                store.Describe(e);
                e.MobileRecordId = "seed" + e.RecordId;
            }
            return store;
        }

        /// <summary>Fills an entry's project fields from the project or allocation of its work task.</summary>
        void Describe(Entry e)
        {
            var project = Projects.FirstOrDefault(p => p.WorkTaskId == e.WorkTaskRecordId);
            var allocation = Allocations.FirstOrDefault(a => a.WorkTaskId == e.WorkTaskRecordId && a.User == e.PeopleRecordId);
            e.ProjectName = project?.ProjectName ?? allocation?.ProjectName;
            e.ProjectType = project?.TaskName ?? allocation?.TaskName;
            e.ProjectRecordId = project?.RecordId ?? allocation?.RecordId ?? e.ProjectRecordId;
            e.TririgaId = project?.TririgaId ?? allocation?.TririgaId;
            e.Currency ??= project?.Currency ?? allocation?.Currency;
            e.Billability ??= project?.Billability ?? allocation?.Billability;
            e.Name = Users.FirstOrDefault(u => u.RecordId == e.PeopleRecordId)?.Name;
        }

        public object SignIn(User user, string deviceToken)
        {
            user.DeviceToken = deviceToken;
            user.SignedIn = true;
            return new { user.RecordId, user.UserName, user.FirstName, user.LastName, user.Name, user.Email, user.Mobile, user.PasswordExpirationDate, user.ProfileRecordID, user.ProfileUrl };
        }

        public void SignOut(User user) => user.SignedIn = false;

        /// <summary>Another device's sign-in since this one's ends its session; a server that has seen none knows no other.</summary>
        public bool SessionIsLatest(User user, string deviceToken) => user.DeviceToken == null || user.DeviceToken == deviceToken;

        public IEnumerable<Project> ProjectsSince(DateTime since) => Projects.Where(p => p.LastModifiedDate >= since);

        public IEnumerable<Allocation> AllocationsSince(User user, DateTime since) => Allocations.Where(a => a.User == user.RecordId && a.LastModifiedDate >= since);

        public IEnumerable<Entry> EntriesSince(User user, DateTime since) =>
            Entries.Where(e => e.PeopleRecordId == user.RecordId && e.DeletedAt == null && e.LastModifiedDate >= since);

        public IEnumerable<object> DeletedSince(User user, DateTime since) =>
            Entries.Where(e => e.PeopleRecordId == user.RecordId && e.DeletedAt >= since).Select(e => new { e.RecordId, LastModifiedDate = e.DeletedAt.Value });

        /// <summary>Weekdays from the first of the month two months back to yesterday with no entry.</summary>
        public int DueCount(User user)
        {
            var today = DateTime.Today;
            int count = 0;
            for (var day = new DateTime(today.Year, today.Month, 1).AddMonths(-2); day < today; day = day.AddDays(1))
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday
                    && !Entries.Any(e => e.PeopleRecordId == user.RecordId && e.DeletedAt == null && e.Date.Date == day))
                    count++;
            return count;
        }

        /// <summary>
        /// createMultipleTimeSheetEntry: every field holds one value an entry, joined by "|"; record id 0
        /// creates the entry, another id updates it. One result an entry, in order.
        /// </summary>
        public List<Result> Save(User user, Func<string, string> field)
        {
            string[] Values(string name) => (field(name) ?? "").Split('|');
            var recordIds = Values("recordId");
            var results = new List<Result>();
            for (int i = 0; i < recordIds.Length; i++)
            {
                string Value(string name)
                {
                    var values = Values(name);
                    return i < values.Length ? values[i] : "";
                }
                var mobileId = Value("mobileRecordId");
                if (!long.TryParse(recordIds[i], out var recordId) || !DateTime.TryParseExact(Value("date"), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                    || !float.TryParse(Value("workingHours"), NumberStyles.Float, CultureInfo.InvariantCulture, out var hours))
                {
                    results.Add(new Result { RecordId = recordId, Status = "Error", ErrorMessage = "Invalid entry", MobileID = mobileId });
                    continue;
                }
                Entry entry;
                if (recordId == 0)
                {
                    entry = new Entry { RecordId = nextRecordId++, PeopleRecordId = user.RecordId, MobileRecordId = mobileId };
                    Entries.Add(entry);
                }
                else
                {
                    entry = Entries.FirstOrDefault(e => e.RecordId == recordId && e.PeopleRecordId == user.RecordId && e.DeletedAt == null);
                    if (entry == null)
                    {
                        results.Add(new Result { RecordId = recordId, Status = "Error", ErrorMessage = "Record not found", MobileID = mobileId });
                        continue;
                    }
                }
                entry.Date = date;
                entry.Hours = hours;
                entry.WorkTaskRecordId = long.TryParse(Value("workTaskRecordId"), out var task) ? task : 0;
                entry.ProjectRecordId = long.TryParse(Value("projectRecordId"), out var project) ? project : 0;
                entry.TimeEntryTaskGroup = Value("timeEntryTaskGroup");
                entry.TaskType = Value("taskType");
                entry.Comment = Value("comment").Replace("{0997}", "|").Replace("%27", "'").Replace("%22", "\"");
                entry.ResourceType = Value("resourceType");
                entry.Currency = Value("currency");
                entry.Billability = Value("billability");
                entry.WeekEndTimeEntryFlag = Value("weekEndTimeEntryFlag");
                entry.LastModifiedDate = Now;
                Describe(entry);
                results.Add(new Result { RecordId = entry.RecordId, Status = "Successful", MobileID = mobileId });
            }
            return results;
        }

        public List<Result> Delete(User user, IEnumerable<string> recordIds) => recordIds.Select(id =>
        {
            long.TryParse(id, out var recordId);
            var entry = Entries.FirstOrDefault(e => e.RecordId == recordId && e.PeopleRecordId == user.RecordId && e.DeletedAt == null);
            if (entry == null)
                return new Result { RecordId = recordId, Status = "Error", ErrorMessage = "Record not found" };
            entry.DeletedAt = Now;
            return new Result { RecordId = recordId, Status = "Successful" };
        }).ToList();

        public sealed class User
        {
            public long RecordId { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Name { get; set; }
            public string Email { get; set; }
            public string Mobile { get; set; }
            public string PasswordExpirationDate { get; set; }
            public long ProfileRecordID { get; set; }
            public string ProfileUrl { get; set; }
            [JsonIgnore] public string DeviceToken { get; set; }
            [JsonIgnore] public bool SignedIn { get; set; }
        }

        public sealed class ListRow
        {
            public long ListId { get; set; }
            public long ParentListId { get; set; }
            public string ListValue { get; set; }
        }

        public class Project
        {
            public long RecordId { get; set; }
            public string ProjectName { get; set; }
            public DateTime ProjectPlanStart { get; set; }
            public DateTime ProjectPlanEnd { get; set; }
            public string TimeEntryTaskGroup { get; set; }
            public string Currency { get; set; }
            public string Billability { get; set; }
            public string ProjectManager { get; set; }
            public string Description { get; set; }
            public long? TririgaId { get; set; }
            public long? WorkTaskId { get; set; }
            public string TaskName { get; set; }
            public DateTime LastModifiedDate { get; set; }
        }

        public sealed class Allocation : Project
        {
            public long AllocationRecordId { get; set; }
            public string ProjectType { get; set; }
            public DateTime? AllocationStartDate { get; set; }
            public DateTime? AllocationEndDate { get; set; }
            public long User { get; set; }
            public int StartOffset { get; set; }
            public int EndOffset { get; set; }
        }

        public sealed class Entry
        {
            public long RecordId { get; set; }
            public string ProjectName { get; set; }
            public string ProjectType { get; set; }
            public string SystemManagedTimeEntry { get; set; } = "false";
            public string TimeEntryTaskGroup { get; set; }
            public string Comment { get; set; }
            public float Hours { get; set; }
            public DateTime LastModifiedDate { get; set; }
            public long WorkTaskRecordId { get; set; }
            public string Name { get; set; }
            public string Status { get; set; } = "Active";
            public string ResourceType { get; set; } = "Person";
            public DateTime Date { get; set; }
            public long PeopleRecordId { get; set; }
            public long? TririgaId { get; set; }
            public string TaskType { get; set; }
            public long ProjectRecordId { get; set; }
            public string Currency { get; set; }
            public string Billability { get; set; }
            public string WeekEndTimeEntryFlag { get; set; } = "false";
            public string MobileRecordId { get; set; }
            public bool IsActive { get; set; } = true;
            public int DayOffset { get; set; }
            [JsonIgnore] public DateTime? DeletedAt { get; set; }
        }

        public sealed class Result
        {
            public long RecordId { get; set; }
            public string Status { get; set; }
            public string ErrorMessage { get; set; }
            public string MobileID { get; set; }
        }
    }
}
