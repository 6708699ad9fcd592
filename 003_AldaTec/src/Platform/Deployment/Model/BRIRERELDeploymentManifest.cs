/*
 * Holds the root of a deployment description that is read from XML with XmlSerializer, owning a
 * generator string, a statistics block and collections of root elements and sites. Each child
 * object is created on the first read of its getter while the manifest is not frozen, and freezing
 * passes down to whichever children exist. Lookups by Guid or by server url go through one
 * Hashtable that a private visitor fills on first use by walking sites, webs, lists, folders,
 * files and list items. Each element is keyed by both its id and its lowercased url. A key shared
 * by several elements holds an array, and a lookup returns the first entry of the requested type.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using AldaTec.Diagnostics;

namespace AldaTec.Platform.Deployment.Model;

  /// <summary>
  /// Represents a deployment manifest.
  /// </summary>
  [Serializable]
  [XmlRoot("DeploymentManifest", Namespace="http://www.aldatec.com/platform/deployment", IsNullable=false)]
  public class BRIRERELDeploymentManifest : BRIRERELDeploymentElement
  {
    private readonly ILog Log = LogManager.GetLogger();
    private BRIRERELDeploymentStatistics _statistics;
    private BRIRERELRootElementCollection _rootElements;
    private BRIRERELSiteElementCollection _sites;
    private Hashtable _elementMap;
    // ReSharper disable once InconsistentNaming
    private string _generator;
    
    public BRIRERELDeploymentManifest()
    {
    }

    /// <summary>
    /// Copies only the element id and the generator; statistics, root elements, sites and the
    /// lookup map start empty in the copy.
    /// </summary>
    internal BRIRERELDeploymentManifest(BRIRERELDeploymentManifest source) : base(source.ElementId)
    {
      _generator = source._generator;
    }

    /// <summary>
    /// Gets/sets the generator.
    /// </summary>
    [XmlElement(ElementName="Generator")]
    public string Generator
    {
      get => _generator;
      set
      {
        FailIfFrozen();
        _generator = value;
      }
    }
    
    /// <summary>
    /// Gets the statistics for this manifest.
    /// </summary>
    [XmlElement(ElementName="Statistics")]
    public BRIRERELDeploymentStatistics Statistics
    {
      get
      {
        // Only an unfrozen manifest creates statistics on demand, so a manifest frozen before this
        // getter was ever read returns null.
        if (_statistics == null && !IsFrozen)
        {
          _statistics = new BRIRERELDeploymentStatistics(this);
        }
        return _statistics;
      }
      set
      {
        FailIfFrozen();
        // The given object is not kept: its counts are copied into a new instance whose parent is
        // this manifest.
        _statistics = new BRIRERELDeploymentStatistics(this, value);
      }
    }

    [XmlArray(ElementName="RootElements")]
    [XmlArrayItem(ElementName="RootElement")]
    public BRIRERELRootElementCollection RootElements
    {
      get
      {
        // The same freeze rule applies to both collections, so either can come back null after
        // freezing.
        if (_rootElements == null && !IsFrozen)
        {
          _rootElements = new BRIRERELRootElementCollection(this);
        }
        return _rootElements;
      }
    }

    [XmlArray(ElementName="Sites")]
    [XmlArrayItem(ElementName="Site")]
    public BRIRERELSiteElementCollection Sites
    {
      get
      {
        if (_sites == null && !IsFrozen)
        {
          _sites = new BRIRERELSiteElementCollection(this);
        }
        return _sites;
      }
    }

    /// <summary>
    /// These checks read the fields directly so that asking never creates an empty object through
    /// the getters; HasStatistics is true even when every count is zero.
    /// </summary>
    public bool HasStatistics => _statistics != null;

    public bool HasRootElements => _rootElements != null && _rootElements.Count > 0;

    public bool HasSites => _sites != null && _sites.Count > 0;

    public BRIRERELListItemElement GetListItem(Guid id)
    {
      return (BRIRERELListItemElement)FindElement(id, typeof(BRIRERELListItemElement));
    }

    public BRIRERELListItemElement GetListItem(string url)
    {
      return (BRIRERELListItemElement)FindElement(url, typeof(BRIRERELListItemElement));
    }

    public BRIRERELFileElement GetFile(Guid id)
    {
      return (BRIRERELFileElement) FindElement(id, typeof(BRIRERELFileElement));
    }

    public BRIRERELFileElement GetFile(string url)
    {
      return (BRIRERELFileElement)FindElement(url, typeof(BRIRERELFileElement));
    }

    public BRIRERELFolderElement GetFolder(Guid id)
    {
      return (BRIRERELFolderElement) FindElement(id, typeof(BRIRERELFolderElement));
    }

    public BRIRERELFolderElement GetFolder(string url)
    {
      return (BRIRERELFolderElement) FindElement(url, typeof(BRIRERELFolderElement));
    }

    /// <summary>
    /// Passing the base type matches any element stored under the id, so this returns the first
    /// entry of that key.
    /// </summary>
    public BRIRERELDeploymentElement GetElement(Guid id)
    {
      return FindElement(id, typeof(BRIRERELDeploymentElement));
    }

    public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
    {
      // With the map visitor this reaches DeploymentHierarchyVisitor's manifest visit, which
      // descends into the sites; the manifest itself is never added to the map.
      visitor.Visit(this, context);
    }

    public static BRIRERELDeploymentManifest Create(string xml)
    {
      // A null XmlResolver stops the reader from resolving external resources the text refers to,
      // such as DTDs; the reader is disposed when the method returns.
      using var reader = new XmlTextReader(new StringReader(xml)) { XmlResolver = null };
      return Create(reader);
    }

    public static BRIRERELDeploymentManifest Create(XmlReader reader)
    {
      try
      {
        var xser = new XmlSerializer(typeof(BRIRERELDeploymentManifest), "http://www.aldatec.com/platform/deployment");
        var obj = xser.Deserialize(reader);
        return (BRIRERELDeploymentManifest) obj;
      }
      catch (InvalidOperationException x)
      {
        // XmlSerializer reports malformed or mismatching input as InvalidOperationException, so
        // callers see an XmlException with the original kept as the inner exception.
        throw new XmlException(x.Message, x);
      }
    }

    protected override void OnFreeze()
    {
      // Only the parts already created are frozen.
      _statistics?.Freeze();

      _rootElements?.Freeze();

      _sites?.Freeze();
    }

    private BRIRERELDeploymentElement FindElement(Guid id, Type type)
    {
      // The map is built once, on the first lookup by id or url, and every later lookup reuses it.
      if (_elementMap == null)
      {
        // Map the elements by id and url.
        _elementMap = new Hashtable();
        Accept(new BRIRERELDeploymentManifestElementMapVisitor(_elementMap), null);        
      }
      if (_elementMap.ContainsKey(id))
      {
        var obj = _elementMap[id];
        // A key met more than once holds an array in visit order; the first element of the
        // requested type wins, or null if none matches.
        if (obj is BRIRERELDeploymentElement[] elements)
        {
          return elements.FirstOrDefault(type.IsInstanceOfType);
        }
        if (type.IsInstanceOfType(obj)) {
          return obj as BRIRERELDeploymentElement;
        }
      }
      return null;
    }

    private BRIRERELDeploymentElement FindElement(string url, Type type)
    {
      if (_elementMap == null)
      {
        // Map the elements by id and url.
        _elementMap = new Hashtable();
        Accept(new BRIRERELDeploymentManifestElementMapVisitor(_elementMap), null);        
      }
      // Keys were stored lowercased, so "/Sites/Docs/A.txt" becomes "/sites/docs/a.txt" and
      // matches regardless of the caller's casing.
      url = url.ToLower();
      if (_elementMap.ContainsKey(url))
      {
        var obj = _elementMap[url];
        if (obj is BRIRERELDeploymentElement[] elements)
        {
          return elements.FirstOrDefault(type.IsInstanceOfType);
        }
        if (type.IsInstanceOfType(obj)) {
          return obj as BRIRERELDeploymentElement;
        }
      }
      return null;
    }

    /// <summary>
    /// Each override calls base.Visit before Add, so children enter the map before their parent; a
    /// web's lists, folders and files come ahead of the web in any shared array.
    /// </summary>
    private class BRIRERELDeploymentManifestElementMapVisitor : DeploymentHierarchyVisitor
    {
      private readonly Hashtable _history;

      internal BRIRERELDeploymentManifestElementMapVisitor(Hashtable history)
      {
        _history = history;
      }

      public override void Visit(BRIRERELSiteElement site, object context)
      {
        base.Visit(site, context);
        Add(site);
      }

      public override void Visit(BRIRERELWebElement web, object context)
      {
        base.Visit(web, context);
        Add(web);
      }

      public override void Visit(BRIRERELFolderElement folder, object context)
      {
        base.Visit(folder, context);
        Add(folder);
      }

      public override void Visit(BRIRERELListElement list, object context)
      {
        base.Visit(list, context);
        Add(list);
      }

      public override void Visit(BRIRERELListItemElement item, object context)
      {
        base.Visit(item, context);
        Add(item);
      }

      public override void Visit(BRIRERELFileElement file, object context)
      {
        base.Visit(file, context);
        Add(file);
      }

      private void Add(BRIRERELAddressableElement element)
      {
        // Guid and string keys never compare equal, so ids and urls share one table; the first
        // element under an id is stored bare, and a second one turns the entry into a two-element
        // array.
        if (_history.ContainsKey(element.ElementId))
        {
          // Further duplicates are appended to the existing array.
          _history[element.ElementId] = _history[element.ElementId] is BRIRERELDeploymentElement[] ids
            ? ids.Append(element).ToArray()
            : new[] {(BRIRERELDeploymentElement) _history[element.ElementId], element};
        }
        else
        {
          _history.Add(element.ElementId, element);
        }

        // Map to the url
        var url = element.ServerUrl.ToLower();
        // Url duplicates follow the same bare-then-array scheme as ids.
        if (_history.ContainsKey(url))
        {
          _history[url] = _history[url] is BRIRERELDeploymentElement[] urls
            ? urls.Append(element).ToArray()
            : new[] {(BRIRERELDeploymentElement) _history[url], element};
        }
        else
        {
          _history.Add(url, element);
        }
      }
    }
  }
