// Stand-in for the JalsaLor back-end (not part of the app): POST /Mobile/, the verbs of
// BaseModel's protocol (Ping, Insert, Update, Delete, Fetch, Query, Select, Access).
using System.Reflection;
using System.Text.Json;
using JalsaLor.Common;
using JalsaLor.Models;
using Microsoft.AspNetCore.SignalR;

namespace JalsaLor.Server
{
    public partial class MobileApi
    {
        /// <summary>
        /// Handle runs Dispatch under the store's lock, turns any exception into a one-cell reply
        /// holding its message, and only after the lock is released sends the message pushes that
        /// Insert queued to the hub group "G" plus the group id. Dispatch reads the identity row
        /// (token and member id), a row of names headed by a table or join name and a row of values
        /// headed by the verb; Ping, token refresh, phone lookup and login are answered before the
        /// token check, and a Log insert skips it. Replies are built by Rows: a header of field
        /// names and one formatted row per record.
        /// </summary>
        private readonly Store _store;
        private readonly IHubContext<ChatHub> _hub;

        public MobileApi(Store store, IHubContext<ChatHub> hub)
        {
            _store = store;
            _hub = hub;
        }

        /// <summary>Answers one request; errors come back as a single row with a single cell.</summary>
        public async Task<List<List<string>>> Handle(List<List<string>> request)
        {
            List<(int GroId, string Json)> pushes = new List<(int, string)>();
            List<List<string>> reply;
            try
            {
                lock (_store.SyncRoot)
                {
                    reply = Dispatch(request, pushes);
                }
            }
            catch (Exception exc)
            {
                return new List<List<string>> { new List<string> { exc.Message } };
            }
            foreach ((int groId, string json) in pushes)
            {
                await _hub.Clients.Group("G" + groId).SendAsync("MessageReceived", json);
            }
            return reply;
        }

        private List<List<string>> Dispatch(List<List<string>> request, List<(int, string)> pushes)
        {
            if (request == null || request.Count < 3 || request.Take(3).Any(r => r == null || r.Count == 0)
                || request[0].Count < 3 || request[0][0] != "Identity")
            {
                throw new InvalidOperationException("Bad request");
            }
            string token = request[0][1];
            int memId = int.TryParse(request[0][2], out int id) ? id : 0;
            List<string> names = request[1];
            List<string> values = request[2];
            string verb = values[0];
            if (verb == "Ping")
            {
                return new List<List<string>> { new List<string> { "Ping", "OK" } };
            }
            Dictionary<string, string> sent = new Dictionary<string, string>();
            for (int cx = 1; cx < names.Count; cx++)
            {
                if (!string.IsNullOrEmpty(names[cx]))
                {
                    sent[names[cx]] = cx < values.Count ? values[cx] : null;
                }
            }

            if (!_store.TableTypes.TryGetValue(names[0] ?? string.Empty, out Type type))
            {
                if (verb == "Query" && Enum.TryParse(names[0], out Constants.QueryJoins join) && Enum.IsDefined(join))
                {
                    CheckIdentity(memId, token);
                    return Join(join, values.Skip(1).Select(v => int.Parse(v)).ToList());
                }
                throw new InvalidOperationException("Unknown table " + names[0]);
            }
            if (type == typeof(Member) && verb == "Query" && sent.ContainsKey("MemId") && sent.ContainsKey("MemToken"))
            {
                return RefreshToken(sent);
            }
            if (type == typeof(Member) && verb == "Query" && sent.ContainsKey("MemPhoneIndex"))
            {
                return LookupPhone(sent["MemPhoneIndex"]);
            }
            if (type == typeof(AuthUser) && verb == "Select")
            {
                return Login(sent);
            }
            if (!(type == typeof(Log) && verb == "Insert"))
            {
                CheckIdentity(memId, token);
            }
            switch (verb)
            {
                case "Insert":
                    return Insert(type, sent, memId, pushes);
                case "Update":
                    return Update(type, sent, memId);
                case "Delete":
                    Delete(type, Find(type, sent) ?? throw NotFound(type));
                    return new List<List<string>> { new List<string> { "Deleted", "1" } };
                case "Fetch":
                    return Rows(type, new[] { Find(type, sent) ?? throw NotFound(type) });
                case "Query":
                    return Query(type, sent);
                case "Access":
                    return Access(memId);
                default:
                    throw new InvalidOperationException($"Unknown verb {verb} for {type.Name}");
            }
        }

        private void CheckIdentity(int memId, string token)
        {
            if (!_store.ValidToken(memId, token))
            {
                throw new InvalidOperationException("Invalid Access");
            }
        }

        private static Exception NotFound(Type type)
        {
            return new InvalidOperationException(type.Name + " not found");
        }

        private List<List<string>> Insert(Type type, Dictionary<string, string> sent, int memId, List<(int, string)> pushes)
        {
            BaseModel record = (BaseModel)Activator.CreateInstance(type, "");
            Assign(record, sent, false);
            List<BaseModel> table = _store.Table(type.Name);
            PropertyInfo id = Wire.Keys(type).FirstOrDefault(p => p.Name == Wire.Prefix(type) + "Id" && p.PropertyType == typeof(int));
            if (id != null)
            {
                int max = table.Select(r => (int)id.GetValue(r)).DefaultIfEmpty(0).Max();
                id.SetValue(record, (type == typeof(Member) ? Math.Max(max, 1) : max) + 1);
            }
            if (record is Message message)
            {
                message.MesSeq = (short)table.Cast<Message>().Count(m => m.MesGroId == message.MesGroId && m.MesSentTime == message.MesSentTime);
            }
            List<PropertyInfo> keys = Wire.Keys(type);
            if (keys.Count > 0 && table.Any(r => keys.All(k => Equals(k.GetValue(r), k.GetValue(record)))))
            {
                throw new InvalidOperationException("Duplicate key");
            }
            Stamp(record, memId);
            table.Add(record);
            Push(record, pushes);
            return Rows(type, new[] { record });
        }

        private List<List<string>> Update(Type type, Dictionary<string, string> sent, int memId)
        {
            BaseModel record = Find(type, sent) ?? throw NotFound(type);
            Assign(record, sent, true);
            Stamp(record, memId);
            return Rows(type, new[] { record });
        }

        private void Delete(Type type, BaseModel record)
        {
            _store.Table(type.Name).Remove(record);
            if (record is Member member)
            {
                _store.Table(nameof(GroupMember)).RemoveAll(r => ((GroupMember)r).GrmMemId == member.MemId);
                _store.Table(nameof(YouthParent)).RemoveAll(r => ((YouthParent)r).YouMemId == member.MemId || ((YouthParent)r).YouParentMemId == member.MemId);
                _store.Table(nameof(UnitEventParticipant)).RemoveAll(r => ((UnitEventParticipant)r).UepMemId == member.MemId);
            }
            if (record is Group group)
            {
                _store.Table(nameof(GroupMember)).RemoveAll(r => ((GroupMember)r).GrmGroId == group.GroId);
            }
        }

        private List<List<string>> Query(Type type, Dictionary<string, string> sent)
        {
            List<PropertyInfo> filters = sent.Keys
                .Select(name => Wire.Field(type, name) ?? throw new InvalidOperationException($"Unknown field {name}"))
                .ToList();
            return Rows(type, _store.Table(type.Name).Where(r => filters.All(p => Wire.Matches(p, r, sent[p.Name]))));
        }

        private List<List<string>> RefreshToken(Dictionary<string, string> sent)
        {
            Member member = int.TryParse(sent["MemId"], out int memId) ? _store.Member(memId) : null;
            if (member == null || string.IsNullOrEmpty(member.MemToken) || member.MemToken != sent["MemToken"])
            {
                throw new InvalidOperationException("Invalid Access");
            }
            _store.IssueToken(member);
            if (sent.TryGetValue("MemVersion", out string version))
            {
                member.MemVersion = version == Wire.Null ? null : version;
            }
            List<PropertyInfo> fields = Wire.OutFields(typeof(Member));
            fields.Add(Wire.Field(typeof(Member), nameof(Member.MemToken)));
            return Rows(typeof(Member), new[] { member }, fields);
        }

        private List<List<string>> LookupPhone(string phoneIndex)
        {
            List<Member> members = _store.Rows<Member>()
                .Where(m => !string.IsNullOrEmpty(phoneIndex) && m.MemPhoneIndex == phoneIndex).ToList();
            if (members.Count == 1)
            {
                _store.IssuePassword(members[0]);
            }
            List<PropertyInfo> fields = new[] { "MemId", "MemFirst", "MemLast" }.Select(n => Wire.Field(typeof(Member), n)).ToList();
            return Rows(typeof(Member), members, fields);
        }

        private List<List<string>> Login(Dictionary<string, string> sent)
        {
            string name = sent.GetValueOrDefault("AutName");
            string password = sent.GetValueOrDefault("AutPasswordXam");
            Member member = _store.Rows<Member>()
                .FirstOrDefault(m => !string.IsNullOrEmpty(name) && m.MemPhoneIndex == name && _store.UsePassword(m.MemId, password))
                ?? throw new InvalidOperationException("Invalid one-time password");
            _store.IssueToken(member);
            AuthUser user = new AuthUser
            {
                AutId = member.MemId.ToString(),
                AutName = name,
                AutAccessToken = member.MemToken,
                AutLockoutEnd = member.MemLastTokenExpirationTime.Value
            };
            List<PropertyInfo> fields = new[] { "AutId", "AutName", "AutAccessToken", "AutLockoutEnd" }
                .Select(n => Wire.Field(typeof(AuthUser), n)).ToList();
            return Rows(typeof(AuthUser), new[] { user }, fields);
        }

        private List<List<string>> Access(int memId)
        {
            Member member = _store.Member(memId);
            AccessObj access = new AccessObj
            {
                AccGoodUntil = member.MemLastTokenExpirationTime ?? Wire.Seconds(DateTime.UtcNow.AddDays(30)),
                AccMemId = member.MemId,
                AccUniId = member.MemUniId,
                AccMemAdult = member.MemAdult
            };
            return Rows(typeof(AccessObj), new[] { access });
        }

        /// <summary>Finds the record whose [FetchKey] fields have the values sent.</summary>
        private BaseModel Find(Type type, Dictionary<string, string> sent)
        {
            List<PropertyInfo> keys = Wire.Keys(type).Where(k => sent.ContainsKey(k.Name)).ToList();
            if (keys.Count == 0)
            {
                return null;
            }
            return _store.Table(type.Name).FirstOrDefault(r => keys.All(k => Wire.Matches(k, r, sent[k.Name])));
        }

        private static void Assign(BaseModel record, Dictionary<string, string> sent, bool update)
        {
            foreach (KeyValuePair<string, string> pair in sent)
            {
                PropertyInfo property = Wire.Field(record.GetType(), pair.Key);
                if (property == null || property.Name == nameof(Member.MemToken)
                    || (update && Wire.IsWriteOnly(property) && pair.Value == Wire.Null))
                {
                    continue;
                }
                property.SetValue(record, Wire.Parse(pair.Value, property.PropertyType));
            }
        }

        private static void Stamp(BaseModel record, int memId)
        {
            Type type = record.GetType();
            type.GetProperty(record.TablePrefix + "LastUpdateTime")?.SetValue(record, Wire.Seconds(DateTime.Now));
            type.GetProperty(record.TablePrefix + "LastUpdateUser")?.SetValue(record, memId);
        }

        /// <summary>Queues the "MessageReceived" push of an inserted message (a deletion reaches the others as a purge message).</summary>
        private void Push(BaseModel record, List<(int, string)> pushes)
        {
            if (record is Message message)
            {
                Dictionary<string, string> dict = message.GetDict();
                dict[Message.MessageKey.DatetimeSeq] = message.MesSeq.ToString();
                dict[Message.MessageKey.GroupSeq] = _store.Rows<Message>().Count(m => m.MesGroId == message.MesGroId).ToString();
                pushes.Add((message.MesGroId, JsonSerializer.Serialize(dict)));
            }
        }

        /// <summary>A header row of field names and a row per record, with the computed fields filled in.</summary>
        private List<List<string>> Rows(Type type, IEnumerable<BaseModel> records, List<PropertyInfo> fields = null)
        {
            fields ??= Wire.OutFields(type);
            List<List<string>> rows = new List<List<string>> { fields.Select(p => p.Name).ToList() };
            foreach (BaseModel record in records)
            {
                if (record is Group group)
                {
                    group.GroAdultCount = _store.AdultCount(group.GroId);
                }
                if (record is GroupMember groupMember)
                {
                    groupMember.GrmMemAdult = _store.Member(groupMember.GrmMemId)?.MemAdult ?? false;
                }
                rows.Add(fields.Select(p => Wire.Format(p.GetValue(record))).ToList());
            }
            return rows;
        }
    }
}
