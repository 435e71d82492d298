/*
 * Activates, deactivates and checks product licenses against a remote WCF licensing service. Each
 * operation builds a fresh client through CreateClient and makes one service call. Any failure is
 * turned into an MvK7qbHFGRn9lehb8L exception. The client is disposed if it is still usable, and
 * the error message is logged before the error is rethrown. The async methods only run the
 * synchronous ones on the thread pool, and calls share no state beyond the service and the license
 * file written on activation.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Threading;
using System.Threading.Tasks;
using BkbEL1Qol1IhmjNWkAC;
using LicensingClient;
using dkgBtPYj3ysiJOHhUN;
using NR23IPQc4HYww5nNADY;
using tltP5Rm68DTaqclBo9;
using w7eowWaguD4SCqWPyb;
using Y6jwTWj6emB0MEtreb;
using ta8kfALfJHXlC8jqNe;
using Devart.Shell;
using Devart.LicensingService;
using Devart.DbForge.Trial;
using zh0akf2eAEVif0jrKn;

namespace Licensing
{
	internal class LicenseActivator
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task DeactivateAsync(qm7drmkgkcVPXCiRFi parameters, IProductInfo productInfo, string licenseNumber, string hardwareId, CancellationToken cancellationToken)
		{
			// If the token is already cancelled, Task.Run returns a cancelled task without running
			// Deactivate. After that, only the checks inside Deactivate observe the token.
			await Task.Run(delegate
			{
				Deactivate(parameters, productInfo, licenseNumber, hardwareId, cancellationToken);
			}, cancellationToken);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task ActivateAsync(qm7drmkgkcVPXCiRFi parameters, string licenseNumber, IProductInfo productInfo, CancellationToken cancellationToken)
		{
			await Task.Run(delegate
			{
				Activate(parameters, licenseNumber, productInfo, cancellationToken);
			}, cancellationToken);
		}

		/// <summary>
		/// Sends a license request built from the key and the local hardware id, and writes the
		/// returned license bytes into the product's license folder.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Activate(qm7drmkgkcVPXCiRFi parameters, string licenseNumber, IProductInfo productInfo, CancellationToken cancellationToken)
		{
			h0ZQsyQFlor0olmTmKp.dBCgfiBRGF("PerformLicenseActivationCommand: ProductInfo=" + productInfo.GetString(default(ProductInfoString)));
			LicensingServiceClient client = CreateClient(parameters);
			Exception error = null;

			try
			{
				// A cancellation raised here, or at the later check, is caught by the general
				// handler and wrapped in MvK7qbHFGRn9lehb8L. Callers therefore see that type
				// rather than OperationCanceledException.
				cancellationToken.ThrowIfCancellationRequested();
				ccWqvqwuAISyUmZJ3c license = client.GetProductLicenseByRequest(BuildLicenseRequest(parameters, productInfo, licenseNumber));
				// A null result means the service returned no license, and it is reported as an
				// unsuccessful activation.
				if (license != null)
				{
					// Cancelling after the response arrives means the downloaded license is never
					// written.
					cancellationToken.ThrowIfCancellationRequested();
					string fileName = LicenseUtils.XkMGdJK6Id(productInfo);
					string folder = LicenseUtils.kCpGzJuFMa(productInfo);
					// The folder is created first because File.WriteAllBytes fails when the
					// directory is missing.
					if (!Directory.Exists(folder))
					{
						Directory.CreateDirectory(folder);
					}
					// Any existing license file with this name is overwritten.
					File.WriteAllBytes(Path.Combine(folder, fileName), license.LicenseData);
				}
				else
				{
					error = new MvK7qbHFGRn9lehb8L("Unsuccessful activation");
				}
			}
			catch (EndpointNotFoundException)
			{
				error = new MvK7qbHFGRn9lehb8L(LicenseUtils.JgIGtRcxnt("Internet connection is lost"));
			}
			catch (FaultException faultException)
			{
				error = new MvK7qbHFGRn9lehb8L(faultException);
			}
			catch (MessageSecurityException securityException)
			{
				// A FaultException inside the security error is reported as a remote server error.
				// Other security failures keep their own exception.
				if (securityException.InnerException is FaultException)
				{
					error = new MvK7qbHFGRn9lehb8L(LicenseUtils.JgIGtRcxnt("Remote Server Error - Try again"));
				}
				else
				{
					error = new MvK7qbHFGRn9lehb8L(securityException);
				}
			}
			catch (Exception exception)
			{
				error = new MvK7qbHFGRn9lehb8L(exception);
			}
			finally
			{
				// The client is disposed only while it is Created or Opened. A faulted client is
				// left alone, because closing it would throw and replace the error being reported.
				if (client.State == CommunicationState.Opened || client.State == CommunicationState.Created)
				{
					((IDisposable)client).Dispose();
				}
			}

			// The error is thrown after the finally block, so the client is already released when
			// the caller sees it.
			if (error != null)
			{
				h0ZQsyQFlor0olmTmKp.VCpgORjeSk(error.Message);

				throw error;
			}

		}

		/// <summary>
		/// Asks the service to release the given license for the given hardware id. Nothing is
		/// written locally.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Deactivate(qm7drmkgkcVPXCiRFi parameters, IProductInfo productInfo, string licenseNumber, string hardwareId, CancellationToken cancellationToken)
		{
			h0ZQsyQFlor0olmTmKp.dBCgfiBRGF("PerformLicenseDeactivationCommand: ProductInfo=" + productInfo.GetString(default(ProductInfoString)));
			LicensingServiceClient client = CreateClient(parameters);
			Exception error = null;

			try
			{
				cancellationToken.ThrowIfCancellationRequested();
				gSHEHhsB1p4i01ALmX request = new gSHEHhsB1p4i01ALmX()
				{
					LicenseNumber = licenseNumber,
					HardwareId = hardwareId
				};
				client.DeactivateProductLicense(request);
				// If cancellation is detected here, the service call has already completed, yet
				// the caller still gets an error.
				cancellationToken.ThrowIfCancellationRequested();
			}
			catch (EndpointNotFoundException)
			{
				error = new MvK7qbHFGRn9lehb8L(LicenseUtils.JgIGtRcxnt("Internet connection is lost"));
			}
			catch (FaultException faultException)
			{
				error = new MvK7qbHFGRn9lehb8L(faultException);
			}
			catch (MessageSecurityException securityException)
			{
				if (securityException.InnerException is FaultException)
				{
					error = new MvK7qbHFGRn9lehb8L(LicenseUtils.JgIGtRcxnt("Remote Server Error - Try again"));
				}
				else
				{
					error = new MvK7qbHFGRn9lehb8L(securityException);
				}
			}
			catch (Exception exception)
			{
				error = new MvK7qbHFGRn9lehb8L(exception);
			}
			finally
			{
				if (client.State == CommunicationState.Opened || client.State == CommunicationState.Created)
				{
					((IDisposable)client).Dispose();
				}
			}

			if (error != null)
			{
				h0ZQsyQFlor0olmTmKp.VCpgORjeSk(error.Message);

				throw error;
			}
		}

		/// <summary>
		/// Queries the license status for a product and edition. It takes no cancellation token,
		/// and it has no separate MessageSecurityException branch, so such errors go to the general
		/// handler.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LisenseStatus GetLicenseStatus(qm7drmkgkcVPXCiRFi parameters, IProductInfo productInfo, string licenseNumber, string hardwareId)
		{
			LicensingServiceClient client = CreateClient(parameters);
			Exception error = null;

			try
			{
				u5t61Zbam8ilxIFq90 request = new u5t61Zbam8ilxIFq90
				{
					LicenseNumber = licenseNumber,
					HardwareId = hardwareId,
					Product = productInfo.GetString(ProductInfoString.Product),
					Edition = productInfo.GetString(ProductInfoString.Edition)
				};

				LisenseStatus status = client.GetProductLicenseStatus(request);

				return status;
			}
			catch (EndpointNotFoundException)
			{
				error = new MvK7qbHFGRn9lehb8L(LicenseUtils.JgIGtRcxnt("Internet connection is lost"));
			}
			catch (FaultException faultException)
			{
				error = new MvK7qbHFGRn9lehb8L(faultException);
			}
			catch (Exception exception)
			{
				error = new MvK7qbHFGRn9lehb8L(exception);
			}
			finally
			{
				if (client.State == CommunicationState.Opened || client.State == CommunicationState.Created)
				{
					((IDisposable)client).Dispose();
				}
			}

			if (error != null)
			{
				h0ZQsyQFlor0olmTmKp.VCpgORjeSk(error.Message);

				throw error;
			}

			return LisenseStatus.Valid;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bS5TGllCfl8aVk2S47 BuildLicenseRequest(qm7drmkgkcVPXCiRFi parameters, IProductInfo productInfo, string activationKey)
		{
			Version version = new Version(productInfo.Version.Major, productInfo.Version.Minor, productInfo.Version.Build);

			// The hardware id is computed on every call from the local machine, not taken from the
			// caller.
			string hardwareId = NFjuNmQfqocgSRHOkdF.TKCG0INinK();

			bS5TGllCfl8aVk2S47 request = new bS5TGllCfl8aVk2S47()
			{
				ActivationKey = activationKey,
				Edition = productInfo.GetString(ProductInfoString.Edition),
				HardwareId = hardwareId,
				Product = productInfo.GetString(ProductInfoString.Product),
				Version = version,
				UseMacHID = parameters.OaUpumuDCt()
			};
			return request;
		}

		/// <summary>
		/// Builds a new client for each operation. TransportWithMessageCredential secures the HTTP
		/// transport with no client credential and sends a user name and password inside the
		/// message.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static LicensingServiceClient CreateClient(qm7drmkgkcVPXCiRFi parameters)
		{
			// The service address is read from the parameters on each call, so different calls may
			// target different endpoints.
			string serviceUrl = parameters.z6WXzcC6gd();
			EndpointAddress address = new EndpointAddress(serviceUrl);
			WSHttpBinding binding = new WSHttpBinding(SecurityMode.TransportWithMessageCredential);
			binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
			binding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;
			ServiceEndpoint endpoint = new ServiceEndpoint(ContractDescription.GetContract(typeof(DevartLicensing)), binding, address);
			endpoint.EndpointBehaviors.Add(new ClientCredentials());
			LicensingServiceClient licensingClient = new LicensingServiceClient(endpoint)
			{
				ClientCredentials =
				{
					UserName =
					{
						UserName = "<licensing-service-user>",
						Password = "<licensing-service-password>"
					}
				}
			};

			return licensingClient;
		}
	}
}
