// Part of the backend stand-in (stubs/Server): the Media API (staff-card photo and its approval, chat media, event
// images, page-visit tracking) and GET /files/{key}, where the presigned URLs of getPresignedUrl and the news images point.
// The staff-card GET tells the verification state by its status code, as StaffCardMediaManager reads it:
// 200 verified (with the photo), 201 pending with no verified photo yet (with the pending one), 206 pending with a
// verified photo (with the verified one), 204 nothing verified or pending.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Cydarex.Server
{
    /// <summary>
    /// Each route is registered on the given builder. Every handler except /files first resolves
    /// the caller from the ID token, and reads and writes of the Store's collections happen inside
    /// lock(store.Sync). Uploads go through ReadUpload, which caps them at 10 MB. Stored bytes are
    /// sent back by Bytes, which picks the content type from the key's extension and replies with
    /// whatever status code it is given.
    /// </summary>
    public static class MediaApi
    {
        private const long MaxUpload = 10 * 1024 * 1024;

        public static void Map(IEndpointRouteBuilder app, BackendServer server)
        {
            var store = server.Store;

            app.MapGet("/api/staffcard/app-user", (HttpContext ctx) =>
            {
                var user = server.Auth.UserFromIdToken(ctx);
                if (user == null) return Http.Unauthorized();
                lock (store.Sync)
                {
                    var card = user.StaffCard;
                    if (card.Pending != null) return Bytes(store, card.Verified ?? card.Pending, card.Verified != null ? 206 : 201);
                    return card.Verified != null ? Bytes(store, card.Verified, 200) : Results.StatusCode(204);
                }
            });

            app.MapPost("/api/staffcard/app-user", async (HttpContext ctx) =>
            {
                var user = server.Auth.UserFromIdToken(ctx);
                if (user == null) return Http.Unauthorized();
                var (file, status) = await ReadUpload(ctx);
                if (file == null) return status == 413 ? Http.Message(413, "Media size is too large (10MB maximum)") : Http.Message(400, "Missing file part MessageMediaFile");
                lock (store.Sync)
                {
                    if (user.StaffCard.Pending != null) return Results.StatusCode(208);
                    var imageGuid = Guid.NewGuid().ToString();
                    var key = $"staffcard/{user.Sub}/{imageGuid}.jpg";
                    store.Files[key] = file;
                    user.StaffCard.Pending = key;
                    user.StaffCard.PendingImageGuid = imageGuid;
                    store.Print($"Staff card: {user.Email} submitted a photo ({file.Length} bytes) for approval");
                    GraphQLApi.PostStaffCardApproval(store, user, imageGuid);
                    return Results.Ok();
                }
            });

            app.MapGet("/api/staffcard/app-user/{userGuid}/{imageGuid}", (HttpContext ctx, string userGuid, string imageGuid) =>
            {
                var caller = server.Auth.UserFromIdToken(ctx);
                if (caller == null) return Http.Unauthorized();
                lock (store.Sync)
                {
                    var user = store.UserBySub(userGuid);
                    if (user == null || (caller.Sub != user.Sub && !(caller.IsAdmin && store.CentreOf(caller)?.CentreGUID == store.CentreOf(user)?.CentreGUID))) return Http.Message(404, "Not found");
                    var key = user.StaffCard.PendingImageGuid == imageGuid ? user.StaffCard.Pending
                        : store.Files.Keys.FirstOrDefault(k => k.StartsWith($"staffcard/{user.Sub}/{imageGuid}", StringComparison.OrdinalIgnoreCase));
                    return key == null ? Http.Message(404, "Not found") : Bytes(store, key, 200);
                }
            });

            app.MapPost("/api/securemessagemedia/app-user/upload/{chatId}", async (HttpContext ctx, string chatId) =>
            {
                var user = server.Auth.UserFromIdToken(ctx);
                if (user == null) return Http.Unauthorized();
                var (file, status) = await ReadUpload(ctx);
                if (file == null) return status == 413 ? Http.Message(413, "Media size is too large (10MB maximum)") : Http.Message(400, "Missing file part MessageMediaFile");
                var name = ctx.Request.Form.Files.FirstOrDefault()?.FileName;
                lock (store.Sync)
                {
                    var chat = store.Chats.FirstOrDefault(c => c.ChatId == chatId);
                    if (chat == null || chat.MemberList.All(m => m.Sub != user.Sub)) return Http.Message(404, "Chat not found");
                    var extension = Path.GetExtension(name ?? "");
                    var key = $"chats/{chatId}/{Guid.NewGuid():N}{(string.IsNullOrEmpty(extension) ? ".jpg" : extension.ToLowerInvariant())}";
                    store.Files[key] = file;
                    store.Print($"Chat media: {user.Email} uploaded {key} ({file.Length} bytes)");
                    return Results.Text(key, "text/plain");
                }
            });

            app.MapGet("/api/securemessagemedia/app-user/{chatId}/{**content}", (HttpContext ctx, string chatId, string content) =>
            {
                var user = server.Auth.UserFromIdToken(ctx);
                if (user == null) return Http.Unauthorized();
                lock (store.Sync)
                {
                    var chat = store.Chats.FirstOrDefault(c => c.ChatId == chatId);
                    if (chat == null || chat.MemberList.All(m => m.Sub != user.Sub)) return Http.Message(404, "Chat not found");
                    var key = $"chats/{chatId}/{content.Split('/').Last()}";
                    return store.Files.ContainsKey(key) ? Bytes(store, key, 200) : Http.Message(404, "Not found");
                }
            });

            app.MapGet("/api/eventsmedia/track/{pageName}", (HttpContext ctx, string pageName) =>
            {
                var user = server.Auth.UserFromIdToken(ctx);
                if (user == null) return Http.Unauthorized();
                lock (store.Sync) store.PageVisits.Add(new PageVisit(user.Email, pageName, DateTime.UtcNow));
                store.Print($"Page visit: {user.Email} {pageName}");
                return Results.Ok();
            });

            app.MapGet("/api/eventsmedia/{fileName}", (HttpContext ctx, string fileName) =>
            {
                if (server.Auth.UserFromIdToken(ctx) == null) return Http.Unauthorized();
                lock (store.Sync)
                {
                    var key = "events/" + fileName;
                    return store.Files.ContainsKey(key) ? Bytes(store, key, 200) : Http.Message(404, "Not found");
                }
            });

            app.MapGet("/files/{**key}", (string key) =>
            {
                lock (store.Sync)
                {
                    return store.Files.ContainsKey(key ?? "") ? Bytes(store, key, 200) : Results.NotFound();
                }
            });
        }

        /// <summary>Reads the multipart part "MessageMediaFile" (the app quotes the name); 413 when over 10 MB.</summary>
        private static async Task<(byte[] File, int Status)> ReadUpload(HttpContext ctx)
        {
            if (ctx.Request.ContentLength > MaxUpload + 64 * 1024) return (null, 413);
            if (!ctx.Request.HasFormContentType) return (null, 400);
            var form = await ctx.Request.ReadFormAsync();
            var file = form.Files.FirstOrDefault(f => f.Name.Trim('"') == "MessageMediaFile") ?? form.Files.FirstOrDefault();
            if (file == null) return (null, 400);
            if (file.Length > MaxUpload) return (null, 413);
            using var memory = new MemoryStream();
            await file.CopyToAsync(memory);
            return (memory.ToArray(), 200);
        }

        private static IResult Bytes(Store store, string key, int status)
        {
            var type = Path.GetExtension(key).ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".pdf" => "application/pdf",
                ".mp4" => "video/mp4",
                _ => "application/octet-stream"
            };
            return new BytesResult(store.Files.TryGetValue(key, out var bytes) ? bytes : Array.Empty<byte>(), type, status);
        }

        private sealed class BytesResult : IResult
        {
            private readonly byte[] _bytes;
            private readonly string _type;
            private readonly int _status;

            public BytesResult(byte[] bytes, string type, int status)
            {
                _bytes = bytes;
                _type = type;
                _status = status;
            }

            public Task ExecuteAsync(HttpContext ctx)
            {
                ctx.Response.StatusCode = _status;
                ctx.Response.ContentType = _type;
                ctx.Response.ContentLength = _bytes.Length;
                return ctx.Response.Body.WriteAsync(_bytes, 0, _bytes.Length);
            }
        }
    }
}
