// Stand-in for the maker's client library for the Screencast.com web service, with only the members that
// the output plug-in calls. Every call is an HTTP request to ApiUrl.UrlProvider.ProvideUrl() that carries
// RestCall.ApiKey and gets an XML reply; stubs/Server answers them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using ObsaDex.Screencast.Api;

namespace ObsaDex.Net.Rest
{
    public interface IRestApiUrlProvider
    {
        Uri ProvideUrl();
    }
}

namespace ObsaDex.Screencast.Net.Rest
{
    public static class ApiUrl
    {
        public static ObsaDex.Net.Rest.IRestApiUrlProvider UrlProvider { get; set; }
    }

    public static class RestCall
    {
        public static string ApiKey { get; set; }
        public static string SecretKey { get; set; }

        private const int ChunkSize = 64 * 1024;

        /// <summary>
        /// Calls method with the given arguments and returns the reply's root element. A body is sent
        /// in chunks, with progress (0-100) after each, and the request is abandoned when cancel is set.
        /// A failure that the server reports is thrown as ScreencastException with its code; a server
        /// that cannot be reached gives WebException.
        /// </summary>
        internal static XmlElement Call(string method, IDictionary<string, string> args, Stream body = null,
            Action<int> progress = null, CancellationToken cancel = default(CancellationToken))
        {
            var query = new Dictionary<string, string>(args) { ["method"] = method, ["api_key"] = ApiKey };
            var uri = new UriBuilder(ApiUrl.UrlProvider.ProvideUrl())
            {
                Query = string.Join("&", query.Select(a => a.Key + "=" + Uri.EscapeDataString(a.Value ?? "")))
            }.Uri;
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.AllowWriteStreamBuffering = false;
            request.ContentLength = body == null ? 0 : body.Length;
            if (body != null)
            {
                using (var stream = request.GetRequestStream())
                {
                    var buffer = new byte[ChunkSize];
                    int read;
                    while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            request.Abort();
                            cancel.ThrowIfCancellationRequested();
                        }
                        stream.Write(buffer, 0, read);
                        progress?.Invoke((int)(body.Position * 100 / Math.Max(body.Length, 1)));
                    }
                }
            }
            var reply = new XmlDocument();
            using (var response = request.GetResponse())
            {
                reply.Load(response.GetResponseStream());
            }
            var error = reply.DocumentElement["err"];
            if (error != null)
            {
                ScreencastException.ErrorCode code;
                if (!Enum.TryParse(error.GetAttribute("code"), out code))
                {
                    code = ScreencastException.ErrorCode.NotSet;
                }
                throw new ScreencastException(code, error.GetAttribute("msg"));
            }
            return reply.DocumentElement;
        }
    }
}

namespace ObsaDex.Screencast.Api
{
    using ObsaDex.Screencast.Net.Rest;

    public class AccountIdentifier
    {
        public enum IdentifierType
        {
            Email,
            ConnectId
        }

        public AccountIdentifier(string identifier, IdentifierType type)
        {
            Identifier = identifier;
            Type = type;
        }

        public string Identifier { get; }
        public IdentifierType Type { get; }

        /// <summary>The token a ConnectId account signs in with.</summary>
        internal string Token { get; set; }

        internal Dictionary<string, string> Arguments(string authCode)
        {
            return new Dictionary<string, string> { ["account"] = Identifier, ["account_type"] = Type.ToString(), ["auth_code"] = authCode };
        }
    }

    public static class Helpers
    {
        /// <summary>The auth code of a ConnectId account, from its token.</summary>
        public static string GetAuthCode(AccountIdentifier account)
        {
            return RestCall.Call("auth.getCode", new Dictionary<string, string> { ["connect_id"] = account.Identifier, ["token"] = account.Token })["authCode"].InnerText;
        }

        /// <summary>The auth code of an e-mail account, from its password.</summary>
        public static string GetAuthCode(AccountIdentifier account, string password)
        {
            return RestCall.Call("auth.getCode", new Dictionary<string, string> { ["email"] = account.Identifier, ["password"] = password })["authCode"].InnerText;
        }
    }

    public static class OAuthTokenLoader
    {
        /// <summary>
        /// The ConnectId account of the token file (ObsaDex/Screencast/token.xml under the user's
        /// application data: &lt;token connectId="..." value="..." /&gt;), or null when there is none.
        /// </summary>
        public static AccountIdentifier GetAccountIdentifierFromFile(User user)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObsaDex", "Screencast", "token.xml");
            if (!File.Exists(path))
            {
                return null;
            }
            var token = new XmlDocument();
            token.Load(path);
            user.Account = new AccountIdentifier(token.DocumentElement.GetAttribute("connectId"), AccountIdentifier.IdentifierType.ConnectId)
            {
                Token = token.DocumentElement.GetAttribute("value")
            };
            return user.Account;
        }
    }

    /// <summary>A signed-in user: the account and its auth code, which every call below sends.</summary>
    public class User
    {
        public AccountIdentifier Account { get; set; }
        public string AuthCode { get; set; }

        public List<Folder> GetFolders()
        {
            return RestCall.Call("folders.list", Account.Arguments(AuthCode)).GetElementsByTagName("folder").Cast<XmlElement>().Select(f => new Folder(this, f)).ToList();
        }

        public Folder CreateFolder(string title, string description)
        {
            var args = Account.Arguments(AuthCode);
            args["title"] = title;
            args["description"] = description;
            return new Folder(this, RestCall.Call("folders.create", args)["folder"]);
        }
    }

    public class Folder
    {
        private readonly User _user;

        internal Folder(User user, XmlElement folder)
        {
            _user = user;
            Id = folder.GetAttribute("id");
            Title = folder.GetAttribute("title");
        }

        public string Id { get; }
        public string Title { get; }

        /// <summary>Uploads a file into this folder, reporting progress (0-100); cancel stops it.</summary>
        public Media UploadFile(string filePath, Action<int> progress, CancellationToken cancel)
        {
            var args = _user.Account.Arguments(_user.AuthCode);
            args["folder_id"] = Id;
            args["file_name"] = Path.GetFileName(filePath);
            using (var file = File.OpenRead(filePath))
            {
                return new Media(_user, RestCall.Call("media.upload", args, file, progress, cancel)["media"]);
            }
        }
    }

    public class Media
    {
        private readonly User _user;

        internal Media(User user, XmlElement media)
        {
            _user = user;
            Id = media.GetAttribute("id");
            Url = media.GetAttribute("url");
            EmbedCode = media.GetAttribute("embed");
        }

        public string Id { get; }
        public string Url { get; }
        public string EmbedCode { get; }

        /// <summary>The URL of a thumbnail no larger than maxSize on either side.</summary>
        public string GetThumbnailUrl(int maxSize)
        {
            var args = _user.Account.Arguments(_user.AuthCode);
            args["media_id"] = Id;
            args["max_size"] = maxSize.ToString();
            return RestCall.Call("media.getThumbnailUrl", args)["thumbnail"].GetAttribute("url");
        }
    }

    public class ScreencastException : Exception
    {
        public enum ErrorCode
        {
            AccessDenied,
            IncompleteRequest,
            AFolderWithThatNameAlreadyExists,
            AMethodThatHasBeenUsedHasBeenReplacedByAnother,
            APlaylistWithThatNameAlreadyExists,
            ARequiredParameterIsMissing,
            AnExceptionHasGoneUnhandled,
            AnInternalDatabaseErrorHasOccurred,
            AnUnsupportedCharacterHasBeenDetected,
            CouldNotConnectToAnExternalResource,
            InvalidChunkSize,
            InvalidSecurityChecksum,
            LocalFileError,
            NotSet,
            OneOfTheParametersPassedWasNotValid,
            TheApiKeyCouldNotBeFound,
            TheApplicationIsNotAuthorizedToUseScreencastCom,
            TheAuthenticationExCodeCouldNotBeFound,
            TheCallHasNotYetBeenImplemented,
            TheDisplayNameDoesNotExist,
            TheDisplayNameIsAlreadyInUse,
            TheDisplayNameIsNotValid,
            TheEmailAddressDoesNotExistAtScreencastCom,
            TheEmailAddressIsAlreadyInUse,
            TheEmailAddressIsNotValid,
            TheExpectedReturnedDataCouldNotBeFound,
            TheFeatureIsNotSupportedForHiddenFolders,
            TheFeatureIsNotSupportedForHiddenPlaylists,
            TheFileCouldNotBeAccessedYourUploadMayNotBeCompleted,
            TheFileCouldNotBeFound,
            TheFolderDoesNotExist,
            TheForgotPasswordExCodeIsNotValid,
            TheMediaCouldNotBeFound,
            TheMediaDoesNotExist,
            TheMediaGroupInvitationCouldNotBeFound,
            TheMediaIsNotEmbeddable,
            TheMethodSpecifiedInTheCallIsNotValid,
            TheOperationIsNotValid,
            ThePasswordEnteredIsNotValid,
            ThePlaylistCouldNotBeFound,
            ThePlaylistInvitationCouldNotBeFound,
            TheReturnedDataIsInvalid,
            TheScreencastComSiteIsTemporarilyUnavailablePleaseTryAgainLater,
            TheTemplateDoesNotExists,
            TheUserAccountHasExpired,
            TheUserAccountInformationCouldNotBeFound,
            TheUserHasBeenDisabled,
            TheUserHasExceededTheirBandwidthLimit,
            TheUserHasExceededTheirDiskSpaceStorageLimit,
            TheUserHasNotBeenActivatedYetCheckYourEmailForActivationInformation,
            TheUserIsNotAllowedToMakeThisCall,
            TheUsersTrialAccountHasExpired,
            TheVirusScanHasFailed,
            ThereWasAProblemConnectingToScreencastComPleaseTryAgainLater,
            ThereWasAnErrorSettingTheDownloadStatusForTheMedia,
            YouDoNotHaveSufficientPermissionToPerformThisAction,
            YourEmailAndPasswordDoNotMatch,
            YourPrivacyLevelIsNotAValidOne
        }

        public ScreencastException(ErrorCode code, string message) : base(message)
        {
            Code = code;
        }

        public ErrorCode Code { get; }
    }
}
