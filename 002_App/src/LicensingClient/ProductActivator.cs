using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;

using Newtonsoft.Json;

using Devart.LicensingService;
using Devart.Shell;

using LicenseClient;
using LicenseExceptions;
using Logging;
using ProductInfo;

namespace LicensingClient
{
	/// <summary>
	/// Activates products through the online licensing service.
	/// </summary>
	internal class ProductActivator : ILicenseService
	{
		/// <summary>
		/// Holds one product entry from the card file and supplies only the product details that
		/// activation needs.
		/// </summary>
		private class ProductRecord : IProductInfo
		{
			private System.Version _version;

			public string Name { get; set; }
			public string SiteCode { get; set; }
			public string Version { get; set; }
			public string Edition { get; set; }

      public BuildType BuildType
      {
        // Products read from the card file always report a release build.
        get { return BuildType.Release; }
      }

			Version IProductInfo.Version
			{
				get
				{
					// Parsed once, on first access, and cached. It stays null while Version is
					// null or empty. Malformed text such as "5.x" makes System.Version throw,
					// while "5.2.1" parses.
					if (_version == null && !string.IsNullOrEmpty(Version))
					{
						_version = new Version(Version);
					}
					return _version;
				}
			}

			public System.Drawing.Icon Icon
			{
				get { return null; }
			}

			public string GetString(ProductInfoString type)
      {
        if (type == ProductInfoString.SDCFileExtension)
          return ".jqqH3UV6";
				if (type == ProductInfoString.ShortProductName)
					return Name;
				if (type == ProductInfoString.FullProductName)
					return Name;
				if (type == ProductInfoString.SiteCode)
					return SiteCode;
				// SKU and Edition both map to the edition. Any other type gives an empty string.
				if (type == ProductInfoString.SKU || type == ProductInfoString.Edition)
					return Edition;
				if (type == ProductInfoString.Product)
					return Name;
				return string.Empty;
			}

      public System.Drawing.Image GetImage(ProductImage imageType)
      {
        return null;
      }
		}

		public ProductActivator()
		{
		}

		/// <summary>
		/// Raised after successful activation.
		/// </summary>
		public event EventHandler<ProductContext> ProductActivated;

    /// <summary>
    /// Raised after the product status has changed.
    /// </summary>
    public event EventHandler<ProductStatusEventArgs> ProductStatusChanged;
		
    /// <summary>
    /// Activates the product.
    /// </summary>
    /// <param name="sn">Serial number to activate.</param>
    /// <param name="product">Product for activation.</param>
    /// <param name="token">Cancellation token to cancel activation.</param>
    /// <param name="useMachineCard">if set to <c>true</c>, the products listed in the card file are activated.</param>
    /// <returns><see cref="ActivationResult"/> object describing result of activation.</returns>
    public ActivationResult Activate(LicenseRequestContext sn, IProductInfo product, string codeSite, CancellationToken token, bool useMachineCard)
		{
			try
			{
				LicenseGateway factory = new LicenseGateway();
				string fileName = string.Empty;
				if (useMachineCard)
				{
					fileName = sn.GetCardFileName();
				}

				bool success = false;
				if(!string.IsNullOrEmpty(fileName) && System.IO.File.Exists(fileName))
				{
					success = ActivateAll(sn, fileName, product, codeSite, factory, token);
				}
				// If ActivateAll throws, this fallback is skipped and the exception goes straight
				// to the catch below.
				if (!success)
				{
					factory.DownloadLicense(sn, codeSite, product, token);
					ProductActivated?.Invoke(this, new ProductContext(codeSite, product));
				}
			}
			catch (LicenseException ex)
			{
				ServiceManager.TraceException(this, ex);
				// A cancelled request is reported as success with no error message, so the caller
				// shows nothing.
				if (ex.InnerException is OperationCanceledException)
				{
					return ActivationResult.CreateSuccess();
				}
				return MakeActivationResult(ex, product);
			}
			return ActivationResult.CreateSuccess();
		}

		/// <summary>
		/// Sends the serial number to the licensing service and reports the new product status.
		/// </summary>
		/// <param name="sn">Serial number.</param>
		/// <param name="product">Product to process.</param>
		/// <param name="siteCode">Siteordering code of the product.</param>
		/// <param name="token">Cancellation token to cancel the operation.</param>
		/// <returns><see cref="ActivationResult"/> object describing result of the operation.</returns>
		public ActivationResult DeactivateOnline(LicenseRequestContext sn, IProductInfo product, string siteCode, 
			string fileName, CancellationToken token)
		{
			try
			{
				var factory = new LicenseGateway();
				factory.DeactivateLicense(sn, product, siteCode, fileName, token);
        ProductStatusChanged?.Invoke(this, new ProductStatusEventArgs(product, fileName));
        
        // The card file is checked only after a successful deactivation. Every product listed in
        // it then gets its own status change, flagged with true.
        string cardFilePath = sn.GetCardFileName();
        if (!string.IsNullOrEmpty(cardFilePath) && File.Exists(cardFilePath))
        {
          DeleteLicensesIn(cardFilePath, fileName);
        }
			}
			catch (LicenseException ex)
			{
				ServiceManager.TraceException(this, ex);
				if (ex.InnerException is OperationCanceledException)
				{
					return ActivationResult.CreateSuccess();
				}
				return MakeActivationResult(ex, product);
			}
			return ActivationResult.CreateSuccess();
		}

    /// <summary>
    /// Raises the status change for every product listed in the card file.
    /// </summary>
    /// <param name="cardFilePath">The card file path.</param>
    /// <param name="fileName">The value passed with the status change.</param>
    private void DeleteLicensesIn(string cardFilePath, string fileName)
    {
      List<ProductRecord> prodList = LoadProductsList(cardFilePath);
      if (prodList == null)
        return;

      foreach (ProductRecord prod in prodList)
      {
        ProductStatusChanged?.Invoke(this, new ProductStatusEventArgs(prod, fileName, true));
      }
    }

		/// <summary>
		/// Activates every product listed in the card file.
		/// </summary>
		/// <param name="sn">Serial number to activate.</param>
		/// <param name="file">The card file path.</param>
		/// <param name="product">Product for activation.</param>
		/// <param name="codeSite">Site ordering code for product.</param>
		/// <param name="factory">The licensing service client.</param>
		/// <param name="token">Cancellation token to cancel activation.</param>
		/// <returns><c>true</c> if the card file was read; otherwise <c>false</c>.</returns>
		private bool ActivateAll(LicenseRequestContext sn, string file, IProductInfo product, string codeSite, 
			LicenseGateway factory, CancellationToken token)
		{
			// An unreadable card file returns false, and Activate then downloads a license for the
			// single requested product instead.
			List<ProductRecord> prodList = LoadProductsList(file);
			if (prodList == null)
			{
				return false;
			}
			LicenseException activationException = null;
			foreach (ProductRecord prod in prodList)
			{
				try
				{
					factory.DownloadLicense(sn, codeSite, prod, token);
					ProductActivated?.Invoke(this, new ProductContext(codeSite, prod));
				}
				catch (Exception ex)
				{
					// Only failures for records whose site code matches the requested product's
					// (compared case-insensitively) are rethrown. Failures for other records are
					// ignored. If several matching records fail, only the last failure is kept.
					if (IsX1GrouppedProduct(product, prod))
					{
						activationException = new LicenseException(ex);
					}
				}
			}
			// The exception is thrown only after the loop, so one failing record does not stop the
			// remaining records from being activated.
			if (activationException != null)
			{
				throw activationException;
			}
			return true;
		}

    /// <summary>
    /// Determines whether specified products have the same site code.
    /// </summary>
    /// <param name="product">The product.</param>
    /// <param name="prod">The product record.</param>
    /// <returns></returns>
    private static bool IsX1GrouppedProduct(IProductInfo product, IProductInfo prod)
    {
      return string.Compare(product.GetString(ProductInfoString.SiteCode), 
        prod.GetString(ProductInfoString.SiteCode), true) == 0;
    }

    private static ActivationResult MakeActivationResult(LicenseException error, IProductInfo product)
		{
			var exc = error.InnerException as ProtocolException;
			string message;
			bool success = false;
			// A ProtocolException is checked before any fault code, so it always gives the
			// "activation is disabled" message.
			if (exc != null)
			{
				message = Localizer.Localize("License activation is disabled. Contact your distributor for details.");
			}
			else if (error.GetFaultCode() == null || error.GetFaultCode().Name == "Exception")
			{
				message = error.Message;
			}
			else if (error.GetFaultCode().Name == "TvaT4OsSd7mcKqZUlrv")
			{
				message = string.Format(Localizer.Localize(
						"Serial number is not applicable to this product. Enter a serial number for {0}."),
					product.GetString(ProductInfoString.ProductNameWithEdition));
				success = false;
			}
			else if (error.GetFaultCode().Name == "KeyInvalidException" || error.GetFaultCode().Name == "KeyFormatException")
			{
				message = Localizer.Localize("Serial number is invalid. Please check the serial number.");
			}
			else if (error.GetFaultCode().Name == "KeyVersionException")
			{
				message = string.Format(Localizer.Localize(
						"Serial number is not appropriate for the current product version. Enter serial number appropriate for version {0}."),
					product.Version);
			}
			else if (error.GetFaultCode().Name == "KeyDuplicateException")
			{
				message = Localizer.Localize("No free licences for the provided serial number.");
			}
			else if (error.GetFaultCode().Name == "KeyCodeSiteInvalidException")
			{
				message = Localizer.Localize("You cannot use this serial number in this country. For details, contact your distributor.");
			}
			else if (error.GetFaultCode().Name == "ExecutionException")
			{
				message = Localizer.Localize("Unexpected error. Please try again later.");
			}
			else
			{
				// Fault names not listed above give an unlocalized message that carries the raw
				// name.
				message = "Unrecognized exception type " + error.GetFaultCode().Name;
			}
			return new ActivationResult { Success = success, ErrorMessage = message };
		}

		#region Helpers

		private List<ProductRecord> LoadProductsList(string file)
		{
			List<ProductRecord> prodInfos = null;
			try
			{
				// The card file must hold a JSON array of objects with Name, SiteCode, Version and
				// Edition. Any read or parse failure is logged and gives null. The literal JSON
				// "null" also gives null.
				prodInfos = JsonConvert.DeserializeObject<List<ProductRecord>>(File.ReadAllText(file));
			}
			catch (Exception exc)
			{
				TraceLog.WriteError(exc.Message);
				return null;
			}
			return prodInfos;
		}

		#endregion

		public Devart.LicensingService.LisenseStatus CheckStatus(LicenseRequestContext serialnumber, IProductInfo product, string sitecode, string machineid)
		{
			var factory = new LicenseGateway();
			// Invalid is returned when the service raises a LicenseException. Any other exception
			// reaches the caller.
			var licenseState = LisenseStatus.Invalid;
			try
			{
				licenseState = factory.GetLicenseStatus(serialnumber, product, sitecode, machineid);
			}
			catch (LicenseException)
			{
			}
			return licenseState;
		}
	}
}
