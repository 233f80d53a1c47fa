// Stand-in for the company's sign-in server (OpenID Connect, plain): authorize signs in the one seeded candidate without a
// password, token exchanges the code (PKCE checked) or a refresh token for HS256 JWTs, endsession signs out.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace VirtualTracker.Server
{
    public class TokenService
    {
        public const int AccessTokenLifetime = 8 * 3600;

        private readonly DataStore store;
        private readonly ConcurrentDictionary<string, Grant> codes = new ConcurrentDictionary<string, Grant>();
        private readonly ConcurrentDictionary<string, Grant> refreshTokens = new ConcurrentDictionary<string, Grant>();

        public TokenService(DataStore store, string issuer)
        {
            this.store = store;
            Issuer = issuer;
        }

        public string Issuer { get; }

        public class Grant
        {
            public string ClientId, RedirectUri, Scope, Nonce, CodeChallenge, CodeChallengeMethod, Subject;
            public DateTimeOffset Expires;
        }

        public string NewCode(Grant grant)
        {
            var code = RandomString();
            grant.Expires = DateTimeOffset.UtcNow.AddMinutes(5);
            codes[code] = grant;
            return code;
        }

        public Grant TakeCode(string code)
        {
            return code != null && codes.TryRemove(code, out var grant) && grant.Expires > DateTimeOffset.UtcNow ? grant : null;
        }

        public string NewRefreshToken(Grant grant)
        {
            var token = RandomString();
            refreshTokens[token] = grant;
            return token;
        }

        public Grant TakeRefreshToken(string token)
        {
            return token != null && refreshTokens.TryRemove(token, out var grant) ? grant : null;
        }

        public void SignOut(string subject)
        {
            foreach (var pair in refreshTokens.Where(p => p.Value.Subject == subject).ToList())
            {
                refreshTokens.TryRemove(pair.Key, out _);
            }
        }

        public Dictionary<string, object> CandidateClaims()
        {
            lock (store.Sync)
            {
                var candidate = store.Candidate;
                return new Dictionary<string, object>
                {
                    ["sub"] = store.CandidateNumber,
                    ["candidate_number"] = store.CandidateNumber,
                    ["requisition_number"] = store.RequisitionNumber,
                    ["employee_id"] = (string)candidate["EmployeeId"],
                    ["candidate_id"] = (long)candidate["CandidateId"],
                    ["name"] = $"{candidate["FirstName"]} {candidate["LastName"]}",
                    ["given_name"] = (string)candidate["FirstName"],
                    ["family_name"] = (string)candidate["LastName"],
                    ["email"] = (string)candidate["Email"]
                };
            }
        }

        public string CreateToken(Grant grant, bool idToken, int lifetime)
        {
            var claims = CandidateClaims();
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            claims["iss"] = Issuer;
            claims["aud"] = idToken ? grant.ClientId : Issuer + "/resources";
            claims["iat"] = now;
            claims["nbf"] = now;
            claims["exp"] = now + lifetime;
            if (idToken)
            {
                claims["auth_time"] = now;
                if (!string.IsNullOrEmpty(grant.Nonce))
                {
                    claims["nonce"] = grant.Nonce;
                }
            }
            else
            {
                claims["client_id"] = grant.ClientId;
                claims["scope"] = grant.Scope ?? "openid";
            }
            var header = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new { alg = "HS256", typ = "JWT" }));
            var payload = Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims));
            return $"{header}.{payload}.{Sign(header + "." + payload)}";
        }

        public JsonObject Validate(string token)
        {
            var parts = token?.Split('.');
            if (parts == null || parts.Length != 3 || !CryptographicOperations.FixedTimeEquals(
                Encoding.ASCII.GetBytes(Sign(parts[0] + "." + parts[1])), Encoding.ASCII.GetBytes(parts[2])))
            {
                return null;
            }
            var payload = JsonNode.Parse(WebEncoders.Base64UrlDecode(parts[1])).AsObject();
            return (long)payload["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? payload : null;
        }

        public (bool ok, JsonObject payload) FromRequest(HttpRequest request)
        {
            string header = request.Headers.Authorization;
            string token = header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? header.Substring(7).Trim()
                : (string)request.Query["access_token"];
            if (string.IsNullOrEmpty(token))
            {
                return (true, null);
            }
            var payload = Validate(token);
            return (payload != null, payload);
        }

        private string Sign(string data)
        {
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(store.SigningKey));
            return Base64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(data)));
        }

        public static string Base64Url(byte[] bytes) => WebEncoders.Base64UrlEncode(bytes);

        private static string RandomString() => Base64Url(RandomNumberGenerator.GetBytes(32));
    }

    public static class SignIn
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/connect/authorize", (HttpRequest request, TokenService tokens) =>
            {
                var q = request.Query;
                string clientId = q["client_id"], redirectUri = q["redirect_uri"], responseType = q["response_type"];
                // Any absolute redirect_uri is accepted and no client is registered, unlike OpenID
                // Connect, where redirect_uri must exactly match one registered for the client_id;
                // here it is checked only against the grant at the token endpoint.
                if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(redirectUri) || string.IsNullOrEmpty(responseType)
                    || !Uri.TryCreate(redirectUri, UriKind.Absolute, out _))
                {
                    return Results.BadRequest(new { error = "invalid_request", error_description = "client_id, redirect_uri and response_type are required" });
                }
                var types = responseType.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (types.Any(t => t != "code" && t != "id_token" && t != "token"))
                {
                    return Redirect(redirectUri, new Dictionary<string, string> { ["error"] = "unsupported_response_type", ["state"] = q["state"] }, false);
                }
                var grant = new TokenService.Grant
                {
                    ClientId = clientId,
                    RedirectUri = redirectUri,
                    Scope = q["scope"],
                    Nonce = q["nonce"],
                    CodeChallenge = q["code_challenge"],
                    CodeChallengeMethod = string.IsNullOrEmpty(q["code_challenge_method"]) ? "plain" : (string)q["code_challenge_method"],
                    Subject = (string)tokens.CandidateClaims()["sub"]
                };
                var parameters = new Dictionary<string, string>();
                if (types.Contains("code"))
                {
                    parameters["code"] = tokens.NewCode(grant);
                }
                if (types.Contains("id_token"))
                {
                    parameters["id_token"] = tokens.CreateToken(grant, true, TokenService.AccessTokenLifetime);
                }
                if (types.Contains("token"))
                {
                    parameters["access_token"] = tokens.CreateToken(grant, false, TokenService.AccessTokenLifetime);
                    parameters["token_type"] = "Bearer";
                    parameters["expires_in"] = TokenService.AccessTokenLifetime.ToString();
                }
                parameters["scope"] = grant.Scope;
                parameters["state"] = q["state"];
                var fragment = q["response_mode"] == "fragment" || (q["response_mode"].Count == 0 && !types.Contains("code"));
                return Redirect(redirectUri, parameters, fragment);
            });

            app.MapPost("/connect/token", async (HttpRequest request, TokenService tokens) =>
            {
                if (!request.HasFormContentType)
                {
                    return TokenError("invalid_request", "form body expected");
                }
                var form = await request.ReadFormAsync();
                string clientId = form["client_id"];
                string authorization = request.Headers.Authorization;
                // Only the client id is read from a Basic header and its secret is ignored, unlike
                // OAuth 2.0 client authentication, where the server verifies the client's secret.
                if (string.IsNullOrEmpty(clientId) && authorization != null && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                    clientId = Uri.UnescapeDataString(pair.Split(':')[0]);
                }
                TokenService.Grant grant;
                switch ((string)form["grant_type"])
                {
                    case "authorization_code":
                        grant = tokens.TakeCode(form["code"]);
                        if (grant == null || grant.ClientId != clientId || grant.RedirectUri != form["redirect_uri"])
                        {
                            return TokenError("invalid_grant", "unknown or expired code, or client_id/redirect_uri mismatch");
                        }
                        if (!string.IsNullOrEmpty(grant.CodeChallenge) && !ChallengeMatches(grant, form["code_verifier"]))
                        {
                            return TokenError("invalid_grant", "code_verifier does not match the code_challenge");
                        }
                        break;
                    case "refresh_token":
                        grant = tokens.TakeRefreshToken(form["refresh_token"]);
                        if (grant == null || (!string.IsNullOrEmpty(clientId) && grant.ClientId != clientId))
                        {
                            return TokenError("invalid_grant", "unknown refresh token");
                        }
                        break;
                    default:
                        return TokenError("unsupported_grant_type", null);
                }
                return Results.Json(new Dictionary<string, object>
                {
                    ["access_token"] = tokens.CreateToken(grant, false, TokenService.AccessTokenLifetime),
                    ["id_token"] = tokens.CreateToken(grant, true, TokenService.AccessTokenLifetime),
                    ["refresh_token"] = tokens.NewRefreshToken(grant),
                    ["token_type"] = "Bearer",
                    ["expires_in"] = TokenService.AccessTokenLifetime,
                    ["scope"] = grant.Scope ?? "openid"
                });
            });

            app.MapGet("/connect/endsession", (HttpRequest request, TokenService tokens) =>
            {
                var payload = tokens.Validate(request.Query["id_token_hint"]);
                if (payload != null)
                {
                    tokens.SignOut((string)payload["sub"]);
                }
                // The post_logout_redirect_uri is followed as given, unlike OpenID Connect
                // RP-initiated logout, where it must match one registered for the client.
                string redirect = request.Query["post_logout_redirect_uri"];
                if (string.IsNullOrEmpty(redirect))
                {
                    return Results.Content("<html><body>You are signed out.</body></html>", "text/html");
                }
                return Redirect(redirect, new Dictionary<string, string> { ["state"] = request.Query["state"] }, false);
            });
        }

        private static bool ChallengeMatches(TokenService.Grant grant, string verifier)
        {
            if (string.IsNullOrEmpty(verifier))
            {
                return false;
            }
            var expected = grant.CodeChallengeMethod == "S256"
                ? TokenService.Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))
                : verifier;
            return expected == grant.CodeChallenge;
        }

        private static IResult TokenError(string error, string description)
        {
            return Results.Json(new { error, error_description = description }, statusCode: 400);
        }

        private static IResult Redirect(string uri, Dictionary<string, string> parameters, bool fragment)
        {
            var query = string.Join("&", parameters.Where(p => !string.IsNullOrEmpty(p.Value))
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            var separator = fragment ? "#" : uri.Contains('?') ? "&" : "?";
            return Results.Redirect(query.Length == 0 ? uri : uri + separator + query);
        }
    }
}
