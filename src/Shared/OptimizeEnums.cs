/*
 * Groups the enums for requests and the interface in one class; HttpVerb decides whether
 * GenericMethods attaches a request body, which it sends only for POST.
 */
namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class OptimizeEnums
    {
        #region common enums
        public enum HttpVerb
        {
            GET,
            POST,
            PUT,
            DELETE
        }
        public enum AuthorizationType
        {
            Basic,
            Bearer
        }
        public enum HttpContentType
        {
            Json,
            FormEncoded
        }
        public enum ProjectType
        {
            Internal,
            Allocated,
            Helping
        }
        public enum ChartColors
        {
            /// <summary>
            /// Each member carries a hex colour string in a StringValue attribute; that string, not
            /// the member name, is the colour value.
            /// </summary>
            [CodeBureau.StringValue("#6994fa")]
            Cyan700, //First Color Strip
            [CodeBureau.StringValue("#58d23c")]
            Cyan500, //Second Color Strip
            [CodeBureau.StringValue("#3a4d96")]
            Cyan300, //Third Color Strip
            [CodeBureau.StringValue("#b2b6c9")]
            OtherColor //Fourth Color Strip
        }
        #endregion common enums
    }
}
