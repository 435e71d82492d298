/*
 * Registers the PostgreSQL compare services and defines the module that binds the compare UI to
 * them. Register adds PgSqlComparisonService to the parent as IComparisonService. It then creates
 * a child container keyed by that service type's GUID and fills it in feature-gated groups: custom
 * query, data comparer, types shared by the data and schema comparers, and command line.
 * PgSqlCompareModule.Container finds the child by the same GUID inside the PostgreSQL provider
 * container, so both sides must use the same key. The module sets up the compare UI in
 * InitializeCommands and creates its command handlers in Attach.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Devart.DbForge.Compare;
using Devart.DbForge.Compare.Cache;
using Devart.DbForge.Compare.CommadLineSettingsEditor;
using Devart.DbForge.Compare.PostgreSql;
using Devart.DbForge.Compare.Wizards;
using Devart.DbForge.Compare.Wizards.PostgreSql;
using Devart.DbForge.DbObjectModels.Controllers;
using Devart.DbForge.DbObjectModels.Controllers.PostgreSql;
using Devart.Shell;
using Devart.Shell.Common;
using App.Comparison;
using Compare.CommandLine;
using PostgreSqlComparisonCache;
using DataComparerDocuments;
using DataComparisonMappingPages;
using DirectSynchronization;
using FileSynchronization;
using PgSqlCompareSpecifics;
using PgSqlDataPlanStrategies;

namespace Devart.DbForge.PostgreSql
{
	[IocRegistration]
	public class PgSqlCompareIocRegistration : IIocModuleRegistration
	{
		public void Register(IIocContainerBuilder parent)
		{
			parent.RegisterSingletone<PgSqlComparisonService, IComparisonService>();
			// The child's key is the GUID of the PgSqlComparisonService type, the same value the
			// module's Container property uses to look it up.
			IIocContainerBuilder containerBuilder = parent.CreateContainer(typeof(PgSqlComparisonService).GUID);
			containerBuilder.Register<DataComparerDocumentFactory, IDocumentFactory>("DataCompare");
			// One provider type is registered under both the abstract base and the interface, so a
			// request for either resolves a PgSqlDatabaseMetadataProvider.
			containerBuilder.Register<PgSqlDatabaseMetadataProvider, DatabaseMetadataProvider>();
			containerBuilder.Register<PgSqlDatabaseMetadataProvider, IDatabaseMetadataProvider>();
			containerBuilder.Register<DbObjectsMetadataProvider, IDbObjectsMetadataProvider>();
			// Custom query types are added only when the DataComparerCustomQuery feature is
			// available. Otherwise the child has no DbCustomQuery mapping.
			if (ServiceManager.Features.IsAvailable("DataComparerCustomQuery"))
			{
				containerBuilder.Register<PgDbCustomQuery, DbCustomQuery>();
				containerBuilder.Register<PgSqlDbCustomQueryModelDescriber, DbCustomQueryModelDescriber>();
				containerBuilder.Register<Devart.DbForge.DbObjectModels.PostgreSql.PgSqlDbCustomQueryModel, Devart.DbForge.DbObjectModels.DbCustomQueryModel>();
			}
			// The data comparison wizards, controls, caching, synchronization strategies and
			// option groups all depend on the DataComparer feature.
			if (ServiceManager.Features.IsAvailable("DataComparer"))
			{
				containerBuilder.Register<PgSqlDataComparisonWizard, IDataComparisonWizard>();
				containerBuilder.Register<PgSqlDataSynchronizationWizard, DatabaseSynchronizationWizard<DataComparisonObject>>();
				containerBuilder.Register<PgSqlDataComparisonWizardController, DataComparisonWizardController>();
				containerBuilder.Register<PgSqlDataComparisonMappingPageController, DataComparisonMappingPageController>();
				containerBuilder.Register<CompareController, CompareController>();
				containerBuilder.Register<DifferentCompareController, DifferentCompareController>();
				containerBuilder.Register<ComparisonReportWizard, ComparisonReportWizard>();
				containerBuilder.Register<PgSqlComparisonReportFormatHelper, ComparisonReportFormatHelper>();
				containerBuilder.Register<PgSqlServerComparisonSourceTargetForm, DatabaseComparisonDestinationForm>();
				containerBuilder.Register<PostgreSqlCacheBuilder, ICacheBuilder>();
				containerBuilder.Register<PgSqlRecordsReader, RecordsReader>();
				containerBuilder.Register<DataComparisonCustomColumnMappingForm, DataComparisonCustomColumnMappingForm>();
				containerBuilder.Register<CustomQueriesMappingForm, CustomQueriesMappingForm>();
				containerBuilder.Register<MappingOwnersForm, MappingOwnersForm>();
				containerBuilder.Register<FilterForm, FilterForm>();
				// PgSqlDataComparisonControl answers requests for both the generic
				// ComparisonControl and for DataComparisonControl.
				containerBuilder.Register<PostgreSqlComparisonControls.PgSqlDataComparisonControl, ComparisonControl<DataComparisonObject>>();
				containerBuilder.Register<PostgreSqlComparisonControls.PgSqlDataComparisonControl, DataComparisonControl>();
				containerBuilder.Register<CustomQueryEditControl, CustomQueryEditControl>();
				containerBuilder.Register<DataObjectsViewControlHost, DataObjectsViewControl>();
				containerBuilder.RegisterSingletone<PgSqlTypesCompatibility, TypesCompatibility>();
				containerBuilder.RegisterSingletone<PgSqlWhereExpressionValidator, WhereExpressionValidator>();
				containerBuilder.RegisterSingletone<DataCacheSerializer, IDataSerializer>();
				containerBuilder.Register<PgSqlDataComparison, IDataComparison>();
				containerBuilder.Register<PgSqlDataSynchronization, DataSynchronization>();
				containerBuilder.Register<PgSqlDataSynchronization, IDataSynchronization>();
				containerBuilder.Register<PostgreSqlDataComparisonHelpers.PgSqlDataComparisonHelper, IDataComparisonHelper>();
				containerBuilder.Register<PgSqlDataComparisonDescriber, DataComparisonDescriber>();
				containerBuilder.Register<PgSqlDataComparisonObject, DataComparisonObject>();
				containerBuilder.Register<PgSqlColumnComparisonObject, ColumnComparisonObject>();
				containerBuilder.Register<PgSqlComparisonObjectMapper, DataComparisonObjectMapper>();
				containerBuilder.Register<PgSqlDataCompareSerializer, DataCompareSerializer>();
				containerBuilder.Register<FileRuleSynchronizationStrategy, DataFileSynchronizationStrategy>();
				containerBuilder.Register<DirectDmlTriggerSynchronizationStrategy, DataDirectSynchronizationStrategy>();
				containerBuilder.Register<PgSqlDataPlanSynchronizationStrategy, DataPlanSynchronizationStrategy>();
				containerBuilder.Register<DataComparisonOptions, IDataComparisonOptions>();
				containerBuilder.Register<PgSqlDataSynchronizationOptionGroup, DataSynchronizationOptionGroup>();
				containerBuilder.Register<PgSqlDataComparisonOptionGroup, DataComparisonOptionGroup>();
			}
			// The non-short-circuit | evaluates both feature checks, and the block runs if either
			// DataComparer or SchemaComparer is available.
			if (ServiceManager.Features.IsAvailable("DataComparer") | ServiceManager.Features.IsAvailable("SchemaComparer"))
			{
				containerBuilder.RegisterSingletone<PgSqlCompareProviderSpecifics, CompareProviderSpecifics>();
				containerBuilder.RegisterSingletone<PgSqlDatabaseSynchronizationHelper, DatabaseSynchronizationHelper>();
				containerBuilder.Register<CompareHelperImpl, CompareHelper>();
				containerBuilder.Register<PgSqlDmlGeneratorHelper, DmlGeneratorHelper>();
				// DmlParameters is registered on the parent container, unlike every other
				// registration in this block.
				parent.Register<DmlParameters, DmlParameters>();
			}
			// Without the DataComparerCommandLine feature the method returns here. The command
			// line registrations come last, so they are skipped together.
			if (!ServiceManager.Features.IsAvailable("DataComparerCommandLine"))
				return;
			containerBuilder.Register<ComparisonCommandRunner, CompareCommandLineWorker>();
			containerBuilder.Register<PgSqlServerCompareCommandLineGenerator, CompareCommandLineGenerator>();
			containerBuilder.Register<PgSqlServerCompareCommandLineArguments, CompareCommandLineArguments>();
			containerBuilder.Register<CommandLineDescriptionProvider, Devart.DbForge.Compare.ConsoleMode.Description.DescriptionProvider>();
		}
	}

	/// <summary>
	/// The Module and Guid attributes carry the same GUID, and the module is tied to the
	/// DataComparer feature.
	/// </summary>
	[Module("21691AF9-E8BD-4730-9EE0-DA0390148D15", false, Feature = "DataComparer")]
	[Guid("21691AF9-E8BD-4730-9EE0-DA0390148D15")]
	internal class PgSqlCompareModule : CompareModule
	{
		/// <summary>
		/// Assigned in Attach and null before it.
		/// </summary>
		private CompareModuleCommandHandlers moduleCommandHandlers;
		/// <summary>
		/// The same constants source feeds the base constructor, InitializeCommands and Attach.
		/// </summary>
		public PgSqlCompareModule() : base(CompareUIConstsSource.GetConsts()) { }

		protected override IIocContainer Container
		{
			// Looked up on each access in the PostgreSQL provider's container, using the GUID key
			// under which Register created the child.
			get { return ServiceManager.GetContainer(Constants.PgSqlProviderId)[typeof(PgSqlComparisonService).GUID]; }
		}

		public override void Setup()
		{
		}

		public override void InitializeCommands()
		{
			CompareUI.SetupUI(CompareUIConstsSource.GetConsts());
		}

		public override void Attach()
		{
			moduleCommandHandlers = new CompareModuleCommandHandlers(this, CompareUIConstsSource.GetConsts());
		}
	}
}
