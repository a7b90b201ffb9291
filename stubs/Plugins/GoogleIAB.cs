// Stand-in for the Google in-app billing plug-in: a purchase always fails, unless a test called SetPaidForTest(true).
using System;
using System.Collections.Generic;

public static class GoogleIAB
{
	public static event Action<string> purchaseSucceededEvent;
	/// <summary>Raised with the reason.</summary>
	public static event Action<string> purchaseFailedEvent;

	/// <summary>Every SKU asked for, in order.</summary>
	public static readonly List<string> Purchases = new List<string>();

	static bool sPaid;

	/// <summary>For tests only: makes the following purchases succeed (true) or fail (false).</summary>
	public static void SetPaidForTest(bool paid) { sPaid = paid; }

	/// <summary>Answers at once through purchaseSucceededEvent(sku) or purchaseFailedEvent(error).</summary>
	public static void purchaseProduct(string sku)
	{
		Purchases.Add(sku);
		if (sPaid)
		{
			if (purchaseSucceededEvent != null)
				purchaseSucceededEvent(sku);
		}
		else if (purchaseFailedEvent != null)
			purchaseFailedEvent("Payment not made: billing is a stand-in");
	}
}
