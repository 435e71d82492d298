/*
 * Declares an option group named FormatProfiles whose base class receives the IoC container looked
 * up by the PgSql provider id.
 */
using Devart.DbForge.LanguageService;
using Devart.Shell;

namespace Devart.DbForge.LanguageService.PostgreSql.FormatProfiler {
    [OptionGroup(Name="FormatProfiles")]
    public class PgSqlFormatProfileOptionGroup : FormatProfileOptionGroup {
        public PgSqlFormatProfileOptionGroup() : base(ServiceManager.GetContainer(DbForge.Constants.PgSqlProviderId)) {            
           
        }           
       
    }        
} 
