/*
 * Clears the app's web and on-disk state. Cookies and web storage are cleared through the WebView
 * singletons. Then every entry in the app's data directory except "lib" is deleted recursively.
 * That directory is found as the parent of the cache directory. deleteFile walks each tree
 * depth-first, so directories are emptied before their own Delete call.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using VirtualTracker.Common.Interface;

namespace VirtualTracker.Droid
{
    public class ClearCookies : IClearCookies
    {
        public void ClearAllCookies()
        {
            CookieManager.Instance.RemoveAllCookie();
            // Remove session cookies
            CookieManager.Instance.RemoveSessionCookie();

            // Flush writes the cookie removals to persistent storage so they are not kept only in
            // memory.
            CookieManager.Instance.Flush();
            WebStorage.Instance.DeleteAllData();

            clearApplicationData (Android.App.Application.Context);
        }

        public void clearApplicationData(Context context)
        {
            File cache = context.CacheDir;
            // The parent of CacheDir is the app's data root, e.g. a cache dir "<root>/cache"
            // yields "<root>", so the cache itself is among the children removed below.
            File appDir = new File(cache.Parent);
            if (appDir.Exists())
            {
                String[] children = appDir.List();
                foreach (String s in children)
                {
                    // Only the "lib" child is kept; every other child, file or folder, is deleted.
                    if (!s.Equals("lib"))
                    {
                        deleteFile(new File(appDir, s));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only if this file and everything beneath it were deleted; a null file
        /// counts as success.
        /// </summary>
        public static Boolean deleteFile(File file)
        {
            Boolean deletedAll = true;
            if (file != null)
            {
                if (file.IsDirectory)
                {
                    String[] children = file.List();
                    for (int i = 0; i < children.Length; i++)
                    {
                        // The recursive call comes first in the && so every child is still
                        // attempted after an earlier failure; with deletedAll first, a false would
                        // short-circuit and skip the remaining children.
                        deletedAll = deleteFile(new File(file, children[i])) && deletedAll;
                    }
                }
                // Delete runs after the children are gone, since a non-empty directory cannot be
                // removed.
                deletedAll = file.Delete() && deletedAll;
            }

            return deletedAll;
        }
    }
}
