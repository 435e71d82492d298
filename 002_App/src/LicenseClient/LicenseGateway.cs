/*
 * Talks to the licensing web service to fetch a product license into the user's data folder, to
 * deactivate a license, and to query a license's status. Each call builds a fresh client from the
 * request context, saves the thread's ambient transaction, makes the service call, then in finally
 * restores the transaction and disposes the client while it is still Created or Opened. Failures
 * inside the try are sorted by kind, wrapped in LicenseException, logged and rethrown after that
 * cleanup. The async methods run the synchronous ones on the thread pool with the same
 * cancellation token.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Threading;
using System.Threading.Tasks;
using Devart.LicensingService;
using Devart.Shell;
using LicenseExceptions;
using LicensingServiceProxy;

namespace LicenseClient
{
    internal class LicenseGateway
    {
        public async Task DeactivateAsync(LicenseRequestContext parameters, IProductInfo productInfo, string licenseNumber, string hardwareId, CancellationToken cancellationToken)
        {
            // If the token is already cancelled, the delegate never starts and the task ends
            // cancelled; once it is running, cancellation is seen only at the method's own checks
            // and arrives wrapped in LicenseException.
            await Task.Run(() => DeactivateLicense(parameters, productInfo, licenseNumber, hardwareId, cancellationToken), cancellationToken);
        }

        public async Task DownloadLicenseAsync(LicenseRequestContext parameters, string licenseNumber, IProductInfo productInfo, CancellationToken cancellationToken)
        {
            await Task.Run(() => DownloadLicense(parameters, licenseNumber, productInfo, cancellationToken), cancellationToken);
        }

        public void DownloadLicense(LicenseRequestContext parameters, string licenseNumber, IProductInfo productInfo, CancellationToken cancellationToken)
        {
            // Captured before the client exists, so the finally block puts back exactly the value
            // the caller had.
            System.Transactions.Transaction ambient = System.Transactions.Transaction.Current;
            // Created outside the try, so a failure here, such as a malformed host address,
            // propagates unwrapped and unlogged, and there is no client to dispose.
            DevartLicensingClient port = CreateClient(parameters);

            Exception exception = null;

            try
            {
                // A cancellation thrown here falls into the general catch and becomes a
                // LicenseException.
                cancellationToken.ThrowIfCancellationRequested();
                // The request carries the server hardware id computed by BuildLicenseRequest, not
                // any id from the caller.
                ProductLicenseResponse license = port.GetProductLicenseByRequest(BuildLicenseRequest(parameters, productInfo, licenseNumber));
                // A null response is no service error, yet it still ends as a LicenseException
                // thrown after cleanup.
                if (license != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The name is built from the product and the same server hardware id that was
                    // sent in the request.
                    string fileName = LicenseFileLocator.ServerFileName(productInfo, HardwareIdProvider.GetServerHardwareId());
                    string dataPath = LicenseFileLocator.ProductDataUserPath(productInfo);

                    if (!Directory.Exists(dataPath))
                    {
                        Directory.CreateDirectory(dataPath);
                    }

                    // Overwrites any file of that name with the raw license bytes; IO errors here
                    // are wrapped by the general catch.
                    File.WriteAllBytes(Path.Combine(dataPath, fileName), license.LicenseData);
                }
                else
                    exception = new LicenseException(StringTable.GetString(2042));
            }
            catch (EndpointNotFoundException)
            {
                // The endpoint exception itself is not kept as the inner exception; only the
                // localized message remains.
                exception = new LicenseException(Localizer.Localize(StringTable.GetString(2092)));
            }
            catch (FaultException fex)
            {
                // Keeps the fault as inner exception and records its code, or its subcode when one
                // is present, for callers to read.
                exception = new LicenseException(fex);
            }
            catch (MessageSecurityException ex)
            {
                // A security failure that wraps a service fault gets a fixed localized message;
                // any other keeps its own message.
                if (ex.InnerException is FaultException)
                {
                    exception = new LicenseException(Localizer.Localize(StringTable.GetString(2162)));
                }
                else
                {
                    exception = new LicenseException((Exception)ex);
                }
            }
            catch (Exception ex)
            {
                // Catches everything else, including OperationCanceledException from the checks
                // and IO errors from writing the file.
                exception = new LicenseException(ex);
            }
            finally
            {
                // Under Mono the channel factory opens a transaction scope it never leaves; the thread's
                // ambient transaction is put back, or connections opened later would enlist in it.
                System.Transactions.Transaction.Current = ambient;
                // A faulted or closed client is skipped: Dispose calls Close, which throws on a
                // faulted WCF channel and would escape finally in place of the saved exception.
                if (port.State == CommunicationState.Opened || port.State == CommunicationState.Created)
                    (port as IDisposable).Dispose();
            }

            // Thrown only after cleanup, so the transaction is restored and the client released
            // first; the message is logged once here.
            if (exception != null)
            {
                Logging.TraceLog.WriteError(exception.Message);
                throw exception;
            }
        }

        /// <summary>
        /// Sends the caller's license number and hardware id unchanged, whereas the download
        /// computes the server hardware id itself.
        /// </summary>
        public void DeactivateLicense(LicenseRequestContext parameters, IProductInfo productInfo, string authNumber, string hardwareId, CancellationToken cancellationToken)
        {
            System.Transactions.Transaction ambient = System.Transactions.Transaction.Current;
            DevartLicensingClient port = CreateClient(parameters);

            Exception exception = null;

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                var request = new DeactivationRequest();
                request.LicenseNumber = authNumber;
                request.HardwareId =  hardwareId;
                port.DeactivateProductLicense(request);

                // Checked after the call as well, so a cancellation arriving then still yields a
                // LicenseException even though the service call has returned.
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (EndpointNotFoundException)
            {
                exception = new LicenseException(Localizer.Localize(StringTable.GetString(2092)));
            }
            catch (FaultException fex)
            {
                exception = new LicenseException(fex);
            }
            catch (MessageSecurityException mex)
            {
                if (mex.InnerException is FaultException)
                {
                    exception = new LicenseException(Localizer.Localize(StringTable.GetString(2162)));
                }
                else
                {
                    exception = new LicenseException((Exception)mex);
                }
            }
            catch (Exception ex)
            {
                exception = new LicenseException(ex);
            }
            finally
            {
                System.Transactions.Transaction.Current = ambient;
                if (port.State == CommunicationState.Opened || port.State == CommunicationState.Created)
                    (port as IDisposable).Dispose();
            }

            if (exception != null)
            {
                Logging.TraceLog.WriteError(exception.Message);
                throw exception;
            }
        }

        /// <summary>
        /// Returns the service's status straight from the try; the finally still runs before the
        /// value reaches the caller. A MessageSecurityException has no catch of its own here and is
        /// wrapped with its own message by the general catch.
        /// </summary>
        public LisenseStatus GetLicenseStatus(LicenseRequestContext parameters, IProductInfo productInfo, string authNumber, string hardwareId)
        {

            System.Transactions.Transaction ambient = System.Transactions.Transaction.Current;
            DevartLicensingClient port = CreateClient(parameters);

            Exception exception = null;
            try
            {
                LicenseStatusRequest request = new LicenseStatusRequest();
                request.LicenseNumber = authNumber;
                request.HardwareId = hardwareId;
                request.Product = productInfo.GetString(ProductInfoString.Product);
                request.Edition = productInfo.GetString(ProductInfoString.Edition);
                request.Version = productInfo.Version.ToString(3);
                LisenseStatus license = port.GetProductLicenseStatus(request);

                return license;
             
            }
            catch (EndpointNotFoundException)
            {
                exception = new LicenseException(Localizer.Localize(StringTable.GetString(2092)));
            }
            catch (FaultException fex)
            {
                exception = new LicenseException(fex);
            }
            catch (Exception ex)
            {
                exception = new LicenseException(ex);
            }
            finally
            {
                System.Transactions.Transaction.Current = ambient;
                if (port.State == CommunicationState.Opened || port.State == CommunicationState.Created)
                    (port as IDisposable).Dispose();
            }
            if (exception != null)
            {
                Logging.TraceLog.WriteError(exception.Message);
                throw exception;
            }
            return LisenseStatus.Valid;
        }

        /// <summary>
        /// Public and static, so a request can be built without a gateway instance.
        /// </summary>
        public static ProductLicenseRequest BuildLicenseRequest(LicenseRequestContext parameters, IProductInfo productInfo, string licenseNumber)
        {
            var version = new System.Version(productInfo.Version.Major, productInfo.Version.Minor, productInfo.Version.Build);
            var hardwareId = HardwareIdProvider.GetServerHardwareId();
            return new ProductLicenseRequest()
            {
                ActivationKey = licenseNumber,
                HardwareId = hardwareId,
                Product = productInfo.GetString(ProductInfoString.Product),
                Edition = productInfo.GetString(ProductInfoString.Edition),
                Version = version,
                UseMacHID = parameters.UseMacAsHardwareId()
            };
        }

        /// <summary>
        /// Builds a new client for each call from the context's selected host; the calling method
        /// owns it and disposes it.
        /// </summary>
        private static DevartLicensingClient CreateClient(LicenseRequestContext parameters)
        {
            // TLS protects the transport, and the SOAP message carries the username credentials.
            // Both layers must match the service binding.
            // A plain http address (the licence server stand-in on this machine) has no TLS to
            // carry the credentials, so it is called without security.
            EndpointAddress address = new EndpointAddress(parameters.GetSelectedHost());
            WSHttpBinding binding = new WSHttpBinding(address.Uri.Scheme == Uri.UriSchemeHttps ? SecurityMode.TransportWithMessageCredential : SecurityMode.None);
            // In SecurityMode.None these settings stay on the binding but take no effect.
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            binding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;

            // The contract is read from the service interface, so the hand-built endpoint needs no
            // configuration-file entry.
            ServiceEndpoint endp = new ServiceEndpoint(ContractDescription.GetContract(typeof(DevartLicensing)), binding, address);
            // Gives the hand-built endpoint a credentials behavior, which the client's
            // ClientCredentials then exposes for the next lines.
            endp.EndpointBehaviors.Add(new ClientCredentials());
            DevartLicensingClient c = new DevartLicensingClient(endp);
            // Username and password come from the string table and must be set before the first
            // call opens the channel, since WCF makes credentials read-only once it is open.
            c.ClientCredentials.UserName.UserName = StringTable.GetString(2230);
            c.ClientCredentials.UserName.Password = StringTable.GetString(2248);

            return c;

        }


    }
   


  
}
