/*
 * Wraps the JalsaLor model objects created through Info into typed fetches for a MAUI app, showing
 * a translated alert through Shell.Current when a model reports an error. Each fetch creates a
 * fresh model with an Info.NewX(_info) call, sets its key fields, runs Query, Join or Fetch, then
 * copies QueryList into a typed list. Member names flow through a unit-wide cache on
 * _info.MyMemberData, which GetUnitMemberName rebuilds when missing or older than a day, and which
 * GetMemberName, GetUnitNames and GetFamilyMembersForRsvp read after calling it. Most fetch
 * methods return null on failure, so callers can tell a failed fetch from an empty result.
 */
using System.Runtime.CompilerServices;
using JalsaLor.Common;
using JalsaLor.Models;
using JalsaLor.Maui.Model;

namespace JalsaLor.Maui.Services
{
    public class JalsaLorService
    {
        /// <summary>
        /// Shared Info passed to every model factory call; its MyMemberData supplies the signed-in
        /// member, the unit and the name cache.
        /// </summary>
        private Info _info;

        public JalsaLorService(Info info)
        {
            _info = info;
        }

        /// <summary>
        /// Returns to the caller at the first await, so callers such as GetUnitEvents go on without
        /// waiting; any exception, including a failed insert, is caught and dropped.
        /// </summary>
        public async void LogToServer(string error, [CallerMemberName] string name = "")
        {
            try
            {
                // Prefixes the caller's member name; for example, a call from GetUnitEvents with
                // "timeout" logs "GetUnitEvents: timeout".
                error = name + ": " + error;
                JalsaLor.Models.Log log = await Info.NewLog(_info);
                log.LogData = error;
                await log.Insert();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs the given join for memId; a false result shows the model's error in an alert and
        /// returns null, otherwise each QueryList entry is cast to Member and copied into a new
        /// list, which may be empty.
        /// </summary>
        public async Task<List<Member>?> GetFamilyMembers(Constants.QueryJoins qj, int memId)
        {
            List<Member>? memberList = new List<Member>();
            JalsaLor.Models.Member mem = await Info.NewMember(_info);
            if (!await mem.Join(qj, memId))
            {
                await Shell.Current.DisplayAlert(Resources.Translations.AppResources.FetchError, mem.ErrorMessage, Resources.Translations.AppResources.OK);
                return null;
            }
            memberList.Clear();
            foreach (Member member in mem.QueryList)
            {
                memberList.Add(member);
            }
            
            return memberList;
        }

        /// <summary>
        /// Queries events by the signed-in member's unit id; failure is detected by a non-empty
        /// ErrorMessage, alerted, and also logged to the server without waiting for the log to
        /// finish.
        /// </summary>
        public async Task<List<UnitEvent>?> GetUnitEvents()
        {
            List<UnitEvent>? unitEventList = new List<UnitEvent>();
            UnitEvent eve = await Info.NewUnitEvent(_info);
            eve.EveUniId = _info.MyMemberData.MyMember.MemUniId;
            await eve.Query("EveUniId", "", "", "");
            if (!string.IsNullOrEmpty(eve.ErrorMessage))
            {
                await Shell.Current.DisplayAlert(Resources.Translations.AppResources.FetchError, eve.ErrorMessage, Resources.Translations.AppResources.OK);
                LogToServer(eve.ErrorMessage, "GetUnitEvents");
                return null;
            }
            unitEventList.Clear();
            foreach (UnitEvent item in eve.QueryList)
            {
                unitEventList.Add(item);
            }
            
            return unitEventList;
        }

        public async Task<List<Message>?> GetMessages(int groId, DateTime boundaryMessageDate, bool forward, int maxMessages, string groupName = "")
        {
            // Ticks divided by TicksPerSecond gives whole seconds since year 1; subtracting the
            // constant and casting to int gives the boundary value passed to the join.
            var secondsSince2000Date = (int)((boundaryMessageDate.Ticks / TimeSpan.TicksPerSecond) - 63082281600); //ticks relative to 01/01/2000
            List<Message>? messageList = new List<Message>();
            Message mes = await Info.NewMessage(_info);
            // The direction only chooses between two joins; the same boundary, count and member id
            // are passed to either.
            var qj = Constants.QueryJoins.MessagesForward;
            if (!forward)
            {
                qj = Constants.QueryJoins.MessagesBackward;
            }
            await mes.Join(qj, groId, secondsSince2000Date, maxMessages, _info.MyMemberData.MyMember.MemId);
            // Results differ by error: a LessThan2Adults error returns null, with an alert only
            // when groupName is given, while any other error shows the fetch alert and returns an
            // empty list.
            if (!string.IsNullOrEmpty(mes.ErrorMessage))
            {
                if (!mes.ErrorMessage.Contains("LessThan2Adults"))
                {
                    await Shell.Current.DisplayAlert(Resources.Translations.AppResources.FetchError, mes.ErrorMessage, Resources.Translations.AppResources.OK);
                }
                else
                {
                    if (groupName == string.Empty)
                    {
                        return null;
                    }
                    await Shell.Current.DisplayAlert(Resources.Translations.AppResources.YouthProtectionRule, groupName + ": " + Resources.Translations.AppResources.LessThan2Adults, Resources.Translations.AppResources.OK);
                    return null;
                }
                return messageList;
            }
            messageList.Clear();
            foreach (Message message in mes.QueryList)
            {
                messageList.Add(message);
            }
            return messageList;
        }

        /// <summary>
        /// Returns the model itself rather than a list, so the caller reads QueryList and
        /// ErrorMessage for the match; nothing is alerted here.
        /// </summary>
        public async Task<Member> LookupPhone(string number)
        {
            Member mem = await Info.NewMember(_info);
            mem.MemPhoneIndex = number;
            await mem.Query("MemPhoneIndex", "", "", "");
            return mem;
        }

        /// <summary>
        /// Looks the id up in the unit name cache first; on a miss, id 1 returns the Reminder text,
        /// and any other id is fetched on its own, returning an "is no longer" message if that
        /// fetch reports an error.
        /// </summary>
        public async Task<string> GetMemberName(int memId)
        {
            MemName name = await GetUnitMemberName(memId);
            if (name == null)
            {
                if (memId == 1)
                {
                    return Resources.Translations.AppResources.Reminder;
                }
                name = new MemName();
                Member mem = await Info.NewMember(_info);
                mem.MemId = memId;
                await mem.Fetch();
                if (!string.IsNullOrEmpty(mem.ErrorMessage))
                {
                    return Resources.Translations.AppResources.Member + " " + memId + " " + Resources.Translations.AppResources.IsNoLonger;
                }
                // The copied fields feed the naming rule below: a youth viewing an adult gets
                // title plus last name, and every other pairing gets first plus last name.
                name.MemFirst = mem.MemFirst;
                name.MemLast = mem.MemLast;
                name.MemTitle = mem.MemTitle;
                name.MemAdult = mem.MemAdult;
                name.MemId = mem.MemId;
            }
            //I am a youth
            if (name.MemAdult && !_info.MyMemberData.MyMember.MemAdult)
            {
                //Adult
                return name.MemTitle + " " + name.MemLast;
            }
            //Other youth or all adult
            return name.MemFirst + " " + name.MemLast;
        }

        /// <summary>
        /// With null, returns the cache dictionary itself, so changes by the caller reach the
        /// cache; with true or false, returns a new dictionary of cloned entries whose MemAdult
        /// matches.
        /// </summary>
        public async Task<Dictionary<int, MemName>> GetUnitNames(bool? memAdult)
        {
            // Called only to refresh the cache if needed; the returned name is discarded, and
            // afterwards MemNameCache is non-null even if the load failed.
            await GetUnitMemberName(_info.MyMemberData.MyMember.MemId);
            if (memAdult == null)
            {
                return _info.MyMemberData.MemNameCache;
            }
            var includeAdults = (bool)memAdult; //Copy
            Dictionary<int, MemName> memNameCacheFiltered = new Dictionary<int, MemName>();
            foreach (KeyValuePair<int, MemName> item in _info.MyMemberData.MemNameCache)
            {
                if (item.Value.MemAdult == includeAdults)
                {
                    memNameCacheFiltered.Add(item.Key, item.Value.Clone());
                }
            }
            return memNameCacheFiltered;
        }

        /// <summary>
        /// Rebuilds the cache when it is null or older than one day, then returns the entry for
        /// memId, or null if the id is absent.
        /// </summary>
        public async Task<MemName?> GetUnitMemberName(int memId)
        {
            MemName memName;
            if (_info.MyMemberData.MemNameCache == null || _info.MyMemberData.MemNameCacheCreated < DateTime.UtcNow.AddDays(-1))
            {
                Member mem = await Info.NewMember(_info);
                if (!await mem.Join(Constants.QueryJoins.UnitMembers, _info.MyMemberData.MyUnit.UniId))
                {
                    // A failed join returns a placeholder instead of null, marked adult with empty
                    // title and first name, so GetMemberName shows its "is no longer" text without
                    // a separate fetch.
                    var missingName = new MemName();
                    missingName.MemAdult = true;
                    missingName.MemTitle = missingName.MemFirst = string.Empty;
                    missingName.MemLast = Resources.Translations.AppResources.Member + " " + memId + " " + Resources.Translations.AppResources.IsNoLonger;
                    _info.MyMemberData.MemNameCache ??= new Dictionary<int, MemName>(); // still out of date: the next call fetches again
                    return missingName;
                }
                // The timestamp is set only after a successful join, so a failed load keeps the
                // old time and retries on the next call.
                _info.MyMemberData.MemNameCacheCreated = DateTime.UtcNow;
                Dictionary<int, MemName> memNameCache = new Dictionary<int, MemName>();
                foreach (Member unitMem in mem.QueryList)
                {
                    var unitMemName = new MemName();
                    unitMemName.MemAdult = unitMem.MemAdult;
                    unitMemName.MemFirst = unitMem.MemFirst;
                    unitMemName.MemLast = unitMem.MemLast;
                    unitMemName.MemTitle = unitMem.MemTitle;
                    unitMemName.MemId = unitMem.MemId;
                    // Dictionary.Add throws if the join returns the same MemId twice.
                    memNameCache.Add(unitMem.MemId, unitMemName);
                }
                // The new dictionary replaces the old one whole, so a reference handed out earlier
                // by GetUnitNames(null) keeps the old contents.
                _info.MyMemberData.MemNameCache = memNameCache;
            }
            if (!_info.MyMemberData.MemNameCache.TryGetValue(memId, out memName))
            {
                return null;
            }
            return memName;
        }

        /// <summary>
        /// Queries by both event and member id; an error alerts and returns null, no match returns
        /// null, and otherwise only the first match is returned.
        /// </summary>
        internal async Task<UnitEventParticipant?> GetUnitEventParticipant(int eveId, int memId)
        {
            JalsaLor.Models.UnitEventParticipant eveParticipant = await Info.NewUnitEventParticipant(_info);
            eveParticipant.UepEveId = eveId;
            eveParticipant.UepMemId = memId;
            await eveParticipant.Query("UepEveId", "UepMemId", "", "");
            if (!string.IsNullOrEmpty(eveParticipant.ErrorMessage))
            {
                await Shell.Current.DisplayAlert(Resources.Translations.AppResources.FetchError, eveParticipant.ErrorMessage, Resources.Translations.AppResources.OK);
                return null;
            }
            if (eveParticipant.QueryList.Count == 0)
            {
                return null;
            }
            return (UnitEventParticipant)eveParticipant.QueryList[0];
        }

        /// <summary>
        /// Lists every participant row for the event; an error alerts and returns null, while no
        /// rows gives an empty list.
        /// </summary>
        internal async Task<List<UnitEventParticipant>?> GetUnitEventParticipants(int eveId)
        {
            List<UnitEventParticipant>? unitEventParticipantList = new List<UnitEventParticipant>();
            JalsaLor.Models.UnitEventParticipant eveParticipant = await Info.NewUnitEventParticipant(_info);
            eveParticipant.UepEveId = eveId;
            await eveParticipant.Query("UepEveId", "", "", "");
            if (!string.IsNullOrEmpty(eveParticipant.ErrorMessage))
            {
                await Shell.Current.DisplayAlert(Resources.Translations.AppResources.FetchError, eveParticipant.ErrorMessage, Resources.Translations.AppResources.OK);
                return null;
            }
            unitEventParticipantList.Clear();
            foreach (UnitEventParticipant item in eveParticipant.QueryList)
            {
                unitEventParticipantList.Add(item);
            }

            return unitEventParticipantList;
        }

        /// <summary>
        /// Same pattern as GetUnitEventParticipants, keyed by UenEveId for the event's needs.
        /// </summary>
        internal async Task<List<UnitEventNeed>?> GetUnitEventNeeds(int eveId)
        {
            List<UnitEventNeed>? unitEventNeedList = new List<UnitEventNeed>();
            JalsaLor.Models.UnitEventNeed eveNeed = await Info.NewUnitEventNeed(_info);
            eveNeed.UenEveId = eveId;
            await eveNeed.Query("UenEveId", "", "", "");
            if (!string.IsNullOrEmpty(eveNeed.ErrorMessage))
            {
                await Shell.Current.DisplayAlert(Resources.Translations.AppResources.FetchError, eveNeed.ErrorMessage, Resources.Translations.AppResources.OK);
                return null;
            }
            unitEventNeedList.Clear();
            foreach (UnitEventNeed item in eveNeed.QueryList)
            {
                unitEventNeedList.Add(item);
            }

            return unitEventNeedList;
        }

        /// <summary>
        /// Same pattern again, keyed by UesEveId for the event's shifts.
        /// </summary>
        internal async Task<List<UnitEventShift>?> GetUnitEventShifts(int eveId)
        {
            List<UnitEventShift>? unitEventShiftList = new List<UnitEventShift>();
            JalsaLor.Models.UnitEventShift eveShift = await Info.NewUnitEventShift(_info);
            eveShift.UesEveId = eveId;
            await eveShift.Query("UesEveId", "", "", "");
            if (!string.IsNullOrEmpty(eveShift.ErrorMessage))
            {
                await Shell.Current.DisplayAlert(Resources.Translations.AppResources.FetchError, eveShift.ErrorMessage, Resources.Translations.AppResources.OK);
                return null;
            }
            unitEventShiftList.Clear();
            foreach (UnitEventShift item in eveShift.QueryList)
            {
                unitEventShiftList.Add(item);
            }

            return unitEventShiftList;
        }

        /// <summary>
        /// Queries members by unit id directly rather than through the name cache, so full Member
        /// objects are returned.
        /// </summary>
        internal async Task<List<Member>?> GetUnitMembers()
        {
            JalsaLor.Models.Member mem = await Info.NewMember(_info);
            mem.MemUniId = _info.MyMemberData.MyUnit.UniId;
            await mem.Query("MemUniId", "", "", "");
            if (!string.IsNullOrEmpty(mem.ErrorMessage))
            {
                await Shell.Current.DisplayAlert(Resources.Translations.AppResources.FetchError, mem.ErrorMessage, Resources.Translations.AppResources.OK);
                return null;
            }
            List<Member> unitMemberLlist = new List<Member>();
            foreach (Member member in mem.QueryList)
            {
                unitMemberLlist.Add(member);
            }
            return unitMemberLlist;
        }

        /// <summary>
        /// Builds the people an adult can respond for; a youth member, a failed family join and a
        /// family of fewer than two all give an empty list.
        /// </summary>
        internal async Task<List<MemName>> GetFamilyMembersForRsvp()
        {
            List<MemName> rsvpFor = new List<MemName>();
            if (!_info.MyMemberData.MyMember.MemAdult)
            {
                return rsvpFor;
            }
            JalsaLor.Models.Member mem = await Info.NewMember(_info);
            if (!await mem.Join(Constants.QueryJoins.FamilyMembers, _info.MyMemberData.MyMember.MemId))
            {
                return rsvpFor;
            }
            if (mem.QueryList.Count < 2)
            {
                return rsvpFor;
            }
            // Ensures the name cache is loaded; family members missing from it are skipped below.
            await GetUnitMemberName(_info.MyMemberData.MyMember.MemId);
            foreach (Member famMem in mem.QueryList)
            {
                if (_info.MyMemberData.MemNameCache.ContainsKey(famMem.MemId))
                {
                    // Adds the cached objects themselves, so the display names set below are
                    // written into the shared cache entries.
                    rsvpFor.Add(_info.MyMemberData.MemNameCache[famMem.MemId]);
                }
            }
            // The signed-in member becomes Myself, another adult gets title plus last name, and a
            // youth gets first plus last name.
            foreach (MemName fm in rsvpFor)
            {
                if (fm.MemId == _info.MyMemberData.MyMember.MemId)
                {
                    fm.MemDisplayName = Resources.Translations.AppResources.Myself;
                }
                else if (fm.MemAdult)
                {
                    fm.MemDisplayName = fm.MemTitle + " " + fm.MemLast;
                }
                else
                {
                    fm.MemDisplayName = fm.MemFirst + " " + fm.MemLast;
                }
            }
            return rsvpFor;
        }

        /// <summary>
        /// Adds the youth's parents, or only specifcParentMemId when it is non-zero, to the group
        /// as read-only members; returns an empty string on success or when no parent list was
        /// fetched, and the model's error text on the first failed insert.
        /// </summary>
        internal async Task<string> CopyInParents(int groId, int youthMemId, int specifcParentMemId = 0)
        {
            List<Member>? parentList = await GetFamilyMembers(Constants.QueryJoins.Parents, youthMemId);
            if (parentList == null)
            {
                return string.Empty;
            }
            foreach (Member parent in parentList)
            {
                if (specifcParentMemId == 0 || parent.MemId == specifcParentMemId)
                {
                    GroupMember parenGrpMem = await Info.NewGroupMember(_info);
                    parenGrpMem.GrmGroId = groId;
                    parenGrpMem.GrmMemId = parent.MemId;
                    parenGrpMem.GrmReadonly = true;
                    // A successful Fetch means the parent already belongs to the group, so only
                    // absent parents are inserted and signalled.
                    if (!await parenGrpMem.Fetch())
                    {
                        // GrmReadonly true converts to 1 for the join's integer argument; parents
                        // inserted before a failure stay in the group.
                        if (!await parenGrpMem.Join(Constants.QueryJoins.InsertGroupAdultMember, parenGrpMem.GrmGroId, parenGrpMem.GrmMemId, Convert.ToInt32(parenGrpMem.GrmReadonly), _info.MyMemberData.MyMember.MemId))
                        {
                            return parenGrpMem.ErrorMessage;
                        }
                        // Sends one transient SignalR message per inserted parent, carrying "G",
                        // the group key and the parent's id.
                        await _info.SignalrSendTransient("G", "Group" + groId, parent.MemId);
                    }
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Name record held in the unit name cache and handed to views; MemDisplayName, MemReadonly and
    /// MemSelected are set by callers for each use.
    /// </summary>
    public class MemName
    {
        public bool MemAdult { get; set; }
        public int MemId { get; set; }
        public string MemTitle { get; set; }
        public string MemFirst { get; set; }
        public string MemLast { get; set; }
        public string MemDisplayName { get; set; } //For RSVP display
        public bool MemReadonly { get; set; } //For group add
        public bool MemSelected { get; set; }

        /// <summary>
        /// Shallow copy; since every property is a value or a string, setting a property on the
        /// copy leaves the original unchanged.
        /// </summary>
        public MemName Clone()
        {
            return (MemName)this.MemberwiseClone();
        }
    }
}
