// Stand-in for the JalsaLor back-end (not part of the app): the SignalR hub at /chat that
// relays chat messages to the connections subscribed to a group ("G" + group id).
using System.Text.Json;
using JalsaLor.Models;
using Microsoft.AspNetCore.SignalR;

namespace JalsaLor.Server
{
    public class ChatHub : Hub
    {
        private readonly Store _store;

        public ChatHub(Store store)
        {
            _store = store;
        }

        /// <summary>args: memId, token, then the ids of the groups to listen to.</summary>
        public async Task Subscribe(string[] args)
        {
            if (args == null || args.Length < 2 || !int.TryParse(args[0], out int memId))
            {
                throw new HubException("Invalid Access");
            }
            HashSet<int> allowed;
            lock (_store.SyncRoot)
            {
                if (!_store.ValidToken(memId, args[1]))
                {
                    throw new HubException("Invalid Access");
                }
                allowed = _store.Rows<GroupMember>().Where(g => g.GrmMemId == memId).Select(g => g.GrmGroId).ToHashSet();
                int uniId = _store.Member(memId).MemUniId;
                allowed.UnionWith(_store.Rows<Unit>().Where(u => u.UniId == uniId).Select(u => u.UniGroId));
            }
            foreach (string arg in args.Skip(2))
            {
                if (int.TryParse(arg, out int groId) && allowed.Contains(groId))
                {
                    await Groups.AddToGroupAsync(Context.ConnectionId, "G" + groId);
                }
            }
        }

        /// <summary>Relays a message (a serialized Dictionary&lt;string, string&gt;) to its group.</summary>
        public async Task SendMessage(string json)
        {
            Dictionary<string, string> dict = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            if (dict == null || !dict.TryGetValue(Message.MessageKey.GroupId, out string groId))
            {
                throw new HubException("Message without group");
            }
            await Clients.Group("G" + groId).SendAsync("MessageReceived", json);
        }
    }
}
