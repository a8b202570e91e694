/*
 * Loads one BitmapImage per country code on demand and caches it. The image folder URI comes from
 * the app resource "FlagsPath", or from a fixed app-package path when that resource is missing.
 */
using System;
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media.Imaging;

namespace Torrent
{
    /// <summary>
    /// Flag loading helper
    /// </summary>
    class Flags
    {
        public static readonly Flags Instance;

        static Flags()
        {
            Instance = new Flags();

            object o;
            // This runs on first use of Flags, so the app's resources must already be loaded by
            // then.
            flagPath = App.Current.Resources.TryGetValue("FlagsPath", out o) ? (string)o : "ms-appx:///Torrent/Assets/Flags/Rounded/";
        }

        Dictionary<string, BitmapImage> cache = new Dictionary<string, BitmapImage>();

        public BitmapImage this[string code]
        {
            get
            {
                BitmapImage val;

                // The image for a code is built once; each later request for the same code returns
                // that same instance.
                if (!cache.TryGetValue(code, out val))
                {
                    val = new BitmapImage(new Uri(flagPath + code + ".png"));
                    cache.Add(code, val);
                }

                return val;
            }
        }

        static string flagPath;
    }
}
