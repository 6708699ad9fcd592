/*
 * Builds paged SPQuery objects, 500 rows a page, that filter a folder on FSObjType (0 for
 * non-folders, 1 for folders). Each named factory supplies its filter to CreateQuery, which lifts
 * throttling only when the context allows it.
 */
namespace AldaTec.Platform.Query
{
    using Microsoft.SharePoint;

    using AldaTec.Platform.Extensions;

    public static class SPQueryFactory
    {
        public static SPQuery CreateItemQuery(BRIRERELContext ctx, SPFolder folder = null)
        {
            string filter = @"<Where><Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>0</Value></Eq></Where>";
            return CreateQuery(ctx, filter, folder);
        }

        public static SPQuery CreateFileQuery(BRIRERELContext ctx, SPFolder folder = null)
        {
            // Same filter as CreateItemQuery, so both return identical queries.
            string filter = @"<Where><Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>0</Value></Eq></Where>";
            return CreateQuery(ctx, filter, folder);
        }

        public static SPQuery CreateFolderQuery(BRIRERELContext ctx, SPFolder folder = null)
        {
            string filter = @"<Where><Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>1</Value></Eq></Where>";
            return CreateQuery(ctx, filter, folder);
        }

        public static SPQuery CreateQuery(BRIRERELContext ctx, string filter, SPFolder folder = null)
        {
            var query = new SPQuery { Folder = folder, RowLimit = 500u, Query = filter };
            // Every condition must hold; with MaxItemsPerThrottledOperation at 5000, a 5001-item
            // list qualifies but a 5000-item list does not.
            if (ctx.User != null && ctx.List.ItemCount > ctx.WebApplication.MaxItemsPerThrottledOperation && ctx.WebApplication.AllowOMCodeOverrideThrottleSettings)
            {
                // Other users keep the default throttle mode.
                if (ctx.User.IsSiteAdmin || ctx.User.UserToken.IsSystemAccount)
                {
                    query.QueryThrottleMode = SPQueryThrottleOption.Override;
                }
            }

            return query;
        }
    }
}
