// Stand-in for the app store's billing service: no payment is taken. Every purchase answers
// unpaid until a test's own call to ApprovePurchases; approved products are owned and come back
// from Restore.
using System;
using System.Collections.Generic;

namespace Billing {
	public static class Store {
		static bool approved;
		static readonly List<string> owned = new List<string>();

		public static void ApprovePurchases() => approved = true;

		public static void Purchase(string productId, Action<bool> done) {
			Console.WriteLine("Billing: " + productId + (approved ? " paid" : " unpaid"));
			if (approved) owned.Add(productId);
			done(approved);
		}

		public static void Restore(Action<string> owns) {
			Console.WriteLine("Billing: " + owned.Count + " product(s) owned");
			foreach (var productId in owned.ToArray()) owns(productId);
		}

		internal static void Reset() { approved = false; owned.Clear(); }
	}
}
