/*
 * Wraps one shared GeoIp lookup whose loading starts once, in the static constructor. Callers
 * await InitializeAsync, which returns that same task, before they resolve addresses.
 */
using System.Net;

namespace Torrent
{
    class GeoIP
    {
        static CommonLib.GeoIp instance;

        static readonly System.Threading.Tasks.Task init;

        static GeoIP()
        {
            init = InitializeInternalAsync();
        }

        static async System.Threading.Tasks.Task InitializeInternalAsync()
        {
            instance = CommonLib.GeoIp.get();

            await instance.InitAsync();
        }

        public static System.Threading.Tasks.Task InitializeAsync()
        {
            return init;
        }

        public static string ResolveIpToCountry(IPAddress address)
        {
            try
            {
                return instance.ResolveIpToCountry(address);
            }
            catch
            {
                // Any failure gives the code "ZZ". This includes a call made while instance is
                // still null.
                return "ZZ"; // Unknown, somewhere near the Bermuda Triangle...
            }
        }
    }
}
