using System;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal class Resource
{
    static System.Resources.ResourceManager resourceMan;
    static System.Globalization.CultureInfo resourceCulture;
    internal Resource()
    {
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (ReferenceEquals(resourceMan, null))
            {
                resourceMan = new System.Resources.ResourceManager("Resource", typeof(Resource).Assembly);
            }
            return resourceMan;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static System.Globalization.CultureInfo Culture
    {
        get
        {
            return resourceCulture;
        }
        set
        {
            resourceCulture = value;
        }
    }
    internal static System.Drawing.Bitmap About
    {
        get
        {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject(B6RNdJ5Xm9qMCMC7uwI.StringTable.XFYgQ0Nc0c(0), resourceCulture)));
        }
    }
    internal static System.Drawing.Icon Icon
    {
        get
        {
            return ((System.Drawing.Icon)(ResourceManager.GetObject(B6RNdJ5Xm9qMCMC7uwI.StringTable.XFYgQ0Nc0c(14), resourceCulture)));
        }
    }
    internal static string Logo
    {
        get
        {
            return ResourceManager.GetString(B6RNdJ5Xm9qMCMC7uwI.StringTable.XFYgQ0Nc0c(26), resourceCulture);
        }
    }
    internal static string LogoFull
    {
        get
        {
            return ResourceManager.GetString(B6RNdJ5Xm9qMCMC7uwI.StringTable.XFYgQ0Nc0c(38), resourceCulture);
        }
    }
}


namespace Imaging {
    using System;
    
    
    internal class ImageHelper {
        private static System.Drawing.Image aboutImage;
        private static System.Drawing.Image productImage;
        
        public static System.Drawing.Image ComposeAboutImage(System.Drawing.Image baseImage, string xaml) {
            if ((aboutImage != null)) {
                return aboutImage;
            }
            aboutImage = new System.Drawing.Bitmap(baseImage);
            ((System.Drawing.Bitmap)(aboutImage)).SetResolution(96, 96);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(aboutImage);
            graphics.DrawImage(Devart.Shell.Common.XamlImage.Load(xaml, 64, 74, false), 5, 24);
            graphics.Dispose();
            return aboutImage;
        }
        
        public static System.Drawing.Image LoadProductImage(Devart.Shell.IProductInfo product, string xaml) {
            if ((productImage != null)) {
                return productImage;
            }
            if ((xaml.IndexOf("SECRET", System.StringComparison.InvariantCulture) >= 0)) {
                string shortName = product.GetString(Devart.Shell.ProductInfoString.ShortName).ToUpper();
                System.Text.StringBuilder builder = new System.Text.StringBuilder(xaml);
                builder.Replace("SECRET", shortName);
                System.Drawing.Color color = GetColorForEdition(shortName);
                builder.Replace("COLOR", string.Format("#{0:x2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B));
                xaml = builder.ToString();
            }
            productImage = Devart.Shell.Common.XamlImage.Load(xaml, true);
            return productImage;
        }
        
        public static System.Drawing.Color GetProductColor(Devart.Shell.IProductInfo product) {
            return GetColorForEdition(product.GetString(Devart.Shell.ProductInfoString.ShortName));
        }
        
        public static System.Drawing.Color GetColorForEdition(string shortName) {
            if (((shortName == null) 
                        || (shortName.Length == 0))) {
                return Devart.Shell.ServiceManager.VisualStyle.GetColor(Devart.Shell.SkinColors.TextBoxColor);
            }
            else {
                if (shortName.Equals("dc", System.StringComparison.InvariantCultureIgnoreCase)) {
                    return Devart.Shell.ServiceManager.VisualStyle.GetColor(Devart.Shell.SkinColors.RibbonBackgroundColor);
                }
                else {
                    if (shortName.Equals("sc", System.StringComparison.InvariantCultureIgnoreCase)) {
                        return Devart.Shell.ServiceManager.VisualStyle.GetColor(Devart.Shell.SkinColors.TextBoxColor);
                    }
                    else {
                        if (shortName.Equals("ri", System.StringComparison.InvariantCultureIgnoreCase)) {
                            return Devart.Shell.ServiceManager.VisualStyle.GetColor(Devart.Shell.SkinColors.TablePropertiesMainGroup);
                        }
                        else {
                            return Devart.Shell.ServiceManager.VisualStyle.GetColor(Devart.Shell.SkinColors.BarEditItemBackground);
                        }
                    }
                }
            }
        }
    }
}

namespace Devart.LicensingService {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseStatusRequest", Namespace="http://schemas.datacontract.org/2004/07/Devart.DataLayer.Models")]
    [System.SerializableAttribute()]
    public class LicenseStatusRequest : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EditionField;
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HardwareIdField;
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LicenseNumberField;
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ProductField;
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string VersionField;
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string Edition {
            get {
                return this.EditionField;
            }
            set {
                if ((object.ReferenceEquals(this.EditionField, value) != true)) {
                    this.EditionField = value;
                    this.OnPropertyChanged("Edition");
                }
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string HardwareId {
            get {
                return this.HardwareIdField;
            }
            set {
                if ((object.ReferenceEquals(this.HardwareIdField, value) != true)) {
                    this.HardwareIdField = value;
                    this.OnPropertyChanged("HardwareId");
                }
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string LicenseNumber {
            get {
                return this.LicenseNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.LicenseNumberField, value) != true)) {
                    this.LicenseNumberField = value;
                    this.OnPropertyChanged("LicenseNumber");
                }
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string Product {
            get {
                return this.ProductField;
            }
            set {
                if ((object.ReferenceEquals(this.ProductField, value) != true)) {
                    this.ProductField = value;
                    this.OnPropertyChanged("Product");
                }
            }
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string Version {
            get {
                return this.VersionField;
            }
            set {
                if ((object.ReferenceEquals(this.VersionField, value) != true)) {
                    this.VersionField = value;
                    this.OnPropertyChanged("Version");
                }
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace Events {
    using System;
    
    
    internal class ProductInfoEvent : Devart.Shell.CompositePresentationEvent<Devart.Shell.IProductInfo> {
    }
}

namespace Modes {
    using System;
    
    
    internal class ModeSingleton {
        private static ModeSingleton instance;
        bool isActive;
        protected ModeSingleton() {
        }
        public static ModeSingleton Instance() {
            if ((ModeSingleton.instance == null)) {
                ModeSingleton.instance = new ModeSingleton();
            }
            return ModeSingleton.instance;
        }
        bool GetIsActive() {
            return this.isActive;
        }
        void SetIsActive(bool value) {
            this.isActive = value;
        }
        public void Apply(LicenseClient.LicenseRequestContext request) {
            this.SetIsActive(request.UseMacAsHardwareId());
        }
        public string GetModeText() {
            if ((this.GetIsActive() == true)) {
                return OSAEkLxq4YU7DdLcDvs.kL4pFZxhOTbBtKKXauV.K9dKo9BCmP(true, true, false, true);
            }
            else {
                return OSAEkLxq4YU7DdLcDvs.kL4pFZxhOTbBtKKXauV.K9dKo9BCmP(true, true, true, false);
            }
        }
    }
}

namespace ProductInfo {
    using System;
    
    
    internal class ProductContext {
        private string name;
        private Devart.Shell.IProductInfo product;
        public ProductContext(string name, Devart.Shell.IProductInfo product) {
            this.SetName(name);
            this.Product = product;
        }
        public string GetName() {
            return this.name;
        }
        private void SetName(string value) {
            this.name = value;
        }
        public Devart.Shell.IProductInfo Product {
            get {
                return this.product;
            }
            private set {
                this.product = value;
            }
        }
    }
}

namespace Expiry {
    using System;
    
    
    internal class TrialExpiryNotifier : t1QMol2PB399AhOkPP.IExpiryNotifier {
        bool messageShown;
        public void ShowExpiredMessage() {
            if ((this.messageShown == true)) {
                return;
            }
            if (((IbtUheLOOW1Lh97uoPf.BxM50SLQS5KbaF8v9WH.txnZzgEfS8() 
                        || (IbtUheLOOW1Lh97uoPf.BxM50SLQS5KbaF8v9WH.IBar78bA3b() == true)) == true)) {
                this.messageShown = true;
                System.ConsoleColor previousColor = System.ConsoleColor.White;
                if ((IbtUheLOOW1Lh97uoPf.BxM50SLQS5KbaF8v9WH.IBar78bA3b() != true)) {
                    System.Console.Write(IIU8EMLVOQGCxTFNqtS.Localizer.cQmrSDuWMb(B6RNdJ5Xm9qMCMC7uwI.StringTable.XFYgQ0Nc0c(3932)));
                    System.Console.Write("  ");
                    previousColor = System.ConsoleColor.White;
                    try {
                        previousColor = System.Console.ForegroundColor;
                    }
                    catch {
                    }
                    try {
                        System.Console.ForegroundColor = System.ConsoleColor.Red;
                    }
                    catch {
                    }
                    System.Console.Write(IIU8EMLVOQGCxTFNqtS.Localizer.cQmrSDuWMb(B6RNdJ5Xm9qMCMC7uwI.StringTable.XFYgQ0Nc0c(3988)));
                    System.Console.Write("  ");
                    try {
                        System.Console.ForegroundColor = previousColor;
                    }
                    catch {
                    }
                    System.Console.Write(IIU8EMLVOQGCxTFNqtS.Localizer.cQmrSDuWMb(B6RNdJ5Xm9qMCMC7uwI.StringTable.XFYgQ0Nc0c(4048)));
                    System.Console.Write("  ");
                    System.Console.WriteLine(IIU8EMLVOQGCxTFNqtS.Localizer.X3LrKyYuAV());
                }
                else {
                    previousColor = System.ConsoleColor.White;
                    try {
                        previousColor = System.Console.ForegroundColor;
                    }
                    catch {
                    }
                    try {
                        System.Console.ForegroundColor = System.ConsoleColor.Red;
                    }
                    catch {
                    }
                    System.Console.WriteLine(IIU8EMLVOQGCxTFNqtS.Localizer.cQmrSDuWMb(B6RNdJ5Xm9qMCMC7uwI.StringTable.XFYgQ0Nc0c(4106)));
                    try {
                        System.Console.ForegroundColor = previousColor;
                    }
                    catch {
                    }
                }
            }
        }
        public void Reset() {
            this.messageShown = false;
        }
        public void Terminate(bool force) {
            if (((this.messageShown != true) 
                        && (IbtUheLOOW1Lh97uoPf.BxM50SLQS5KbaF8v9WH.txnZzgEfS8() == true))) {
                return;
            }
            string message = string.Empty;
            if ((IbtUheLOOW1Lh97uoPf.BxM50SLQS5KbaF8v9WH.txnZzgEfS8() != true)) {
                message = IIU8EMLVOQGCxTFNqtS.Localizer.cQmrSDuWMb(B6RNdJ5Xm9qMCMC7uwI.StringTable.XFYgQ0Nc0c(4170));
            }
            if ((Devart.DbForge.Trial.ProductLicense.TerminateProcess == true)) {
                Devart.Common.UnsafeNativeMethods.TerminateProcess(Devart.Common.UnsafeNativeMethods.GetCurrentProcess(), ((uint)(20)));
            }
            else {
                throw new System.OperationCanceledException(message);
            }
        }
        public bool CanExit() {
            return false;
        }
    }
}

namespace ErrorReporting {
    using System;
    using System.Linq;
    
    
    internal class ErrorReporter {
        private static ErrorReporter instance;
        static bool handlerRegistered;
        protected ErrorReporter() {
        }
        public static ErrorReporter Instance() {
            if ((ErrorReporter.instance == null)) {
                ErrorReporter.instance = new ErrorReporter();
            }
            return ErrorReporter.instance;
        }
        internal void Register(Devart.Shell.IProductInfo product) {
            if ((ErrorReporter.handlerRegistered == true)) {
                return;
            }
            Devart.Shell.IErrorReportService service = Devart.Shell.ServiceManager.GetService<Devart.Shell.IErrorReportService>();
            if ((service == null)) {
                return;
            }
            try {
                service.AddErrorHandler(new ErrorReporter.ErrorHandler(((object)product).GetType().Assembly.GetName().Name));
            }
            finally {
                ErrorReporter.handlerRegistered = true;
            }
        }
        private class ErrorHandler : Devart.Shell.IErrorHandler {
            private string assemblyName;
            public ErrorHandler(string assemblyName) {
                this.SetAssemblyName(assemblyName);
            }
            string GetAssemblyName() {
                return this.assemblyName;
            }
            void SetAssemblyName(string value) {
                this.assemblyName = value;
            }
            public void AddErrorReportText(Devart.Shell.ErrorReportInfoType infoType, System.Text.StringBuilder text, object sender, System.Exception exception, Devart.Shell.IProductInfo product, int depth) {
            }
            public string GetCustomMessage(System.Exception exception) {
                return null;
            }
            public bool IsFatalException(object sender, System.Exception exception) {
                return default(bool);
            }
            public bool IsMessageException(object sender, System.Exception exception) {
                return default(bool);
            }
            public bool ShouldShowMessageException(object sender, System.Exception exception) {
                return default(bool);
            }
            public bool ShouldSuppressException(object sender, System.Exception exception) {
                bool isArgumentException = exception is System.ArgumentException;
                bool isAssembleType = false;
                bool isOwnSource = false;
                bool isKnownMessage = false;
                if ((exception != null)) {
                    if ((exception.TargetSite != null)) {
                        isAssembleType = exception.TargetSite.ToString().Contains("AssembleType");
                    }
                    isOwnSource = (exception.Source == this.GetAssemblyName());
                    isKnownMessage = this.MatchesIndexCountMessage(exception.Message);
                }
                bool suppress = (isArgumentException 
                            & (isAssembleType 
                            & (isOwnSource & isKnownMessage)));
                Logging.TraceLog.WriteInfo(string.Format("{0} && {1} && {2} && {3} [{4}]", isArgumentException, isAssembleType, isOwnSource, isKnownMessage, suppress));
                return suppress;
            }
            bool MatchesIndexCountMessage(string message) {
                string[] expectedWords = this.GetIndexCountMessage().Split(new char[] {
                            ' '});
                string[] actualWords = message.Split(new char[] {
                            ' '});
                if ((expectedWords.Length != actualWords.Length)) {
                    return false;
                }
                for (int index = 0; (index < expectedWords.Length); index = (index + 1)) {
                    if (((expectedWords[index].Contains("{") 
                                == false) 
                                && (expectedWords[index] != actualWords[index]))) {
                        return false;
                    }
                }
                return true;
            }
            public bool ShouldTrackMessages(System.Windows.Forms.Control control) {
                return false;
            }
            string GetIndexCountMessage() {
                try {
                    return Devart.Shell.Common.Utils.Accessor.Invoke<string>(typeof(System.Environment), "GetResourceString", new object[] {
                                "Arg_OutOfRange_IndexCount"});
                }
                catch {
                    return string.Empty;
                }
            }
            public Devart.Shell.IProductInfo GetProductInfo(object sender, System.Exception exception) {
                return null;
            }
        }
    }
}
namespace Logging {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    
    
    internal class TraceLog {
        private static string logFilePath;
        private static object syncRoot;
        private static string filter;
        private static TraceLog.FileTraceSession session;
        internal static void Initialize(string directory, string filterText) {
            TraceLog.filter = filterText;
            if (string.IsNullOrEmpty(TraceLog.logFilePath)) {
                TraceLog.logFilePath = Path.Combine(directory, "DataCompareCmd.log");
                if ((TraceLog.session == null)) {
                    TraceLog.session = new TraceLog.FileTraceSession(TraceLog.logFilePath, TraceLog.filter);
                }
                TraceLog.WriteInfo(("INFO - Initialize =========================== " + System.DateTime.Now.ToString()));
            }
        }
        internal static void WriteInfo(string message) {
            lock (TraceLog.syncRoot) {
                System.Diagnostics.Trace.TraceInformation((System.DateTime.Now.ToShortTimeString() + (" | " + (TraceLog.filter + (" | " + message)))));
            }
        }
        internal static void WriteError(string message) {
            lock (TraceLog.syncRoot) {
                System.Diagnostics.Trace.TraceError((System.DateTime.Now.ToShortTimeString() + (" | " + (TraceLog.filter + (" | " + message)))));
            }
        }
        public TraceLog() {
        }
        static TraceLog() {
            TraceLog.syncRoot = new object();
        }
        private class FilteredTraceListener : System.Diagnostics.TextWriterTraceListener {
            private string filter;
            public FilteredTraceListener(System.IO.TextWriter writer, string filter) : 
                    base(writer) {
                this.filter = filter;
            }
            public override void WriteLine(string message) {
                if (message.Contains(this.filter)) {
                    base.WriteLine(message);
                }
            }
            public override void WriteLine(string message, string category) {
                if (message.Contains(this.filter)) {
                    base.WriteLine(message, category);
                }
            }
        }
        private class FileTraceSession : System.IDisposable {
            private TraceLog.FilteredTraceListener listener;
            public FileTraceSession(string path, string filter) {
                try {
                    this.listener = new TraceLog.FilteredTraceListener(new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read), Encoding.UTF8), filter);
                    Trace.Listeners.Add(this.listener);
                    Trace.AutoFlush = true;
                }
                catch {
                    this.listener = null;
                }
            }
            public void Dispose() {
                if ((this.listener != null)) {
                    Trace.Listeners.Remove(this.listener);
                    this.listener.Dispose();
                }
            }
        }
    }
}
