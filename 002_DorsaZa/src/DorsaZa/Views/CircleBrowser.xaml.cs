using CircleSDK;
using CircleSDK.Model;
using WelraTix.DorsaZa.Base;
using WelraTix.Controls;
using EmbedIO;
using EmbedIO.WebApi;
using MessagesPCL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PAClientShared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Swan.Logging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FileInfo = CircleSDK.Model.FileInfo;
using DeviceInfo = CircleSDK.Model.DeviceInfo;

namespace WelraTix.DorsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CircleBrowser : ContentPage
    {
        public enum CircleServiceAction
        {
            serviceStatus,
            isServiceRunning,
            authorize,
            enumCircles,
            createCircle,
            deleteCircle,
            foreground,
            background,
            enumTopics,
            updateTopic,
            createTopic,
            joinTopic,
            leaveTopic,
            addMemberToTopic,
            removeMemberFromTopic,
            genInvite,
            enumInvites,
            processInvite,
            getRAVStatus,
            revokeInvite,
            enumFiles,
            addFile,
            uploadFile,
            downloadFile,
            getFile,
            renameFile,
            deleteFile,
            enumRevisions,
            addMessage,
            getMessge,
            getMessges,
            deleteMessage,
            enumCircleMembers,
            enumTopicMembers,
            enumDevices,
            removeMember,
            whoAmI,
            lockUser,
            unlockUser,
            getSyncStatus,
            revokeDevice,
            encrypt,
            decrypt,
            storeToken,
            configureService,
            logintoService,
            enumKeys,
            addValue,
            getValue,
            deleteKey,
            getCirclePublicKey,
            signDataWithCircleKey,
            getUserPublicKey,
            signDataWithUserKey
        }

        //=============================================================================================================
        static Dictionary<string, string> _uploadedFilesToCleanup = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// One client serves every instance and call. LockUser posts unlock codes with it and
        /// LoginToAuth0 posts the refresh-token grant with it, so request-specific settings go on
        /// each request's content, not on this shared instance.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        //=============================================================================================================
        private static Xamarin.Forms.WebView _webviewRef;               //NOTE: Used for internal commands on main thread
        /// <summary>
        /// Both control references are static so that the static LoadUrlFromDeeplink and the
        /// delayed continuation in OnAppearing can reach the page. They are assigned only in the
        /// constructor, so they stay null until a CircleBrowser has been built.
        /// </summary>
        private static Xamarin.Forms.SearchBar _eAddressBarRef;         //NOTE: Used for internal commands on main thread
        /// <summary>
        /// Private name of the only-me topic that holds service tokens and configurations.
        /// storeToken and configureService create it on first use, and logintoService looks it up
        /// but never creates it. All three compare it with an ordinal CompareTo.
        /// </summary>
        private string _channelName = "ServiceTokens";

        /// <summary>
        /// Backing field for the log property below. It stays null until the first read.
        /// </summary>
        private static IPALog m_log = null;

        /// <summary>
        /// Pending deep-link target. LoadUrlFromDeeplink stores it without the prefix. OnAppearing
        /// clears it only after loading it into the web view, so a value that already equals the
        /// address bar text stays set.
        /// </summary>
        public static string _deepLinkUrl = string.Empty;

        /// <summary>
        /// Lock object for creating or restarting webServer in CheckToStartServer. The unlocked
        /// null check at the top of that method is only a fast path.
        /// </summary>
        private static readonly object webServerMutex = new Object();
        /// <summary>
        /// Single EmbedIO server for the process. It is null until CheckToStartServer has built it,
        /// and it is never set back to null in this class.
        /// </summary>
        private static WebServer webServer = null;                          // Service locator
        /// <summary>
        /// Token source whose token is passed to RunAsync. Cancelling it ends the server loop that
        /// CheckToStartServer starts without awaiting.
        /// </summary>
        private static CancellationTokenSource webServerCancelationToken = null;

        /// <summary>
        /// Debounce flag for Navigated. It is set when the sign-in page is pushed and cleared one
        /// second later, so several navigation events for sign-in URLs inside that window push only
        /// one page.
        /// </summary>
        private static bool _isPushingAuth = false;

        /// <summary>
        /// Creates the class logger the first time it is read. EnumCircles and LockUser write
        /// errors and key-import progress through it.
        /// </summary>
        private static IPALog log
        {
            get
            {
                if (m_log == null)
                {
                    m_log = Logging.GetClassLogger("");
                }
                return (m_log);
            }
        }

        //=============================================================================================================
        public CircleBrowser()
        {
            // InitializeComponent must run first because it creates wViewCircle and eAddressBar.
            // The lines below store those controls in static fields and attach handlers to them.
            InitializeComponent();
     
            _webviewRef = wViewCircle;
            _eAddressBarRef = eAddressBar;
            
            // Navigating lets HandleAction cancel bridge and sign-in URLs before the web view
            // loads them. OnCircleActionReceived is a second route by which the custom control
            // hands over action URLs, and there the result of HandleAction is ignored.
            this.wViewCircle.Navigating += WebView_Navigating;
            this.wViewCircle.OnCircleActionReceived += this.WebView_CircleActionReceived;

            // After every completed navigation, Navigated copies the URL into the address bar and
            // may push the sign-in page.
            wViewCircle.Navigated += WViewCircle_OnNavigated;
            
            //NOTE: This implementation allows internal commands to navigate the webview
            MessagingCenter.Subscribe<string>(this, "NavigateEnd", (url) =>
            {
                // Any code can publish a NavigateEnd message carrying a URL string to run the same
                // address-bar update and sign-in check as a real navigation.
                Navigated(url);
            });
            
            // Subscribes this page to the shared SDK instance. AppShell._circle must already exist
            // when the page is constructed or these lines throw NullReferenceException. Only
            // OnNewMessage does work beyond casting its arguments.
            AppShell._circle.OnNewMessage += OnNewMessage;
            AppShell._circle.OnStartupEvent += this.OnStartupEvent;
            AppShell._circle.OnNewCircle += this.OnNewCircle;
            AppShell._circle.FileListUpdated += this.FileListUpdated;
            AppShell._circle.MemberStatusChanged += this.MemberStatusChanged;

            // Initial page. The address bar gets the same text, so the comparison in OnAppearing
            // starts from a known value.
            var url = "https://webview.example";
            wViewCircle.Source = url;
            eAddressBar.Text = url;
        }
        
        private void OnStartupEvent(object sender, EventArgs e)
        {
            var evt = (StartupEventArgs)e;
        }

        private void OnNewCircle(object sender, EventArgs e)
        {
            var evt = (NewPrivAppFoundEventArgs)e;
        }
        
        private void MemberStatusChanged(object sender, EventArgs e)
        {
            var evt = (CircleMemberStatusChangedEventArgs)e;
        }
        
        private void FileListUpdated(object sender, EventArgs e)
        {
            var evt = (FileMapUpdatedEventArgs)e;
        }

        /// <summary>
        /// Called with an incoming deep-link URL. It strips the prefix, remembers the target for
        /// OnAppearing, and immediately queues the navigation on the main thread. Because it uses
        /// the static control references, a page must have been constructed first.
        /// </summary>
        public static void LoadUrlFromDeeplink(string url)
        {
            // Replace removes the prefix wherever it appears, not only at the start. For the
            // prefix followed by host/path the result is host/path, which is then used as the web
            // view source as it is.
            var finalUrl = url.Replace("welratix://open/", "");
            _deepLinkUrl = finalUrl;
            // Control properties must be changed on the UI thread. The returned task is discarded,
            // so the caller continues before the navigation has been applied.
            _= MainThread.InvokeOnMainThreadAsync(() => 
            {
                _webviewRef.Source = finalUrl;
                _eAddressBarRef.Text = finalUrl;
            });
        }

        //=============================================================================================================
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Ensures the local web server exists each time the page shows. Without force, the
            // call returns at once when a server object has already been created.
            CheckToStartServer(false);
            //NOTE: could be a deeplink
            if (!_deepLinkUrl.Equals(string.Empty))
            {
                // A value written into _deepLinkUrl by other code may still carry the prefix, so
                // it is stripped here as well as in LoadUrlFromDeeplink.
                if (_deepLinkUrl.StartsWith("welratix://open/"))
                {
                    _deepLinkUrl = _deepLinkUrl.Replace("welratix://open/", "");
                }
                // The 1.5 second delay continues off the UI thread, and the condition is evaluated
                // only when the delay ends. So a link that LoadUrlFromDeeplink already loaded, and
                // that the address bar now shows, is not reloaded.
                Task.Delay(1500).ContinueWith(x =>
                {
                    //NOTE: prevent page reload unless absolutely neccesary
                    if (!_deepLinkUrl.Equals(string.Empty) && _deepLinkUrl != _eAddressBarRef.Text)
                    {
                        _= MainThread.InvokeOnMainThreadAsync(() => 
                        {
                            _webviewRef.Source = _deepLinkUrl;
                            _eAddressBarRef.Text = _deepLinkUrl;
                            // Cleared only after the link has been applied, so the next
                            // OnAppearing does not navigate to it again.
                            _deepLinkUrl = string.Empty;
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Receives SDK messages. Only control messages are handled. The page is notified of each
        /// one, and its AdditionalDataJson carries the file-map ID of a stored upload, which
        /// completes the two-sided cleanup with UploadFile and UploadFileAndDelete over
        /// _uploadedFilesToCleanup.
        /// </summary>
        private void OnNewMessage(MessageWithUserID msg)
        {
            var msgType = (MessageTypes)msg.MsgType;
            if (msgType == MessageTypes.ControlMessage)
            {
                // The page is told about the event before the cleanup below runs, so a cleanup
                // failure does not suppress the notification.
                CallJsEventReceived(msg.AppID, msgType);

                // The additional data is read as FileDetailsForMessage. A JSON null gives a null
                // object and skips the cleanup entirely.
                var fdfm = JsonConvert.DeserializeObject<FileDetailsForMessage>(msg.AdditionalDataJson);
                if(fdfm != null)
                {
                    // Uses the same lock as the upload methods, so the check and the update for
                    // one file-map ID cannot interleave with the upload side.
                    lock(_uploadedFilesToCleanup)
                    {
                        // The map compares IDs ignoring case. If the upload side got here first,
                        // the stored value is its temporary file path. Example: UploadFile records
                        // F1 with its temp path, then this message for F1 arrives, deletes that
                        // file and removes the entry.
                        if(_uploadedFilesToCleanup.ContainsKey(fdfm.FDFM_FmapID))
                        {
                            var fileInEncypt = _uploadedFilesToCleanup[fdfm.FDFM_FmapID];
                            // The entry is dropped only when the delete succeeded. A failed delete
                            // leaves the path recorded and the file in place.
                            if(Paths.SafeDelete(fileInEncypt))
                            {
                                _uploadedFilesToCleanup.Remove(fdfm.FDFM_FmapID);
                                var dir = Path.GetDirectoryName(fileInEncypt);
                                // The temp file lives in its own folder, which is removed once it
                                // holds no files. A folder that still contains other files is
                                // kept.
                                var fi = Directory.GetFiles(dir);
                                if(fi.Length == 0)
                                {
                                    Directory.Delete(dir);
                                }
                            }
                        }
                        else
                        {
                            // The message came before the upload finished registering. This entry
                            // is only a marker: when the upload side later finds the ID, it
                            // deletes its own temp path right away. It never reads this value as a
                            // path.
                            _uploadedFilesToCleanup[fdfm.FDFM_FmapID] = "Delete-o-rama!";
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Tells page JavaScript that an SDK event arrived. For circle c1 and a control message it
        /// evaluates a call to Circle.onEventReceived with
        /// {"circleId":"c1","messageType":"ControlMessage"}, guarded by a typeof check so pages
        /// without that function ignore it. Any exception while building the script is swallowed.
        /// </summary>
        private void CallJsEventReceived(string circleId, MessageTypes messageType)
        {
            try
            {
                var objToReceive = new
                {
                    circleId,
                    messageType = messageType.ToString()
                };

                // The anonymous object serializes to a JSON object literal that is pasted into the
                // script as JavaScript source, so no quoting or escaping step is needed.
                var objStr = Newtonsoft.Json.JsonConvert.SerializeObject(objToReceive);
                var js = "if (typeof Circle.onEventReceived === 'function') { Circle.onEventReceived(" + objStr + "); }";
                ProcessJSEvaluation(js);

            }
            catch (Exception e)
            {
            }
            return;
        }

        /// <summary>
        /// A true result cancels the navigation. Bridge URLs and the sign-in URL therefore never
        /// load in the web view itself.
        /// </summary>
        private  void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            e.Cancel = HandleAction(e.Url);
        }

        private void WebView_CircleActionReceived(object sender, string url)
        {
            // The result is ignored because this route has no navigation to cancel.
            HandleAction(url);
        }


        public bool HandleAction(string url)
        {
            if (url.StartsWith("https://signin.example/"))
            {
                // ApiTemp.IsFroMobile is set before the page is pushed, the same order Navigated
                // uses.
                ApiTemp.IsFroMobile = true;
                // The push is not awaited. The true result makes WebView_Navigating cancel loading
                // the sign-in URL in the browser view.
                Shell.Current.Navigation.PushAsync(new AuthCheckPage(url, true));
                return true;
            }

            //NOTE: Mechanism for JS to talk to the .net code
            //NOTE: Intentionally making a C#'ish API not the thin layer of Circle-out-loud. This lets us make changes
            if (url == null || !url.StartsWith("circle://"))
            {
                // Non-bridge URLs are left to the web view to load normally.
                return false;
            }

            //NOTE: e.Url contians your message
            //NOTE: Example:  circle://authorize/{promiseId}/{token}
            //NOTE: Example:  circle://enumCircles/{promiseId}/{token}
            url = url.Substring("circle://".Length);

            // Worked example: after the scheme is removed, enumCircles/42/%7B...%7D has its first
            // slash at index 11, so the action text is enumCircles. Enum.TryParse also accepts
            // numeric text; for example 3 maps to authorize, the member with value 3.
            var firstSlash = url.IndexOf('/');
            if (firstSlash < 0 || !Enum.TryParse(url.Substring(0, firstSlash), out CircleServiceAction threadAction))
            {
                return false;
            }

            // Without a second slash there is no promise-ID delimiter, so the request is refused
            // rather than run with no promise to resolve.
            var secondSlash = url.IndexOf('/', firstSlash + 1);
            if (secondSlash < 0)
            {
                return false;
            }
            // Continuing the example, the second slash is at index 14, so the promise ID is the
            // two characters starting at 12, giving 42. The payload is everything from index 15
            // on.
            var promiseId = url.Substring(firstSlash + 1, secondSlash - firstSlash - 1);

            //NOTE: Single chatter for the current thread....
            Task.Run(async () =>
            {
                try
                {
                    // The payload is URI-escaped JSON. Unescaping and every handler run inside
                    // this try, so any exception, including ParseJsonParam failing on a missing
                    // headers or body object, turns into an error sent to the page.
                    var jsonData = Uri.UnescapeDataString(url.Substring(secondSlash + 1));

                    object jsReturnObj = null;

                    // Writes only the action name to the trace listeners, not the payload.
                    Trace.WriteLine(threadAction);
                    // Handlers that return Task<object> are awaited. The others run synchronously
                    // on this pool thread, so a slow handler occupies it until it returns.
                    switch (threadAction)
                    {
                        case CircleServiceAction.serviceStatus:
                            jsReturnObj = ServiceStatus();
                            break;

                        case CircleServiceAction.isServiceRunning:
                            jsReturnObj = IsServiceRunning();
                            break;

                        case CircleServiceAction.authorize:
                            jsReturnObj = Authorize(jsonData);
                            break;

                        case CircleServiceAction.enumCircles:
                            jsReturnObj = EnumCircles(jsonData);
                            break;

                        case CircleServiceAction.createCircle:
                            jsReturnObj = CreateCircle(jsonData);
                            break;

                        case CircleServiceAction.deleteCircle:
                            jsReturnObj = DeleteCircle(jsonData);
                            break;

                        case CircleServiceAction.foreground:
                            jsReturnObj = Foreground(jsonData);
                            break;

                        case CircleServiceAction.background:
                            jsReturnObj = Background(jsonData);
                            break;

                        case CircleServiceAction.enumTopics:
                            jsReturnObj = await EnumTopics(jsonData);
                            break;

                        case CircleServiceAction.createTopic:
                            jsReturnObj = CreateTopic(jsonData);
                            break;

                        case CircleServiceAction.joinTopic:
                            jsReturnObj = JoinTopic(jsonData);
                            break;

                        case CircleServiceAction.leaveTopic:
                            jsReturnObj = LeaveTopic(jsonData);
                            break;

                        case CircleServiceAction.addMemberToTopic:
                            jsReturnObj = AddMemberToTopic(jsonData);
                            break;

                        case CircleServiceAction.removeMemberFromTopic:
                            jsReturnObj = RemoveMemberFromTopic(jsonData);
                            break;

                        case CircleServiceAction.updateTopic:
                            jsReturnObj = UpdateTopic(jsonData);
                            break;

                        case CircleServiceAction.genInvite:
                            jsReturnObj = GenInvite(jsonData);
                            break;

                        case CircleServiceAction.enumInvites:
                            jsReturnObj = EnumInvites(jsonData);
                            break;

                        case CircleServiceAction.processInvite:
                            jsReturnObj = ProcessInvite(jsonData);
                            break;

                        case CircleServiceAction.getRAVStatus:
                            jsReturnObj = GetRAVStatus(jsonData);
                            break;

                        case CircleServiceAction.revokeInvite:
                            jsReturnObj = RevokeInvite(jsonData);
                            break;

                        case CircleServiceAction.enumFiles:
                            jsReturnObj = EnumFiles(jsonData);
                            break;

                        case CircleServiceAction.uploadFile:
                            //NOTE: Client has already downloaded the file resource and has
                            //encoded the binary data into utf-8 base 64 encoding.  Host decodes
                            //and saves file as a local resource which will be immediatly access controlled.
                            jsReturnObj = await UploadFile(jsonData);
                            break;

                        case CircleServiceAction.downloadFile:
                            jsReturnObj = await DownloadFile(jsonData);
                            break;

                        case CircleServiceAction.renameFile:
                            //NOTE: Doesn't create revisions
                            jsReturnObj = RenameFile(jsonData);
                            break;

                        case CircleServiceAction.deleteFile:
                            jsReturnObj = DeleteFile(jsonData);
                            break;

                        case CircleServiceAction.enumRevisions:
                            jsReturnObj = EnumRevisions(jsonData);
                            break;

                        case CircleServiceAction.addMessage:
                            jsReturnObj = AddMessage(jsonData);
                            break;

                        case CircleServiceAction.getMessges:
                            jsReturnObj = GetMessges(jsonData);
                            break;

                        case CircleServiceAction.deleteMessage:
                            jsReturnObj = DeleteMessage(jsonData);
                            break;

                        case CircleServiceAction.enumCircleMembers:
                            jsReturnObj = EnumCircleMembers(jsonData);
                            break;

                        case CircleServiceAction.enumTopicMembers:
                            jsReturnObj = EnumTopicMembers(jsonData);
                            break;

                        case CircleServiceAction.enumDevices:
                            jsReturnObj = EnumDevices(jsonData);
                            break;

                        case CircleServiceAction.removeMember:
                            jsReturnObj = RemoveMember(jsonData);
                            break;

                        case CircleServiceAction.whoAmI:
                            jsReturnObj = WhoAmI(jsonData);
                            break;

                        case CircleServiceAction.lockUser:
                            jsReturnObj = LockUser(jsonData);
                            break;

                        case CircleServiceAction.unlockUser:
                            jsReturnObj = UnlockUser(jsonData);
                            break;

                        case CircleServiceAction.getSyncStatus:
                            jsReturnObj = GetSyncStatus(jsonData);
                            break;

                        case CircleServiceAction.revokeDevice:
                            jsReturnObj = RevokeDevice(jsonData);
                            break;

                        case CircleServiceAction.encrypt:
                            jsReturnObj = Encrypt(jsonData);
                            break;

                        case CircleServiceAction.decrypt:
                            jsReturnObj = Decrypt(jsonData);
                            break;

                        case CircleServiceAction.storeToken:
                            jsReturnObj = storeToken(jsonData);
                            break;

                        case CircleServiceAction.configureService:
                            jsReturnObj = configureService(jsonData);
                            break;

                        case CircleServiceAction.logintoService:
                            jsReturnObj = await logintoService(jsonData);
                            break;

                        case CircleServiceAction.enumKeys:
                            jsReturnObj = enumKeys(jsonData);
                            break;

                        case CircleServiceAction.addValue:
                            jsReturnObj = addValue(jsonData);
                            break;

                        case CircleServiceAction.getValue:
                            jsReturnObj = getValue(jsonData);
                            break;

                        case CircleServiceAction.deleteKey:
                            jsReturnObj = deleteKey(jsonData);
                            break;

                        case CircleServiceAction.getCirclePublicKey:
                            jsReturnObj = GetCirclePublicKey(jsonData);
                            break;

                        case CircleServiceAction.signDataWithCircleKey:
                            jsReturnObj = SignDataWithCircleKey(jsonData);
                            break;

                        case CircleServiceAction.getUserPublicKey:
                            jsReturnObj = GetUserPublicKey(jsonData);
                            break;

                        case CircleServiceAction.signDataWithUserKey:
                            jsReturnObj = SignDataWithUserKey(jsonData);
                            break;

                        // Reached by members without a case and by numeric action text outside the
                        // defined values, for example 999. The exception below becomes an error
                        // reply in the catch.
                        default:
                            throw new NotSupportedException(threadAction + " is not supported");
                    }

                    // A null result would leave the promise unresolved. Each handler in this
                    // switch returns a reply object, so every successful run reaches
                    // ResolveJSPromise.
                    if(null != jsReturnObj)
                    {
                        ResolveJSPromise(promiseId, JsonConvert.SerializeObject(jsReturnObj));
                    }
                }
                catch(Exception e)
                {
                    // The value argument is null and the error is prefixed. For example, an
                    // unsupported getMessge request settles with Error: getMessge is not
                    // supported.
                    ResolveJSPromise(promiseId, null, "Error: " + e.Message);
                }
                return true;
            });
            // Recognised requests report true at once. The task's result is discarded, and errors
            // inside it reach the page only through the catch above.
            return true;
        }

        /// <summary>
        /// Reports startup progress. Result is always true, ErrorCode carries the numeric
        /// RunORama.CurrentStatus, and the message is a text for each known stage or Unknown
        /// status. UpTimeSeconds is rounded seconds since RunORama._startUpTime; for example 90.6
        /// seconds gives 91.
        /// </summary>
        private object ServiceStatus()
        {
            using (MethodLoggerX.Log("ServiceStatus"))
            {
                var retVal = new ServiceStatusReply
                {
                    Status = new ReturnStatus()
                    {
                        Result = true,
                        ErrorCode = (int)RunORama.CurrentStatus
                    },
                    UpTimeSeconds = Convert.ToInt32((DateTime.UtcNow - RunORama._startUpTime).TotalSeconds)
                };

                // Stages not listed here, including any added to StartupEvents later, fall to the
                // default text, while ErrorCode still shows their number.
                switch (RunORama.CurrentStatus)
                {
                    case StartupEvents.Startup:
                        retVal.Status.Message = "Starting...";
                        break;

                    case StartupEvents.MasterKeyGenerating:
                        retVal.Status.Message = "Creating encryption keys...";
                        break;

                    case StartupEvents.MasterKeyGenerated:
                        retVal.Status.Message = "Encryption keys created...";
                        break;

                    case StartupEvents.SearchEngineStarting:
                        retVal.Status.Message = "Search engine starting...";
                        break;

                    case StartupEvents.StartingDeviceDiscovery:
                        retVal.Status.Message = "Discovering Circles...";
                        break;

                    case StartupEvents.DeviceDiscoveryComplete:
                        retVal.Status.Message = "Circles loading complete...";
                        break;

                    default:
                        retVal.Status.Message = "Unknown status.";
                        break;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Always answers isRunning true. Reaching any handler already shows that the bridge is
        /// serving requests.
        /// </summary>
        private object IsServiceRunning()
        {
            return new { isRunning = true };
        }

        /// <summary>
        /// Lists the circles configured in PrivAppConfig that belong to the customer named in the
        /// caller's bearer token, with names and descriptions taken from the running hosts.
        /// </summary>
        private object EnumCircles(string json)
        {
            ParseJsonParam<EnumCirclesRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                // The token header must be bearer followed by the JWT: bearer abc.def.ghi becomes
                // abc.def.ghi. A null or shorter header throws here, before the try below, and
                // HandleAction returns the exception text to the page.
                token = token.Substring("bearer".Length).Trim();
                var jwt = new JwtSecurityToken(token);
                // The unique_name claim gives the customer ID.
                var customerId = jwt.Claims.FirstOrDefault(c => c.Type == "unique_name")?.Value;
                // The UserData claim, when present, is JSON for UserDataClaim. Its
                // CrossCustomerExceptions text can widen the listing beyond one customer.
                var userData = jwt.Claims.FirstOrDefault(c => c.Type == ClaimTypes.UserData)?.Value;
                UserDataClaim userDataClaim = new UserDataClaim();
                if (!userData.IsNullEmpty())
                {
                    userDataClaim = JsonConvert.DeserializeObject<UserDataClaim>(userData);
                }

                var returnObj = new EnumCirclesReply(
                    new ReturnStatus()
                    {
                        Result = true,
                    },
                    new List<CircleInfo>());

                returnObj.Status.Message = "Success.";

                try
                {
                    // A token with neither a customer ID nor any cross-customer exception is
                    // refused with Result false and a request for a new token.
                    if (customerId == null && userDataClaim.CrossCustomerExceptions.IsNullEmpty())
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = "Invalid token claims - Please request a new token";
                        return returnObj;
                    }

                    // Builds a case-insensitive index of running hosts by AppID. A duplicate ID
                    // keeps the host seen last.
                    var allOwnerCircles = ClientShared.Instance.GetPrivAppHosts();
                    var allOwnerCirclesDict = new Dictionary<string, PrivAppHost>(StringComparer.CurrentCultureIgnoreCase);
                    foreach (var c in allOwnerCircles)
                    {
                        allOwnerCirclesDict[c.AppID] = c;
                    }

                    foreach (ClientCircleConfig ccc in PrivAppConfig.Settings.ClientCircleInfo_z4)
                    {
                        // A configured circle is included when its CustomerID matches the token's
                        // customer ID after lower-casing and trimming, or, for every configured
                        // circle, when CrossCustomerExceptions equals enumcircles ignoring case
                        // and surrounding spaces. Example: CustomerID ' C42 ' matches unique_name
                        // c42.
                        if ((customerId != null && ccc.CustomerID.ToLower().Trim() == customerId.ToLower().Trim()) || userDataClaim.CrossCustomerExceptions.EqualsInsensitiveTrim("enumcircles"))
                        {
                            var circleInfo = new CircleInfo();
                            circleInfo.CircleId = ccc.CircleID;

                            // A configured circle with no running host is still listed, with
                            // Unknown as its name and description.
                            if (allOwnerCirclesDict.ContainsKey(ccc.CircleID))
                            {
                                circleInfo.CircleName = allOwnerCirclesDict[ccc.CircleID].Settings.DisplayName;
                                circleInfo.CircleDescription = allOwnerCirclesDict[ccc.CircleID].Settings.Description;
                            }
                            else
                            {
                                circleInfo.CircleName = "Unknown";
                                circleInfo.CircleDescription = "Unknown";
                            }

                            returnObj.CircleMeta.Add(circleInfo);
                        }
                    }
                }
                catch (Exception e)
                {
                    // On an exception Result stays true, only the message changes, and the list
                    // holds whatever circles were added before the failure.
                    returnObj.Status.Message = e.Message;
                    log.Error(e.ToString());
                }
                return returnObj;
            }
        }

        /// <summary>
        /// Creates a circle for the customer named in the bearer token. The token's unique_name and
        /// authorization-decision claims are copied into the request, and
        /// PrivAppHost.CreateNewCircle creates the circle under this device's profile ID. The
        /// appKey header is then recorded in the new circle's settings.
        /// </summary>
        private object CreateCircle(string json)
        {
            ParseJsonParam<CreateCircleRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                // Same bearer-prefix rule as EnumCircles; a malformed header throws before any
                // circle is created.
                token = token.Substring("bearer".Length).Trim();
                var jwt = new JwtSecurityToken(token);
                var customerId = jwt.Claims.FirstOrDefault(c => c.Type == "unique_name")?.Value;
                var customerToken = jwt.Claims.FirstOrDefault(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/authorizationdecision")?.Value;

                // These assignments overwrite any CustomerId or CustomerToken the page put in the
                // body.
                requestObj.CustomerId = customerId;
                requestObj.CustomerToken = customerToken;

                var returnObj = new CreateCircleReply(
                    new ReturnStatus
                    {
                        Result = true,
                    },
                    "");

                PrivAppHost ph = null;
                try
                {
                    // The SDK result's flag and text become the reply status. ph is set through
                    // the out parameter for use below.
                    var result = PrivAppHost.CreateNewCircle(requestObj.CircleName, requestObj.CircleDescription, PrivAppConfig.DeviceProfileID, requestObj.CustomerId, requestObj.CustomerToken, out ph);

                    returnObj.Status = new ReturnStatus()
                    {
                        Result = result.Result,
                        Message = result.MessageText
                    };

                    if (!result.Result)
                    {
                        return returnObj;
                    }

                    // Runs only after a successful creation. The caller's appKey is stored under
                    // the AppKey entry of the circle's string settings, which is also why a
                    // circle-level enumKeys lists AppKey.
                    ph.Settings.StrValuePairs["AppKey"] = appKey;

                    returnObj.CircleId = ph?.AppID ?? string.Empty;
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                // On success the SDK text is replaced by a fixed message. Failures keep the SDK or
                // exception text.
                if (returnObj.Status.Result.GetValueOrDefault(false))
                {
                    returnObj.Status.Message = "Circle created.";
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Removes a circle from configuration synchronously and tears down its local data on a
        /// background task. The reply is sent before that teardown finishes.
        /// </summary>
        public object DeleteCircle(string json)
        {
            ParseJsonParam<DeleteCircleRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new DeleteCircleReply(
                    new ReturnStatus()
                    {
                        Result = true,
                    });

                ReturnStatus rs;
                // The circle must still be running here. An unknown ID returns FindCircle's status
                // and changes nothing.
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                try
                {
                    // If configuration refuses the removal, nothing is stopped or deleted.
                    if (!PrivAppConfig.RemoveCircle(requestObj.CircleId))
                    {
                        returnObj.Status = new ReturnStatus()
                        {
                            Result = false,
                            Message = "Unable to remove circle."
                        };
                        return returnObj;
                    }

                    returnObj.Status = new ReturnStatus()
                    {
                        Result = true,
                        Message = "Circle deleted.  Local resources will be deleted in the background."
                    };

                    // Runs after the reply is built. The host is looked up again and stopped if
                    // still present, then after ClientShared.SleepSafe(10_000) its local data is
                    // deleted. Nobody observes this task, so its errors never reach the page.
                    _ = Task.Run(() =>
                    {
                        ReturnStatus rs;
                        var ph = FindCircle(requestObj.CircleId, out rs);
                        ph?.Stop();

                        ClientShared.SleepSafe(10_000);
                        PrivAppHost.DeleteLocalCircleDataOnCircleLeave(requestObj.CircleId);
                    });
                }
                catch (Exception e)
                {
                    returnObj.Status = new ReturnStatus()
                    {
                        Result = false,
                        Message = e.Message
                    };
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Raises the circle's sync priority to VeryHigh. Any exception becomes a fixed failure
        /// message without the exception text.
        /// </summary>
        public object Foreground(string json)
        {
            ParseJsonParam<ForegroundRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new ForegroundReply(
                    new ReturnStatus()
                    {
                        Result = true,
                    });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                try
                {
                    ph.SetSyncPriority(SyncRelated.SyncPriority.VeryHigh);
                    returnObj.Status.Result = true;
                    returnObj.Status.Message = "Circle moved to the foreground.";
                }
                catch
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Circle failed to move to the foreground";
                }
                return returnObj;
            }
        }

        /// <summary>
        /// Lowers the circle's sync priority to None, the counterpart of Foreground. Failures also
        /// get a fixed message.
        /// </summary>
        public object Background(string json)
        {
            ParseJsonParam<BackgroundRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new BackgroundReply(
                    new ReturnStatus()
                    {
                        Result = true,
                    });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                try
                {
                    ph.SetSyncPriority(SyncRelated.SyncPriority.None);
                    returnObj.Status.Result = true;
                    returnObj.Status.Message = "Circle moved to the background.";
                }
                catch
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Circle failed to move to the background";
                }
                return returnObj;
            }
        }

        /// <summary>
        /// Copies the circle's current sync snapshot from FileMapManager.SyncInfo into the reply.
        /// Priority and state enums are sent as integers.
        /// </summary>
        private object GetSyncStatus(string json)
        {
            ParseJsonParam<GetSyncStatusRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new GetSyncStatusReply();
                returnObj.Status = new ReturnStatus() { Result = true };

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                try
                {
                    returnObj.SyncPriority = (int)ph.GetSyncPriority();

                    returnObj.SyncState = (int)ph.FileMapManager.SyncInfo.SyncState;
                    returnObj.CurrentDownloadFileName = ph.FileMapManager.SyncInfo.CurrentDownloadFileName;
                    returnObj.CurrentDownloadFmapID = ph.FileMapManager.SyncInfo.CurrentDownloadFmapID;
                    returnObj.CurrentDownloadFileSize = ph.FileMapManager.SyncInfo.CurrentDownloadFileSize;
                    // The download start time becomes text through DateTime.ToString, so its
                    // format follows the current culture.
                    returnObj.CurrentDownloadStartedUtc = ph.FileMapManager.SyncInfo.CurrentDownloadStartedUtc.ToString();
                    returnObj.PeerBytesTotal = ph.FileMapManager.SyncInfo.PeerBytesTotal;
                    returnObj.PeerBytesDownloaded = ph.FileMapManager.SyncInfo.PeerBytesDownloaded;
                    returnObj.PeerFileCountTotal = ph.FileMapManager.SyncInfo.PeerFileCountTotal;
                    returnObj.PeerFileCountDownloaded = ph.FileMapManager.SyncInfo.PeerFileCountDownloaded;
                    returnObj.PeerNonUserAttachmentFileCountTotal = ph.FileMapManager.SyncInfo.PeerNonUserAttachmentFileCountTotal;

                    returnObj.Status.Result = true;
                    returnObj.Status.Message = "Success";
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Lists every channel the host knows, joined or not, with IsJoined telling them apart.
        /// IsPrivate is the negation of IsPublicTopic. The ID returned is the one the other topic
        /// calls take.
        /// </summary>
        private async Task<object> EnumTopics(string json)
        {
            ParseJsonParam<EnumTopicsRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new EnumTopicsReply(
                    new ReturnStatus() { Result = true },
                    new List<TopicInfo>());

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                returnObj.Status.Message = "Success";

                try
                {
                    //NOTE: Return the ID the circle uses later internally
                    foreach (var ch in ph.GetChannelsList())
                    {
                        // TopicID and IsPublicTopic are read without the null guard used for the
                        // name and description, so a channel without TopicForJSInfo throws and the
                        // catch reports the failure.
                        var topicInfo = new TopicInfo()
                        {
                            TopicId = ch.TopicForJSInfo.TopicID,
                            TopicName = ch.TopicForJSInfo?.DisplayName ?? "",
                            TopicDescription = ch.TopicForJSInfo?.Description ?? "",
                            IsJoined = ch.isJoined,
                            IsPrivate = !ch.TopicForJSInfo.IsPublicTopic
                        };
                        returnObj.Topics.Add(topicInfo);
                    }

                    returnObj.Status.Result = true;
                    returnObj.Status.Message = "Success";
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Changes a topic's display name and description once FindCircle and ValidTopicCheck pass.
        /// A TopicUpdate call that returns without throwing counts as success.
        /// </summary>
        private object UpdateTopic(string json)
        {
            ParseJsonParam<UpdateTopicRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new UpdateTopicReply(new ReturnStatus() { Result = true, Message = "Topic updated" });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                // ValidTopicCheck replaces the whole status, so a successful update replies with
                // the message Topic found. rather than the preset Topic updated.
                returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                if (!returnObj.Status.Result.GetValueOrDefault(false))
                {
                    return returnObj;
                }

                try
                {
                    //PrivAppHost.TopicUpdate takes the name and description as public channel attributes
                    //Factory through the Circle object the app developer can use work with the richer TopicMergedSetting object
                    //to set all the attributes
                    ph.TopicUpdate(requestObj.TopicId, requestObj.Name, requestObj.Description);
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Creates a topic in the circle under this device's profile. A missing IsPrivate counts as
        /// false, so the topic is created public unless the page asks otherwise.
        /// </summary>
        private object CreateTopic(string json)
        {
            ParseJsonParam<CreateTopicRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new CreateTopicReply(new ReturnStatus() { Result = true }, null);

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                try
                {
                    // The fourth argument is the public flag, the negation of IsPrivate.
                    // activeMinutesOtherwiseLifeHours is 1 here, while the service-token topic in
                    // storeToken passes 4.
                    var result = ph.TopicCreate2(requestObj.TopicName, requestObj.TopicDescription, PrivAppConfig.DeviceProfileID, !requestObj.IsPrivate.GetValueOrDefault(false), activeMinutesOtherwiseLifeHours:1);
                    returnObj.Status.Result = result.Result;
                    returnObj.Status.Message = result.MessageText;
                    if (result.Result)
                    {
                        // The new topic ID comes from the TopicPublicSettings carried in
                        // ObjectData1 of a successful result.
                        var tpSettings = result.ObjectData1 as TopicPublicSettings;
                        returnObj.TopicId = tpSettings.ID;
                        returnObj.Status.Message = "Topic created.";
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Joins one or more topics given as a comma-separated TopicId; for example t1,t2 becomes
        /// the array [t1, t2]. No ValidTopicCheck is made, so the IDs reach JoinChannels as sent,
        /// including empty pieces from doubled commas.
        /// </summary>
        private object JoinTopic(string json)
        {
            ParseJsonParam<JoinTopicRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new JoinTopicReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }


                var channelIdList = new List<string>();
                channelIdList.AddRange(requestObj.TopicId.Split(',').ToList());

                try
                {
                    var result = ph.JoinChannels(channelIdList.ToArray());
                    returnObj.Status.Result = result.Result;
                    if (returnObj.Status.Result.GetValueOrDefault(false))
                    {
                        returnObj.Status.Message = "Topic(s) joined";
                    }
                    else
                    {
                        returnObj.Status.Message = result.MessageText;
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Leaves topics. Here the request's TopicId is a sequence of ID strings copied into the
        /// array, unlike JoinTopic's single comma-separated string.
        /// </summary>
        private object LeaveTopic(string json)
        {
            ParseJsonParam<LeaveTopicRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new LeaveTopicReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                var channelIdList = new List<string>();
                channelIdList.AddRange(requestObj.TopicId.ToList());

                try
                {
                    var result = ph.LeaveChannels(channelIdList.ToArray());
                    returnObj.Status.Result = result.Result;
                    if (returnObj.Status.Result.GetValueOrDefault(false))
                    {
                        returnObj.Status.Message = "Topic(s) left";
                    }
                    else
                    {
                        returnObj.Status.Message = result.MessageText;
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Adds one member to a validated topic. AddTopicMembers needs the topic's public settings,
        /// so the merged settings are fetched by ID first and a one-element profile list is passed.
        /// </summary>
        private object AddMemberToTopic(string json)
        {
            ParseJsonParam<AddMemberToTopicRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new AddMemberToTopicReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                if (!returnObj.Status.Result.GetValueOrDefault(false))
                {
                    return returnObj;
                }

                var profileList = new List<string>();
                profileList.Add(requestObj.MemberId);

                try
                {
                    //PrivAppHost.AddTopicMembers takes TopicPublicSettings as an input
                    //Factory through the Circle object the app developer can get the richer TopicMergedSetting object
                    //and then get the requested public settings object
                    var mergedSettings = ph.GetMergedTopicByID(requestObj.TopicId);

                    // The SDK result decides success. On failure its text is returned, on success
                    // a fixed message.
                    var result = ph.AddTopicMembers(mergedSettings.PublicSettings, profileList.ToArray());
                    returnObj.Status.Result = result.Result;
                    if (returnObj.Status.Result.GetValueOrDefault(false))
                    {
                        returnObj.Status.Message = "Members added to topic.";
                    }
                    else
                    {
                        returnObj.Status.Message = result.MessageText;
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Mirrors AddMemberToTopic: the topic is validated, its merged settings are fetched, and
        /// one member is removed through RemoveChannelMembers.
        /// </summary>
        private object RemoveMemberFromTopic(string json)
        {
            ParseJsonParam<RemoveMemberFromTopicRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new RemoveMemberFromTopicReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                if (!returnObj.Status.Result.GetValueOrDefault(false))
                {
                    return returnObj;
                }

                var profileList = new List<string>();
                profileList.Add(requestObj.MemberId);

                try
                {
                    //PrivAppHost.RemoveChannelMembers takes TopicPublicSettings as an input
                    //Factory through the Circle object the app developer can get the richer TopicMergedSetting object
                    //and then get the requested public settings object
                    var mergedSettings = ph.GetMergedTopicByID(requestObj.TopicId);
                    var result = ph.RemoveChannelMembers(mergedSettings.PublicSettings, profileList.ToArray());
                    returnObj.Status.Result = result.Result;
                    if (returnObj.Status.Result.GetValueOrDefault(false))
                    {
                        returnObj.Status.Message = "Members removed from topic.";
                    }
                    else
                    {
                        returnObj.Status.Message = result.MessageText;
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Generates an invite for the circle with SendEmail false, so only the reply carries it.
        /// The reply holds the invite ID and auth code, which ProcessInvite later takes.
        /// </summary>
        private object GenInvite(string json)
        {
            ParseJsonParam<GenInviteRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new GenInviteReply(new ReturnStatus() { Result = true }, null);

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                var invite = new dtoInvite()
                {
                    CircleID = ph.AppID,
                    CircleName = ph.Settings.DisplayName,
                    SendEmail = false
                };

                // A missing IsAddDevice counts as false. When true, the invite also carries this
                // user's master ID.
                if(requestObj.IsAddDevice.GetValueOrDefault(false))
                {
                    invite.MasterID = ph.GetMasterID();
                }

                try
                {
                    var result = ph.SendInvite(invite);
                    returnObj.Status.Result = result.Result;
                    returnObj.Status.Message = result.MessageText;
                    if (result.Result)
                    {
                        returnObj.Status.Message = "Invite generated.";

                        dtoInvite returnedInvite = null;
                        // The SDK may return the invite either as an object in ObjectData2 or as
                        // JSON in StringData1. Both are accepted, the object form first.
                        if (null != result.ObjectData2
                            && result.ObjectData2 is dtoInvite)
                        {
                            returnedInvite = result.ObjectData2 as dtoInvite;
                        }
                        else
                        {
                            returnedInvite = JsonConvert.DeserializeObject<dtoInvite>(result.StringData1);
                        }
                        returnObj.Invite = new InviteInfo()
                        {
                            InviteId = returnedInvite.InviteID,
                            AuthCode = returnedInvite.AuthCode
                        };
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Lists the circle's pending invites with their creation and expiry times. No try is used,
        /// so an SDK exception goes to HandleAction's catch.
        /// </summary>
        private object EnumInvites(string json)
        {
            ParseJsonParam<EnumInvitesRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new EnumInvitesReply(
                    new ReturnStatus()
                    {
                        Result = true,
                        Message = "Success."
                    },
                    new List<InviteInfo>());

                returnObj.Invites = new List<InviteInfo>();

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                foreach (var i in ph.GetPendingInvites())
                {
                    // Times are whole seconds since the fixed reference DateTime built here,
                    // rounded by Convert.ToInt64. An invite created exactly one day after that
                    // point reports 86400, and earlier times give negative values.
                    var createdSecsSince2000 = Convert.ToInt64((i.DateCreatedUTC - new DateTime(2000, 1, 1)).TotalSeconds);
                    var expiresSecsSince2000 = Convert.ToInt64((i.DateExpiresUTC - new DateTime(2000, 1, 1)).TotalSeconds);

                    returnObj.Invites.Add(new InviteInfo()
                    {
                        InviteId = i.InviteID,
                        AuthCode = i.AuthCode,
                        CreatedSecsSince2000 = createdSecsSince2000,
                        ExpiresSecsSince2000 = expiresSecsSince2000
                    });
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Validates an invitation by ID and auth code through ClientShared. The page does not need
        /// a circle ID for this step.
        /// </summary>
        private object ProcessInvite(string json)
        {
            ParseJsonParam<ProcessInviteRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new ProcessInviteReply(new ReturnStatus() { Result = true }, null);

                var rec = new InviteRequestJob();
                try
                {
                    // A missing Wait20Second counts as true. The job object is filled by the call,
                    // and on success its RequestAuthVerificationID is returned, which is the ID
                    // GetRAVStatus accepts.
                    var result = ClientShared.Instance.ValidateInvitationAuthCode(requestObj.InviteId, requestObj.AuthCode, requestObj.Wait20Second.GetValueOrDefault(true), rec);
                    returnObj.Status.Result = result.Result;
                    returnObj.Status.Message = result.MessageText;
                    if (result.Result)
                    {
                        returnObj.RequestAuthVerificationId = rec.RequestAuthVerificationID;
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Fetches the state of a request-auth verification from the web service, which answers
        /// with JSON for a dtoResult. An empty answer is reported as a failure of its own.
        /// </summary>
        private object GetRAVStatus(string json)
        {
            ParseJsonParam<GetRAVStatusRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new GetRAVStatusReply(new ReturnStatus() { Result = true });

                try
                {
                    var ravStatusJson = ClientShared.Instance.m_webService.GetRAVStatus(requestObj.RequestAuthVerificationId);
                    if (string.IsNullOrEmpty(ravStatusJson))
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = "GetRAVStatus returned empty string";
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<dtoResult>(ravStatusJson);
                        if (result.Result)
                        {
                            // Because ObjectData1 is an untyped object, Json.NET leaves it as a
                            // JObject, so it is converted to RAVStatus here. The event time uses
                            // the same seconds-since-reference scheme as EnumInvites, and the
                            // status enum is sent as an integer.
                            var rav_status = ((JObject)result.ObjectData1).ToObject<RAVStatus>();
                            returnObj.RequestAuthVerificationId = rav_status.ID;
                            returnObj.EventTimeSecsSince2000 = Convert.ToInt64((rav_status.EventTimeUTC - new DateTime(2000, 1, 1)).TotalSeconds);
                            returnObj.Verifier = rav_status.Verifier;
                            returnObj.RAVStatus = (int)rav_status.Result;
                            returnObj.Details = rav_status.Details;
                            returnObj.CircleId = rav_status.CircleID;
                            returnObj.CustomerId = rav_status.CustomerID;

                            returnObj.Status.Result = true;
                            returnObj.Status.Message = "RAV Status returned.";
                        }
                        else
                        {
                            returnObj.Status.Result = result.Result;
                            returnObj.Status.Message = result.MessageText;
                        }
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Revokes a pending invite by ID. On failure the SDK's text is returned, on success a
        /// fixed message.
        /// </summary>
        private object RevokeInvite(string json)
        {
            ParseJsonParam<RevokeInviteRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new RevokeInviteReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                try
                {
                    var result = ph.RevokeInviteDto(requestObj.InviteId);
                    returnObj.Status.Result = result.Result;
                    if (returnObj.Status.Result.GetValueOrDefault(false))
                    {
                        returnObj.Status.Message = "Invite revoked.";
                    }
                    else
                    {
                        returnObj.Status.Message = result.MessageText;
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Lists the display file records of a validated topic. Each FmapId is the ID that
        /// DownloadFile, RenameFile, DeleteFile and EnumRevisions take.
        /// </summary>
        private object EnumFiles(string json)
        {
            ParseJsonParam<EnumFilesRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new EnumFilesReply(
                    new ReturnStatus()
                    {
                        Result = true
                    },
                    new List<FileInfo>());

                returnObj.Status.Message = "Success";

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                if (!returnObj.Status.Result.GetValueOrDefault(false))
                {
                    return returnObj;
                }

                try
                {
                    //NOTE: Return enough metadata to locally manage the files as content.  The Id is the
                    //global files mapping in FileMap will be used by SDK calls when the consuming app 
                    //want to manipulate the file.  

                    //NOTE: The list should also be the most recent version of the file.  Retrived at the meta level
                    //based on the user's access controls for TopicId passed as an arg into this call.
                    foreach (var f in ph.GetDisplayFileRecordsForChannel(requestObj.TopicId))
                    {
                        // Uploaded is filled here but not in DownloadFile or EnumRevisions, so
                        // only this listing reports it.
                        var fi = new FileInfo()
                        {
                            FileName = f.FileName,
                            FileSize = f.FileSize,
                            FmapId = f.FmapID,
                            OwnerId = f.OwnerID,
                            RevisionNumber = f.RevisionNumber,
                            Uploaded = f.Uploaded
                        };
                        returnObj.Files.Add(fi);
                    }

                    returnObj.Status.Result = true;
                    returnObj.Status.Message = "Files enumerated";
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Adds a file held by the page to a topic. The bytes are fetched from the page as base64,
        /// written under a temp path inside the circle, and registered with
        /// AddUpdateFileAndMetadata. The temp file is deleted only after this method and the
        /// matching control message in OnNewMessage have both seen the new file-map ID.
        /// </summary>
        private async Task<object> UploadFile(string json)
        {
            ParseJsonParam<UploadFileRequest>(json, out string appKey, out string token, out var request);

            var ret = new UploadFileReply(new ReturnStatus() { Result = true });
            using (MethodLoggerX.Log(EH.MethodName()))
            {
                ReturnStatus rs;
                var host = FindCircle(request.CircleId, out rs);
                if (host == null)
                {
                    ret.Status = rs;
                    return ret;
                }

                ret.Status = ValidTopicCheck(host, request.TopicId);
                if (!ret.Status.Result.GetValueOrDefault(false))
                {
                    return ret;
                }

                try
                {
                    //NOTE: file presented here is assumed to be a temp resource and already downloaded from a URL on the client
                    //NOTE: encrypt file functio will encrypt and save the file to the temp resource location
                    var toEncypt = host.GetCircleInternalTempForFileName(Path.GetFileName(request.FileName));

                    // Any FileData sent in the request is replaced by the page's answer to
                    // Circle.getUploadedFileData. This waits on a main-thread JavaScript
                    // evaluation through ProcessJSEvaluationWithReturn.
                    request.FileData = await GetUploadedFileData(request.FileName);

                    // The answer must be plain base64, or FromBase64String throws and the catch
                    // reports the failure. Writing replaces any earlier file at the same temp
                    // path.
                    File.WriteAllBytes(toEncypt, Convert.FromBase64String(request.FileData));

                    //NOTE: Need to do something about large file encryption.  AddUpdateFileAndMetadata is expecting
                    var fileMeataData = new FileMetadata()
                    {
                        FileFullPath = toEncypt,
                        FileNameOnly = Path.GetFileName(toEncypt),
                        FileNameWithoutExtension = Path.GetFileNameWithoutExtension(toEncypt),
                        Description = request.Description
                    };

                    var savedEntry = new SavedMultipleFileAddEntry();
                    savedEntry.FilesFullPath.Add(toEncypt);

                    // The same path appears in the metadata and in the saved entry, and the topic
                    // ID decides where the file is filed.
                    var result = host.AddUpdateFileAndMetadata(fileMeataData, savedEntry, request.TopicId);

                    ret.Status.Result = result.Result;
                    ret.Status.Message = result.MessageText;
                    if (result.Result)
                    {
                        // StringData1 of a successful result is the new file-map ID, the same
                        // value a later control message names in its FDFM_FmapID.
                        var fmapid = result.StringData1;
                        var deleted = false;
                        lock(_uploadedFilesToCleanup)
                        {
                            // If OnNewMessage already left a marker for this ID, the control
                            // message came first, so the temp file is deleted now along with the
                            // marker. Otherwise the path is recorded for OnNewMessage to delete.
                            if(_uploadedFilesToCleanup.ContainsKey(fmapid))
                            {
                                deleted = Paths.SafeDelete(toEncypt);
                                if(deleted)
                                {
                                    _uploadedFilesToCleanup.Remove(fmapid);
                                    var dir = Path.GetDirectoryName(toEncypt);
                                    var fi = Directory.GetFiles(dir);
                                    if(fi.Length == 0)
                                    {
                                        Directory.Delete(dir);
                                    }
                                }
                            }
                            else
                            {
                                _uploadedFilesToCleanup[fmapid] = toEncypt;
                            }
                        }

                        ret.Status.Message = "File uploaded.";
                    }
                }
                catch (Exception e)
                {
                    ret.Status.Result = false;
                    ret.Status.Message = e.Message;
                }
                return ret;
            }
        }

        /// <summary>
        /// Static counterpart of UploadFile for a file already on disk at toEncrypt. There is no
        /// page round trip, but the topic checks, registration and cleanup with OnNewMessage are
        /// the same. It runs on the thread pool, needs no page instance, and removes toEncrypt's
        /// folder once that folder is empty.
        /// </summary>
        public static async Task<UploadFileReply> UploadFileAndDelete(UploadFileRequest request, string toEncrypt)
        {
            // All SDK work runs inside Task.Run, so the caller's thread is not blocked, and the
            // reply comes back through the awaited task.
            return await Task.Run(() =>
            {
                var ret = new UploadFileReply(new ReturnStatus() { Result = true });
                using (MethodLoggerX.Log(EH.MethodName()))
                {
                    ReturnStatus rs;
                    var host = FindCircle(request.CircleId, out rs);
                    if (host == null)
                    {
                        ret.Status = rs;
                        return ret;
                    }

                    ret.Status = ValidTopicCheck(host, request.TopicId);
                    if (!ret.Status.Result.GetValueOrDefault(false))
                    {
                        return ret;
                    }

                    try
                    {
                        //NOTE: Need to do something about large file encryption.  AddUpdateFileAndMetadata is expecting
                        var fileMeataData = new FileMetadata()
                        {
                            FileFullPath = toEncrypt,
                            FileNameOnly = Path.GetFileName(toEncrypt),
                            FileNameWithoutExtension = Path.GetFileNameWithoutExtension(toEncrypt),
                            Description = request.Description
                        };

                        var savedEntry = new SavedMultipleFileAddEntry();
                        savedEntry.FilesFullPath.Add(toEncrypt);

                        var result = host.AddUpdateFileAndMetadata(fileMeataData, savedEntry, request.TopicId);

                        ret.Status.Result = result.Result;
                        ret.Status.Message = result.MessageText;
                        if (result.Result)
                        {
                            var fmapid = result.StringData1;
                            lock(_uploadedFilesToCleanup)
                            {
                                if(_uploadedFilesToCleanup.ContainsKey(fmapid))
                                {
                                    if(Paths.SafeDelete(toEncrypt))
                                    {
                                        _uploadedFilesToCleanup.Remove(fmapid);
                                        var dir = Path.GetDirectoryName(toEncrypt);
                                        var fi = Directory.GetFiles(dir);
                                        if(fi.Length == 0)
                                        {
                                            Directory.Delete(dir);
                                        }
                                    }
                                }
                                else
                                {
                                    _uploadedFilesToCleanup[fmapid] = toEncrypt;
                                }
                            }

                            ret.Status.Message = "File uploaded.";
                        }
                    }
                    catch (Exception e)
                    {
                        ret.Status.Result = false;
                        ret.Status.Message = e.Message;
                    }
                    return ret;
                }
            });
        }

        /// <summary>
        /// Returns true when external file access is already granted. Otherwise it asks the
        /// platform handler and returns false at once, without waiting for the user's answer, so
        /// the caller has to try again later.
        /// </summary>
        private bool RequestExternalStoragePermission()
        {

            if (!ClientShared.Instance.PlatformSpecificHandler.HasExternalFileAccess())
            {
                ClientShared.Instance.PlatformSpecificHandler.AskForExternalFileAccess();
                // In this example let the user manually request the permission as needed
                return false;
            }

            return true;
        }

        /// <summary>
        /// Makes a circle file available and opens the platform share sheet for it, rather than
        /// returning its bytes. There are three outcomes: not found with FileNotFound, still
        /// downloading with FileDownloadNotComplete, or FileDownloadFinished once the share sheet
        /// has been queued.
        /// </summary>
        private async Task<object> DownloadFile(string json)
        {
            ParseJsonParam<DownloadFileRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new DownloadFileReply(
                    new ReturnStatus()
                    {
                        Result = true
                    },
                    null,
                    null);

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                // Works from the global file record for the given file-map ID. An unknown ID is
                // the only case with Result false before any local work.
                var fr = ph.GetGlobalFileRecordFromFMAP(requestObj.FmapId);
                if (fr == null)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.ErrorCode = (int)SdkErrorCode.FileNotFound;
                    returnObj.Status.Message = "Circle file not found.";
                    return returnObj;
                }

                var dtr = new dtoResult();
                // A false return is reported as Download started with Result still true, so
                // callers must check ErrorCode, not just Result, and call again to get the file.
                if (!ph.EnsureFileAvailableLocally(dtr, fr, true))
                {
                    returnObj.Status.Result = true;
                    returnObj.Status.ErrorCode = (int)SdkErrorCode.FileDownloadNotComplete;
                    returnObj.Status.Message = "Download started";
                    return returnObj;
                }

                var filePath = "";
                // Prepares a read-only local copy and yields its path, which is handed to the
                // share sheet. A failed preparation returns the SDK's text.
                dtr = ph.PrepareChannelFileForReadOnlyView(requestObj.FmapId, false, out filePath, out var isFileOutputTemp);
                if (!dtr.Result)
                {
                    returnObj.Status.Result = dtr.Result;
                    returnObj.Status.Message = dtr.MessageText;
                    return returnObj;
                }

                try
                {
                    // The reply describes the file from the global record. The content itself only
                    // goes to the share target chosen by the user.
                    returnObj.FileInfo = new FileInfo()
                    {
                        FileName = fr.FileName,
                        FileSize = fr.FileSize,
                        FmapId = fr.FmapID,
                        OwnerId = fr.OwnerID,
                        RevisionNumber = fr.RevisionNumber
                    };

                    // Launch dialog box
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // The share sheet has to open on the main thread. It is queued and not
                            // awaited, so the reply below is sent before the user picks a target,
                            // and share errors only reach the console.
                            await Share.RequestAsync(new ShareFileRequest
                            {
                                Title = fr.FileName,
                                File = new ShareFile(filePath)
                            });
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    });
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                    returnObj.Status.ErrorCode = (int)SdkErrorCode.Exception;
                    return returnObj;
                }

                returnObj.Status.ErrorCode = (int)SdkErrorCode.FileDownloadFinished;
                returnObj.Status.Message = "File downloaded";
                return returnObj;
            }
        }

        /// <summary>
        /// Renames a file by editing the metadata of its newest revision and saving it with no file
        /// entry into the topic of the requested record. Any revision's FmapId can be passed,
        /// because the last item of the ascending revision list is the one renamed.
        /// </summary>
        private object RenameFile(string json)
        {
            ParseJsonParam<RenameFileRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new RenameFileReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                //NOTE: FmapId should be the global FileMap Id
                var fmapId = requestObj.FmapId;
                var newName = requestObj.NewFilename;

                try
                {
                    var fmapForRequstedRevision = ph.GetGlobalFileRecordFromFMAP(fmapId);
                    var latestRevision = ph.FileMapManager.GetRevisionsForFileRecordOrderByRevNumberAscending(fmapForRequstedRevision).ToList().Last();

                    var oldMetaData = ph.GetFileMetadata(latestRevision.FmapID);
                    oldMetaData.FileNameOnly = newName;
                    // Example: NewFilename report.pdf sets FileNameOnly to report.pdf and
                    // FileNameWithoutExtension to report. Other metadata, including FileFullPath,
                    // is kept.
                    oldMetaData.FileNameWithoutExtension = Path.GetFileNameWithoutExtension(newName);
                    //NOTE: for now ignoring the old data and the change control.  Need to understand how to increment revision
                    //NOTE: without adding a version of the file
                    var result = ph.AddUpdateFileAndMetadata(oldMetaData, null, fmapForRequstedRevision.TopicID);

                    if (!result.Result)
                    {
                        returnObj.Status.Result = result.Result;
                        returnObj.Status.Message = result.MessageText;
                    }
                    else
                    {
                        returnObj.Status.Message = "File renamed";
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Unlinks a file from its topic. The caller gives only the circle and file-map ID; the
        /// topic is taken from the file's global record.
        /// </summary>
        private object DeleteFile(string json)
        {
            ParseJsonParam<DeleteFileRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new DeleteFileReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                //NOTE: FmapId should be the global FileMap Id
                var fmapId = requestObj.FmapId;

                try
                {
                    //NOTE:  This will cause a sync to occur.  DeleteChannelFile unlinks a file
                    //from the channel.  The reference is removed, but the file is retained by the
                    //circle system to avoid sync/resource contention.  Channels have meta-data
                    //controlling for a link is retained that may be processed by the DevSecOps
                    //server side controllers.

                    //NOTE: all of the UI, access control and service end-points are the responsibility of the DevSecOps.
                    //This implemention being informed by the UI team...

                    var global = ph.GetGlobalFileRecordFromFMAP(fmapId);
                    // DeleteChannelFile takes the merged topic settings, so they are looked up
                    // through the topic ID stored on the global record.
                    var mergedSettings = ph.GetMergedTopicByID(global.TopicID);
                    var result = ph.DeleteChannelFile(mergedSettings, fmapId);

                    if (!result.Result)
                    {
                        returnObj.Status.Result = result.Result;
                        returnObj.Status.Message = result.MessageText;
                    }
                    else
                    {
                        returnObj.Status.Message = "File deleted";
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Lists every revision of the file record found by FmapId, in ascending revision number
        /// order, each with its own FmapId.
        /// </summary>
        private object EnumRevisions(string json)
        {
            ParseJsonParam<EnumRevisionsRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new EnumRevisionsReply(new ReturnStatus() { Result = true });
                returnObj.Files = new List<FileInfo>();

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                //NOTE: FmapId should be the global FileMap Id
                var fmapId = requestObj.FmapId;

                try
                {
                    var fmap = ph.GetGlobalFileRecordFromFMAP(fmapId);
                    // An unknown FmapId makes the lookup or this listing throw inside the try,
                    // which turns the reply into a failure.
                    foreach (var f in ph.FileMapManager.GetRevisionsForFileRecordOrderByRevNumberAscending(fmap))
                    {
                        var fi = new FileInfo()
                        {
                            FileName = f.FileName,
                            FileSize = f.FileSize,
                            FmapId = f.FmapID,
                            OwnerId = f.OwnerID,
                            RevisionNumber = f.RevisionNumber
                        };
                        returnObj.Files.Add(fi);
                    }
                    returnObj.Status.Message = "Revisions enumerated.";
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Saves and sends an encrypted message to a validated topic and returns the stored message
        /// in MessageInfo form. MessageType and MessageSubType are nullable in the request, and
        /// reading Value on a missing one throws inside the try, giving a failed status.
        /// </summary>
        private object AddMessage(string json)
        {
            ParseJsonParam<AddMessageRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new AddMessageReply(new ReturnStatus() { Result = true }, null);

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                if (!returnObj.Status.Result.GetValueOrDefault(false))
                {
                    return returnObj;
                }

                try
                {
                    // The numeric type and subtype are cast to the SDK enums without range checks.
                    // Text, context, object path, base64 data and additional JSON go through
                    // unchanged.
                    var msg = ph.SaveMessageSendEncrypted(
                        (MessageTypes)requestObj.MessageType.Value,
                        (MessageSubTypes)requestObj.MessageSubType.Value,
                        requestObj.Message,
                        requestObj.TopicId,
                        requestObj.Context,
                        requestObj.ObjectPath,
                        requestObj.Base64Data,
                        requestObj.AdditionalJson
                        );

                    returnObj.Message = MsgToMessageInfo(msg);
                    returnObj.Status.Message = "Message added.";
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }
                return returnObj;
            }
        }

        /// <summary>
        /// Converts an SDK message to the reply shape. Text fields that are null become empty
        /// strings, and the type and subtype are sent as integers.
        /// </summary>
        private MessageInfo MsgToMessageInfo(MessageWithUserID msg)
        {
            var retVal = new MessageInfo()
            {
                MessageId = msg.MsgID
            };

            DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0);
            // Milliseconds from the 1970 origin, rounded to a whole number and sent as a string.
            // Example: a message 1.5 seconds after the origin gives 1500. A time before the origin
            // is negative and makes ToUInt64 throw OverflowException.
            retVal.MessageTimeOffset = Convert.ToUInt64((msg.MsgTime - origin).TotalMilliseconds).ToString();
            retVal.UserId = msg.UserID;
            //NOTE: Consumer should still get the data for placeholders.  Extensible format text is "pkg.{id}" where ID is the map key in AdditionalJson
            retVal.Message = msg?.MarkupText ?? "";
            retVal.MessageType = msg.MsgType;
            retVal.MessageSubType = (int)msg.MsgSubType;

            //NOTE: Context is the identifier of something that this message should be associated with
            retVal.Context = msg?.Context ?? "";
            //NOTE: ObjectPath is the semantic URL for the thing that we want to reference the message to
            retVal.ObjectPath = msg?.ObjectPath ?? "";
            retVal.Base64Data = msg?.Base64Data ?? "";
            retVal.AdditionalJson = msg?.AdditionalDataJson ?? "";

            return retVal;
        }

        /// <summary>
        /// Returns a validated topic's messages, limited to the message types in MsgTypeFilters
        /// when that list is given. With no filters an empty list is passed, and the SDK treats
        /// that as no filtering.
        /// </summary>
        private object GetMessges(string json)
        {
            ParseJsonParam<GetMessagesRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new GetMessagesReply(new ReturnStatus() { Result = true }, new List<MessageInfo>());

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                if (!returnObj.Status.Result.GetValueOrDefault(false))
                {
                    return returnObj;
                }

                var typeFilters = new List<MessageTypes>();
                if (requestObj.MsgTypeFilters != null)
                {
                    foreach (var mt in requestObj.MsgTypeFilters)
                    {
                        var mtInt = mt.Value;
                        try
                        {
                            // Each filter value is cast to MessageTypes. The catch appends an
                            // Unknown message type line to the status message for any value that
                            // fails to convert.
                            var mtEnum = (MessageTypes)mtInt;
                            typeFilters.Add(mtEnum);
                        }
                        catch (Exception e)
                        {
                            returnObj.Status.Message += string.Format($"Unknown message type {mtInt}") + Environment.NewLine;
                        }
                    }
                }

                //NOTE: API aspect filters msgs by the reques't time window
                var timer = new ElapsedTimer("GetMessages");
                try
                {
                    //NOTE: GetMessagesWithUserIdForObjectContext actually handles null filter logic, but this style is more readable
                    foreach (var m in ph.GetMessagesWithUserIdForObjectContext(requestObj.TopicId, typeFilters, timer))
                    {
                        // Each message goes through MsgToMessageInfo, the same shape AddMessage
                        // and DeleteMessage return.
                        returnObj.Messages.Add(MsgToMessageInfo(m));
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Deletes a message by sending a new DeleteMessage-type message on the original's channel.
        /// It carries the target ID in its Context field and the original's subtype; the target
        /// itself is not removed here. An unknown MessageId is answered with Result true and
        /// Message not found.
        /// </summary>
        public object DeleteMessage(string json)
        {
            ParseJsonParam<DeleteMessageRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new DeleteMessageReply(new ReturnStatus() { Result = true }, null);

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                var msg = ph.GetMessageByMsgId(requestObj.MessageId);
                if (msg == null)
                {
                    returnObj.Status = new ReturnStatus()
                    {
                        Result = true,
                        Message = "Message not found"
                    };
                    return returnObj;
                }

                //NOTE:  Need to know about DeleteDistribution...
                try
                {
                    var delMsg = ph.SaveMessageSendEncrypted(
                        MessageTypes.DeleteMessage,
                        (MessageSubTypes)msg.MsgSubType,
                        "",
                        msg.ChannelID,
                        requestObj.MessageId,
                        "",
                        "",
                        ""
                        );

                    returnObj.Message = MsgToMessageInfo(delMsg);
                    returnObj.Status.Message = "Message marked for deletion.";
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }
                return returnObj;
            }
        }

        /// <summary>
        /// Lists the circle's active members. A member missing from PeerCache is still listed with
        /// its ID and empty names, unlike EnumTopicMembers, which skips such members.
        /// </summary>
        private object EnumCircleMembers(string json)
        {
            ParseJsonParam<EnumCircleMembersRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new EnumCircleMembersReply(new ReturnStatus() { Result = true }, new List<ProfileInfo>());

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                //NOTE: this is public
                try
                {
                    var profilesId = ph.GetActiveCircleMembersMasterProfileIDs();
                    foreach (var p in profilesId)
                    {
                        // Profile details come from the local peer cache, so names may be empty
                        // until the cache holds them.
                        var mps = ph.PeerCache.GetMasterProfileByID(p);

                        var pInfo = new ProfileInfo()
                        {
                            ProfileId = mps?.MasterProfileID ?? p,
                            UserName = mps?.MasterProfileUserName ?? "",
                            DisplayName = mps?.MasterProfileDisplayName ?? "",
                        };

                        returnObj.Profiles.Add(pInfo);
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Lists the members of a validated topic, resolving each member ID through PeerCache and
        /// including only members found there.
        /// </summary>
        private object EnumTopicMembers(string json)
        {
            ParseJsonParam<EnumTopicMembersRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new EnumTopicMembersReply(new ReturnStatus() { Result = true }, new List<ProfileInfo>());

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                if (!returnObj.Status.Result.GetValueOrDefault(false))
                {
                    return returnObj;
                }

                //NOTE: For private again, simple incorporation of encryption into the toolkit

                try
                {
                    var mergedSettings = ph.GetMergedTopicByID(requestObj.TopicId);

                    // Membership is read from the topic's public settings, which come from the
                    // merged settings fetched just above.
                    var profilesId = ph.GetMemberMasterProfileIDs(mergedSettings.PublicSettings);
                    foreach (var p in profilesId)
                    {
                        var mps = ph.PeerCache.GetMasterProfileByID(p);
                        if(mps != null)
                        {
                            var pInfo = new ProfileInfo()
                            {
                                ProfileId = mps.MasterProfileID,
                                UserName = mps?.MasterProfileUserName ?? "",
                                DisplayName = mps?.MasterProfileDisplayName ?? ""
                            };
                            returnObj.Profiles.Add(pInfo);
                        }
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Lists the devices of one active circle member. A match returns right away, and no match
        /// falls through to EnumDevicesProfileNotFound.
        /// </summary>
        private object EnumDevices(string json)
        {
            ParseJsonParam<EnumDevicesRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new EnumDevicesReply(new ReturnStatus() { Result = true }, new List<DeviceInfo>());

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                try
                {
                    //NOTE: Validates the profile is a member of the circle by the profile id, or null is returned.
                    var profilesId = ph.GetActiveCircleMembersMasterProfileIDs();
                    foreach (var p in profilesId)
                    {
                        // IDs are compared after lower-casing, so ProfileId AB12 matches ab12. A
                        // null ProfileId throws, and the catch reports the failure.
                        if (p.ToLower() == requestObj.ProfileId.ToLower())
                        {
                            //NOTE: This is public knowledge...
                            var mps = ph.PeerCache.GetMasterProfileByID(p);
                            foreach (var d in mps.MasterProfileDeviceProfiles)
                            {
                                var di = new DeviceInfo()
                                {
                                    DeviceId = d.DeviceProfileID,
                                    DeviceName = d.DeviceName,
                                    Platform = (int)d.Platform,
                                    IsCurrentDevice = string.Compare(PrivAppConfig.DeviceProfileID, d.DeviceProfileID, true) == 0,
                                };
                                // IsCurrentDevice compares each device ID with this device's
                                // profile ID ignoring case, so exactly the local device is flagged
                                // when it appears.
                                returnObj.Devices.Add(di);
                            }
                            return returnObj;
                        }
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                    return returnObj;
                }

                returnObj.Status.Result = false;
                returnObj.Status.Message = "Profile not found";
                returnObj.Status.ErrorCode = (int)SdkErrorCode.EnumDevicesProfileNotFound;
                return returnObj;
            }
        }

        /// <summary>
        /// Removes a member from the circle by member ID. On failure the SDK's text is returned, on
        /// success a fixed message.
        /// </summary>
        private object RemoveMember(string json)
        {
            ParseJsonParam<RemoveMemberRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new RemoveMemberReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                //NOTE: Currently no guard as to what member and how the operatoin is carried out, so minimal input
                //For private channels though, or a temporal user authorization, this may come under review and need more
                //parameters to authorize and process the request.

                try
                {
                    var result = ph.RemoveMember(requestObj.MemberId);
                    returnObj.Status.Result = result.Result;
                    if (returnObj.Status.Result.GetValueOrDefault(false))
                    {
                        returnObj.Status.Message = "Members removed from Circle.";
                    }
                    else
                    {
                        returnObj.Status.Message = result.MessageText;
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Reports this user's master ID in the circle, whether the profile is locked, and its
        /// devices, flagging the one this code runs on.
        /// </summary>
        private object WhoAmI(string json)
        {
            ParseJsonParam<WhoAmIRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new WhoAmIReply(new ReturnStatus() { Result = true }, null, new List<DeviceInfo>(), null);

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                try
                {
                    returnObj.MemberId = ph.GetMasterID();

                    //NOTE: this is public knowledge...
                    var mps = ph.PeerCache.GetMasterProfileByID(returnObj.MemberId);
                    // The profile is looked up in the peer cache by master ID. If it is missing,
                    // the property access throws and the catch reports the failure.
                    returnObj.Locked = mps.Locked;
                    foreach (var d in mps.MasterProfileDeviceProfiles)
                    {
                        var di = new DeviceInfo()
                        {
                            DeviceId = d.DeviceProfileID,
                            DeviceName = d.DeviceName,
                            Platform = (int)d.Platform,
                            IsCurrentDevice = string.Compare(PrivAppConfig.DeviceProfileID, d.DeviceProfileID, true) == 0,
                        };
                        returnObj.Devices.Add(di);
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Locks the user's master profile and issues one-time unlock codes. The bearer token must
        /// carry an RSA public key in its gender claim. Each code is encrypted to that key and
        /// returned, only its SHA-256 hash is stored on the profile, and the profile is uploaded.
        /// With a non-empty CoT claim the encrypted codes are also posted to the processcot
        /// endpoint.
        /// </summary>
        private object LockUser(string json)
        {
            ParseJsonParam<LockUserRequest>(json, out var appKey, out var token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new LockUserReply(new ReturnStatus() { Result = true }, new List<string>(), new List<CoTPolicyResult>());

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                // The profile is fetched before the key is checked, but it is changed only after a
                // key has been imported.
                var mId = ph.GetMasterID();
                var mps = ph.PeerCache.GetMasterProfileByID(mId);

                //NOTE: normally can only run back 3 sec accumulation period for state change, etc.  Otherwise it normally passed
                //to the masters to control...

                //NOTE: Check to see if the user has invoked one of their bounded CoT services to validate the action
                //NOTE: Circle is designed for a central DevSecOps service that abstracts circle central services for a tenant, or multiple tenant design.  Good enough before kernel implementations
                //NOTE: and unumbered, signed approvals.
                var jwt = new JwtSecurityToken(token.Substring("bearer".Length).Trim());
                // The key text may be XML RSAKeyValue or base64 DER. An empty or missing claim
                // leaves hasKey false and ends the request with the invalid-key message.
                var encryptionKey = jwt.Claims.FirstOrDefault(c => c.Type == "gender")?.Value;

                var hasKey = !encryptionKey.IsNullEmpty();

                var provider = new RSACryptoServiceProvider();
                if (hasKey)
                {
                    log.Info("Public key found. " + encryptionKey);
                    try
                    {
                        // Format detection: text containing <rsakeyvalue> in any case is read as
                        // XML. Otherwise the base64 bytes are tried first as a PKCS#1 RSAPublicKey
                        // and then as an X.509 SubjectPublicKeyInfo. If both fail, the rethrow
                        // reaches the outer catch, which clears hasKey.
                        if (encryptionKey.ToLower().Contains("<rsakeyvalue>"))
                        {
                            provider.FromXmlString(encryptionKey);
                            log.Info("Import of XML Public key successful.");
                        }
                        else
                        {
                            var bytesRead = 0;
                            try
                            {
                                provider.ImportRSAPublicKey(Convert.FromBase64String(encryptionKey), out bytesRead);
                                log.Info("ImportRSAPublicKey successful.");
                            }
                            catch (Exception e)
                            {
                                try
                                {
                                    provider.ImportSubjectPublicKeyInfo(Convert.FromBase64String(encryptionKey), out bytesRead);
                                    log.Info("ImportSubjectPublicKeyInfo successful.");
                                }
                                catch (Exception ee)
                                {
                                    log.Info("ImportSubjectPublicKeyInfo failed. " + ee.Message);
                                    throw;
                                }
                            }
                        }
                        hasKey = true;
                    }
                    catch (Exception e)
                    {
                        hasKey = false;
                    }
                }

                if (!hasKey)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Invalid public key.  Unable to encrypt.";
                    return returnObj;
                }

                // From here the in-memory profile is marked locked and any earlier codes are
                // discarded before the upload below.
                mps.Locked = true;

                if (mps.UnlockCodes == null)
                {
                    mps.UnlockCodes = new List<string>();
                }
                mps.UnlockCodes.Clear();

                // Example: NumberOfCodes 3 yields three codes from IdGenerator.GetInviteId(5),
                // upper-cased, three base64 strings in the reply and three hashes on the profile.
                // With 0 the profile is locked with no codes, and UnlockUser then accepts an empty
                // list.
                for (int i = 0; i < requestObj.NumberOfCodes; i++)
                {
                    var locCode = IdGenerator.GetInviteId(5).ToUpper();

                    var locCodeBytes = Encoding.UTF8.GetBytes(locCode);
                    // The true argument selects OAEP padding, so the holder of the private key
                    // must decrypt with OAEP to read each code.
                    var encryptedLocCodeBytes = provider.Encrypt(locCodeBytes, true);
                    var encryptedLocCode = Convert.ToBase64String(encryptedLocCodeBytes);

                    returnObj.EncryptedUnlockCodes.Add(encryptedLocCode);

                    // Only the hash is kept. UnlockUser hashes each submitted code the same way
                    // and compares it with these.
                    mps.UnlockCodes.Add(EncryptionCore.GenSHA256(locCode));
                }

                // The upload's bool alone decides the status here; the CoT step below can still
                // turn it to a failure.
                if (!ph.SoMgr.SCU_UploadNewMasterProfile(mps))
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Failed to update Master Profile Settings";
                }
                else
                {
                    returnObj.Status.Result = true;
                    returnObj.Status.Message = "";
                }

                // True only when a CoT claim exists with a non-empty value. A missing claim gives
                // null and an empty one gives false, and neither equals true.
                if (!jwt.Claims.FirstOrDefault(c => c.Type == "CoT")?.Value.IsNullEmpty() == true)
                {
                    try
                    {
                        var cotReq = new ProcessCoTDto();
                        cotReq.appKey = appKey;
                        // The processcot body carries the appKey header, the JWT without its
                        // bearer prefix, and the same encrypted codes returned to the page.
                        cotReq.token = token.Substring("bearer".Length).Trim(); ;
                        cotReq.EncryptedCodes.AddRange(returnObj.EncryptedUnlockCodes);

                        // Call CoT from here
                        var content = new StringContent(JsonConvert.SerializeObject(cotReq), Encoding.UTF8, "application/json");
                        var response = _httpClient.PostAsync("https://notify.example/api/Send/processcot", content);
                        // The post is waited on synchronously through Result on this pool thread.
                        // Any failure sets Result false, although the profile was already locked
                        // and uploaded above.
                        var resJson = response.Result.Content.ReadAsStringAsync().Result;
                        var res = JsonConvert.DeserializeObject<CoTResult>(resJson);
                        foreach (var result in res.Results)
                        {
                            returnObj.CoTResults.Add(new CoTPolicyResult()
                            {
                                Id = result.id,
                                Success = result.success,
                                Address = result.address
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = e.Message;
                    }
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Unlocks the user's master profile when the page submits exactly as many codes as were
        /// issued and each code hashes to a different stored hash. It then clears the codes and
        /// uploads the profile.
        /// </summary>
        private object UnlockUser(string json)
        {
            ParseJsonParam<UnlockUserRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new UnlockUserReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                var mId = ph.GetMasterID();
                var mps = ph.PeerCache.GetMasterProfileByID(mId);

                //NOTE: normally can only run back 3 sec accumulation period for state change, etc.  Otherwise it normally passed
                //to the masters to control...

                if (!mps.Locked)
                {
                    // Unlocking a profile that is not locked is refused, so codes cannot be
                    // checked without a prior lock.
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "User not locked";
                    return returnObj;
                }

                // The count is checked first. With two issued codes, submitting one or three fails
                // here before any hashing.
                if (mps.UnlockCodes.Count != requestObj.UnlockCodes.Count)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Unlock failed.  Incorrect number of unlock codes";
                    return returnObj;
                }

                // Matching consumes entries from a copy, so one code cannot fill two slots. With
                // stored hashes h(A) and h(B) and submitted [A, A], the first A removes h(A) and
                // the second A fails. The stored list stays unchanged until every code has
                // matched.
                var codesClone = new List<string>();
                codesClone.AddRange(mps.UnlockCodes);

                foreach (var submittedCode in requestObj.UnlockCodes)
                {
                    // The failure message below includes the hash of the rejected code, not the
                    // code itself.
                    var codeHash = EncryptionCore.GenSHA256(submittedCode);
                    if (!codesClone.Contains(codeHash))
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = "Unlock failed.  Invalid code: " + codeHash;
                        return returnObj;
                    }
                    codesClone.Remove(codeHash);
                }

                // Codes are single-use. After unlocking, a new LockUser is needed to issue more.
                mps.UnlockCodes.Clear();
                mps.Locked = false;
                if (!ph.SoMgr.SCU_UploadNewMasterProfile(mps))
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Failed to update Master Profile Settings";
                }
                else
                {
                    returnObj.Status.Result = true;
                    returnObj.Status.Message = "";
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Revokes one device by ID in the circle. On failure the SDK's text is returned, on
        /// success a fixed message.
        /// </summary>
        private object RevokeDevice(string json)
        {
            ParseJsonParam<RevokeDeviceRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new RevokeDeviceReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                try
                {
                    var result = ph.RevokeDevice(requestObj.DeviceId);
                    returnObj.Status.Result = result.Result;
                    if (returnObj.Status.Result.GetValueOrDefault(false))
                    {
                        returnObj.Status.Message = "Device revoked.";
                    }
                    else
                    {
                        returnObj.Status.Message = result.MessageText;
                    }
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Lists key names in one of two stores. An empty TopicId selects the circle's own string
        /// settings; a TopicId selects that topic's key-value store through SoMgr, after
        /// ValidTopicCheck. Keys are copied into the reply only when the status is still a success.
        /// </summary>
        private object enumKeys(string json)
        {
            ParseJsonParam<EnumKeysRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(99999, EH.MethodName()))
            {
                var returnObj = new EnumKeysReply(new ReturnStatus() { Result = true, Message = "Success" }, null);

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                var keys = new List<string>();
                if(string.IsNullOrEmpty(requestObj.TopicId))
                {
                    // Circle settings are read under a lock on the dictionary itself, the same
                    // object addValue, getValue and deleteKey lock.
                    lock(ph.Settings.StrValuePairs)
                    {
                        foreach (var nameValue in ph.Settings.StrValuePairs)
                        {
                            keys.Add(nameValue.Key);
                        }
                    }
                }
                else
                {
                    returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                    if (!returnObj.Status.Result.GetValueOrDefault(false))
                    {
                        return returnObj;
                    }

                    try
                    {
                        // A missing MultiDeviceSupport counts as true. An exception here leaves
                        // keys empty and sets the failure status.
                        keys = ph.SoMgr.SCU_EnumKeys(requestObj.TopicId, multiDeviceSupport:requestObj.MultiDeviceSupport.GetValueOrDefault(true));
                    }
                    catch(Exception e)
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = e.Message;
                    }
                }

                if(returnObj.Status.Result.GetValueOrDefault(false))
                {
                    returnObj.Keys.AddRange(keys);
                    returnObj.Status.Message = "Success";
                }
                return returnObj;
            }
        }

        //Set a single value for a particular keyValue set
        private object addValue(string json)
        {
            // Writes one value, choosing the circle settings or a topic store the same way
            // enumKeys does. Writing an existing key overwrites its value.
            ParseJsonParam<AddValueRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(99999, EH.MethodName()))
            {
                var returnObj = new AddValueReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                if(string.IsNullOrEmpty(requestObj.TopicId))
                {
                    //NOTE: Copy the values in case one is being flipped by another process...
                    var temp = new Dictionary<string, string>();
                    // Circle-level writes copy every pair under the lock and set the new value on
                    // the copy. The whole dictionary then goes to UpdateCircle with the current
                    // name and description, so the lock is not held during the update.
                    lock(ph.Settings.StrValuePairs)
                    {
                        foreach (var nameValue in ph.Settings.StrValuePairs)
                        {
                            temp[nameValue.Key] = nameValue.Value;
                        }
                    }

                    try
                    {
                        temp[requestObj.KeyName] = requestObj.Value;
                        // UpdateCircle receives the complete set of pairs, not just the changed
                        // one, together with the circle's current display name and description.
                        ph.UpdateCircle(ph.AppID, ph.Settings.DisplayName, ph.Settings.Description, temp);
                        returnObj.Status.Result = true;
                        returnObj.Status.Message = "Circle Value added";
                    }
                    catch (Exception e)
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = e.Message;
                    }
                }
                else
                {
                    returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                    if (!returnObj.Status.Result.GetValueOrDefault(false))
                    {
                        return returnObj;
                    }

                    try
                    {
                        // Topic-level writes go straight to SCU_AddKeyValue, and its bool alone
                        // decides the status.
                        returnObj.Status.Result = ph.SoMgr.SCU_AddKeyValue(requestObj.TopicId, requestObj.KeyName, requestObj.Value);
                        if (returnObj.Status.Result.GetValueOrDefault(false))
                        {
                            returnObj.Status.Message = "Value added to the topic.";
                        }
                        else
                        {
                            returnObj.Status.Message = "Value was NOT added to the topic.";
                        }
                    }
                    catch(Exception e)
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = e.Message;
                    }
                }
                return returnObj;
            }
        }

        /// <summary>
        /// Reads one value from the circle settings or a topic store. In both branches a missing
        /// key ends as Result false with Value not found.
        /// </summary>
        private object getValue(string json)
        {
            ParseJsonParam<GetValueRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(99999, EH.MethodName()))
            {
                var returnObj = new GetValueReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                // Starts true, so at circle level a missing key falls to the not-found branch
                // below. In the topic branch SCU_GetValue sets it.
                var nameDoesntExist = true;
                if(string.IsNullOrEmpty(requestObj.TopicId))
                {
                    lock (ph.Settings.StrValuePairs)
                    {
                        nameDoesntExist = !ph.Settings.StrValuePairs.ContainsKey(requestObj.KeyName);
                        if (!nameDoesntExist)
                        {
                            returnObj.Value = ph.Settings.StrValuePairs[requestObj.KeyName];
                            returnObj.Status.Result = true;
                            returnObj.Status.Message = "Circle value returned.";
                        }
                    }
                }
                else
                {
                    returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                    if (!returnObj.Status.Result.GetValueOrDefault(false))
                    {
                        return returnObj;
                    }

                    // A missing MultiDeviceSupport counts as true, as in enumKeys. No try
                    // surrounds this call, so its exceptions reach HandleAction's catch.
                    returnObj.Value = ph.SoMgr.SCU_GetValue(requestObj.TopicId, requestObj.KeyName, out nameDoesntExist, multiDeviceSupport:requestObj.MultiDeviceSupport.GetValueOrDefault(true));
                    returnObj.Status.Message = "Topic value returned";
                }

                if (nameDoesntExist)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Value not found";
                }
                return returnObj;
            }
        }

        /// <summary>
        /// Deletes a key. At circle level this means storing an empty string under the key in the
        /// copied dictionary and passing it to UpdateCircle. At topic level it calls SCU_DeleteKey.
        /// </summary>
        private object deleteKey(string json)
        {
            ParseJsonParam<DeleteKeyRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(99999, EH.MethodName()))
            {
                var returnObj = new DeleteKeyReply(new ReturnStatus() { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                if(string.IsNullOrEmpty(requestObj.TopicId))
                {
                    //NOTE: Copy the values in case one is being flipped by another process...
                    var temp = new Dictionary<string, string>();
                    lock(ph.Settings.StrValuePairs)
                    {
                        foreach (var nameValue in ph.Settings.StrValuePairs)
                        {
                            temp[nameValue.Key] = nameValue.Value;
                        }
                    }

                    // The entry is overwritten with an empty string rather than removed from the
                    // copy.
                    temp[requestObj.KeyName] = "";

                    try
                    {
                        ph.UpdateCircle(ph.AppID, ph.Settings.DisplayName, ph.Settings.Description, temp);
                        returnObj.Status.Result = true;
                        returnObj.Status.Message = "Circle key deleted";
                    }
                    catch (Exception e)
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = e.Message;
                    }
                }
                else
                {
                    returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                    if (!returnObj.Status.Result.GetValueOrDefault(false))
                    {
                        return returnObj;
                    }

                    try
                    {
                        // The store's bool decides success for a topic key, with fixed messages
                        // for both outcomes.
                        returnObj.Status.Result = ph.SoMgr.SCU_DeleteKey(requestObj.TopicId, requestObj.KeyName);
                        if (returnObj.Status.Result.GetValueOrDefault(false))
                        {
                            returnObj.Status.Message = "Topic key deleted";
                        }
                        else
                        {
                            returnObj.Status.Message = "Failed to delete Topic key";
                        }
                    }
                    catch(Exception e)
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = e.Message;
                    }
                }
                return returnObj;
            }
        }

        /// <summary>
        /// Always answers with SdkErrorCode.Success and echoes back the token from the request body
        /// unchanged. The appKey and token headers are parsed but not used.
        /// </summary>
        private AppAuthorizationReply Authorize(string json)
        {
            ParseJsonParam<AppAuthorizationRequest>(json, out string appKey, out string token, out var requestObj);

            return new AppAuthorizationReply(
                new ReturnStatus()
                {
                    Result = true,
                    ErrorCode = (int)SdkErrorCode.Success,
                    Message = string.Empty
                },
                requestObj.Token);
        }

        /// <summary>
        /// Unwraps the bridge envelope {headers:{appKey, token}, body:{...}}. The two headers
        /// become the out strings, and body is serialized back to text and deserialized as T. A
        /// missing header field gives null, while invalid JSON or a missing headers or body object
        /// throws. The return value is always true.
        /// </summary>
        private bool ParseJsonParam<T>(string json, out string appKey, out string token, out T requestObj)
        {
            dynamic jsonObj = JObject.Parse(json);
            appKey = jsonObj.headers.appKey;
            token = jsonObj.headers.token;
            // Re-serializing the body through its string form lets Json.NET bind it to T with the
            // usual converters.
            string requestJson = jsonObj.body.ToString();

            requestObj = JsonConvert.DeserializeObject<T>(requestJson);
            return true;
        }

        /// <summary>
        /// Settles a page promise by evaluating Circle.resolveCallbackPromise with the ID, a value
        /// and an error. Value and error are URI-escaped inside single quotes, so the page must
        /// unescape them, and empty ones become the literal null. Example: ID 42 with value {"a":1}
        /// produces Circle.resolveCallbackPromise('42','%7B%22a%22%3A1%7D', null).
        /// </summary>
        public void ResolveJSPromise(string promisseId, string val, string err = null)
        {
            var _val = string.IsNullOrEmpty(val) ? "null" : "'" + Uri.EscapeDataString(val) + "'";
            var _err = string.IsNullOrEmpty(err) ? "null" : "'" + Uri.EscapeDataString(err) + "'";
            var _js = "Circle.resolveCallbackPromise('" + promisseId + "'," + _val + ", " + _err + ")";

            ProcessJSEvaluation(_js);
        }

        /// <summary>
        /// Asks the page for the contents it holds for a file name and returns the script result
        /// text. UploadFile decodes that text as base64. The name is URI-escaped before being
        /// placed in the quoted argument, so the page sees the escaped form.
        /// </summary>
        public async Task<string> GetUploadedFileData(string fileName)
        {
            var encoded = Uri.EscapeDataString(fileName);
            var javascript = "Circle.getUploadedFileData('" + encoded + "')";

            return await ProcessJSEvaluationWithReturn(javascript);
        }
        
        /// <summary>
        /// Queues a script on the main thread and waits neither for it nor for its result. Empty
        /// scripts are ignored. Promise resolution and event notification go through here.
        /// </summary>
        private void ProcessJSEvaluation(string javascript)
        {
            if (string.IsNullOrEmpty(javascript))
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    wViewCircle.EvaluateJavaScriptAsync(javascript);
                }
                catch (Exception exc)
                {
                    Trace.WriteLine(exc);
                    throw exc;
                }
            });
        }

        /// <summary>
        /// Brings a main-thread script result back to a caller on any thread. The
        /// TaskCompletionSource is completed with the script's result or its exception once the
        /// queued work runs, and the caller awaits its task. An empty script completes at once with
        /// an empty string.
        /// </summary>
        private Task<string> ProcessJSEvaluationWithReturn(string javascript)
        {
            if (string.IsNullOrEmpty(javascript))
                return Task.FromResult(string.Empty);

            var tcs = new TaskCompletionSource<string>();

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var result = await wViewCircle.EvaluateJavaScriptAsync(javascript);
                    tcs.TrySetResult(result);
                }
                catch (Exception exc)
                {
                    Trace.WriteLine(exc);
                    tcs.TrySetException(exc);
                }
            });

            return tcs.Task;
        }

        //=============================================================================================================
        //NOTE: Utility functions

        //NOTE: Finds a circle and API interntal returnstatus for convenience.
        public static PrivAppHost FindCircle(string circleId, out ReturnStatus rs)
        {
            // There are three outcomes: no SDK instance gives NotInitialized, an unknown circle ID
            // gives CircleNotFound, and a known one gives the host with Success. rs is always a
            // fresh object that callers may place directly in their reply.
            rs = new ReturnStatus();
            if (AppShell._circle == null)
            {
                rs.Result = false;
                rs.ErrorCode = (int)SdkErrorCode.NotInitialized;
                rs.Message = "Circle not initialized";
                return null;
            }

            // The lookup itself is done by the shared SDK instance; this method only maps a null
            // result to a status.
            var ph = AppShell._circle.GetCircle(circleId);
            if (ph == null)
            {
                rs.Result = false;
                rs.ErrorCode = (int)SdkErrorCode.CircleNotFound;
                rs.Message = "Circle not found";
                return ph;
            }

            rs.Result = true;
            rs.ErrorCode = (int)SdkErrorCode.Success;
            rs.Message = "Success!";

            return ph;
        }

        /// <summary>
        /// Succeeds when any channel in the host's list has the given topic ID, compared after
        /// lower-casing both; for example T1 matches t1. An empty channel list gives TopicNotFound.
        /// </summary>
        static ReturnStatus ValidTopicCheck(PrivAppHost host, string topicId)
        {
            //NOTE: For now, only a show if already joined invariant can be enforced
            //later if we manage abandoned auction houses, we may want to revisit this.
            var channelList = host.GetChannelsList();
            foreach (var ch in channelList)
            {
                // A null topicId throws at ToLower. Callers invoke this outside their try blocks,
                // so HandleAction reports the exception.
                if (ch.TopicForJSInfo.TopicID.ToLower() == topicId.ToLower())
                {
                    return new ReturnStatus()
                    {
                        Result = true,
                        ErrorCode = (int)SdkErrorCode.Success,
                        Message = "Topic found."
                    };
                }
            }

            return new ReturnStatus()
            {
                Result = false,
                ErrorCode = (int)SdkErrorCode.TopicNotFound,
                Message = "Topic not found."
            };
        }

        /// <summary>
        /// Encrypts base64 data with a validated topic's key by passing it through two circle temp
        /// files. The input is written to one, EncryptFile writes the other, the output is read
        /// back as base64, and both files are deleted. A failure in the decode or the file writes
        /// reaches HandleAction's catch, since no try surrounds these steps.
        /// </summary>
        private object Encrypt(string json)
        {
            ParseJsonParam<EncryptRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new EncryptReply(new ReturnStatus() { Result = true }, null);

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                if (!returnObj.Status.Result.GetValueOrDefault(false))
                {
                    return returnObj;
                }

                var toEncypt = ph.GetCircleInternalTempFileName();
                var data = Convert.FromBase64String(requestObj.ToEncrypt);
                File.WriteAllBytes(toEncypt, data);

                var outTemp = ph.GetCircleInternalTempFileName();
                // The reply's status is taken from EncryptFile. Output is read only on success, so
                // a failed encryption returns no data.
                var result = ph.EncryptFile(requestObj.TopicId, toEncypt, outTemp);

                returnObj.Status.Result = result.Result;
                returnObj.Status.Message = result.MessageText;
                if (result.Result)
                {
                    returnObj.EncryptedData = Convert.ToBase64String(File.ReadAllBytes(outTemp));
                }

                Paths.SafeDelete(toEncypt);
                Paths.SafeDelete(outTemp);
                return returnObj;
            }
        }

        /// <summary>
        /// Mirror of Encrypt: base64 input goes to one temp file, DecryptFile writes another with
        /// the topic's key, the result comes back as base64, and both temp files are removed.
        /// </summary>
        private object Decrypt(string json)
        {
            ParseJsonParam<DecryptRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new DecryptReply(new ReturnStatus() { Result = true }, null, null);

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                returnObj.Status = ValidTopicCheck(ph, requestObj.TopicId);
                if (!returnObj.Status.Result.GetValueOrDefault(false))
                {
                    return returnObj;
                }

                var toDecrypt = ph.GetCircleInternalTempFileName();
                var data = Convert.FromBase64String(requestObj.ToDecrypt);
                File.WriteAllBytes(toDecrypt, data);

                var outTemp = ph.GetCircleInternalTempFileName();
                var result = ph.DecryptFile(requestObj.TopicId, toDecrypt, outTemp);

                returnObj.Status.Result = result.Result;
                returnObj.Status.Message = result.MessageText;
                if (result.Result)
                {
                    returnObj.DecryptedData = Convert.ToBase64String(File.ReadAllBytes(outTemp));
                }

                Paths.SafeDelete(toDecrypt);
                Paths.SafeDelete(outTemp);
                return returnObj;
            }
        }

        /// <summary>
        /// ServiceId numbers from the page are cast directly to this enum, so 0 and 1 are the two
        /// services known here.
        /// </summary>
        private enum ServicesEnum
        {
            Auth0,
            ForgeRock
        }

        /// <summary>
        /// Maps a service to its key prefix. Numbers outside the enum get an empty prefix, which
        /// the callers report as not implemented.
        /// </summary>
        private string ServiceToPrefix(ServicesEnum s)
        {
            switch (s)
            {
                case ServicesEnum.Auth0:
                    return "auth0";

                case ServicesEnum.ForgeRock:
                    return "forgerock";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds the key prefix:name used in the service-token topic; for example Auth0 with name
        /// refresh gives auth0:refresh. An unknown service gives an empty string, which callers
        /// treat as unsupported.
        /// </summary>
        private string ServiceToken(ServicesEnum s, string tokenName)
        {
            var tokenPrefix = ServiceToPrefix(s);
            if (tokenPrefix.IsNullEmpty())
            {
                return "";
            }

            return string.Format($"{tokenPrefix}:{tokenName}");
        }

        /// <summary>
        /// Stores a service token's JSON in the user's only-me ServiceTokens topic under
        /// prefix:TokenName, creating the topic on first use. A successful reply carries no
        /// message.
        /// </summary>
        public object storeToken(string json)
        {
            ParseJsonParam<StoreTokenRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new StoreTokenReply(new ReturnStatus()
                {
                    Result = true,
                });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                var tokenId = ServiceToken((ServicesEnum)requestObj.ServiceId, requestObj.TokenName);
                if (tokenId.IsNullEmpty())
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Support for service not implemented.";
                    return returnObj;
                }

                var topicId = "";
                // The topic is found by exact private name among only-me channels, and the first
                // match wins.
                var channels = ph.GetOnlyMeChannels();
                foreach (var c in channels)
                {
                    if (c.PrivateSettings.Name.CompareTo(_channelName) == 0)
                    {
                        topicId = c.ID;
                        break;
                    }
                }

                if (topicId.IsNullEmpty())
                {
                    // When no such topic exists, one is created with the public flag true and a
                    // value of 4 for activeMinutesOtherwiseLifeHours. Its ID comes from
                    // ObjectData1 as in CreateTopic, and a creation failure returns the SDK's
                    // text.
                    var tt = ph.TopicCreate2(_channelName, "", PrivAppConfig.DeviceProfileID, true, activeMinutesOtherwiseLifeHours:4);
                    if (tt.Result)
                    {
                        topicId = (tt.ObjectData1 as TopicPublicSettings).ID;
                    }
                    else
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = tt.MessageText;
                        return returnObj;
                    }
                }

                // A false return from the store is the only failure reported after the topic is
                // known.
                if (!ph.SoMgr.SCU_AddKeyValue(topicId, tokenId, requestObj.TokenJson))
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Unable to set service token!";
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Same flow as storeToken, but stores ServiceConfigurationJson under prefix:InstanceName.
        /// Configurations and tokens share this topic and key format, so an instance name equal to
        /// a token name addresses the same key.
        /// </summary>
        public object configureService(string json)
        {
            ParseJsonParam<ConfigureServiceRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new ConfigureServiceReply(new ReturnStatus()
                {
                    Result = true
                });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                var tokenId = ServiceToken((ServicesEnum)requestObj.ServiceId, requestObj.InstanceName);
                if (tokenId.IsNullEmpty())
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Support for service not implemented.";
                    return returnObj;
                }

                var topicId = "";
                var channels = ph.GetOnlyMeChannels();
                foreach (var c in channels)
                {
                    if (c.PrivateSettings.Name.CompareTo(_channelName) == 0)
                    {
                        topicId = c.ID;
                        break;
                    }
                }

                if (topicId.IsNullEmpty())
                {
                    var tt = ph.TopicCreate2(_channelName, "", PrivAppConfig.DeviceProfileID, true, activeMinutesOtherwiseLifeHours:4);
                    if (tt.Result)
                    {
                        topicId = (tt.ObjectData1 as TopicPublicSettings).ID;
                    }
                    else
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = tt.MessageText;
                        return returnObj;
                    }
                }

                if (!ph.SoMgr.SCU_AddKeyValue(topicId, tokenId, requestObj.ServiceConfigurationJson))
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Unable to set service configuration!";
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Logs into an external service using a previously stored configuration and token. Unlike
        /// storeToken it never creates the topic. It reads prefix:InstanceName as the configuration
        /// and prefix:TokenName as the token, then dispatches by service, and only Auth0 is
        /// implemented.
        /// </summary>
        public async Task<object> logintoService(string json)
        {
            ParseJsonParam<LogintoServiceRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                var returnObj = new LogintoServiceReply(new ReturnStatus { Result = true });

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                var topicId = "";
                var channels = ph.GetOnlyMeChannels();
                foreach (var c in channels)
                {
                    if (c.PrivateSettings.Name.CompareTo(_channelName) == 0)
                    {
                        topicId = c.ID;
                        break;
                    }
                }

                // Without the topic there is nothing stored to log in with, so the call ends here.
                if (topicId.IsNullEmpty())
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Service token topic not found.";
                    return returnObj;
                }

                var serviceId = (ServicesEnum)requestObj.ServiceId;
                var configId = ServiceToken(serviceId, requestObj.InstanceName);
                if (configId.IsNullEmpty())
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Support for service not implemented.";
                    return returnObj;
                }

                var DoesntExist = false;
                // Configuration must exist before the token is read; each missing entry gets its
                // own message.
                var configJson = ph.SoMgr.SCU_GetValue(topicId, configId, out DoesntExist, false);
                if (DoesntExist)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Unable to get the service configuration!";
                    return returnObj;
                }

                var tokenName = ServiceToken(serviceId, requestObj.TokenName);
                var tokenJson = ph.SoMgr.SCU_GetValue(topicId, tokenName, out DoesntExist, false);
                if (DoesntExist)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Unable to get the service token!";
                    return returnObj;
                }

                // Auth0 hands off to LoginToAuth0, whose reply replaces this one entirely. The
                // other enum member returns a fixed not-yet-available message.
                switch (serviceId)
                {
                    case ServicesEnum.Auth0:
                        return await LoginToAuth0(configJson, tokenJson, tokenName, ph, topicId);

                    case ServicesEnum.ForgeRock:
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = "Future service!";
                        return returnObj;

                    default:
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = "Unknown ServiceId";
                        return returnObj;
                }
            }
        }

        /// <summary>
        /// Performs an OAuth refresh-token grant. The configuration must contain client_id and
        /// domain, token_endpoint is optional, and scope is made to include offline_access. On
        /// success the rotated refresh token replaces the stored one and the new ID token is
        /// returned in ServiceReturn.
        /// </summary>
        private async Task<LogintoServiceReply> LoginToAuth0(string configJson, string tokenJson, string tokenName, PrivAppHost host, string channelId)
        {
            var returnObj = new LogintoServiceReply(new ReturnStatus { Result = true });

            using (MethodLoggerX.Log(EH.MethodName()))
            {
                try
                {
                    // Configuration values are read as untyped objects, so client_id must be a
                    // JSON string for the cast below. Any exception in this method becomes a
                    // failure carrying its message.
                    var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(configJson);
                    if (!dict.TryGetValue("client_id", out var client_id))
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = "Auth0 service must be configured with 'client_id' value.";
                        return returnObj;
                    }

                    if (!dict.TryGetValue("domain", out var domain))
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = "Auth0 service must be configured with 'domain' value.";
                        return returnObj;
                    }

                    if (!dict.TryGetValue("token_endpoint", out var token_endpoint))
                    {
                        // Without token_endpoint, the URL is built from https, the domain value
                        // and the /oauth/token path.
                        token_endpoint = "https://" + domain + "/oauth/token";
                    }

                    string scope = "openid offline_access";
                    if (dict.TryGetValue("scope", out var s))
                    {
                        scope = $"{s}";
                    }
                    // Example: scope openid profile becomes openid profile offline_access. A scope
                    // that already contains offline_access is kept as it is.
                    if (scope.IndexOf("offline_access") < 0)
                    {
                        scope += " offline_access";
                    }

                    var dic = new Dictionary<string, string>();
                    dic.Add("client_id", (string)client_id);
                    dic.Add("grant_type", "refresh_token");
                    // The stored token text is sent as the refresh token exactly as it was saved.
                    dic.Add("refresh_token", tokenJson);
                    dic.Add("scope", scope);
                    var content = new StringContent(JsonConvert.SerializeObject(dic), Encoding.UTF8, "application/json");

                    // The grant is posted as a JSON body, not as form fields.
                    var response = await _httpClient.PostAsync(token_endpoint.ToString(), content);
                    // Any error field in the response means failure, whatever else the response
                    // contains.
                    var res = JsonConvert.DeserializeObject<Dictionary<string, string>>(await response.Content.ReadAsStringAsync());
                    if (res.ContainsKey("error"))
                    {
                        returnObj.Status.Result = false;
                        returnObj.Status.Message = "Token seems to be invalid or expired, please login again";
                        return returnObj;
                    }

                    // Success needs a new refresh token, an ID token and a successful store. Any
                    // other response shape falls through to the invalid or expired message.
                    if (res.TryGetValue("refresh_token", out var new_refresh_token))
                    {
                        if (res.TryGetValue("id_token", out var id_token))
                        {
                            var ret = host.SoMgr.SCU_AddKeyValue(channelId, tokenName, new_refresh_token);
                            if (ret)
                            {
                                returnObj.Status.Result = true;
                                returnObj.ServiceReturn = id_token;
                                return returnObj;
                            }
                        }
                    }

                    returnObj.Status.Result = false;
                    returnObj.Status.Message = "Token seems to be invalid or expired, please login again";
                    return returnObj;
                }
                catch (Exception e)
                {
                    returnObj.Status.Result = false;
                    returnObj.Status.Message = e.Message;
                    return returnObj;
                }
            }
        }

        /// <summary>
        /// Returns the circle's public key as held by the host.
        /// </summary>
        public object GetCirclePublicKey(string json)
        {
            ParseJsonParam<GetCirclePublicKeyRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(99999, EH.MethodName()))
            {
                var returnObj = new GetCirclePublicKeyReply(new ReturnStatus() { Result = true, Message = "Success" }, null);

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                returnObj.Status = new ReturnStatus() { Result = true, Message = "Circle Public returned" };
                returnObj.PublicKey = ph.CirclePublicKey;
                return returnObj;
            }
        }

        /// <summary>
        /// Signs the UTF-8 bytes of Data with the circle's private key, stored as XML, using
        /// SHA-512 with PKCS#1 v1.5 padding, and returns the signature as base64. No try is used,
        /// so a bad key or missing Data reaches HandleAction's catch.
        /// </summary>
        public object SignDataWithCircleKey(string json)
        {
            ParseJsonParam<SignDataWithCircleKeyRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(99999, EH.MethodName()))
            {
                var returnObj = new SignDataWithCircleKeyReply(new ReturnStatus() { Result = true, Message = "Success" }, null);

                ReturnStatus rs;
                var ph = FindCircle(requestObj.CircleId, out rs);
                if (ph == null)
                {
                    returnObj.Status = rs;
                    return returnObj;
                }

                var privateKay = ph.CirclePrivateKey;

                using (var rsa = new RSACryptoServiceProvider(2048))
                {
                    var encodedData = Encoding.UTF8.GetBytes(requestObj.Data);
                    // The imported key replaces the 2048-bit key size given to the constructor, so
                    // the signature uses the circle key's own size.
                    rsa.FromXmlString(privateKay);
                    var rsaSigned = rsa.SignData(encodedData, CryptoConfig.MapNameToOID("SHA512"));
                    returnObj.Status = new ReturnStatus() { Result = true, Message = "Signature generated." };
                    returnObj.Signature = Convert.ToBase64String(rsaSigned);
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Returns the user public key from PrivAppConfig. The request is parsed only as an
        /// envelope, and no circle lookup happens.
        /// </summary>
        public object GetUserPublicKey(string json)
        {
            ParseJsonParam<GetUserPublicKeyRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(99999, EH.MethodName()))
            {
                var returnObj = new GetUserPublicKeyReply(new ReturnStatus() { Result = true, Message = "Success" }, null, null);

                returnObj.Status = new ReturnStatus() { Result = true, Message = "Circle Public returned" };
                returnObj.PublicKey = PrivAppConfig.PublicKey;
                return returnObj;
            }
        }

        /// <summary>
        /// Same signing steps as SignDataWithCircleKey, but with the user private key from
        /// PrivAppConfig and no circle lookup.
        /// </summary>
        public object SignDataWithUserKey(string json)
        {
            ParseJsonParam<SignDataWithUserKeyRequest>(json, out string appKey, out string token, out var requestObj);

            using (MethodLoggerX.Log(99999, EH.MethodName()))
            {
                var returnObj = new SignDataWithUserKeyReply(new ReturnStatus() { Result = true, Message = "Success" }, null);

                var privateKay = PrivAppConfig.PrivateKey;

                using (var rsa = new RSACryptoServiceProvider(2048))
                {
                    var encodedData = Encoding.UTF8.GetBytes(requestObj.Data);
                    rsa.FromXmlString(privateKay);
                    var rsaSigned = rsa.SignData(encodedData, CryptoConfig.MapNameToOID("SHA512"));
                    returnObj.Status = new ReturnStatus() { Result = true, Message = "Signature generated." };
                    returnObj.Signature = Convert.ToBase64String(rsaSigned);
                }

                return returnObj;
            }
        }

        /// <summary>
        /// Creates and starts the local EmbedIO server hosting CircleEmbedioController, at most one
        /// per process. Without force, an existing server returns at once. With force, an existing
        /// server is restarted only when it is not listening. Errors are written to the console.
        /// </summary>
        public static void CheckToStartServer(bool force = false)
        {
            if (webServer != null && !force)
                return;

            try
            {
                // Creation happens under webServerMutex. Concurrent callers that both passed the
                // fast check therefore build only one server, and the second one finds it here.
                lock (webServerMutex)
                {
                    if (webServer != null)
                    {
                        if (webServer.State != WebServerState.Listening)
                        {
                            webServer.Start();
                        }

                        return;
                    }

                    // Every controller route hangs off the root path.
                    var webApi = new WebApiModule("/");
                    webApi.RegisterController<CircleEmbedioController>();
                    // On iOS the server also listens over TLS on a second loopback port, using a
                    // certificate embedded as a manifest resource. Other platforms listen on plain
                    // HTTP only.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        byte[] certificateData;
                        using (var stream = typeof(CircleBrowser).GetTypeInfo().Assembly.GetManifestResourceStream("WelraTix.Resources.CircleService.pfx"))
                        {
                            using (var memstream = new MemoryStream())
                            {
                                stream.CopyTo(memstream);
                                certificateData = memstream.ToArray();
                            }
                        }

                        // The certificate bytes are read fully into memory from the embedded
                        // resource before the X509Certificate2 is built.
                        var cert = new X509Certificate2(certificateData, "<certificate-password>");
                        webServer = new WebServer(o => o
                                .WithCertificate(cert)
                                .WithUrlPrefixes("http://127.0.0.1:31415", "https://127.0.0.1:31414"))
                            .WithCors()
                            .WithModule(webApi);
                    }
                    else
                    {
                        webServer = new WebServer(o => o
                                .WithUrlPrefixes("http://127.0.0.1:31415"))
                            .WithCors()
                            .WithModule(webApi);
                    }

                    // State changes are logged through Swan's Info extension.
                    webServer.StateChanged += (s, e) => $"WebServer New State - {e.NewState}".Info();
                    webServerCancelationToken = new CancellationTokenSource();
                    // RunAsync is not awaited. The server loop keeps running in the background
                    // until webServerCancelationToken is cancelled.
                    webServer.RunAsync(webServerCancelationToken.Token);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }


        private void BnBack_OnClicked(object sender, EventArgs e)
        {
            wViewCircle.GoBack();
        }

        private void BnForward_OnClicked(object sender, EventArgs e)
        {
            wViewCircle.GoForward();
        }
        
        /// <summary>
        /// The Go button and Enter in the address bar both go through NavigateORama.
        /// </summary>
        private void BnGo_OnClicked(object sender, EventArgs e)
        {
            NavigateORama();
        }

        /// <summary>
        /// Runs after each navigation and for NavigateEnd messages. It copies the URL into the
        /// address bar and pushes AuthCheckPage for sign-in login and two-factor URLs.
        /// </summary>
        private void Navigated(string url)
        {
            _eAddressBarRef.Text = url;
            //Note Push screens for authentifications
            if (!_isPushingAuth && (url.StartsWith("https://signin.example/login/") || url.StartsWith("https://signin.example/2fa/")))
            {
                // Same order as in HandleAction: the flag is set first, then the page is pushed
                // without awaiting.
                ApiTemp.IsFroMobile = true;
                Shell.Current.Navigation.PushAsync(new AuthCheckPage(url, true));
                _isPushingAuth = true;
                // The flag is cleared on a pool thread after one second, without a lock. Sign-in
                // navigations inside that window push nothing.
                Task.Delay(1000).ContinueWith(x => { _isPushingAuth = false; });
            }
        }

        private void WViewCircle_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            Navigated(e.Url);
        }

        private void EAddressBar_OnCompleted(object sender, EventArgs e)
        {
            NavigateORama();
        }

        private void NavigateORama()
        {
            var uriString = eAddressBar.Text;

            //Sanitize and add a scheme when it is missing
            if (Uri.TryCreate(uriString, UriKind.Absolute, out var uri)
                || Uri.TryCreate("http://" + uriString, UriKind.Absolute, out uri))
            {
                // Other absolute schemes, such as an ftp URL, are not loaded. Along with text that
                // parses neither way, such as hello world, they go to the search URL, URL-encoded
                // so hello world becomes hello+world.
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    wViewCircle.Source = uri.AbsoluteUri;
                    return;
                }
            }

            //No a website, do a google search
            wViewCircle.Source = "https://www.google.com/search?q=" + WebUtility.UrlEncode(uriString);
        }

        /// <summary>
        /// Leaves the page by popping it from the shell navigation stack.
        /// </summary>
        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.Navigation.PopAsync();
        }
    }
}
