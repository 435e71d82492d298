using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.Extensions;
using Devart.Shell;
using Devart.Shell.Common;

namespace Devart.DbForge.Repository
{
    /// <summary>
    /// Finds described models by UID or by reference.
    /// </summary>
    public interface IObjectRepository
    {
        IDbObjectModel Get(string uid);
        IDbObjectModel Resolve(IDbObjectReference reference);
        IEnumerable<IDbObjectModel> Models { get; }
    }

    /// <summary>
    /// In-memory repository of the models one describe returned.
    /// </summary>
    public class ObjectRepository : IObjectRepository
    {
        private readonly Dictionary<string, IDbObjectModel> models = new Dictionary<string, IDbObjectModel>(StringComparer.Ordinal);
        private readonly List<IDbObjectModel> all = new List<IDbObjectModel>();

        public ObjectRepository(IEnumerable<IDbObjectModel> models)
        {
            foreach (IDbObjectModel model in models)
                Add(model);
        }

        public IEnumerable<IDbObjectModel> Models
        {
            get { return all; }
        }

        public void Add(IDbObjectModel model)
        {
            all.Add(model);
            if (model.UID != null)
                models[model.UID] = model;
        }

        public IDbObjectModel Get(string uid)
        {
            IDbObjectModel model;
            return uid != null && models.TryGetValue(uid, out model) ? model : null;
        }

        /// <summary>
        /// Builds the UID from the reference's chain of parents (database, schema, table ...), looks it up
        /// and binds the reference to the model found.
        /// </summary>
        public IDbObjectModel Resolve(IDbObjectReference reference)
        {
            if (reference == null)
                return null;
            if (reference.Object != null)
                return reference.Object;
            List<IDbObjectReference> chain = new List<IDbObjectReference>();
            for (IDbObjectReference current = reference; current != null; current = current.Parent)
            {
                if (current.Name == null || current.Type == null)
                    return null;
                chain.Insert(0, current);
            }
            NameValueCollection parts = new NameValueCollection();
            foreach (IDbObjectReference item in chain)
                parts.Add(GetPartName(item.Type), item.Name);
            reference.Object = Get(new DbObjectUIDGenerator().Generate(parts));
            return reference.Object;
        }

        /// <summary>
        /// Data types are named by a "Name" part; every other kind by its own kind name.
        /// </summary>
        public static string GetPartName(DbObjectType type)
        {
            if (type == DbObjectType.SystemDataType || type == DbObjectType.UserDataType || type == DbObjectType.Unknown)
                return "Name";
            return DbObjectType.ToString(type, true);
        }
    }

    [Flags]
    public enum BindStatus
    {
        None = 0,
        ParentResolved = 1,
        Resolved = 2
    }

    /// <summary>
    /// One model under binding, with the references left unresolved.
    /// </summary>
    public class BinderModelInfo
    {
        public BinderModelInfo(IDbObjectModel model)
        {
            Model = model;
            References = new List<IDbObjectReference>();
        }

        public IDbObjectModel Model { get; private set; }
        public IDbObjectReference ParentReference { get { return Model.Parent; } }
        public IList<IDbObjectReference> References { get; private set; }
        public BindStatus Status { get; set; }
    }

    public interface IModelResolver
    {
        DbObjectType ModelType { get; }
        bool Resolve(BinderModelInfo modelInfo);
    }

    /// <summary>
    /// Binds the references of one kind of model to the models in the repository.
    /// </summary>
    public class ModelResolver : IModelResolver
    {
        public ModelResolver(IIocContainer container, IObjectRepository repository)
        {
            Container = container;
            Repository = repository;
        }

        protected IIocContainer Container { get; private set; }

        protected IObjectRepository Repository { get; private set; }

        public virtual DbObjectType ModelType
        {
            get { return DbObjectType.Unknown; }
        }

        /// <summary>
        /// Tries every reference of the model; the ones that stay unbound are kept in modelInfo.References.
        /// </summary>
        public bool Resolve(BinderModelInfo modelInfo)
        {
            modelInfo.References.Clear();
            foreach (IDbObjectReference reference in modelInfo.Model.References.ToList())
            {
                if (!ResolveReference(modelInfo, reference))
                    modelInfo.References.Add(reference);
            }
            if (modelInfo.References.Count == 0)
                modelInfo.Status |= BindStatus.Resolved;
            return modelInfo.References.Count == 0;
        }

        protected virtual bool ResolveReference(BinderModelInfo modelInfo, IDbObjectReference reference)
        {
            if (reference.Object != null)
                return true;
            IDbObjectModel model = Repository.Resolve(reference);
            if (model == null)
                return false;
            reference.Object = model;
            return true;
        }
    }

    public interface IDbObjectBinder
    {
        /// <summary>
        /// Attaches every model to its parent and binds its references; returns the models left with unbound references.
        /// </summary>
        IList<BinderModelInfo> Bind();
    }

    /// <summary>
    /// Binds the models of a repository: each model goes under its parent (found by the parent UID of its
    /// name), then the resolver of its kind binds its references.
    /// </summary>
    public abstract class DbObjectBinder : IDbObjectBinder
    {
        private readonly Dictionary<DbObjectType, IModelResolver> resolvers = new Dictionary<DbObjectType, IModelResolver>();
        private IModelResolver defaultResolver;

        protected DbObjectBinder(IIocContainer container, IObjectRepository repository, IDbObjectModel initialServer)
        {
            Container = container;
            Repository = repository;
            InitialServer = initialServer;
        }

        protected IIocContainer Container { get; private set; }

        protected IObjectRepository Repository { get; private set; }

        protected IDbObjectModel InitialServer { get; private set; }

        protected void RegisterModelResolvers(IModelResolver[] modelResolvers)
        {
            foreach (IModelResolver resolver in modelResolvers)
                resolvers[resolver.ModelType] = resolver;
        }

        protected abstract IModelResolver CreateDefaultResolver();

        protected virtual void ProcessUnresolvedReferences(BinderModelInfo modelInfo)
        {
        }

        protected IModelResolver GetResolver(DbObjectType type)
        {
            IModelResolver resolver;
            if (type != null && resolvers.TryGetValue(type, out resolver))
                return resolver;
            return defaultResolver ?? (defaultResolver = CreateDefaultResolver());
        }

        public IList<BinderModelInfo> Bind()
        {
            List<BinderModelInfo> infos = Repository.Models.Select(m => new BinderModelInfo(m)).ToList();
            foreach (BinderModelInfo info in infos)
            {
                IDbObjectModel parent = Repository.Get(info.Model.ParentUID) ?? (info.Model.Parent != null ? Repository.Resolve(info.Model.Parent) : null);
                if (parent == null || parent == info.Model)
                    continue;
                if (info.Model.Parent == null)
                    info.Model.Parent = new DbObjectReference { Type = parent.Type };
                info.Model.Parent.Object = parent;
                info.Model.Parent.Name = parent.Name;
                parent.Members.Add(info.Model);
                info.Status |= BindStatus.ParentResolved;
            }
            List<BinderModelInfo> unresolved = new List<BinderModelInfo>();
            foreach (BinderModelInfo info in infos)
            {
                if (GetResolver(info.Model.Type).Resolve(info))
                    continue;
                ProcessUnresolvedReferences(info);
                if (info.References.Count > 0)
                    unresolved.Add(info);
            }
            return unresolved;
        }
    }

    /// <summary>
    /// Reads the objects of a source into models.
    /// </summary>
    public interface IObjectMapper
    {
        bool IsAsync { get; }
        bool Cancel();
        IList<IDbObjectModel> Load(IPropertiesCache cache, RepositoryOptions options, IProgress progress = null);
    }

    /// <summary>
    /// Cache of values a mapper may keep between loads.
    /// </summary>
    public interface IPropertiesCache
    {
    }

    /// <summary>
    /// A server connection the repository describes.
    /// </summary>
    public class ServerObjectSourceConnection
    {
        public ServerObjectSourceConnection(IDataConnectionSupport connectionSupport, string databaseName)
        {
            ConnectionSupport = connectionSupport;
            DatabaseName = databaseName;
        }

        public IDataConnectionSupport ConnectionSupport { get; private set; }
        public string DatabaseName { get; private set; }
    }

    public class RepositoryOptions
    {
        public RepositoryOptions(object connection)
        {
            Connection = connection;
        }

        public object Connection { get; private set; }
    }
}
