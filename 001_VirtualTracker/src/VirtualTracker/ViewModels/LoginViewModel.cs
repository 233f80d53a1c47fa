/*
 * Login calls EndExpiredSession when it is built and ContinueIfSignedIn each time it appears. Both
 * commands lead into SignInAsync, which sends a PKCE authorize request through the browser, checks
 * the redirect, redeems the code, checks the nonce and hands the claims to StoreSession.
 * NavigateOn then replaces Application.Current.MainPage. IsSignedIn reads only local storage and
 * WebAPIService's timeout, so StoreSession must write the same keys that IsSignedIn reads. Every
 * path shares _isNavigated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using IdentityModel;
using IdentityModel.Client;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using VirtualTracker.Common;
using VirtualTracker.Helpers;
using VirtualTracker.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VirtualTracker.ViewModels
{
    /// <summary>
    /// Sign-in: the sign-in server's authorize page in the browser (WebAuthenticator) answers on pvt://login with a code,
    /// exchanged at the token endpoint; the tokens and the candidate's numbers (token claims) are stored, then the
    /// walkthrough the first time, the home shell after. A stored session that has not timed out goes straight on.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Set just before each call to NavigateOn and never cleared, so one instance leaves the
        /// page at most once; SignInAsync and ContinueIfSignedIn both stop early once it is true.
        /// </summary>
        private bool _isNavigated;
        private string _errorMessage;

        public LoginViewModel()
        {
            LoginCommand = new Command(async () => await SignInAsync(false));
            AppTourCommand = new Command(async () => await SignInAsync(true));
        }

        public ICommand LoginCommand { get; }

        /// <summary>Signs in (if needed) and shows the app tour, which ends on the walkthrough.</summary>
        public ICommand AppTourCommand { get; }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>Tokens and candidate stored, and the last activity within the timeout.</summary>
        public bool IsSignedIn
        {
            get
            {
                // The "CandiateNumber" key must match, letter for letter, the one StoreSession
                // writes; otherwise a stored session never counts as signed in.
                return !string.IsNullOrEmpty(LocalStorageHelper.GetValue(LocalStorageKeys.AccessToken))
                    && !string.IsNullOrEmpty(LocalStorageHelper.GetValue("CandiateNumber"))
                    && !WebAPIService.Instance.IsSessionExpired(DateTime.Now);
            }
        }

        /// <summary>
        /// A stored session whose last activity is past the timeout ends here, as on the user's activity (WebAPIService).
        /// </summary>
        public void EndExpiredSession()
        {
            if (!string.IsNullOrEmpty(LocalStorageHelper.GetValue(LocalStorageKeys.AccessToken)))
            {
                WebAPIService.Instance.CheckIfLogoutNeed();
            }
        }

        /// <summary>Goes on from Login when a session is stored (once per page).</summary>
        public void ContinueIfSignedIn()
        {
            if (IsSignedIn && !_isNavigated)
            {
                _isNavigated = true;
                // Posted rather than run inline, so the MainPage swap happens after OnAppearing
                // has returned.
                Device.BeginInvokeOnMainThread(() => NavigateOn(false));
            }
        }

        public async Task SignInAsync(bool showAppTour)
        {
            // IsBusy stays true for the whole browser round trip, so a second tap while the
            // browser is open is ignored.
            if (IsBusy || _isNavigated)
            {
                return;
            }
            if (IsSignedIn)
            {
                _isNavigated = true;
                NavigateOn(showAppTour);
                return;
            }
            if (!CheckNetworkConnectivity())
            {
                return;
            }
            ErrorMessage = null;
            IsBusy = true;
            try
            {
                // CreateUniqueId(32) encodes 32 random bytes as base64url, a 43-character
                // verifier, the shortest PKCE allows; state and nonce come from 16 bytes, 22
                // characters each.
                var verifier = CryptoRandom.CreateUniqueId(32);
                var state = CryptoRandom.CreateUniqueId(16);
                var nonce = CryptoRandom.CreateUniqueId(16);
                string challenge;
                using (var sha256 = SHA256.Create())
                {
                    // The S256 challenge is the base64url of the SHA-256 of the verifier's ASCII
                    // bytes; the token endpoint recomputes it from the CodeVerifier sent below and
                    // refuses the code if they differ.
                    challenge = Base64Url.Encode(sha256.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
                }
                var authorizeUrl = new RequestUrl(AppConstant.AuthorizeURI).CreateAuthorizeUrl(
                    clientId: AppConstant.ClientId,
                    responseType: OidcConstants.ResponseTypes.Code,
                    scope: AppConstant.Scope,
                    redirectUri: AppConstant.RedirectURI,
                    state: state,
                    nonce: nonce,
                    codeChallenge: challenge,
                    codeChallengeMethod: OidcConstants.CodeChallengeMethods.Sha256);

                // Opens the system browser and resumes when it redirects to RedirectURI; closing
                // the browser throws TaskCanceledException, which the catch below ends without a
                // message.
                var result = await WebAuthenticator.AuthenticateAsync(new Uri(authorizeUrl), new Uri(AppConstant.RedirectURI));
                var code = result?.Get("code");
                // A null result gives a null code, so the check stops before result.Get("state")
                // is reached; a state other than this request's rejects the redirect.
                if (string.IsNullOrEmpty(code) || result.Get("state") != state)
                {
                    ErrorMessage = "Sign-in failed: " + (result?.Get("error") ?? "no authorization code");
                    return;
                }

                // The code is redeemed with the verifier instead of a client secret, which ties it
                // to the request built above.
                var tokens = await HttpConnection.Instance.Client.RequestAuthorizationCodeTokenAsync(new AuthorizationCodeTokenRequest
                {
                    Address = AppConstant.TokenURI,
                    ClientId = AppConstant.ClientId,
                    Code = code,
                    RedirectUri = AppConstant.RedirectURI,
                    CodeVerifier = verifier
                });
                if (tokens.IsError)
                {
                    ErrorMessage = "Sign-in failed: " + tokens.Error;
                    return;
                }
                // Claims come from the ID token's payload, or from the access token's when no ID
                // token is returned; a token without a dot gives null and fails below.
                var claims = ReadClaims(tokens.IdentityToken ?? tokens.AccessToken);
                // The nonce is compared only when an ID token came back; a missing nonce claim
                // casts to null and fails the comparison.
                if (claims == null || (tokens.IdentityToken != null && (string)claims["nonce"] != nonce))
                {
                    ErrorMessage = "Sign-in failed: invalid identity token";
                    return;
                }
                await StoreSession(tokens.AccessToken, tokens.IdentityToken, tokens.RefreshToken, claims);
                _isNavigated = true;
                NavigateOn(showAppTour);
            }
            catch (TaskCanceledException)
            {
                // The user closed the browser.
            }
            catch (Exception ex)
            {
                // Any other failure is reported with its location and answered by the base class
                // alert. That includes a payload from ReadClaims that does not parse as JSON.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "LoginViewModel.SignInAsync", "Sign-in failed" } });
                AlertMessage();
            }
            finally
            {
                // Runs on every exit, the early returns inside try included, so the IsBusy check
                // never blocks a later tap.
                IsBusy = false;
            }
        }

        /// <summary>The payload of a JWT (base64url JSON), or null.</summary>
        private static JObject ReadClaims(string jwt)
        {
            // A JWT is header.payload.signature, so parts[1] is the payload. A null token, or one
            // with no dot, gives null.
            var parts = jwt?.Split('.');
            if (parts == null || parts.Length < 2)
            {
                return null;
            }
            return JObject.Parse(Encoding.UTF8.GetString(Base64Url.Decode(parts[1])));
        }

        private static async Task StoreSession(string accessToken, string idToken, string refreshToken, JObject claims)
        {
            // A missing claim casts to null, so candidate_number falls back to sub; the other
            // numbers are stored as null when absent.
            string candidateNumber = (string)claims["candidate_number"] ?? (string)claims["sub"];
            string requisitionNumber = (string)claims["requisition_number"];
            await LocalStorageHelper.StoreValue(LocalStorageKeys.AccessToken, accessToken);
            await LocalStorageHelper.StoreValue("IdToken", idToken);
            await LocalStorageHelper.StoreValue("RefreshToken", refreshToken);
            await LocalStorageHelper.StoreValue("CandiateNumber", candidateNumber);
            await LocalStorageHelper.StoreValue("RequisitionNumber", requisitionNumber);
            await LocalStorageHelper.StoreValue(LocalStorageKeys.EmployeeId, (string)claims["employee_id"]);
            await LocalStorageHelper.StoreValue("CandidateId", (string)claims["candidate_id"]);
            // Written in the current culture's format, so any reader of LastActiveDateTime has to
            // parse it with the same culture.
            await LocalStorageHelper.StoreValue(LocalStorageKeys.LastActiveDateTime, DateTime.Now.ToString(CultureInfo.CurrentCulture));
            AppUtilities.Candidate.CandidateNumber = candidateNumber;
            AppUtilities.Candidate.RequisitionNumber = requisitionNumber;
        }

        /// <summary>The walkthrough the first time (no "logincount" stored), else the home shell; or the app tour when asked.</summary>
        private static void NavigateOn(bool showAppTour)
        {
            AppUtilities.IsLoginNavigated = true;
            if (showAppTour)
            {
                Application.Current.MainPage = new AppTour();
            }
            else if (string.IsNullOrEmpty(LocalStorageHelper.GetValue("logincount")))
            {
                Application.Current.MainPage = new Walkthrough();
            }
            else
            {
                Application.Current.MainPage = new HomePage();
            }
        }
    }
}
