/*
 * Static helpers: a chat-master check, a phone hash that keeps the first three digits readable,
 * and handlers for push notification events. The handlers read the static Info and JalsaLorService
 * properties, so both must be set before a notification arrives.
 */
using OneSignalSDK.DotNet.Core;
using OneSignalSDK.DotNet.Core.Notifications;
using JalsaLor.Maui.Model;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

using JalsaLor.Common;
using JalsaLor.Models;
using JalsaLor.Maui.ViewModel;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.Resources.Translations;

namespace JalsaLor.Maui.Helpers
{
    internal class Shared
    {
        internal static bool IsChatMaster(Info info)
        {
            // A missing link anywhere in the chain counts as not a chat master, so callers need no
            // null checks of their own.
            if ((info == null) || (info.MyMemberData == null) || (info.MyMemberData.MyMember == null) || (info.MyMemberData.MyMember.MemChatmaster == false))
            {
                return false;
            }
            return true;
        }

        internal static string GetFirstChars(string chars, int max)
        {
            if (chars == null)
            {
                return null;
            }
            // Returns at most max leading characters: ("abcdef", 3) gives "abc", and ("ab", 3)
            // gives "ab".
            return chars.Substring(0, Math.Min(max, chars.Length));
        }

        /// <summary>
        /// For "5551234567" the result is "555" followed by the 64 lowercase hex digits of the
        /// SHA-256 of "1234567". Inputs of one to three characters come back unchanged, and null or
        /// empty gives null.
        /// </summary>
        internal static string ComputePhoneHash(string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return null;
            }
            string firstThreeNumbers = GetFirstChars(phoneNumber, 3);
            if (phoneNumber.Length < 4)
            {
                return firstThreeNumbers;
            }
            string remainingNumbers = phoneNumber.Substring(3);
            using SHA256 sha256 = SHA256.Create();
            byte[] bytes = Encoding.UTF8.GetBytes(remainingNumbers);
            byte[] hash = sha256.ComputeHash(bytes);
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(firstThreeNumbers);
            for (int i = 0; i < hash.Length; i++)
            {
                stringBuilder.Append(hash[i].ToString("x2"));
            }
            return stringBuilder.ToString();
        }

        internal static Info Info { get; set; }
        internal static JalsaLorService JalsaLorService { get; set; }


        internal static async void OnNotificationsClick(object sender, NotificationClickedEventArgs e)
        {
            Notification notification = e.Notification;
            // Only notifications with a "UnitEvent" entry navigate. Its value must be a string
            // holding an integer event id, which is stored as EditedEvent before the events page
            // is opened.
            if (notification.AdditionalData.ContainsKey("UnitEvent"))
            {
                string key = (string)(notification.AdditionalData["UnitEvent"]);
                JalsaLorService.LogToServer("Notification key: " + key, "OnNotificationsClick");
                Info.MyMemberData.EditedEvent = int.Parse(key);
                await Shell.Current.GoToAsync("//EventsPage");
            }
        }

        internal static void OnNotificationWillShow(object sender, NotificationWillDisplayEventArgs e)
        {
            Notification note = e.Notification;
            // Queues the alert on the main thread, where UI calls such as DisplayAlert must run.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.DisplayAlert(AppResources.NotificationReceived + " " + note.Title, note.Body, AppResources.OK);
            });
        }

    }
}
