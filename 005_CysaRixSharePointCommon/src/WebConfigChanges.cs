/*
 * Queues web.config changes for a SharePoint web application in four lists and carries them out in
 * Apply. Add and Remove entries go through the application's WebConfigModifications collection,
 * which is saved and pushed out only when something in it changed. Insert-before and force-remove
 * entries instead edit each IIS site's web.config file directly as XML: removals first, then
 * insertions, with one save per file when either changed it. Error messages from inserts and saves
 * are gathered across all sites and thrown together as one SPException at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;

namespace CysaRix.SharePoint.Common
{
  public class WebConfigChanges
  {
    private List<WebConfigModification> _addModifications;
    private List<WebConfigModification> _removeModifications;
    /// <summary>
    /// Pairs each modification with an XPath, relative to the modification's Path node, naming the
    /// sibling it must be placed before.
    /// </summary>
    private List<KeyValuePair<WebConfigModification, string>> _insertBeforeModifications;
    private List<WebConfigModification> _forceRemoveModifications;

    public WebConfigChanges()
    {
      _addModifications = new List<WebConfigModification>();
      _removeModifications = new List<WebConfigModification>();
      _insertBeforeModifications = new List<KeyValuePair<WebConfigModification, string>>();
      _forceRemoveModifications = new List<WebConfigModification>();
    }

    public void Add(WebConfigModification modification)
    {
      _addModifications.Add(modification);
    }

    public void InsertAsXmlNode(WebConfigModification modification, string insertBeforeNodePath)
    {
      _insertBeforeModifications.Add(new KeyValuePair<WebConfigModification, string>(modification, insertBeforeNodePath));
    }

    public void Remove(WebConfigModification modification)
    {
      _removeModifications.Add(modification);
    }

    public void RemoveAsXmlNode(WebConfigModification modification)
    {
      _forceRemoveModifications.Add(modification);
    }

    public void Apply(SPWebApplication app)
    {
      // Removal runs before adding, so a modification queued in both lists ends up present.
      bool flag1 = RemoveModifications(app);
      bool flag2 = AddModifications(app);

      if (flag1 || flag2)
      {
        // The collection is persisted before ApplyWebConfigModifications is called on the parent,
        // which is cast to SPWebService.
        app.Update();
        ((SPWebService)app.Parent).ApplyWebConfigModifications();
      }

      // This file-editing pass depends only on these two lists, not on whether the collection
      // changed.
      if (0 < _insertBeforeModifications.Count || 0 < _forceRemoveModifications.Count)
      {
        Guid serverGuid = SPServer.Local.Id;
        string strErrorMessage = string.Empty;
        foreach (SPIisSettings iis in app.IisSettings.Values)
        {
          string filepath = iis.Path.ToString();

          // For example, a site path of C:\site\80 becomes C:\site\80\web.config, and a path
          // already ending in a separator gets no second one.
          if (!filepath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            filepath += Path.DirectorySeparatorChar;

          filepath += "web.config";

          if (File.Exists(filepath))
          {
            XmlDocument xd = new XmlDocument();
            xd.Load(filepath);

            // Forced removal and insertion work on the same loaded document, so both reach the
            // file in a single save.
            bool flag = ForceRemoveModifications(xd);

            string str;
            bool flag3 = InsertModificationsBefore(xd, filepath, out str);
            strErrorMessage += str;

            if (flag || flag3)
            {
              try
              {
                xd.Save(filepath);
              }
              catch (Exception ex)
              {
                strErrorMessage += SPResource.GetString("FailedToSaveWebConfig", filepath) + "\r\n";
                strErrorMessage += ex.Message + "\r\n";
                // A failed save is only recorded, so the remaining sites are still processed.
                continue;
              }
            }
          }
        }
        if (strErrorMessage.Length > 0)
          throw new SPException(strErrorMessage);
      }
    }

    private bool AddModifications(SPWebApplication app)
    {
      bool updateWebConfig = false;

      for (int i = 0; i < _addModifications.Count; i++)
      {
        WebConfigModification modification = _addModifications[i];
        SPWebConfigModification innerModification = modification.InnerModification;
        // The Contains check keeps a modification from being added twice, and the result is true
        // only if at least one was added.
        if (!app.WebConfigModifications.Contains(innerModification))
        {
          app.WebConfigModifications.Add(innerModification);
          updateWebConfig = true;
        }
      }

      return updateWebConfig;
    }

    private bool RemoveModifications(SPWebApplication app)
    {
      bool updateWebConfig = false;

      for (int i = 0; i < _removeModifications.Count; i++)
      {
        WebConfigModification modification = _removeModifications[i];
        SPWebConfigModification innerModification = modification.InnerModification;
        if (app.WebConfigModifications.Contains(innerModification))
        {
          updateWebConfig = app.WebConfigModifications.Remove(innerModification);
        }
      }

      return updateWebConfig;
    }

    private bool ForceRemoveModifications(XmlDocument docWebConfig)
    {
      bool retVal = false;

      for (int i = 0; i < _forceRemoveModifications.Count; i++)
      {
        WebConfigModification modification = _forceRemoveModifications[i];
        // Path is evaluated from the document root and Name relative to it; a missing parent or
        // child is skipped, and only the first matching child is removed.
        XmlNode pathNode = docWebConfig.SelectSingleNode(modification.Path);
        if(pathNode != null)
        {
          XmlNode childNode = pathNode.SelectSingleNode(modification.Name);
      
          if(childNode != null)
          {
            pathNode.RemoveChild(childNode);
            retVal = true;
          }
          
        }
      }
      return retVal;
    }

    private bool InsertModificationsBefore(XmlDocument docWebConfig, string filePath, out string strErrorMessage)
    {
      bool updateWebConfig = false;
      strErrorMessage = "";

      for (int i = 0; i < _insertBeforeModifications.Count; i++)
      {
        var mod = _insertBeforeModifications[i];
        WebConfigModification modification = mod.Key;
        string nodeBehindThisBeforExport = mod.Value;

        try
        {
          // An SPException from one insert becomes a message and the loop moves on, while any
          // other exception type leaves Apply at once.
          if (InsertModificationBeforeNode(modification, nodeBehindThisBeforExport, docWebConfig, filePath))
          {
            updateWebConfig = true;
          }
        }
        catch (SPException exc)
        {
          strErrorMessage += SPResource.GetString("WebConfigModificationError", filePath) + "\r\n";
          strErrorMessage += exc.Message + "\r\n";
          continue;
        }
      }

      return updateWebConfig;
    }

    /// <summary>
    /// Throws when the Path node is missing or Value is empty, and returns false without changes
    /// when the before-XPath is empty, matches nothing or matches a node that is not a direct child
    /// of the Path node.
    /// </summary>
    private bool InsertModificationBeforeNode(WebConfigModification modification, string beforeNodeXPath, XmlDocument xdWebConfig, string filepath)
    {
      bool isAddded = false;
      XmlNode nodePath = xdWebConfig.SelectSingleNode(modification.Path);
      if (nodePath == null)
      {
        throw new SPException(SPResource.GetString("WebConfigModNodeNotFound", filepath, modification.Path));
      }

      // Add a nested node

      int num = modification.Value.Length;
      if (num == 0)
      {
        throw new SPException(SPResource.GetString("WebConfigEmptyChildNodeValue", modification.Name));
      }

      XmlNode beforeNode = null;
      if(!string.IsNullOrEmpty(beforeNodeXPath))
        beforeNode = nodePath.SelectSingleNode(beforeNodeXPath);
      
      // we only execute this service defntin if the node is found at the same level, for sake of sapmplicity.
      if (beforeNode != null && beforeNode.ParentNode == nodePath)
      {
        // remove modification if such node exist.
        XmlNode existingModNode = nodePath.SelectSingleNode(modification.Name);
        // Dropping an earlier copy that matches Name keeps a repeated Apply from inserting the
        // fragment twice.
        if (existingModNode != null)
        {
          nodePath.RemoveChild(existingModNode);
        }

        string nodesBeforeTarget = "", nodesAfterTarget = "";
        XmlNodeList list = nodePath.ChildNodes;
        bool beforeTarget = true;
        // Children are split at the target, so for children A, B, C with B as the target, the
        // before text is A and the after text is BC.
        for (int num2 = 0; num2 < list.Count; num2++)
        {
          XmlNode node2 = list[num2];
          if (node2 == beforeNode)
            beforeTarget = false;

          if(beforeTarget)
            nodesBeforeTarget += node2.OuterXml;
          else
            nodesAfterTarget += node2.OuterXml;
        }

        // Setting InnerXml reparses the joined text, so Value must be well-formed XML; a parse
        // failure throws XmlException, which the SPException handler in InsertModificationsBefore
        // does not catch.
        nodePath.InnerXml = nodesBeforeTarget + modification.Value + nodesAfterTarget;
        isAddded = true;
      }

      return isAddded;
    }
  }
}
