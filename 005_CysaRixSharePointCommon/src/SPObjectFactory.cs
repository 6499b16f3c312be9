/*
 * Implements ISPObjectFactory as a stateless pass-through. The Deserialize overloads forward to
 * SPObject's static Deserialize with the same arguments, and each NewInstance wraps a web, list,
 * folder or file in a new SPObject. SPObject is disposable, so callers own what they get back and
 * dispose it.
 */
using Microsoft.SharePoint;

namespace CysaRix.SharePoint.Common
{
  using System;

  public class SPObjectFactory : ISPObjectFactory
  {
    public SPObject Deserialize(string serializedValue)
    {
      return SPObject.Deserialize(serializedValue);
    }

    public SPObject Deserialize(string serializedValue, Guid siteID)
    {
      return SPObject.Deserialize(serializedValue, siteID);
    }

    public SPObject Deserialize(string serializedValue, SPSite site)
    {
      return SPObject.Deserialize(serializedValue, site);
    }

    public SPObject NewInstance(SPWeb web)
    {
      return new SPObject(web);
    }

    public SPObject NewInstance(SPList list)
    {
      return new SPObject(list);
    }

    public SPObject NewInstance(SPFolder folder)
    {
      return new SPObject(folder);
    }

    public SPObject NewInstance(SPFile file)
    {
      return new SPObject(file);
    }
  }
}
