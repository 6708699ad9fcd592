using System;
using System.Xml.Serialization;
using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model;

  /// <summary>
  /// Holds the name, class, assembly and sequence of an event receiver, and copies them either from
  /// another element or from a SharePoint receiver definition.
  /// </summary>
  [Serializable]
  [XmlRoot("EventReceiverDefinition", Namespace="http://www.aldatec.com/platform/deployment", IsNullable=false)]
  public class BRIRERELEventReceiverDefinitionElement : BRIRERELDeploymentElement
  {
    private string _name;
    private string _class;
    private string _assembly;
    private int _sequenceNumber;
    
    
    /// <summary>
    /// Creates an instance of <see cref="BRIRERELEventReceiverDefinitionElement"/>.
    /// </summary>
    public BRIRERELEventReceiverDefinitionElement()
    {}

    public BRIRERELEventReceiverDefinitionElement(Guid id) : base(id)
    {}

    /// <summary>
    /// The null check runs after the base call has already read source.Id, so a null source fails
    /// there first.
    /// </summary>
    internal BRIRERELEventReceiverDefinitionElement(BRIRERELEventReceiverDefinitionElement source) : base(source.Id)
    {
      if (source == null) throw new ArgumentNullException(nameof(source));
      _name = source._name;
      _sequenceNumber = source._sequenceNumber;
      _assembly = source._assembly;
      _class = source._class;
    }

    /// <summary>
    /// The id is taken from the SharePoint definition so a copied receiver keeps its identity.
    /// </summary>
    internal BRIRERELEventReceiverDefinitionElement(SPEventReceiverDefinition source) : base(source.Id)
    {
      if (source == null) throw new ArgumentNullException(nameof(source));
      _name = source.Name;
      _sequenceNumber = source.SequenceNumber;
      _assembly = source.Assembly;
      _class = source.Class;
    }
    
    /// <summary>
    /// Gets the unique id for this receiver.
    /// </summary>
    [XmlAttribute(AttributeName = "id")]
    public Guid Id
    {
      get => ElementId;
      set => ElementId = value;
    }

    /// <summary>
    /// Gets the unique sequence number for this receiver.
    /// </summary>
    [XmlAttribute(AttributeName = "sequence")]
    public int SequenceNumber
    {
      get => _sequenceNumber;
      set => _sequenceNumber = value;
    }

    /// <summary>
    /// Gets the name of the event receiver.
    /// </summary>
    [XmlElement(ElementName = "Name")]
    public string Name
    {
      get => _name;
      set
      {
        FailIfFrozen();
        _name = value;
      }
    }

    /// <summary>
    /// Gets the name of the assembly containing the event receiver class.
    /// </summary>
    [XmlElement(ElementName = "Assembly")]
    public string Assembly
    {
      get => _assembly;
      set
      {
        FailIfFrozen();
        _assembly = value;
      }
    }

    /// <summary>
    /// Gets the name of the class that implements the event receiver.
    /// </summary>
    [XmlElement(ElementName = "Class")]
    public string Class
    {
      get => _class;
      set
      {
        FailIfFrozen();
        _class = value;
      }
    }

    /// <summary>
    /// Holds only scalar values, so there are no children to freeze.
    /// </summary>
    protected override void OnFreeze()
    {}

    public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
    {
      visitor.Visit(this, context);
    }
  }
