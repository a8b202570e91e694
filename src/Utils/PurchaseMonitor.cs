/*
 * Singleton that checks and buys in-app products through the Store license information. Every
 * check first awaits the task started in the constructor. PayProductAsync returns early if the
 * product is already active; otherwise it requests the purchase, checks again, and raises
 * ProductPurchased only when that check succeeds. Invoke runs a success or fail callback based on
 * the check.
 */
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.Store;
using Common;

namespace Torrent.Utils
{
	public class PurchaseMonitor
	{
		private LicenseInformation LicenceInfo = CurrentApp.LicenseInformation;
		private Task init;

		public event EventHandler<string> ProductPurchased;

		private PurchaseMonitor()
		{
			this.init = this.InitializeAsync();
		}

		public static readonly PurchaseMonitor Instance = new PurchaseMonitor();

		public async Task<bool> CheckProductActiveAsync(string name)
		{
			await init;
			var ppl = LicenceInfo.ProductLicenses[name];
			// A product counts as active only when a license is found and IsActive is true.
			return ppl != null && ppl.IsActive;
		}

		public async Task InitializeAsync()
		{
		}

		public async Task<bool> PayProductAsync(string name)
		{
			if (await this.CheckProductActiveAsync(name))
				return true;

			await CurrentApp.RequestProductPurchaseAsync(name, false);

			var result = await this.CheckProductActiveAsync(name);

			if (this.ProductPurchased != null && result)
				this.ProductPurchased(null, name);

			return result;
		}

		public async void Invoke(string product, Action success = null, Action fail = null)
		{
			await Task.Delay(1);

			if (await this.CheckProductActiveAsync(product))
			{
				if (success != null)
					success();
			}
			else
			{
				if (fail != null)
					fail();
			}
		}
	}
}
