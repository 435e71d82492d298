using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Devart.Shell
{
  /// <summary>
  /// Marks a document factory class the shell registers at start (when its Feature is available).
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  public sealed class DocumentFactoryAttribute : Attribute
  {
    public DocumentFactoryAttribute(string id)
    {
      Id = new Guid(id);
    }

    public Guid Id { get; private set; }

    public string Feature { get; set; }
  }

  /// <summary>
  /// A file extension the factory opens.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
  public sealed class DocumentFactoryExtensionAttribute : Attribute
  {
    public string Extension { get; set; }

    public int Order { get; set; }
  }

  /// <summary>
  /// A file-dialog filter of the factory: the filter text is the resource class's string Name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
  public sealed class DocumentFactoryFilterAttribute : Attribute
  {
    public string Name { get; set; }

    public Type Resource { get; set; }

    public int Order { get; set; }

    public FilterUsages Usage { get; set; }
  }

  [Flags]
  public enum FilterUsages
  {
    Open = 1,
    /// <summary>Open and save.</summary>
    DocumentOpenAndSave = 3
  }

  public interface IDocument
  {
    void Load(string moniker);
  }

  public interface IHierarchy
  {
  }

  public interface INode
  {
  }

  public interface IDocumentFactory
  {
    Type GetDocumentType(string moniker);
    bool IsDocumentViewSupported(string moniker, string view);
    IDocument CreateDocument(string moniker, string view, bool createNew, Encoding encoding, IHierarchy hierarchy, INode item);
  }

  /// <summary>
  /// Base of the document factories of a provider. This base knows no document type; subclasses
  /// name theirs and create them.
  /// </summary>
  public abstract class DocumentFactory : IDocumentFactory
  {
    protected DocumentFactory(Guid providerId)
    {
      ProviderId = providerId;
    }

    public Guid ProviderId { get; private set; }

    public virtual Type GetDocumentType(string moniker)
    {
      return null;
    }

    public virtual bool IsDocumentViewSupported(string moniker, string view)
    {
      return false;
    }

    public IDocument CreateDocument(string moniker, string view, bool createNew, Encoding encoding, IHierarchy hierarchy, INode item)
    {
      return InternalCreateDocument(moniker, ref view, createNew, encoding, hierarchy, item);
    }

    protected virtual IDocument InternalCreateDocument(string moniker, ref string view, bool createNew, Encoding encoding, IHierarchy hierarchy, INode item)
    {
      return null;
    }
  }

  public interface IDocumentService
  {
    bool IsFileDocument(string moniker);
    IDocument CreateDocument(string moniker, string view);
  }

  /// <summary>
  /// Creates documents through the registered factories: the first factory that knows a document
  /// type for the moniker makes it.
  /// </summary>
  public class DocumentService : IDocumentService
  {
    private readonly List<IDocumentFactory> factories = new List<IDocumentFactory>();

    public void AddFactory(IDocumentFactory factory)
    {
      factories.Add(factory);
    }

    /// <summary>
    /// A moniker that is a full file path (other monikers name documents that have no file).
    /// </summary>
    public bool IsFileDocument(string moniker)
    {
      return !string.IsNullOrEmpty(moniker) && moniker.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Path.IsPathRooted(moniker);
    }

    public IDocument CreateDocument(string moniker, string view)
    {
      bool createNew = !(IsFileDocument(moniker) && File.Exists(moniker));
      foreach (IDocumentFactory factory in factories)
      {
        if (factory.GetDocumentType(moniker) != null)
          return factory.CreateDocument(moniker, view, createNew, Encoding.UTF8, null, null);
      }
      throw new NotSupportedException(string.Format("No document factory opens '{0}'.", moniker));
    }
  }

  public enum ErrorCategory
  {
    Error
  }

  /// <summary>
  /// An entry of the error list.
  /// </summary>
  public interface IError
  {
  }

  /// <summary>
  /// Owns the errors it adds to the error list and can show where each one is.
  /// </summary>
  public interface IErrorProvider
  {
    IError AddError(ErrorCategory category, string description, string moniker, object value);
    bool CanNavigate(IError error);
    void NavigateToError(IError error);
    void OnRemoveError(IError error);
  }

  /// <summary>
  /// One view of a document (text, design, data ...): its name and the control that shows it.
  /// </summary>
  public interface IDocumentView
  {
    string Name { get; }
    System.Windows.Forms.Control Control { get; }
  }
}
