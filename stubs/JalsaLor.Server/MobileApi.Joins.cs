// Stand-in for the JalsaLor back-end (not part of the app): the server side joins that
// BaseModel.Join asks for (JalsaLor.Common.Constants.QueryJoins).
using JalsaLor.Common;
using JalsaLor.Models;

namespace JalsaLor.Server
{
    public partial class MobileApi
    {
        /// <summary>
        /// Join turns a QueryJoins value and its integer parameters into rows in the same
        /// header-plus-rows shape that Rows builds, calling GroupsOf, Messages, Family, Linked or
        /// InsertGroupMember for the larger cases; a parameter that is not supplied throws an
        /// exception naming it. Messages refuses a group with a non-adult member and fewer than two
        /// adults, and pages from a boundary given in seconds since 2000, forward or backward,
        /// ordered by sent time then sequence. Family grows the member set through YouthParent
        /// links until a pass adds nothing.
        /// </summary>
        private List<List<string>> Join(Constants.QueryJoins join, List<int> parms)
        {
            int Parm(int index)
            {
                return index < parms.Count ? parms[index] : throw new InvalidOperationException($"{join}: missing JoinParm{index + 1}");
            }

            switch (join)
            {
                case Constants.QueryJoins.GroupByMemId:
                    return GroupsOf(Parm(0));
                case Constants.QueryJoins.MessagesForward:
                case Constants.QueryJoins.MessagesBackward:
                    return Messages(Parm(0), Parm(1), Parm(2), join == Constants.QueryJoins.MessagesForward);
                case Constants.QueryJoins.UnitMembers:
                    return Rows(typeof(Member), _store.Rows<Member>().Where(m => m.MemUniId == Parm(0)));
                case Constants.QueryJoins.FamilyMembers:
                    return Rows(typeof(Member), Family(Parm(0)));
                case Constants.QueryJoins.Parents:
                    return Rows(typeof(Member), Linked(_store.Rows<YouthParent>().Where(y => y.YouMemId == Parm(0)).Select(y => y.YouParentMemId)));
                case Constants.QueryJoins.ChildrenNeedingPhoneNumbers:
                    return Rows(typeof(Member), Linked(_store.Rows<YouthParent>().Where(y => y.YouParentMemId == Parm(0)).Select(y => y.YouMemId))
                        .Where(m => string.IsNullOrEmpty(m.MemPhoneIndex)));
                case Constants.QueryJoins.InsertGroupAdultMember:
                    return InsertGroupMember(Parm(0), Parm(1), Parm(2) != 0, Parm(3));
                case Constants.QueryJoins.DeleteGroupAdultMember:
                    _store.Table(nameof(GroupMember)).RemoveAll(r => ((GroupMember)r).GrmGroId == Parm(0) && ((GroupMember)r).GrmMemId == Parm(1));
                    return Rows(typeof(GroupMember), new GroupMember[0]);
                case Constants.QueryJoins.CheckAdultCount:
                    Group group = _store.Rows<Group>().FirstOrDefault(g => g.GroId == Parm(0)) ?? throw NotFound(typeof(Group));
                    return Rows(typeof(Group), new[] { group });
                default:
                    throw new InvalidOperationException("Unknown join " + join);
            }
        }

        /// <summary>The member's groups, each with the member's GrmReadonly as an extra column.</summary>
        private List<List<string>> GroupsOf(int memId)
        {
            List<List<string>> rows = Rows(typeof(Group), new Group[0]);
            rows[0].Add(nameof(GroupMember.GrmReadonly));
            foreach (GroupMember groupMember in _store.Rows<GroupMember>().Where(g => g.GrmMemId == memId))
            {
                Group group = _store.Rows<Group>().FirstOrDefault(g => g.GroId == groupMember.GrmGroId);
                if (group != null)
                {
                    List<string> row = Rows(typeof(Group), new[] { group })[1];
                    row.Add(Wire.Format(groupMember.GrmReadonly));
                    rows.Add(row);
                }
            }
            return rows;
        }

        private List<List<string>> Messages(int groId, int secondsSince2000, int max, bool forward)
        {
            List<Member> members = _store.GroupMembers(groId);
            if (members.Any(m => !m.MemAdult) && members.Count(m => m.MemAdult) < 2)
            {
                throw new InvalidOperationException("LessThan2Adults");
            }
            DateTime boundary = new DateTime(2000, 1, 1).AddSeconds(secondsSince2000);
            IEnumerable<Message> messages = _store.Rows<Message>().Where(m => m.MesGroId == groId);
            messages = forward
                ? messages.Where(m => m.MesSentTime > boundary).OrderBy(m => m.MesSentTime).ThenBy(m => m.MesSeq)
                : messages.Where(m => m.MesSentTime < boundary).OrderByDescending(m => m.MesSentTime).ThenByDescending(m => m.MesSeq);
            return Rows(typeof(Message), max > 0 ? messages.Take(max) : messages);
        }

        /// <summary>The member and everyone linked to it through YouthParent, transitively.</summary>
        private List<Member> Family(int memId)
        {
            HashSet<int> family = new HashSet<int> { memId };
            bool grown = true;
            while (grown)
            {
                grown = false;
                foreach (YouthParent link in _store.Rows<YouthParent>())
                {
                    if (family.Contains(link.YouMemId) != family.Contains(link.YouParentMemId))
                    {
                        family.Add(link.YouMemId);
                        family.Add(link.YouParentMemId);
                        grown = true;
                    }
                }
            }
            return Linked(family);
        }

        private List<Member> Linked(IEnumerable<int> memIds)
        {
            HashSet<int> ids = memIds.ToHashSet();
            return _store.Rows<Member>().Where(m => ids.Contains(m.MemId)).ToList();
        }

        private List<List<string>> InsertGroupMember(int groId, int memId, bool readOnly, int byMemId)
        {
            List<BaseModel> table = _store.Table(nameof(GroupMember));
            if (table.Cast<GroupMember>().Any(g => g.GrmGroId == groId && g.GrmMemId == memId))
            {
                throw new InvalidOperationException("Duplicate key");
            }
            GroupMember groupMember = new GroupMember { GrmGroId = groId, GrmMemId = memId, GrmReadonly = readOnly };
            Stamp(groupMember, byMemId);
            table.Add(groupMember);
            return Rows(typeof(GroupMember), new[] { groupMember });
        }
    }
}
