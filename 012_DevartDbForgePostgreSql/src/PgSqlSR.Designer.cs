namespace Devart.DbForge.PostgreSql {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан средством StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class PgSqlSR {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal PgSqlSR() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Devart.DbForge.Resources.PostgreSql.Text.Resx.PgSqlSR", typeof(PgSqlSR).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AdditionalConnectionParameterIsInvalid {
            get {
                return ResourceManager.GetString("AdditionalConnectionParameterIsInvalid", resourceCulture);
            }
        }
        
        public static string AdditionalConnectionParameterIsNotSupported {
            get {
                return ResourceManager.GetString("AdditionalConnectionParameterIsNotSupported", resourceCulture);
            }
        }
        
        public static string AdditionalConnectionParametersAreInvalidFormat {
            get {
                return ResourceManager.GetString("AdditionalConnectionParametersAreInvalidFormat", resourceCulture);
            }
        }
        
        public static string AdditionalParameterDescription {
            get {
                return ResourceManager.GetString("AdditionalParameterDescription", resourceCulture);
            }
        }
        
        public static string CannotConvertParameterValueToType {
            get {
                return ResourceManager.GetString("CannotConvertParameterValueToType", resourceCulture);
            }
        }
        
        public static string Comparison_DescribingSchemas {
            get {
                return ResourceManager.GetString("Comparison_DescribingSchemas", resourceCulture);
            }
        }
        
        public static string ConnectForm_InfoLine1 {
            get {
                return ResourceManager.GetString("ConnectForm_InfoLine1", resourceCulture);
            }
        }
        
        public static string ConnectForm_InfoLine2 {
            get {
                return ResourceManager.GetString("ConnectForm_InfoLine2", resourceCulture);
            }
        }
        
        public static string Conversion_DataDependentDescription {
            get {
                return ResourceManager.GetString("Conversion_DataDependentDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DataDependentName {
            get {
                return ResourceManager.GetString("Conversion_DataDependentName", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentCollationsDescription {
            get {
                return ResourceManager.GetString("Conversion_DifferentCollationsDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentCollationsName {
            get {
                return ResourceManager.GetString("Conversion_DifferentCollationsName", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentEnumsDescription {
            get {
                return ResourceManager.GetString("Conversion_DifferentEnumsDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentEnumsName {
            get {
                return ResourceManager.GetString("Conversion_DifferentEnumsName", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentFormatGeometricDescription {
            get {
                return ResourceManager.GetString("Conversion_DifferentFormatGeometricDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentFormatGeometricName {
            get {
                return ResourceManager.GetString("Conversion_DifferentFormatGeometricName", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentOverflowDescription {
            get {
                return ResourceManager.GetString("Conversion_DifferentOverflowDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentOverflowName {
            get {
                return ResourceManager.GetString("Conversion_DifferentOverflowName", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentOverflowRoundingDateDescription {
            get {
                return ResourceManager.GetString("Conversion_DifferentOverflowRoundingDateDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentOverflowRoundingDateName {
            get {
                return ResourceManager.GetString("Conversion_DifferentOverflowRoundingDateName", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentOverflowRoundingDecimalDescription {
            get {
                return ResourceManager.GetString("Conversion_DifferentOverflowRoundingDecimalDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentOverflowRoundingDecimalName {
            get {
                return ResourceManager.GetString("Conversion_DifferentOverflowRoundingDecimalName", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentOverflowRoundingDecIntDescription {
            get {
                return ResourceManager.GetString("Conversion_DifferentOverflowRoundingDecIntDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentOverflowRoundingDecIntName {
            get {
                return ResourceManager.GetString("Conversion_DifferentOverflowRoundingDecIntName", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentOverflowRoundingFloatIntDescription {
            get {
                return ResourceManager.GetString("Conversion_DifferentOverflowRoundingFloatIntDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentOverflowRoundingFloatIntName {
            get {
                return ResourceManager.GetString("Conversion_DifferentOverflowRoundingFloatIntName", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentPrecisionScaleDescription {
            get {
                return ResourceManager.GetString("Conversion_DifferentPrecisionScaleDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentPrecisionScaleName {
            get {
                return ResourceManager.GetString("Conversion_DifferentPrecisionScaleName", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentRoundingDateTimeDescription {
            get {
                return ResourceManager.GetString("Conversion_DifferentRoundingDateTimeDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentRoundingDateTimeName {
            get {
                return ResourceManager.GetString("Conversion_DifferentRoundingDateTimeName", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentRoundingDescription {
            get {
                return ResourceManager.GetString("Conversion_DifferentRoundingDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentRoundingName {
            get {
                return ResourceManager.GetString("Conversion_DifferentRoundingName", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentSizesDescription {
            get {
                return ResourceManager.GetString("Conversion_DifferentSizesDescription", resourceCulture);
            }
        }
        
        public static string Conversion_DifferentSizesName {
            get {
                return ResourceManager.GetString("Conversion_DifferentSizesName", resourceCulture);
            }
        }
        
        public static string Conversion_Incompatible {
            get {
                return ResourceManager.GetString("Conversion_Incompatible", resourceCulture);
            }
        }
        
        public static string Conversion_IncompatibleNullabilityDescription {
            get {
                return ResourceManager.GetString("Conversion_IncompatibleNullabilityDescription", resourceCulture);
            }
        }
        
        public static string Conversion_IncompatibleNullabilityName {
            get {
                return ResourceManager.GetString("Conversion_IncompatibleNullabilityName", resourceCulture);
            }
        }
        
        public static string Conversion_NotSupported {
            get {
                return ResourceManager.GetString("Conversion_NotSupported", resourceCulture);
            }
        }
        
        public static string DatabaseIsEmptyError {
            get {
                return ResourceManager.GetString("DatabaseIsEmptyError", resourceCulture);
            }
        }
        
        public static string DataConnectionEditor_DatabaseCaption {
            get {
                return ResourceManager.GetString("DataConnectionEditor_DatabaseCaption", resourceCulture);
            }
        }
        
        public static string GenerateScriptMenuText {
            get {
                return ResourceManager.GetString("GenerateScriptMenuText", resourceCulture);
            }
        }
        
        public static string GenerateScriptMenuTooltip {
            get {
                return ResourceManager.GetString("GenerateScriptMenuTooltip", resourceCulture);
            }
        }
        
        public static string ServerVersionNotSupported {
            get {
                return ResourceManager.GetString("ServerVersionNotSupported", resourceCulture);
            }
        }
        
        public static string StartPage_DataAnalysisGroup {
            get {
                return ResourceManager.GetString("StartPage_DataAnalysisGroup", resourceCulture);
            }
        }
        
        public static string StartPage_DataPumpGroup {
            get {
                return ResourceManager.GetString("StartPage_DataPumpGroup", resourceCulture);
            }
        }
        
        public static string StartPage_DbSyncGroup {
            get {
                return ResourceManager.GetString("StartPage_DbSyncGroup", resourceCulture);
            }
        }
        
        public static string StartPage_SqlDevGroup {
            get {
                return ResourceManager.GetString("StartPage_SqlDevGroup", resourceCulture);
            }
        }
    }
}
