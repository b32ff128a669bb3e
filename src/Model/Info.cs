/*
 * Holds the signed-in member's session: credentials kept in secure storage, the member, image,
 * unit and group data loaded from the server, and a SignalR connection for chat. Get builds that
 * state step by step and then subscribes to the hub. RefreshToken is handed to every server object
 * the New* factories create, so tokens that are about to expire are renewed on demand. Incoming
 * hub messages are either handled in memory as transient control messages or written as files into
 * per-group folders, where reminder files are pruned. Two semaphores serialize token refresh and
 * reminder cleanup.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.Storage;
using OneSignalSDK.DotNet;
using System.Collections.Concurrent;
using System.Text.Json;

using JalsaLor.Common;
using JalsaLor.Models;
using JalsaLor.Maui.Helpers;
using FileSystem = Microsoft.Maui.Storage.FileSystem;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.Resources.Translations;
using static JalsaLor.Common.Constants;
using JalsaLor.Maui.ViewModel;

namespace JalsaLor.Maui.Model
{
    public class Info
    {
        /// <summary>
        /// Per-session data filled in by Get and RefreshGroups and read across the app.
        /// </summary>
        public class MemberData
        {
            public bool InitialServerDown = false;
            public string ErrorMessage { get; set; }

            /// <summary>
            /// Values for SwipeDirection: -1 for left, 1 for right.
            /// </summary>
            public readonly short SwipeLeft = -1;
            public readonly short SwipeRight = 1;

            public Member MyMember { get; set; }
            public Mimage MyMimage { get; set; }
            public Unit MyUnit { get; set; }
            /// <summary>
            /// MySubscribeGroups holds every joined group by id and name. MySendGroups holds the
            /// subset the member may post to. MyEventGroups holds groups tied to an event, with
            /// their last update time.
            /// </summary>
            public ConcurrentDictionary<int, string> MySubscribeGroups { get; set; }
            public ConcurrentDictionary<int, string> MySendGroups { get; set; }
            public ConcurrentDictionary<int, DateTime> MyEventGroups { get; set; }
            public int EditedEvent { get; set; }
            public Dictionary<int, MemName> MemNameCache { get; set; }
            /// <summary>
            /// A transient "N" message sets this two days in the past.
            /// </summary>
            public DateTime MemNameCacheCreated { get; set; }

            public short SwipeDirection { get; set; }
        }

        private MemberData _memberData;
        public MemberData MyMemberData { get { return _memberData; } }
        /// <summary>
        /// Get reuses _memberData only while this lies in the future; it starts at MinValue.
        /// </summary>
        private DateTime _expiration = DateTime.MinValue;

        /// <summary>
        /// Serves as the token callback for server objects. All-empty arguments act as a
        /// connectivity probe: an empty result when online, null when offline. Otherwise it renews
        /// the member's token if it expires within three minutes, then returns the current token
        /// and expiry.
        /// </summary>
        public async Task<NewTokenAndExpiration> RefreshToken(int memId, string token, DateTime expiration)
        {
            var nte = new NewTokenAndExpiration();
            if (memId == 0 && token == string.Empty && expiration == DateTime.MinValue)
            {
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    return nte;
                }
                else
                {
                    return null;
                }
            }

            // Checked before and again inside the semaphore. Callers that queued while one refresh
            // ran then see the new expiry and don't refresh a second time.
            if (_memberData.MyMember.MemLastTokenExpirationTime < DateTime.UtcNow.AddMinutes(3))
            {
                await _semaphore.WaitAsync(); // Wait to enter the semaphore
                try
                {
                    if (_memberData.MyMember.MemLastTokenExpirationTime < DateTime.UtcNow.AddMinutes(3))
                        await RefreshTokenIfNeeded(_memberData.MyMember); // Actual token refresh method
                }
                finally
                {
                    _semaphore.Release(); // Release the semaphore
                }
            }

            nte.Token = _memberData.MyMember.MemToken;
            nte.TokenExpiration = (DateTime)_memberData.MyMember.MemLastTokenExpirationTime;
            return nte;
        }
        private readonly SemaphoreSlim _semaphoreClean = new SemaphoreSlim(1, 1);
        /// <summary>
        /// _semaphore guards token refresh and _semaphoreClean guards reminder cleanup; each admits
        /// one caller at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Sends the member's id, token and a version tag to the server, then stores the returned
        /// token both on the member and in secure storage. A null member, or a token valid for more
        /// than three more minutes, is left alone.
        /// </summary>
        public static async Task RefreshTokenIfNeeded(Member mem)
        {
            if (mem == null)
            {
                return;
            }

            if (mem.MemLastTokenExpirationTime < DateTime.UtcNow.AddMinutes(3))
            {
                AppSecrets secrets = await GetAppSecrets();
                // The version tag is the app version, then "A", then a notification flag: "W" on
                // Windows, "Y" with push permission, else "N". An example is "1.4.0AY".
                mem.MemVersion = AppInfo.VersionString;
                mem.MemVersion += "A";
                string notifications = "N";
                if (OperatingSystem.IsWindows())
                {
                    notifications = "W";
                }
                else if (OneSignal.Notifications.Permission)
                {
                    notifications = "Y";
                }
                mem.MemVersion += notifications;

                await mem.Query("MemId", "MemToken", "MemVersion", "");
                if (!string.IsNullOrEmpty(mem.ErrorMessage))
                {
                    // These two messages mean the server or network is down, so the old token is
                    // kept and a later call retries. Any other error wipes the stored secrets and
                    // asks the user to restart.
                    if ((mem.ErrorMessage == "JalsaLor server is currently unavailable, please try later") || (mem.ErrorMessage == "Internet is currently unavailable, please try later"))
                    {
                        return;
                    }

                    ClearAppSecrets();
                    await Shell.Current.DisplayAlert(AppResources.FetchError, mem.ErrorMessage, AppResources.OK);
                    await Shell.Current.DisplayAlert(AppResources.AuthenticationError, AppResources.PleaseExitAndRestartJalsaLor, AppResources.OK);
                    return;
                }
                Member updated = (Member)mem.QueryList[0];
                // AppStatus is carried over from the stored secrets; only the id, expiry and token
                // change.
                await SetAppSecrets(secrets.AppStatus, mem.MemId, updated.MemLastTokenExpirationTime, updated.MemToken);
                mem.MemLastTokenExpirationTime = updated.MemLastTokenExpirationTime;
                mem.MemToken = updated.MemToken;
                mem.ResetAccess(updated.MemToken);
            }
        }

        /// <summary>
        /// Decoded form of the single secure-storage string: status character, member id, optional
        /// token expiry and token. The two constants name the status characters used.
        /// </summary>
        public class AppSecrets
        {
            public char AppStatus { get; set; }
            public int MemId { get; set; } = 0;
            public DateTime? TokenExpiration { get; set; } = null;
            public string Token { get; set; }
            public const char AppStatusNormal = 'N';
            public const char AppStatus2FactorNeeded = '2';
        }

        /// <summary>
        /// The stored string has fixed fields: one status character, the member id right-aligned in
        /// 10 characters, a 27-character expiry field in round-trip "O" format or blanks, then the
        /// token to the end.
        /// </summary>
        const string SecretKey = "JalsaLor";

        const int SecretMemidLen = 10;
        static readonly int SecretDatetimeLen = 27;
        const string SecretDateFormat = "O";
        /// <summary>
        /// Returns null when nothing is stored or storage can't be read; a read failure also
        /// removes the entry. For "N" + "        42" + 27 blanks + "abc", it yields status 'N',
        /// MemId 42, no expiry and token "abc".
        /// </summary>
        public static async Task<AppSecrets> GetAppSecrets()
        {
            AppSecrets secrets = new AppSecrets();
            string secretValue = null;
            try
            {
                secretValue = await SecureStorage.Default.GetAsync(SecretKey);
            }
            catch
            {
                ClearAppSecrets();
                return null;
            }

            if (secretValue == null)
            {
                return null;
            }
            secrets.AppStatus = secretValue[0];
            // int.Parse accepts the leading spaces that PadLeft adds when the value is written.
            secrets.MemId = int.Parse(secretValue.Substring(1, SecretMemidLen));
            string expDate = secretValue.Substring(1 + SecretMemidLen, SecretDatetimeLen).Trim();
            if (expDate != string.Empty)
                secrets.TokenExpiration = DateTime.ParseExact(expDate, SecretDateFormat, null);
            // The token starts at index 38 (1 + 10 + 27) and runs to the end.
            secrets.Token = secretValue.Substring(1 + SecretMemidLen + SecretDatetimeLen);
            return secrets;
        }

        public static void ClearAppSecrets()
        {
            SecureStorage.Default.Remove(SecretKey);
        }
        public static async Task SetAppSecrets(char appStatus, int memId, DateTime? tokenExpiration, string token)
        {
            // Builds the layout GetAppSecrets reads; memId 42 becomes "        42". A storage
            // failure is shown to the user, not thrown.
            string secretValue = appStatus.ToString() + memId.ToString().PadLeft(SecretMemidLen);
            if (tokenExpiration != null)
            {
                secretValue += tokenExpiration.Value.ToString(SecretDateFormat);
            }
            else
            {
                secretValue += string.Empty.PadRight(SecretDatetimeLen);
            }
            secretValue += token;

            try
            {
                await SecureStorage.Default.SetAsync(SecretKey, secretValue);
            }
            catch
            {
                await Shell.Current.DisplayAlert(AppResources.ApplicationError, AppResources.CouldNotSaveApplicationKey, AppResources.OK);
            }
        }

        /// <summary>
        /// Name of the last step Get finished, or empty. It lets a caller see how far loading got
        /// when Get returns null or an error.
        /// </summary>
        public string GetStepCompleted { get; set; }

        /// <summary>
        /// Loads the session in order: secrets, token, member, image, unit, groups, then SignalR.
        /// Null means no stored secrets, and the app should restart. Otherwise an ErrorMessage in
        /// the result marks a failed step, and the partly filled data is returned.
        /// </summary>
        public async Task<MemberData> Get()
        {
            GetStepCompleted = string.Empty;
            if (_memberData != null && _expiration > DateTime.UtcNow)
            {
                return _memberData;
            }
            _memberData = new MemberData();
            _memberData.ErrorMessage = string.Empty;

            AppSecrets secrets = await GetAppSecrets();
            if (secrets == null)
            {
                return null;
            }
            GetStepCompleted = "Secrets";

            // This provisional member carries only the stored credentials and RefreshToken, so
            // that NewMember below is bound to them.
            _memberData.MyMember = new Member(secrets.Token);
            _memberData.MyMember.MemId = secrets.MemId;
            _memberData.MyMember.MemToken = secrets.Token;
            _memberData.MyMember.MemLastTokenExpirationTime = secrets.TokenExpiration;
            _memberData.MyMember.MyMemId = secrets.MemId;
            _memberData.MyMember.RefreshTokenMethod = RefreshToken;

            Member serverMember = await NewMember(this);
            var memapierr = _memberData.MyMember.ErrorMessage;
            // A server or network outage stops loading here but still returns the data, with the
            // outage message as ErrorMessage.
            if ((memapierr == "JalsaLor server is currently unavailable, please try later") || (memapierr == "Internet is currently unavailable, please try later"))
            {
                _memberData.ErrorMessage = _memberData.MyMember.ErrorMessage;
                return _memberData;
            }

            GetStepCompleted = "Token";
            _memberData.MyMember = serverMember;
            // If the server-bound member has no token, the stored one is reloaded and applied; if
            // the secrets have vanished meanwhile, the result is null.
            if (_memberData.MyMember.MemToken == null)
            {
                secrets = await Info.GetAppSecrets();
                if (secrets == null)
                {
                    return null; // cause it to restart the app
                }
                _memberData.MyMember.ResetAccess(secrets.Token);
                _memberData.MyMember.MemToken = secrets.Token;
                _memberData.MyMember.MemLastTokenExpirationTime = secrets.TokenExpiration;
            }

            _memberData.MyMember.MemId = secrets.MemId;
            bool resultOkay = await _memberData.MyMember.Fetch();
            if (!resultOkay)
            {
                _memberData.ErrorMessage = _memberData.MyMember.ErrorMessage;
                return _memberData;
            }
            GetStepCompleted = "Member Fetch";
            // After a successful fetch, the member's access token becomes the working token.
            _memberData.MyMember.MemToken = _memberData.MyMember.AccessToken;
            bool adultFlagOld = _memberData.MyMember.MemAdult;
            // Persists the adult flag in app preferences under "JalsaLorAdultFlag".
            Preferences.Set("JalsaLorAdultFlag", adultFlagOld);

            _memberData.MyMimage = await NewMimage(this);
            _memberData.MyMimage.MimId = 1;
            if (!resultOkay)
            {
                _memberData.ErrorMessage = _memberData.MyMimage.ErrorMessage;
                return _memberData;
            }
            GetStepCompleted = "Mimage";

            _memberData.MyUnit = await NewUnit(this);
            _memberData.MyUnit.UniId = _memberData.MyMember.MemUniId;
            // A negative unit id means no unit: both group maps are left empty, and the unit
            // fetch, group join and SignalR start are skipped.
            if (_memberData.MyUnit.UniId < 0)
            {
                _memberData.MySubscribeGroups = new ConcurrentDictionary<int, string>();
                _memberData.MySendGroups = new ConcurrentDictionary<int, string>();
                return _memberData;
            }
            resultOkay = await _memberData.MyUnit.Fetch();
            if (!resultOkay)
            {
                _memberData.ErrorMessage = _memberData.MyUnit.ErrorMessage;
                return _memberData;
            }
            GetStepCompleted = "Unit Fetch";


            await RefreshGroups();
            GetStepCompleted = "Refresh Groups";
            await SignalrStart();
            GetStepCompleted = "SignalR Start";
            return _memberData;
        }


        /// <summary>
        /// Replaces the three group maps and fills them from a join of groups by member id. If the
        /// join fails, ErrorMessage is set and the maps stay empty.
        /// </summary>
        public async Task RefreshGroups()
        {
            _memberData.MySubscribeGroups = new ConcurrentDictionary<int, string>();
            _memberData.MySendGroups = new ConcurrentDictionary<int, string>();
            _memberData.MyEventGroups = new ConcurrentDictionary<int, DateTime>();
            Group group = await NewGroup(this);
            if (!await group.Join(QueryJoins.GroupByMemId, _memberData.MyMember.MemId, null, null, null))
            {
                _memberData.ErrorMessage = group.ErrorMessage;
                return;
            }

            // Locks on this instance so concurrent refreshes don't interleave their fills. TryAdd
            // keeps the first entry when a group id repeats.
            lock (this)
            {
                _memberData.MySubscribeGroups.Clear();
                _memberData.MySendGroups.Clear();

                foreach (Group g in group.QueryList)
                {
                    _memberData.MySubscribeGroups.TryAdd(g.GroId, g.GroName);
                    // A group goes into MySendGroups only when neither the membership nor the
                    // member is read-only.
                    if (!g.GrmReadonly && !_memberData.MyMember.MemReadOnly)
                    {
                        _memberData.MySendGroups.TryAdd(g.GroId, g.GroName);
                    }
                    if (g.GroEveId != null)
                    {
                        _memberData.MyEventGroups.TryAdd(g.GroId, g.GroLastUpdateTime);
                    }
                }
            }
        }

        private HubConnection _connection;

        /// <summary>
        /// Reuses a connected hub and resubscribes only when asked. Otherwise it stops any old
        /// connection, then builds, starts and subscribes a new one.
        /// </summary>
        public async Task SignalrStart(bool resubscribe = false)
        {
            if (_connection != null && _connection.State == HubConnectionState.Connected)
            {
                if (resubscribe)
                {
                    await SignalrReconnected(null);
                }
                return;
            }

            if (_connection != null)
            {
                await _connection.StopAsync();
            }


            string hubIP = JalsaLor.Common.Common.Settings.Current.BackEndIp;
            // The hub address is the back-end address with "Mobile" replaced by "chat"; for
            // example, ".../Mobile" becomes ".../chat". The replace is case-sensitive.
            hubIP = hubIP.Replace("Mobile", "chat");
            _connection = new HubConnectionBuilder()
                .WithUrl(hubIP)
                .WithAutomaticReconnect()
                .Build();
            // The subscription is sent again after each automatic reconnect.
            _connection.Reconnected += SignalrReconnected;

            _connection.On<string>("MessageReceived", (message) =>
            {
                SignalrProcessIncomingMessage(message);
            });

            await _connection.StartAsync();
            
            await SignalrReconnected(null);
        }

        private async void SeparateStart()
        {
            await _connection.StartAsync();
            await SignalrReconnected(null);
        }    

        /// <summary>
        /// Sends "Subscribe" with the member id, token and every subscribed group id as strings,
        /// e.g. ["42", token, "5", "9"]. The arg is ignored, which lets this method serve as the
        /// Reconnected handler.
        /// </summary>
        public async Task SignalrReconnected(string arg)
        {
            List<string> message = new List<string>();
            message.Add(MyMemberData.MyMember.MemId.ToString());
            message.Add(MyMemberData.MyMember.MemToken);
            foreach (int grId in MyMemberData.MySubscribeGroups.Keys)
            {
                message.Add(grId.ToString());
            }
            await _connection.InvokeAsync("Subscribe", message.ToArray());
        }

        /// <summary>
        /// Callback for each stored chat message, given the full file path and the parsed fields.
        /// If FileArrivedRoutine is null, no one is told.
        /// </summary>
        public delegate void FileArrived(string fileArrived, Dictionary<string, string> messageDict);

        public FileArrived FileArrivedRoutine;

        /// <summary>
        /// This is an async void handler, so it catches every exception itself and logs it to the
        /// server; a failure while logging is swallowed.
        /// </summary>
        private async void SignalrProcessIncomingMessage(string message)
        {
            try
            {
                Dictionary<string, string> messageDict = JsonSerializer.Deserialize<Dictionary<string, string>>(message);
                // A "P" value of "-1" marks a transient control message, which is acted on and
                // never stored.
                if (messageDict["P"] == transientMessageSeq)
                {
                    await ProcessTransientMessage(messageDict);
                    return;
                }
                string fileShort = ChatsViewModel.GetMessageFilename(messageDict["D"], messageDict["S"]);
                string fileShortRead = fileShort;
                // With "O" set to "1", the last four characters of the name are replaced, so
                // "abc.txt" becomes "abcR.txt". Such reminder files trigger cleanup below.
                if (messageDict["O"] == "1")
                {
                    fileShortRead = fileShort.Substring(0, (fileShort.Length - 4)) + "R.txt";
                }
                // The group id must be an integer and the name must have no directory part, so the
                // file cannot land outside the group folder.
                if (!int.TryParse(messageDict["G"], out _) || Path.GetFileName(fileShortRead) != fileShortRead)
                {
                    return;
                }
                string groupFolderPath = ChatsViewModel.GetGroupFolder(messageDict["G"]);
                if (!Directory.Exists(groupFolderPath))
                {
                    Directory.CreateDirectory(groupFolderPath);
                }

                string fullFilePathRead = Path.Combine(groupFolderPath, fileShortRead);
                // Stores the raw JSON, which CleanupReminders later reads back.
                File.WriteAllText(fullFilePathRead, message);
                if (FileArrivedRoutine != null)
                {
                    FileArrivedRoutine(fullFilePathRead, messageDict);
                }
                if (fullFilePathRead.EndsWith("R.txt"))
                {
                    await CleanupReminders(fullFilePathRead, messageDict);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    string error = "Info.FileArrived: " + ex.ToString();
                    Log log = await NewLog(this);
                    log.LogData = error;
                    await log.Insert();
                }
                catch (Exception)
                {
                }
            }
        }

        const string transientMessageSeq = "-1";

        /// <summary>
        /// Acts on flag "F" for target member "O". "N" marks the name cache as old. "S" for this
        /// member refreshes the token and member record. "G" for this member or for 0 (everyone)
        /// reloads groups and resubscribes. Every path returns true, and other flags do nothing.
        /// </summary>
        private async Task<bool> ProcessTransientMessage(Dictionary<string, string> messageDict)
        {
            string flag = messageDict["F"];
            int targetMemId = int.Parse(messageDict["O"]);

            if (flag == "N")
            {
                // Setting it two days back makes any check of the cache's age see it as old.
                MyMemberData.MemNameCacheCreated = DateTime.UtcNow.AddDays(-2);
                return true;
            }

            if (flag == "S" && targetMemId == MyMemberData.MyMember.MemId)
            {
                await RefreshToken(MyMemberData.MyMember.MemId, MyMemberData.MyMember.MemToken,
                    (DateTime)MyMemberData.MyMember.MemLastTokenExpirationTime);
                string token = MyMemberData.MyMember.MemToken;
                await MyMemberData.MyMember.Fetch();
                // Puts back the token captured right after RefreshToken, so the fetch doesn't
                // replace it.
                MyMemberData.MyMember.MemToken = token;
                return true;
            }

            // used so far to catch admin changes to subscriptions and subscribers
            if (flag == "G")
            {
                if ((targetMemId == MyMemberData.MyMember.MemId) || (targetMemId == 0))
                {
                    await RefreshToken(MyMemberData.MyMember.MemId, MyMemberData.MyMember.MemToken,
                        (DateTime)MyMemberData.MyMember.MemLastTokenExpirationTime);
                    await RefreshGroups();
                    await SignalrReconnected(null);
                }
            }
            return true;
        }

        /// <summary>
        /// Send a message with no server processing except to relay it.
        /// </summary>
        public async Task SignalrSendTransient(string flag, string text, int targetMemId)
        {
            try
            {
                await SignalrStart();

                Dictionary<string, string> dict = new Dictionary<string, string>();
                DateTime sentTime = DateTime.UtcNow;
                // The sent time is cut to whole seconds, so 10:15:30.750 becomes 10:15:30. The
                // group is the unit's group, and MesMemId is the target.
                Message message = new Message("")
                {
                    MesFlag = flag,
                    MesGroId = MyMemberData.MyUnit.UniGroId,
                    MesSentTime = new DateTime(sentTime.Ticks - sentTime.Ticks % TimeSpan.TicksPerSecond, sentTime.Kind),
                    MesMemId = targetMemId,
                    MesModGroId = 0,
                    MesText = text,
                    MesSeq = 0
                };
                dict = message.GetDict();
                dict.Add("P", transientMessageSeq);
                string messageString = System.Text.Json.JsonSerializer.Serialize(dict);
                if (_connection == null || _connection.State != HubConnectionState.Connected)
                {
                    return;
                }
                await _connection.InvokeAsync("SendMessage", messageString);
            }
            catch (Exception ex)
            {
                await LogToServer("SignalrSendTransient: " + ex.Message);
            }
        }


        /// <summary>
        /// Runs after a reminder file is stored. It compares the new reminder's "T" text up to
        /// "Where:" with every other reminder in the folder, deleting those that match and those
        /// sent more than seven days ago. Without "Where:", nothing is deleted. If "Where:" comes
        /// first, the prefix is empty and every other reminder matches.
        /// </summary>
        internal async Task CleanupReminders(string filePath, Dictionary<string, string> messageDict)
        {
            const int maxTodoDays = 7;

            try
            {
                await _semaphoreClean.WaitAsync(); // Wait to enter the semaphore

                string directory = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(directory))
                {
                    return;
                }

                string[] files = Directory.GetFiles(directory, "*R.txt");
                if (files.Length == 0)
                {
                    return;
                }

                string contents = messageDict["T"];
                int pos = contents.IndexOf("Where:");
                if (pos == -1)
                {
                    return;
                }
                string startsWith = contents.Substring(0, pos);
                // Reverses the order GetFiles returned before the scan.
                Array.Reverse(files); // give priority to newest
                foreach (string oldfile in files) // old read receipt files
                {
                    if (oldfile == filePath)
                    {
                        continue;
                    }

                    Dictionary<string, string> messageDictOld;
                    using (FileStream fs = File.OpenRead(oldfile))
                    {
                        messageDictOld = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(fs);
                    }
                    string oldContents = messageDictOld["T"];
                    if (oldContents.StartsWith(startsWith))
                    {
                        File.Delete(oldfile);
                        continue;
                    }

                    int sentDays = int.Parse(messageDictOld["M"]);
                    // "M" counts days from 1 Jan 2000. With M = 100 the expiry is 2000-04-17 (107
                    // days on), and the file is deleted once that date is before today.
                    DateTime expiryTime = new DateTime(2000, 1, 1).AddDays(sentDays + maxTodoDays);
                    if (expiryTime < DateTime.Today)
                    {
                        File.Delete(oldfile);
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                await LogToServer("CleanupReminders" + ex.Message);

            }
            finally
            {
                // Also runs on the early returns above, freeing the next cleanup.
                _semaphoreClean.Release(); // Release the semaphore
            }
        }

        /// <summary>
        /// Best-effort server logging; any failure is swallowed.
        /// </summary>
        private async Task LogToServer(string text)
        {
            try
            {
                Log log = await NewLog(this);
                log.LogData = text;
                await log.Insert();
            }
            catch
            {

            }
        }
         
        /// <summary>
        /// Each New* factory returns a server object bound to the current member and RefreshToken,
        /// so its calls can renew the token. MyMemberData must already be set. Task.Yield makes the
        /// method complete asynchronously.
        /// </summary>
        public static async Task<Group> NewGroup(Model.Info info)
        {
            await Task.Yield();
            return new Group(info.MyMemberData.MyMember, info.RefreshToken);
        }

        public static async Task<GroupMember> NewGroupMember(Model.Info info)
        {
            await Task.Yield();
            return new GroupMember(info.MyMemberData.MyMember, info.RefreshToken);
        }

        public static async Task<Log> NewLog(Model.Info info)
        {
            await Task.Yield();
            return new Log(info.MyMemberData.MyMember, info.RefreshToken);
        }

        public static async Task<Member> NewMember(Model.Info info)
        {
            await Task.Yield();
            return new Member(info.MyMemberData.MyMember, info.RefreshToken);
        }

        public static async Task<Message> NewMessage(Model.Info info)
        {
            await Task.Yield();
            return new Message(info.MyMemberData.MyMember, info.RefreshToken);
        }

        public static async Task<Mimage> NewMimage(Model.Info info)
        {
            await Task.Yield();
            return new Mimage(info.MyMemberData.MyMember, info.RefreshToken);
        }

        public static async Task<Unit> NewUnit(Model.Info info)
        {
            await Task.Yield();
            return new Unit(info.MyMemberData.MyMember, info.RefreshToken);
        }

        public static async Task<UnitEvent> NewUnitEvent(Model.Info info)
        {
            await Task.Yield();
            return new UnitEvent(info.MyMemberData.MyMember, info.RefreshToken);
        }

        public static async Task<UnitEventNeed> NewUnitEventNeed(Model.Info info)
        {
            await Task.Yield();
            return new UnitEventNeed(info.MyMemberData.MyMember, info.RefreshToken);
        }

        public static async Task<UnitEventParticipant> NewUnitEventParticipant(Model.Info info)
        {
            await Task.Yield();
            return new UnitEventParticipant(info.MyMemberData.MyMember, info.RefreshToken);
        }

        public static async Task<UnitEventShift> NewUnitEventShift(Model.Info info)
        {
            await Task.Yield();
            return new UnitEventShift(info.MyMemberData.MyMember, info.RefreshToken);
        }

        public static async Task<UnitFile> NewUnitFile(Model.Info info)
        {
            await Task.Yield();
            return new UnitFile(info.MyMemberData.MyMember, info.RefreshToken);
        }

        public static async Task<YouthParent> NewYouthParent(Model.Info info)
        {
            await Task.Yield();
            return new YouthParent(info.MyMemberData.MyMember, info.RefreshToken);
        }


    }
}
