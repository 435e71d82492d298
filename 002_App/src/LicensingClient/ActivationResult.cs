using System;
using Devart.LicensingService;
using Devart.Shell;
using LicenseClient;

namespace LicensingClient
{
	/// <summary>
	/// Activation, deactivation and licence status of products through the licence service.
	/// </summary>
	internal interface ILicenseService
	{
		ActivationResult Activate(LicenseRequestContext sn, IProductInfo product, string codeSite, System.Threading.CancellationToken token, bool useMachineCard);
		ActivationResult DeactivateOnline(LicenseRequestContext sn, IProductInfo product, string siteCode, string fileName, System.Threading.CancellationToken token);
		LisenseStatus CheckStatus(LicenseRequestContext serialnumber, IProductInfo product, string sitecode, string machineid);
	}

	/// <summary>
	/// The outcome of an activation: success, or the message that says why not.
	/// </summary>
	internal class ActivationResult
	{
		public bool Success { get; set; }

		public string ErrorMessage { get; set; }

		public static ActivationResult CreateSuccess()
		{
			return new ActivationResult { Success = true };
		}
	}

	/// <summary>
	/// A product whose licence status changed, with the value the change was made for.
	/// </summary>
	internal class ProductStatusEventArgs : EventArgs
	{
		public ProductStatusEventArgs(IProductInfo product, string fileName)
			: this(product, fileName, false)
		{
		}

		public ProductStatusEventArgs(IProductInfo product, string fileName, bool fromCard)
		{
			Product = product;
			FileName = fileName;
			FromCard = fromCard;
		}

		public IProductInfo Product { get; private set; }

		public string FileName { get; private set; }

		public bool FromCard { get; private set; }
	}
}
