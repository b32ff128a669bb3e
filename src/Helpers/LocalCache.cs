/*
 * Reads a locally cached JSON copy of server data when the device has no internet access, so pages
 * can still show something offline. Each cache name maps to one file in the app's cache directory,
 * and a null result tells the caller to go to the server instead.
 */
using System.Text.Json;

using JalsaLor.Common;
using JalsaLor.Models;
using JalsaLor.Maui.Resources.Translations;
using FileSystem = Microsoft.Maui.Storage.FileSystem;

namespace JalsaLor.Maui.Helpers
{
    internal class LocalCache
    {
        internal static void PostFetchList<T>(string cacheName, List<T> listEvents)
        {

        }

        /// <summary>
        /// When online it returns null so the caller fetches live data. When offline it returns the
        /// cached list if the file exists, or shows an alert and returns an empty list if it
        /// doesn't. Any exception, such as unreadable JSON, also yields null.
        /// </summary>
        internal static async Task<List<T>> PreFetchList<T>(IConnectivity connectivity, string cacheName) 
        {
            try
            {
                // For cacheName "Events" the file is named "JalsaLorEventsCache".
                string path = Path.Combine(FileSystem.Current.CacheDirectory, "JalsaLor" + cacheName + "Cache");
                if (connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    if (File.Exists(path))
                    {
                        return JsonSerializer.Deserialize<List<T>>((File.ReadAllText(path)));
                    }
                    else
                    {
                        await Shell.Current.DisplayAlert(AppResources.NoConnectivity, AppResources.PleaseCheckInternet, AppResources.OK);
                        return new List<T>();
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        internal static void PostFetchObject(string cacheName, object listEvents)
        {

        }

        /// <summary>
        /// Works like PreFetchList, except that offline with no cache file it returns null after
        /// the alert, so null alone can't tell online from offline without a cache.
        /// </summary>
        internal static async Task<object> PreFetchObject<T>(IConnectivity connectivity, string cacheName)
        {
            try
            {
                string path = Path.Combine(FileSystem.Current.CacheDirectory, "JalsaLor" + cacheName + "Cache");
                if (connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    if (File.Exists(path))
                    {
                        return JsonSerializer.Deserialize<T>((File.ReadAllText(path)));
                    }
                    else
                    {
                        await Shell.Current.DisplayAlert(AppResources.NoConnectivity, AppResources.PleaseCheckInternet, AppResources.OK);
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

    }
}
