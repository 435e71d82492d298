using System.ServiceModel.Description;
using System.Threading.Tasks;
using Devart.LicensingService;

namespace LicensingServiceProxy
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal class DevartLicensingClient : System.ServiceModel.ClientBase<DevartLicensing>, DevartLicensing {
        
        public DevartLicensingClient() {
        }

        public DevartLicensingClient(ServiceEndpoint endpoint) 
            : base(endpoint) {
        }

        public LisenseStatus GetProductLicenseStatus(LicenseStatusRequest request) {
            return base.Channel.GetProductLicenseStatus(request);
        }

        public Task<LisenseStatus> GetProductLicenseStatusAsync(LicenseStatusRequest request) {
            return base.Channel.GetProductLicenseStatusAsync(request);
        }
        
        public ProductLicenseResponse GetProductLicense(string ActivationKey, string HardwareId, string Product, string Version, System.Version WSVersion) {
            return base.Channel.GetProductLicense(ActivationKey, HardwareId, Product, Version, WSVersion);
        }
        
        public Task<ProductLicenseResponse> GetProductLicenseAsync(string ActivationKey, string HardwareId, string Product, string Version, System.Version WSVersion) {
            return base.Channel.GetProductLicenseAsync(ActivationKey, HardwareId, Product, Version, WSVersion);
        }

        public ProductLicenseResponse GetProductLicenseByRequest(ProductLicenseRequest request) {
            return base.Channel.GetProductLicenseByRequest(request);
        }

        public Task<ProductLicenseResponse> GetProductLicenseByRequestAsync(ProductLicenseRequest request) {
            return base.Channel.GetProductLicenseByRequestAsync(request);
        }
        
        public void DeactivateProductLicense(DeactivationRequest request) {
            base.Channel.DeactivateProductLicense(request);
        }
        
        public Task DeactivateProductLicenseAsync(DeactivationRequest request) {
            return base.Channel.DeactivateProductLicenseAsync(request);
        }
    }
}
