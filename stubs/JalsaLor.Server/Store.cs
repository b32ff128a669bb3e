// Stand-in for the JalsaLor back-end (not part of the app): the in-memory database, one list
// of model instances per table, seeded from a JSON file; also tokens and one-time passwords.
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using JalsaLor.Models;

namespace JalsaLor.Server
{
    public class Store
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, List<BaseModel>> _tables = new Dictionary<string, List<BaseModel>>();
        private readonly Dictionary<int, string> _pendingPasswords = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _issuedPasswords = new Dictionary<int, string>();

        public Store(string seedFile)
        {
            foreach (Type type in typeof(BaseModel).Assembly.GetTypes()
                .Where(t => t.Namespace == "JalsaLor.Models" && t.IsSubclassOf(typeof(BaseModel)) && !t.IsAbstract))
            {
                TableTypes[type.Name] = type;
                _tables[type.Name] = new List<BaseModel>();
            }
            if (seedFile != null && File.Exists(seedFile))
            {
                Load(seedFile);
            }
        }

        /// <summary>Model type per table name.</summary>
        public Dictionary<string, Type> TableTypes { get; } = new Dictionary<string, Type>();

        /// <summary>Lock taken around every read and change of the tables.</summary>
        public object SyncRoot
        {
            get { return _lock; }
        }

        /// <summary>The last one-time password issued for a member, null if none (the "SMS inbox").</summary>
        public string OneTimePassword(int memId)
        {
            lock (_lock)
            {
                return _issuedPasswords.TryGetValue(memId, out string password) ? password : null;
            }
        }

        /// <summary>A snapshot of a table's records (the stored instances themselves).</summary>
        public List<T> All<T>() where T : BaseModel
        {
            lock (_lock)
            {
                return _tables[typeof(T).Name].Cast<T>().ToList();
            }
        }

        /// <summary>Adds a record as is (no ids or update stamps assigned).</summary>
        public void Add(BaseModel record)
        {
            lock (_lock)
            {
                _tables[record.TableName].Add(record);
            }
        }

        // The members below expect the caller to hold SyncRoot.

        internal List<BaseModel> Table(string name)
        {
            return _tables[name];
        }

        internal List<T> Rows<T>() where T : BaseModel
        {
            return _tables[typeof(T).Name].Cast<T>().ToList();
        }

        internal Member Member(int memId)
        {
            return Rows<Member>().FirstOrDefault(m => m.MemId == memId);
        }

        internal bool ValidToken(int memId, string token)
        {
            Member member = Member(memId);
            return member != null && !string.IsNullOrEmpty(token) && member.MemToken == token;
        }

        internal List<Member> GroupMembers(int groId)
        {
            HashSet<int> ids = Rows<GroupMember>().Where(g => g.GrmGroId == groId).Select(g => g.GrmMemId).ToHashSet();
            return Rows<Member>().Where(m => ids.Contains(m.MemId)).ToList();
        }

        internal short AdultCount(int groId)
        {
            return (short)GroupMembers(groId).Count(m => m.MemAdult);
        }

        /// <summary>Gives the member a new token good for 30 days.</summary>
        internal void IssueToken(Member member)
        {
            member.MemToken = Guid.NewGuid().ToString("N");
            member.MemLastTokenExpirationTime = Wire.Seconds(DateTime.UtcNow.AddDays(30));
        }

        internal string IssuePassword(Member member)
        {
            string password = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            _pendingPasswords[member.MemId] = password;
            _issuedPasswords[member.MemId] = password;
            Console.WriteLine($"One-time password for member {member.MemId} ({member.MemFirst} {member.MemLast}): {password}");
            return password;
        }

        internal bool UsePassword(int memId, string password)
        {
            if (password == null || !_pendingPasswords.TryGetValue(memId, out string pending) || pending != password)
            {
                return false;
            }
            _pendingPasswords.Remove(memId);
            return true;
        }

        private void Load(string seedFile)
        {
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(seedFile));
            foreach (JsonProperty table in document.RootElement.EnumerateObject())
            {
                Type type = TableTypes[table.Name];
                foreach (JsonElement element in table.Value.EnumerateArray())
                {
                    BaseModel record = (BaseModel)Activator.CreateInstance(type, "");
                    foreach (JsonProperty value in element.EnumerateObject())
                    {
                        PropertyInfo property = type.GetProperty(value.Name)
                            ?? throw new InvalidDataException($"{seedFile}: {table.Name} has no property {value.Name}");
                        property.SetValue(record, JsonSerializer.Deserialize(value.Value.GetRawText(), property.PropertyType));
                    }
                    _tables[table.Name].Add(record);
                }
            }
        }
    }
}
