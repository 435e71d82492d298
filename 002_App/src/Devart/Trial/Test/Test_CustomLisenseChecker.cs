using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Devart.Shell;
using Devart.LicensingService;
using System.ServiceModel;
using System.IO;
using Newtonsoft.Json;

namespace Devart.Trial.Test
{
    public enum TestType
    {
        TrialEnt,
        TrialEntExpired,
        TrialPro,
        TrialProExpired,
        TrialStd,
        TrialStdExpired,

        Enterprise,
        Professional,
        Standard,
        Express
    }
}

namespace jKm5t8anolanwjVCjJZ
{
    class CustomLisenseChecker : ProductCheckBase
    {
        public event EventHandler<ProductCheckedEventArgs> ProductChecked;

        public event EventHandler<ProductStatusEventArgs> StatusChanged;

        //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        #region TESTS
        public CheckResult CheckLicense(LicenseRequest client, IProductInfo productInfo, string productName, CancellationToken cancellationToken, bool bOffline)
        {
            try
            {
                //make standart check
                LicenseValidator licChecker = new LicenseValidator();
                string codeFile = string.Empty;
                if (bOffline)
                {
                    codeFile = client.GetActivationCodeFromCodesFile();
                }

                bool flag = false;
                if (!string.IsNullOrEmpty(codeFile) && File.Exists(codeFile))
                {
                    flag = CheckOfflineCode(client, codeFile, productInfo, productName, licChecker, cancellationToken);
                }
                if (!flag)
                {
                    licChecker.Check(client, productName, productInfo, cancellationToken);
                    ProductChecked?.Invoke(this, new ProductCheckedEventArgs(productName, productInfo));
                }
            }
            catch (LicenseException e)
            {
                ServiceManager.TraceException(this, e);
                if (!(e.InnerException is OperationCanceledException))
                {
                    return OnCheckException(e, productInfo);
                }
            }

            return CheckResult.Success();

        }


        public CheckResult ActivateLicense(LicenseRequest client, IProductInfo productInfo, string productName, string productVersion, CancellationToken cancellationToken)
        {
            try
            {
                //make standart check
                LicenseValidator licChecker = new LicenseValidator();
                licChecker.AddLicense(client, productInfo, productName, productVersion, cancellationToken);

                StatusChanged?.Invoke(this, new ProductStatusEventArgs(productInfo, productVersion));

                string codeFile = client.GetActivationCodeFromCodesFile();
                if (!string.IsNullOrEmpty(codeFile) && File.Exists(codeFile))
                {
                    ParsingOfflineCode(codeFile, productVersion);
                }
            }
            catch (LicenseException e)
            {
                ServiceManager.TraceException(this, e);
                if (!(e.InnerException is OperationCanceledException))
                {
                    return OnCheckException(e, productInfo);
                }
            }

            return CheckResult.Success();
        }

        private void ParsingOfflineCode(string codeFile, string versionKey)
        {
            var productList = GetProductList(codeFile);
            if (productList == null) { return; }

            string targetVersion = versionKey;
            foreach (ProductRecord p in productList)
            {
                StatusChanged?.Invoke(this, new ProductStatusEventArgs(p, targetVersion, true));
            }
        }

        private bool CheckOfflineCode(LicenseRequest client, string codeFile, IProductInfo productInfo, string productName, LicenseValidator licChecker, CancellationToken cancellationToken)
        {
            var productList = GetProductList(codeFile);
            if (productList == null) { return false; }            

            LicenseException ceThrown = null;
            foreach (ProductRecord p in productList)
            {
                try
                {
                    licChecker.Check(client, productName, p, cancellationToken);
                    ProductChecked?.Invoke(this, new ProductCheckedEventArgs(productName, p));
                }
                catch (Exception e)
                {
                    if (WasSameProduct(productInfo, p))
                    {
                        ceThrown = new LicenseException(e);
                    }
                }
            }

            if (ceThrown != null)
            {
                throw ceThrown;
            }
            return true;
        }

        //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        #endregion TESTS

        //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        private static CheckResult OnCheckException(LicenseException e, IProductInfo productInfo)
        {
            string stateMessage;
            bool showRetryButton = true;
            ProtocolException ex = e.InnerException as ProtocolException;
            if (ex != null)
            {
                stateMessage = Resources.ActivationCodeTextBoxError;
            }
            else if (e.GetFault() == null || e.GetFault().Name == Constants.Unknown)
            {
                stateMessage = e.Message;
            }
            else if (e.GetFault().Name == Constants.UserCanceled)
            {
                stateMessage = string.Format(Resources.NoTrialLisenseMessageForEdition, productInfo.GetString(ProductInfoString.EditionName));
                showRetryButton = false;
            }
            else if (e.GetFault().Name == Constants.ValidationError || e.GetFault().Name == Constants.AntivirusDeny)
            {
                stateMessage = Resources.ActivationCodeTextBoxError;
            }
            else if (e.GetFault().Name == Constants.ProductNotActivated)
            {
                stateMessage = string.Format(Resources.ActivationCodeExpired, productInfo.Version);
            }
            else if (e.GetFault().Name == Constants.UserNameError)
            {
                stateMessage = Resources.ActivationUserNameError;
            }
            else if (e.GetFault().Name == Constants.InvalidLicenseKeyError)
            {
                stateMessage = Resources.InvalidLicenseKeyError;
            }
            else if (e.GetFault().Name == Constants.MachineLimitError)
            {
                stateMessage = Resources.MachineLimitException;
            }
            else
            {
                stateMessage = Constants.Error + e.GetFault().Name;
            }

            CheckResult validationResult = new CheckResult
            {
                ValidAndReadyToWork = showRetryButton,
                ExceptionMessage = stateMessage
            };
            return validationResult;
        }

        private List<ProductRecord> GetProductList(string codeFile)
        {
            //read test data from file
            List<ProductRecord> fList = null;
            try
            {
                fList = JsonConvert.DeserializeObject<List<ProductRecord>>(File.ReadAllText(codeFile));
            }
            catch (Exception Ec)
            {
                Logger.Error(Ec.Message);
                return null;
            }

            return fList;
        }

        private static bool WasSameProduct(IProductInfo ip1, IProductInfo ip2)
        {
            return (ip1.GetString(ProductInfoString.Edition) == ip2.GetString(ProductInfoString.Edition)
                && ip1.GetString(ProductInfoString.SiteCode) == ip2.GetString(ProductInfoString.SiteCode));
        }

        public LisenseStatus GetLicenseStatus(LicenseRequest client, IProductInfo productInfo, string productName, string versionKey)
        {
            LicenseValidator licChecker = new LicenseValidator();
            LisenseStatus status = LisenseStatus.Valid;
            try
            {
                status = licChecker.GetLicenseStatus(client, productInfo, productName, versionKey);
            }
            catch (LicenseException)
            {
            }
            return status;
        }

        //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
        #region ~~~~~~~~~~~~~~~ PRODUCRECORD
        private class ProductRecord : IProductInfo
        {
            private Version version;
            public string Name { get; set; }
            public string SiteCode { get; set; }
            public string Version { get; set; }
            public string Edition { get; set; }

            public BuildType BuildType => BuildType.Release;

            public System.Drawing.Icon Icon => null;

            Version IProductInfo.Version
            {
                get
                {
                    if (version == null && !string.IsNullOrEmpty(Version))
                    {
                        version = new Version(Version);
                    }
                    return version;
                }
            }

            public string GetString(ProductInfoString type)
            {
                if (type == ProductInfoString.ProductName)
                {
                    return Constants.HostShell;
                }
                else if (type == ProductInfoString.ProductCompanyName)
                {
                    return Name;
                }
                else if (type == ProductInfoString.CompanyName)
                {
                    return Name;
                }
                else if (type == ProductInfoString.SiteCode)
                {
                    return SiteCode;
                }
                else if (type == ProductInfoString.Edition)
                {
                    return Edition;
                }
                return string.Empty;
            }

            public System.Drawing.Image GetImage(ProductImage imageType)
            {
                return null;
            }
        }
        #endregion ~~~~~~~~~~~~~~~

    }
}
