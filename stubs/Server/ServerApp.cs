// Stand-in of the time-entry REST server: one endpoint, the action in the query, Basic
// authentication on every call, answers computed from the data held in Store.
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;

namespace Optimize.Server
{
    public static class ServerApp
    {
        public const string Path = "/html/en/default/rest/TordaBexSolutionV1";

        /// <summary>Builds the server; the data comes from seed.json beside the program unless a store is given.</summary>
        public static WebApplication Create(string[] args, Store store = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            store ??= Store.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "seed.json"), DateTime.Today);
            app.MapMethods(Path, new[] { "GET", "POST" }, (HttpContext context) => Handle(context, store));
            return app;
        }

        static IResult Handle(HttpContext context, Store store)
        {
            var query = context.Request.Query;
            string Q(string name) => query[name].ToString();
            var user = Authenticate(context.Request, store);
            if (user == null || (query.ContainsKey("USERNAME") && (Q("USERNAME") != user.UserName || Q("PASSWORD") != user.Password)))
                return Results.Unauthorized();
            lock (store)
            {
                switch (Q("action"))
                {
                    case "validateUser": return Results.Json(store.SignIn(user, Q("DeviceToken")));
                    case "getTaskGroupData": return List(store.TaskGroups);
                    case "getTaskGroupTypeData": return List(store.TaskTypes);
                    case "getProjectData": return List(store.ProjectsSince(Date(Q("date"))));
                    case "getTaskAllocationData": return List(store.AllocationsSince(user, Date(Q("date"))));
                    case "getAllTimeEntryRecord": return List(store.EntriesSince(user, Date(Q("date"))));
                    case "getuserDeletedTimeEntry": return List(store.DeletedSince(user, Date(Q("date"))));
                    case "getDueTimeEntry": return Results.Json(new[] { new { Data = store.DueCount(user).ToString(CultureInfo.InvariantCulture) } });
                    case "checkSession": return Results.Json(new[] { new { Status = store.SessionIsLatest(user, Q("DeviceToken")) ? "Success" : "Error" } });
                    case "logoutuser": store.SignOut(user); return Results.Json(new { Status = "Success" });
                    case "createMultipleTimeSheetEntry": return Results.Json(store.Save(user, name => Q(name)));
                    case "deleteTimeEntryRecord": return Results.Json(store.Delete(user, new[] { Q("recordId") }));
                    case "deleteMultipleTimeEntry": return Results.Json(store.Delete(user, Q("recordIds").Split(',')));
                    default: return Results.Json(new { Status = "Error", ErrorMessage = "Unknown action " + Q("action") });
                }
            }
        }

        static IResult List<T>(IEnumerable<T> rows)
        {
            var list = rows.ToList();
            return list.Count == 0 ? Results.Json(new[] { new { Status = "No Record found" } }) : Results.Json(list);
        }

        /// <summary>The client sends its sync watermark as MM/dd/yyyy HH:mm:ss.</summary>
        static DateTime Date(string value) =>
            DateTime.TryParseExact(value, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue;

        static Store.User Authenticate(HttpRequest request, Store store)
        {
            if (!AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var header) || header.Scheme != "Basic" || header.Parameter == null)
                return null;
            string pair;
            try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter)); }
            catch (FormatException) { return null; }
            int colon = pair.IndexOf(':');
            return colon < 0 ? null : store.Users.FirstOrDefault(u => u.UserName == pair.Substring(0, colon) && u.Password == pair.Substring(colon + 1));
        }
    }
}
