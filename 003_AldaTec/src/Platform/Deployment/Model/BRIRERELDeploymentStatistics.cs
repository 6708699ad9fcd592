/*
 * Stores the element counts and byte total recorded for a deployment manifest, serialized as child
 * elements of a Statistics node. Each setter calls FailIfFrozen before writing. Both copy
 * constructors transfer all seven fields, and the one that also takes a parent manifest is the one
 * the manifest's Statistics setter uses to build its own instance.
 */
using System;
using System.Xml.Serialization;

namespace AldaTec.Platform.Deployment.Model;

  /// <summary>
  /// Represents statistics on the deployment manifest.
  /// </summary>
  [Serializable]
  [XmlRoot("Statistics", Namespace="http://www.aldatec.com/platform/deployment", IsNullable=false)]
  public class BRIRERELDeploymentStatistics : BRIRERELDeploymentElement
  {
    /// <summary>
    /// All counts start at zero in the parameterless and parent-only constructors.
    /// </summary>
    private int _sites;
    private int _webs;
    private int _lists;
    private int _folders;
    private int _files;
    private int _items;
    private long _bytes;

    public BRIRERELDeploymentStatistics()
    {}

    /// <summary>
    /// Copies all seven fields but passes no parent to the base.
    /// </summary>
    public BRIRERELDeploymentStatistics(BRIRERELDeploymentStatistics other)
    {
      _sites = other._sites;
      _webs = other._webs;
      _lists = other._lists;
      _items = other._items;
      _folders = other._folders;
      _files = other._files;
      _bytes = other._bytes;
    }

    public BRIRERELDeploymentStatistics(BRIRERELDeploymentManifest parent) : base(parent)
    {}

    public BRIRERELDeploymentStatistics(BRIRERELDeploymentManifest parent, BRIRERELDeploymentStatistics other) : base(parent)
    {
      _sites = other._sites;
      _webs = other._webs;
      _lists = other._lists;
      _items = other._items;
      _folders = other._folders;
      _files = other._files;
      _bytes = other._bytes;
    }
    
    /// <summary>
    /// Gets the total number of SharePoint elements in this deployment manifest.
    /// </summary>
    /// <remarks>
    /// Note: This does not include BRIRERELRootElement's.
    /// </remarks>
    [XmlAttribute(AttributeName="total")]
    public int TotalElements => _sites + _webs + _lists + _items + _folders + _files;

    /// <summary>
    /// Sites through Files feed TotalElements: for example 1 site, 3 webs, 4 lists, 10 items, 2
    /// folders and 5 files give 25, while Bytes is never added.
    /// </summary>
    [XmlElement(ElementName="Sites")]
    public int Sites
    {
      get => _sites;
      set
      {
        FailIfFrozen();
        _sites = value;
      }
    }

    [XmlElement(ElementName="Webs")]
    public int Webs
    {
      get => _webs;
      set
      {
        FailIfFrozen();
        _webs = value;
      }
    }

    [XmlElement(ElementName="Lists")]
    public int Lists
    {
      get => _lists;
      set
      {
        FailIfFrozen();
        _lists = value;
      }
    }
    
    [XmlElement(ElementName="ListItems")]
    public int ListItems
    {
      get => _items;
      set
      {
        FailIfFrozen();
        _items = value;
      }
    }
    
    [XmlElement(ElementName="Folders")]
    public int Folders
    {
      get => _folders;
      set
      {
        FailIfFrozen();
        _folders = value;
      }
    }
    
    [XmlElement(ElementName="Files")]
    public int Files
    {
      get => _files;
      set
      {
        FailIfFrozen();
        _files = value;
      }
    }
    
    /// <summary>
    /// Bytes is a long so that totals beyond the int range fit.
    /// </summary>
    [XmlElement(ElementName="Bytes")]
    // ReSharper disable once InconsistentNaming
    public long Bytes
    {
      get => _bytes;
      set
      {
        FailIfFrozen();
        _bytes = value;
      }
    }

    public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
    {
      visitor.Visit(this, context);
    }

    /// <summary>
    /// Returns a string representation of this object.
    /// </summary>
    public override string ToString()
    {
      // Output order is sites, webs, lists, folders, files, items, bytes, which differs from the
      // field order, where items come before folders.
      return string.Format("Sites={0},Webs={1},Lists={2},Folders={3},Files={4},Items={5},Bytes={6}", _sites, _webs,
                           _lists, _folders, _files, _items, _bytes);
    }
  }
