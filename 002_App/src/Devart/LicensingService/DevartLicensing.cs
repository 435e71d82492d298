using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Devart.LicensingService
{
  /// <summary>
  /// The licence service contract: activation (a licence file for a key and this machine),
  /// deactivation and licence status.
  /// </summary>
  [ServiceContract]
  public interface DevartLicensing
  {
    [OperationContract(Action = "http://tempuri.org/DevartLicensing/GetProductLicenseStatus", ReplyAction = "http://tempuri.org/DevartLicensing/GetProductLicenseStatusResponse")]
    LisenseStatus GetProductLicenseStatus(LicenseStatusRequest request);

    [OperationContract(Action = "http://tempuri.org/DevartLicensing/GetProductLicenseStatus", ReplyAction = "http://tempuri.org/DevartLicensing/GetProductLicenseStatusResponse")]
    Task<LisenseStatus> GetProductLicenseStatusAsync(LicenseStatusRequest request);

    [OperationContract(Action = "http://tempuri.org/DevartLicensing/GetProductLicense", ReplyAction = "http://tempuri.org/DevartLicensing/GetProductLicenseResponse")]
    ProductLicenseResponse GetProductLicense(string ActivationKey, string HardwareId, string Product, string Version, Version WSVersion);

    [OperationContract(Action = "http://tempuri.org/DevartLicensing/GetProductLicense", ReplyAction = "http://tempuri.org/DevartLicensing/GetProductLicenseResponse")]
    Task<ProductLicenseResponse> GetProductLicenseAsync(string ActivationKey, string HardwareId, string Product, string Version, Version WSVersion);

    [OperationContract(Action = "http://tempuri.org/DevartLicensing/GetProductLicenseByRequest", ReplyAction = "http://tempuri.org/DevartLicensing/GetProductLicenseByRequestResponse")]
    ProductLicenseResponse GetProductLicenseByRequest(ProductLicenseRequest request);

    [OperationContract(Action = "http://tempuri.org/DevartLicensing/GetProductLicenseByRequest", ReplyAction = "http://tempuri.org/DevartLicensing/GetProductLicenseByRequestResponse")]
    Task<ProductLicenseResponse> GetProductLicenseByRequestAsync(ProductLicenseRequest request);

    [OperationContract(Action = "http://tempuri.org/DevartLicensing/DeactivateProductLicense", ReplyAction = "http://tempuri.org/DevartLicensing/DeactivateProductLicenseResponse")]
    void DeactivateProductLicense(DeactivationRequest request);

    [OperationContract(Action = "http://tempuri.org/DevartLicensing/DeactivateProductLicense", ReplyAction = "http://tempuri.org/DevartLicensing/DeactivateProductLicenseResponse")]
    Task DeactivateProductLicenseAsync(DeactivationRequest request);
  }

  [DataContract]
  public enum LisenseStatus
  {
    [EnumMember]
    Valid,
    [EnumMember]
    Invalid
  }

  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Devart.DataLayer.Models")]
  public class ProductLicenseRequest
  {
    [DataMember]
    public string ActivationKey { get; set; }

    [DataMember]
    public string Edition { get; set; }

    [DataMember]
    public string HardwareId { get; set; }

    [DataMember]
    public string Product { get; set; }

    [DataMember]
    public Version Version { get; set; }

    [DataMember]
    public bool UseMacHID { get; set; }
  }

  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Devart.DataLayer.Models")]
  public class ProductLicenseResponse
  {
    [DataMember]
    public byte[] LicenseData { get; set; }
  }

  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Devart.DataLayer.Models")]
  public class DeactivationRequest
  {
    [DataMember]
    public string LicenseNumber { get; set; }

    [DataMember]
    public string HardwareId { get; set; }
  }
}
