/*
 * Adapts the command-line comparison worker to PostgreSQL by overriding base-class hooks. It
 * writes the host, port, database and server version of each database endpoint into the report
 * header. For a data comparison it flags data synchronization arguments, and it copies target DDL
 * trigger details into the synchronization before the base run starts. It also ties the DropKeys
 * and DisableForeignKeys options together through one instance flag, and it renders data
 * comparison reports with a renderer chosen by report type.
 */
using System;
using System.Collections.Generic;
using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.DbForge.Compare;
using Devart.DbForge.Compare.Cache;
using Devart.DbForge.Compare.PostgreSql;
using Devart.DbForge.PostgreSql;
using Devart.Shell;
using Devart.Shell.Common.OptionGroup;

namespace Compare.CommandLine
{
    /// <summary>
    /// Represents a worker for PostgreSQL command line.
    /// </summary>
    class ComparisonCommandRunner : CompareCommandLineWorker
    {
        /// <summary>
        /// Set when a true DropKeys is applied, after which every DisableForeignKeys argument is
        /// ignored. Only the constructor and SetOptionValue write it, so it stays set for the life
        /// of the instance.
        /// </summary>
        bool blockDisableForeignKeys;

        /// <summary>
        /// Initializes a new instance of the <b>ComparisonCommandRunner</b> class.
        /// </summary>
        /// <param name="container">Inversion of control container.</param>
        /// <param name="provider">Command line provider.</param>
        public ComparisonCommandRunner(IIocContainer container, CompareCommandLineProvider provider)
            : base(container, provider)
        {
            blockDisableForeignKeys = false;
        }

        protected override void AddConnectionRecords(
                DatabaseMetadataProvider source, string sourcePrefix,
                bool isSource)
        {
            // Storage types other than a live database add no header records.
            if (source.Type == StorageTypes.Database)
            {
                // The host, port and database come from parsing the connection string.
                PgSqlConnectionStringBuilder dsbSource = new PgSqlConnectionStringBuilder(source.ConnectionSupport.ConnectionString);

                // isSource picks the source or target label, which is formatted with the database
                // data source type name.
                ReportBuilder.AddRecord(
                    "MainHeader",
                    string.Format(isSource ? CompareSR.CmdLineSource : CompareSR.CmdLineTarget,
                                  SR.DataSourceType_Database));

                // Each detail record has the same shape: the endpoint prefix, a label, "=", and
                // the value.
                ReportBuilder.AddRecord(
                    "MainHeader",
                    sourcePrefix,
                    PgSqlCompareSR.CmdLineHost,
                    "=",
                    dsbSource.Host);

                ReportBuilder.AddRecord(
                    "MainHeader",
                    sourcePrefix,
                    PgSqlCompareSR.CmdLinePort,
                    "=",
                    dsbSource.Port);

                ReportBuilder.AddRecord(
                    "MainHeader",
                    sourcePrefix,
                    CompareSR.CmdLineDatabase,
                    "=",
                    dsbSource.Database);

                // The server version comes from the metadata provider's server information, not
                // from the connection string.
                ReportBuilder.AddRecord(
                    "MainHeader",
                    sourcePrefix,
                    CompareSR.CmdLineServerVersion,
                    "=",
                    source.ServerInformation.ServerVersion);
            }
        }

        protected override void AnalyzeSynchronizationArguments(IDictionary<string, ICommandLineOption> arguments)
        {
            IOptionGroup options = null;
            // Both operands of & are evaluated, so the feature check runs even when the comparison
            // type does not match. The empty schema branch leaves options null.
            if (comparisonType == ComparisonType.Scheme & ServiceManager.Features.IsAvailable("SchemaComparer"))
            {
            }
            else if (comparisonType == ComparisonType.Data & ServiceManager.Features.IsAvailable("DataComparer"))
            {
                options = new PgSqlDataSynchronizationOptionGroup();
            }
            // No data synchronization options apply to a schema comparison, nor without the data
            // comparer.
            if (options == null)
                return;

            ICommandLineOption optionField;
            // The option names come from the members of the option group type and are matched
            // against argument keys by member name.
            foreach (OptionInfo info in OptionGroupInfo.FromType(options.GetType()).Options)
            {
                if (arguments.TryGetValue(info.MemberInfo.Name, out optionField))
                {
                    // Each matching argument adds one record under the "Error" key that names the
                    // option.
                    ReportBuilder.AddRecord("Error", string.Format(CompareSR.CmdLineSyncOptionWarning, optionField.Name));
                }
            }
        }

        protected override void StartSynchronize(IStorageSynchronization synchronization, IStorageComparison comparison)
        {
            // The casts below assume data comparison objects whenever this condition holds; any
            // other type throws InvalidCastException.
            if ((comparisonType == ComparisonType.Data & ServiceManager.Features.IsAvailable("DataComparer")))
            {
                DataSynchronization dataSynchronization = (DataSynchronization)synchronization;
                DataComparison dataComparison = (DataComparison)comparison;
                // The trigger state is copied before the base call so that the synchronization
                // already has it when it starts.
                dataSynchronization.TargetEnabledTriggers = dataComparison.TargetEnabledDdlTriggers;
                dataSynchronization.TargetDdlTriggersCount = dataComparison.TargetDdlTriggersCount;
            }

            base.StartSynchronize(synchronization, comparison);
        }

        protected override void SetOptionValue(IOptionGroup optionGroup, OptionInfo optionInfo, ICommandLineOption optionField)
        {
            if (ServiceManager.Features.IsAvailable("DataComparer"))
            {
                // A true DropKeys also forces DisableForeignKeys to true and sets the lock. For
                // example, DropKeys=true followed by DisableForeignKeys=false leaves both options
                // true. A false DropKeys changes only DropKeys.
                if (optionInfo.MemberInfo.Name == "DropKeys")
                {
                    bool value = (bool)GetOptionValueByArgument(optionField);
                    optionGroup.SetValue("DropKeys", value);

                    if (value)
                    {
                        optionGroup.SetValue("DisableForeignKeys", value);
                        blockDisableForeignKeys = true;
                    }

                    return;
                }

                // Skipped while the lock is set, so a later argument cannot turn it off again.
                if (optionInfo.MemberInfo.Name == "DisableForeignKeys" && blockDisableForeignKeys)
                    return;
                // Without the lock, a false DisableForeignKeys also clears DropKeys. For example,
                // DisableForeignKeys=false leaves both options false, while true sets only this
                // option.
                if (optionInfo.MemberInfo.Name == "DisableForeignKeys")
                {
                    bool value = (bool)GetOptionValueByArgument(optionField);
                    optionGroup.SetValue("DisableForeignKeys", value);

                    if (!value)
                        optionGroup.SetValue("DropKeys", value);
                    return;
                }
            }

            // This handles every other option, and every option when the data comparer is
            // unavailable.
            base.SetOptionValue(optionGroup, optionInfo, optionField);
        }

        protected override void GenerateComparisonReport(ComparisonReportOptionGroup reportOptions, IStorageComparison comparison)
        {
            // The renderer stays null when the data comparer is unavailable or the comparison is
            // not a DataComparison. In that case null is passed to RenderReport.
            IReportRenderer renderer = null;
            if (ServiceManager.Features.IsAvailable("DataComparer"))
            {
                if (comparison is DataComparison)
                {
                    // PlainText maps to the report renderer, Txt to the script renderer and Html
                    // to the detail renderer. Each receives the resolved data serializer and DML
                    // generator. Any other report type throws before rendering begins.
                    switch (reportOptions.ReportType)
                    {
                        case ReportType.PlainText:
                            {
                                renderer = new DataComparisonReportRenderer(
                                    reportOptions,
                                    (DataComparison)comparison,
                                    factory.Resolve<IDataSerializer>(),
                                    factory.Resolve<IDmlGenerator>());
                            }
                            break;
                        case ReportType.Txt:
                            {
                                renderer = new DataComparisonScriptReportRenderer(
                                    reportOptions,
                                    (DataComparison)comparison,
                                    factory.Resolve<IDataSerializer>(),
                                    factory.Resolve<IDmlGenerator>());
                            }
                            break;
                        case ReportType.Html:
                            {
                                renderer = new DataComparisonDetailReportRenderer(
                                    reportOptions,
                                    (DataComparison)comparison,
                                    factory.Resolve<IDataSerializer>(),
                                    factory.Resolve<IDmlGenerator>());
                            }
                            break;
                        default:
                            throw new ArgumentException("reportOptions");
                    }
                }
            }

            try
            {
                ReportBuilder.RenderReport(renderer);
            }
            finally
            {
                // The finally block disposes the renderer even when rendering throws. A null
                // renderer, or one that is not IDisposable, gives a null disposer and is skipped.
                IDisposable disposer = renderer as IDisposable;
                if (disposer != null) 
                    disposer.Dispose();
            }
        }
    }
}
