// Part of the backend stand-in (stubs/Server): the Cognito user pool. The identity-provider calls in the AWS JSON 1.1
// protocol (POST / with X-Amz-Target: AWSCognitoIdentityProviderService.<Operation>), the pool's JWKS, the hosted
// /oauth2/token refresh grant, and the RS256 tokens themselves, signed with the pool's key: made at the first start and
// kept in the temp folder, so that, as with Cognito, tokens stay valid while the server is stopped and started again
// (refresh tokens and the rest of the store are forgotten). A plain sign-in stand-in: passwords are checked against the
// store, there is no SRP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Base64Url = System.Buffers.Text.Base64Url;

namespace Cydarex.Server
{
    public class Auth
    {
        private readonly Store _store;
        private readonly RSA _key = RSA.Create();
        private readonly string _kid;

        public Auth(Store store)
        {
            _store = store;
            var path = Path.Combine(Path.GetTempPath(), $"cydarex-{store.UserPoolId}-signing-key.pem");
            if (!File.Exists(path))
            {
                // written beside and moved into place: servers starting at the same time all read one whole key
                var made = path + "." + Guid.NewGuid().ToString("N");
                using (var key = RSA.Create(2048)) File.WriteAllText(made, key.ExportRSAPrivateKeyPem());
                try { File.Move(made, path); }
                catch (IOException) { File.Delete(made); }
            }
            _key.ImportFromPem(File.ReadAllText(path));
            _kid = Convert.ToHexString(SHA256.HashData(_key.ExportParameters(false).Modulus)).Substring(0, 32).ToLowerInvariant();
        }

        public string Issuer => _store.BaseUrl + "/" + _store.UserPoolId;

        public void Map(IEndpointRouteBuilder app)
        {
            // Any pool id in the path gets this server's one key set, whereas Cognito serves a
            // pool's JWKS only under that pool's own id.
            app.MapGet("/{poolId}/.well-known/jwks.json", (string poolId) =>
            {
                var p = _key.ExportParameters(false);
                return Http.Json(new { keys = new[] { new { alg = "RS256", e = Base64Url.EncodeToString(p.Exponent), kid = _kid, kty = "RSA", n = Base64Url.EncodeToString(p.Modulus), use = "sig" } } });
            });

            app.MapPost("/oauth2/token", async (HttpContext ctx) =>
            {
                if (!ctx.Request.HasFormContentType) return Http.Json(new { error = "invalid_request" }, 400);
                var form = await ctx.Request.ReadFormAsync();
                // Only the refresh_token grant is answered, and no client secret is checked.
                // Cognito's token endpoint also takes the authorization_code and
                // client_credentials grants, and it demands the secret from app clients that have
                // one.
                if (form["grant_type"] != "refresh_token") return Http.Json(new { error = "unsupported_grant_type" }, 400);
                lock (_store.Sync)
                {
                    string token = form["refresh_token"], clientId = form["client_id"];
                    if (token == null || !_store.RefreshTokens.TryGetValue(token, out var grant) || grant.ClientId != clientId) return Http.Json(new { error = "invalid_grant" }, 400);
                    var user = _store.UserBySub(grant.Sub);
                    if (user == null) return Http.Json(new { error = "invalid_grant" }, 400);
                    _store.Print($"Cognito: tokens refreshed for {user.Email}");
                    return Http.Json(new
                    {
                        id_token = IdToken(user, clientId),
                        access_token = AccessToken(user, clientId),
                        expires_in = (int)_store.TokenLifetime.TotalSeconds,
                        token_type = "Bearer"
                    });
                }
            });
        }

        /// <summary>Serves one Cognito identity-provider call; the caller has checked the X-Amz-Target header.</summary>
        public async Task<IResult> Cognito(HttpContext ctx, string operation)
        {
            JsonElement body;
            try { body = await JsonSerializer.DeserializeAsync<JsonElement>(ctx.Request.Body); }
            catch (JsonException) { return Error("SerializationException", "Invalid JSON body."); }
            lock (_store.Sync)
            {
                return operation switch
                {
                    "InitiateAuth" => InitiateAuth(body),
                    "RespondToAuthChallenge" => RespondToAuthChallenge(body),
                    "GetUser" => GetUser(body),
                    "ChangePassword" => ChangePassword(body),
                    "ForgotPassword" => ForgotPassword(body),
                    "ConfirmForgotPassword" => ConfirmForgotPassword(body),
                    _ => Error("UnknownOperationException", $"Operation {operation} is not supported by the stand-in.")
                };
            }
        }

        private IResult InitiateAuth(JsonElement body)
        {
            var flow = SalesApi.Str(body, "AuthFlow");
            var clientId = SalesApi.Str(body, "ClientId");
            // Only USER_PASSWORD_AUTH is accepted. Cognito's InitiateAuth also takes flows such as
            // USER_SRP_AUTH and REFRESH_TOKEN_AUTH. Here, refreshing goes through /oauth2/token
            // alone.
            if (flow != "USER_PASSWORD_AUTH") return Error("InvalidParameterException", $"Auth flow {flow} is not enabled for the client.");
            // Any non-empty client id passes here. Cognito rejects a ClientId that is not an app
            // client of the pool.
            if (string.IsNullOrEmpty(clientId)) return Error("InvalidParameterException", "Missing ClientId.");
            var parameters = body.TryGetProperty("AuthParameters", out var p) ? p : default;
            var user = UserByName(parameters.ValueKind == JsonValueKind.Object ? SalesApi.Str(parameters, "USERNAME") : null);
            var password = parameters.ValueKind == JsonValueKind.Object ? SalesApi.Str(parameters, "PASSWORD") : null;
            if (user == null || user.Password != password) return Error("NotAuthorizedException", "Incorrect username or password.");
            if (user.Status == "UNCONFIRMED") return Error("UserNotConfirmedException", "User is not confirmed.");
            if (user.Status == "FORCE_CHANGE_PASSWORD")
            {
                var session = NewSecret();
                _store.AuthSessions[session] = (user.Sub, clientId, DateTime.UtcNow.AddMinutes(3));
                var attributes = JsonSerializer.Serialize(new Dictionary<string, string> { ["email"] = user.Email, ["given_name"] = user.GivenName, ["family_name"] = user.FamilyName, ["phone_number"] = user.PhoneNumber }, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
                return Http.Json(new
                {
                    ChallengeName = "NEW_PASSWORD_REQUIRED",
                    Session = session,
                    ChallengeParameters = new Dictionary<string, string> { ["USER_ID_FOR_SRP"] = user.Sub, ["requiredAttributes"] = "[]", ["userAttributes"] = attributes }
                }, 200, Http.AmzJson);
            }
            _store.Print($"Cognito: {user.Email} signed in");
            return Http.Json(new { AuthenticationResult = Tokens(user, clientId), ChallengeParameters = new { } }, 200, Http.AmzJson);
        }

        private IResult RespondToAuthChallenge(JsonElement body)
        {
            var clientId = SalesApi.Str(body, "ClientId");
            // Only NEW_PASSWORD_REQUIRED is answered. Cognito also issues challenges such as
            // SMS_MFA, SOFTWARE_TOKEN_MFA and PASSWORD_VERIFIER, which this code never produces or
            // accepts.
            if (SalesApi.Str(body, "ChallengeName") != "NEW_PASSWORD_REQUIRED") return Error("InvalidParameterException", "Only the NEW_PASSWORD_REQUIRED challenge is supported.");
            var session = SalesApi.Str(body, "Session");
            if (session == null || !_store.AuthSessions.TryGetValue(session, out var s) || s.Expires < DateTime.UtcNow) return Error("NotAuthorizedException", "Invalid session for the user, session is expired.");
            var responses = body.TryGetProperty("ChallengeResponses", out var r) && r.ValueKind == JsonValueKind.Object ? r : default;
            var user = _store.UserBySub(s.Sub);
            var username = responses.ValueKind == JsonValueKind.Object ? SalesApi.Str(responses, "USERNAME") : null;
            var newPassword = responses.ValueKind == JsonValueKind.Object ? SalesApi.Str(responses, "NEW_PASSWORD") : null;
            if (user == null || (username != null && !string.Equals(username, user.Email, StringComparison.OrdinalIgnoreCase) && username != user.Sub)) return Error("NotAuthorizedException", "Invalid session for the user.");
            var policy = PasswordPolicy(newPassword);
            if (policy != null) return Error("InvalidPasswordException", policy);
            _store.AuthSessions.Remove(session);
            user.Password = newPassword;
            user.Status = "CONFIRMED";
            _store.Print($"Cognito: {user.Email} set a new password");
            return Http.Json(new { AuthenticationResult = Tokens(user, clientId ?? s.ClientId), ChallengeParameters = new { } }, 200, Http.AmzJson);
        }

        private IResult GetUser(JsonElement body)
        {
            var (user, error) = UserFromAccessToken(SalesApi.Str(body, "AccessToken"));
            if (user == null) return Error("NotAuthorizedException", error);
            // email_verified is always "true" here, whereas Cognito reports the value stored for
            // the user.
            var attributes = new List<object>
            {
                new { Name = "sub", Value = user.Sub },
                new { Name = "email_verified", Value = "true" },
                new { Name = "email", Value = user.Email },
                new { Name = "given_name", Value = user.GivenName },
                new { Name = "family_name", Value = user.FamilyName },
                new { Name = "phone_number", Value = user.PhoneNumber },
                new { Name = "custom:retailerguid", Value = user.RetailerGUID }
            };
            return Http.Json(new { Username = user.Sub, UserAttributes = attributes }, 200, Http.AmzJson);
        }

        private IResult ChangePassword(JsonElement body)
        {
            var (user, error) = UserFromAccessToken(SalesApi.Str(body, "AccessToken"));
            if (user == null) return Error("NotAuthorizedException", error);
            if (user.Password != SalesApi.Str(body, "PreviousPassword")) return Error("NotAuthorizedException", "Incorrect username or password.");
            var proposed = SalesApi.Str(body, "ProposedPassword");
            var policy = PasswordPolicy(proposed);
            if (policy != null) return Error("InvalidPasswordException", policy);
            user.Password = proposed;
            ForgetRefreshTokens(user);
            _store.Print($"Cognito: {user.Email} changed their password");
            return Http.Json(new { }, 200, Http.AmzJson);
        }

        private IResult ForgotPassword(JsonElement body)
        {
            var user = UserByName(SalesApi.Str(body, "Username"));
            if (user == null) return Error("UserNotFoundException", "Username/client id combination not found.");
            if (user.Status == "FORCE_CHANGE_PASSWORD") return Error("NotAuthorizedException", "User password cannot be reset in the current state.");
            var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            _store.ResetCodes[user.Sub] = (code, DateTime.UtcNow.AddHours(1));
            // The code is only printed to the server log. Cognito sends it by e-mail or SMS. The
            // caller sees just the masked destination built below.
            _store.Print($"Forgot-password code for {user.Email}: {code}");
            var at = user.Email.IndexOf('@');
            var masked = user.Email[0] + "***" + user.Email.Substring(at, 2) + "***";
            return Http.Json(new { CodeDeliveryDetails = new { AttributeName = "email", DeliveryMedium = "EMAIL", Destination = masked } }, 200, Http.AmzJson);
        }

        private IResult ConfirmForgotPassword(JsonElement body)
        {
            var user = UserByName(SalesApi.Str(body, "Username"));
            if (user == null) return Error("UserNotFoundException", "Username/client id combination not found.");
            if (!_store.ResetCodes.TryGetValue(user.Sub, out var sent) || sent.Expires < DateTime.UtcNow) return Error("ExpiredCodeException", "Invalid code provided, please request a code again.");
            if (SalesApi.Str(body, "ConfirmationCode") != sent.Code) return Error("CodeMismatchException", "Invalid verification code provided, please try again.");
            var password = SalesApi.Str(body, "Password");
            var policy = PasswordPolicy(password);
            if (policy != null) return Error("InvalidPasswordException", policy);
            _store.ResetCodes.Remove(user.Sub);
            user.Password = password;
            user.Status = "CONFIRMED";
            ForgetRefreshTokens(user);
            _store.Print($"Cognito: {user.Email} reset their password");
            return Http.Json(new { }, 200, Http.AmzJson);
        }

        /// <summary>The pool's usernames are the subs; e-mail addresses are sign-in aliases.</summary>
        private User UserByName(string name) => name == null ? null : _store.UserByEmail(name) ?? _store.UserBySub(name);

        /// <summary>
        /// These rules are fixed here: at least 8 characters, with upper case, lower case and a
        /// digit. In Cognito, the pool's password settings decide the minimum length and whether
        /// upper case, lower case, digits and symbols are required.
        /// </summary>
        private static string PasswordPolicy(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < 8) return "Password did not conform with policy: Password not long enough";
            if (!password.Any(char.IsUpper)) return "Password did not conform with policy: Password must have uppercase characters";
            if (!password.Any(char.IsLower)) return "Password did not conform with policy: Password must have lowercase characters";
            if (!password.Any(char.IsDigit)) return "Password did not conform with policy: Password must have numeric characters";
            return null;
        }

        private void ForgetRefreshTokens(User user)
        {
            foreach (var token in _store.RefreshTokens.Where(t => t.Value.Sub == user.Sub).Select(t => t.Key).ToList()) _store.RefreshTokens.Remove(token);
        }

        private static IResult Error(string type, string message) =>
            Http.Json(new Dictionary<string, string> { ["__type"] = type, ["message"] = message }, 400, Http.AmzJson, ("x-amzn-ErrorType", type + ":"));

        private object Tokens(User user, string clientId)
        {
            var refresh = NewSecret();
            _store.RefreshTokens[refresh] = new RefreshGrant(user.Sub, clientId);
            return new { AccessToken = AccessToken(user, clientId), ExpiresIn = (int)_store.TokenLifetime.TotalSeconds, IdToken = IdToken(user, clientId), RefreshToken = refresh, TokenType = "Bearer" };
        }

        public string IdToken(User user, string clientId)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new Dictionary<string, object>
            {
                ["sub"] = user.Sub,
                ["aud"] = clientId,
                ["iss"] = Issuer,
                ["token_use"] = "id",
                ["auth_time"] = now,
                ["iat"] = now,
                ["exp"] = now + (long)_store.TokenLifetime.TotalSeconds,
                ["cognito:username"] = user.Sub,
                ["email"] = user.Email,
                ["email_verified"] = true,
                ["given_name"] = user.GivenName,
                ["family_name"] = user.FamilyName,
                ["phone_number"] = user.PhoneNumber,
                ["custom:retailerguid"] = user.RetailerGUID
            };
            if (user.Groups.Length > 0) claims["cognito:groups"] = user.Groups;
            foreach (var claim in user.Claims) claims[claim] = claim;
            return Sign(claims);
        }

        public string AccessToken(User user, string clientId)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new Dictionary<string, object>
            {
                ["sub"] = user.Sub,
                ["iss"] = Issuer,
                ["client_id"] = clientId,
                ["token_use"] = "access",
                ["scope"] = "aws.cognito.signin.user.admin",
                ["auth_time"] = now,
                ["iat"] = now,
                ["exp"] = now + (long)_store.TokenLifetime.TotalSeconds,
                ["jti"] = Guid.NewGuid().ToString(),
                ["username"] = user.Sub
            };
            if (user.Groups.Length > 0) claims["cognito:groups"] = user.Groups;
            return Sign(claims);
        }

        private string Sign(Dictionary<string, object> claims)
        {
            var header = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(new { kid = _kid, alg = "RS256" }));
            var payload = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(claims));
            var signature = _key.SignData(Encoding.ASCII.GetBytes(header + "." + payload), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return header + "." + payload + "." + Base64Url.EncodeToString(signature);
        }

        /// <summary>The payload of a token this server signed, or why it is not acceptable.</summary>
        public (JsonElement Payload, string Error) Verify(string token, string tokenUse)
        {
            var parts = token?.Trim().Split('.');
            if (parts == null || parts.Length != 3) return (default, "Invalid token");
            try
            {
                var header = JsonSerializer.Deserialize<JsonElement>(Base64Url.DecodeFromChars(parts[0]));
                if (!header.TryGetProperty("kid", out var kid) || kid.GetString() != _kid) return (default, "Invalid token");
                if (!_key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Base64Url.DecodeFromChars(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) return (default, "Invalid token");
                var payload = JsonSerializer.Deserialize<JsonElement>(Base64Url.DecodeFromChars(parts[1]));
                if (payload.GetProperty("token_use").GetString() != tokenUse) return (default, "Invalid token");
                if (payload.GetProperty("exp").GetInt64() <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return (default, tokenUse == "access" ? "Access Token has expired" : "Token has expired");
                return (payload, null);
            }
            catch (Exception e) when (e is FormatException or JsonException or KeyNotFoundException or InvalidOperationException or CryptographicException)
            {
                return (default, "Invalid token");
            }
        }

        private (User User, string Error) UserFromAccessToken(string token)
        {
            var (payload, error) = Verify(token, "access");
            if (error != null) return (null, error == "Invalid token" ? "Invalid Access Token" : error);
            var user = _store.UserBySub(payload.GetProperty("sub").GetString());
            return user == null ? (null, "User does not exist.") : (user, null);
        }

        /// <summary>The user of a raw or "Bearer " ID token, or null when it is missing, forged or expired.</summary>
        public User UserFromIdToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token)) return null;
            token = token.Trim();
            if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) token = token.Substring(7).Trim();
            var (payload, error) = Verify(token, "id");
            if (error != null) return null;
            lock (_store.Sync) return _store.UserBySub(payload.GetProperty("sub").GetString());
        }

        public User UserFromIdToken(HttpContext ctx) => UserFromIdToken((string)ctx.Request.Headers.Authorization);

        private static string NewSecret() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(48));
    }
}
