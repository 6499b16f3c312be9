/*
 * Wraps one SPWebConfigModification, created in the constructor, and passes every property read
 * and write straight through to it. InnerModification returns that same live object, which
 * WebConfigChanges adds to or removes from a web application's collection. For its direct XML
 * edits, WebConfigChanges reads Path and Name as XPath expressions and Value as raw XML.
 */
using Microsoft.SharePoint.Administration;

namespace CysaRix.SharePoint.Common
{
  public class WebConfigModification
  {
    private SPWebConfigModification _innerModification;

    public WebConfigModification()
    {
      _innerModification = new SPWebConfigModification();
    }

    /// <summary>
    /// Always the instance made in the constructor, so values set through the wrapper's setters
    /// show up on it.
    /// </summary>
    public SPWebConfigModification InnerModification
    {
      get
      {
        return _innerModification;
      }
    }

    public string Name
    {
      get
      {
        return InnerModification.Name;
      }
      set
      {
        InnerModification.Name = value;
      }
    }

    public string Owner
    {
      get
      {
        return InnerModification.Owner;
      }
      set
      {
        InnerModification.Owner = value;
      }
    }

    public string Path
    {
      get
      {
        return InnerModification.Path;
      }
      set
      {
        InnerModification.Path = value;
      }
    }

    public uint Sequence
    {

      get
      {
        return InnerModification.Sequence;
      }
      set
      {
        InnerModification.Sequence = value;
      }
    }

    public SPWebConfigModification.SPWebConfigModificationType Type
    {
      get
      {
        return InnerModification.Type;
      }
      set
      {
        InnerModification.Type = value;
      }
    }

    public string Value
    {
      get
      {
        return InnerModification.Value;
      }
      set
      {
        InnerModification.Value = value;
      }
    }
  }
}
