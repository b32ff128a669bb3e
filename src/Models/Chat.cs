/*
 * Plain data holder for one chat entry. It does not derive from BaseModel, so the
 * reflection-driven server calls do not apply to it.
 */
using System.Runtime;

namespace JalsaLor.Models
{
    public class Chat
    {
        public const string ChatList = "ChatList";
        public string ChaName { get; set; }

        public int ChaGroId { get; set; }

        public bool ChaHasMessage { get; set; }

        public string ChaLastMessageUser { get; set; }

        public string ChaLastMessageDatetime { get; set; }

        public string ChaLastMessagetext { get; set; }

        public bool ChaDiskOutOfSynch { get; set; }

        public bool ChaUsed { get; set; }
    }

}
