using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using dkgBtPYj3ysiJOHhUN;
using Devart.LicensingService;
using tltP5Rm68DTaqclBo9;
using w7eowWaguD4SCqWPyb;
using Y6jwTWj6emB0MEtreb;

namespace LicensingClient
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[DebuggerStepThrough]
	internal class LicensingServiceClient : ClientBase<DevartLicensing>, DevartLicensing
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LicensingServiceClient()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public LicensingServiceClient(ServiceEndpoint endpoint) : base(endpoint)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public LisenseStatus GetProductLicenseStatus(u5t61Zbam8ilxIFq90 request)
		{
			return Channel.GetProductLicenseStatus(request);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task<LisenseStatus> GetProductLicenseStatusAsync(u5t61Zbam8ilxIFq90 request)
		{
			return Channel.GetProductLicenseStatusAsync(request);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ccWqvqwuAISyUmZJ3c GetProductLicense(string product, string edition, string licenseNumber, string hardwareId, Version version)
		{
			return Channel.GetProductLicense(product, edition, licenseNumber, hardwareId, version);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task<ccWqvqwuAISyUmZJ3c> GetProductLicenseAsync(string product, string edition, string licenseNumber, string hardwareId, Version version)
		{
			return Channel.GetProductLicenseAsync(product, edition, licenseNumber, hardwareId, version);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ccWqvqwuAISyUmZJ3c GetProductLicenseByRequest(bS5TGllCfl8aVk2S47 request)
		{
			return Channel.GetProductLicenseByRequest(request);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task<ccWqvqwuAISyUmZJ3c> GetProductLicenseByRequestAsync(bS5TGllCfl8aVk2S47 request)
		{
			return Channel.GetProductLicenseByRequestAsync(request);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DeactivateProductLicense(gSHEHhsB1p4i01ALmX request)
		{
			Channel.DeactivateProductLicense(request);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task DeactivateProductLicenseAsync(gSHEHhsB1p4i01ALmX request)
		{
			return Channel.DeactivateProductLicenseAsync(request);
		}
	}
}
