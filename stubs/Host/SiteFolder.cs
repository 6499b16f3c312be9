// Stand-in for deploying the solutions' files to the web front end (SharePoint copies each
// solution's files into its 14 folder and each web application's bin): before the host starts the
// ASP.NET application, it makes the site folder afresh from stubs/Host/site and from each part of
// the build (each numbered folder whose project is in CysaRix.sln):
//   <part>/site/LAYOUTS          -> site/_layouts
//   <part>/site/CONTROLTEMPLATES -> site/_controltemplates
//   <part>/site/ISAPI            -> site/_vti_bin
//   <part>/site/ADMIN            -> site/_admin
//   <part>/site/FEATURES         -> site/App_Data/TEMPLATE/FEATURES  (feature folders)
//   <part>/site/XML              -> site/App_Data/TEMPLATE/XML       (fldtypes_*.xml)
//   <part>/site/App_GlobalResources -> site/App_GlobalResources       (the web application's .resx, e.g. SharePoint's wss.resx)
//   <part>/site/CONFIG/webconfig.*.xml merged into site/web.config (SharePoint's <actions> format)
// stubs/Host/site's own files at its top (web.config, default.aspx) go to the site's root, and
// the assemblies of each part's build output and of the host to site/bin. As on IIS's file system,
// names that differ only in case are one file or folder: a part's LAYOUTS/IMAGES and another's
// LAYOUTS/images are one site folder, and a request finds a file whatever its case (Entry).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace CysaRix.Host
{
    internal static class SiteFolder
    {
        private static readonly string[][] s_map =
        {
            new[] { "LAYOUTS", "_layouts" }, new[] { "CONTROLTEMPLATES", "_controltemplates" },
            new[] { "ISAPI", "_vti_bin" }, new[] { "ADMIN", "_admin" },
            new[] { "FEATURES", "App_Data/TEMPLATE/FEATURES" }, new[] { "XML", "App_Data/TEMPLATE/XML" },
            new[] { "App_GlobalResources", "App_GlobalResources" }
        };

        internal static void Assemble(string repository, string site, string hostBin)
        {
            string configuration = Path.GetFileName(hostBin.TrimEnd(Path.DirectorySeparatorChar));
            if (Directory.Exists(site))
            {
                Directory.Delete(site, true);
            }
            Directory.CreateDirectory(site);
            string hostSite = Path.Combine(repository, "stubs", "Host", "site");
            foreach (string file in Directory.GetFiles(hostSite))
            {
                File.Copy(file, Path.Combine(site, Path.GetFileName(file)));
            }
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(site, "web.config"));
            string bin = Path.Combine(site, "bin");
            Directory.CreateDirectory(bin);
            List<string> sources = new List<string> { hostSite };
            foreach (string part in Parts(repository))
            {
                CopyFiles(Path.Combine(part, "bin", configuration), bin);
                sources.Add(Path.Combine(part, "site"));
            }
            CopyFiles(hostBin, bin);
            foreach (string source in sources)
            {
                foreach (string[] pair in s_map)
                {
                    CopyTree(Path.Combine(source, pair[0]), Path.Combine(site, pair[1]));
                }
                string configFolder = Path.Combine(source, "CONFIG");
                if (Directory.Exists(configFolder))
                {
                    string[] supplements = Directory.GetFiles(configFolder, "webconfig.*.xml");
                    Array.Sort(supplements, StringComparer.Ordinal);
                    foreach (string supplement in supplements)
                    {
                        Merge(config, supplement);
                    }
                }
            }
            config.Save(Path.Combine(site, "web.config"));
        }

        /// <summary>The numbered folders whose project is in the solution, in order.</summary>
        private static List<string> Parts(string repository)
        {
            string solution = File.ReadAllText(Path.Combine(repository, "CysaRix.sln"));
            List<string> parts = new List<string>();
            foreach (Match project in Regex.Matches(solution, "\"(0\\d\\d_[^\"\\\\]+)\\\\[^\"]+\\.csproj\""))
            {
                parts.Add(Path.Combine(repository, project.Groups[1].Value));
            }
            parts.Sort(StringComparer.Ordinal);
            return parts;
        }

        private static void CopyFiles(string from, string to)
        {
            if (!Directory.Exists(from))
            {
                return;
            }
            foreach (string pattern in new[] { "*.dll", "*.exe", "*.pdb" })
            {
                foreach (string file in Directory.GetFiles(from, pattern))
                {
                    File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
                }
            }
        }

        private static void CopyTree(string from, string to)
        {
            if (!Directory.Exists(from))
            {
                return;
            }
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Entry(to, Path.GetFileName(file)), true);
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                CopyTree(folder, Entry(to, Path.GetFileName(folder)));
            }
        }

        /// <summary>The file or folder of this folder whose name is the given one whatever its case, else the name in the folder.</summary>
        internal static string Entry(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            if (File.Exists(path) || Directory.Exists(path) || !Directory.Exists(folder))
            {
                return path;
            }
            return Array.Find(Directory.GetFileSystemEntries(folder), e => string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase)) ?? path;
        }

        /// <summary>Applies a supplemental file's actions: add (its children under the nodes at Path) and remove (the nodes at Path).</summary>
        private static void Merge(XmlDocument config, string supplement)
        {
            XmlDocument actions = new XmlDocument();
            actions.Load(supplement);
            foreach (XmlNode node in actions.DocumentElement.ChildNodes)
            {
                XmlElement action = node as XmlElement;
                if (action == null)
                {
                    continue;
                }
                XmlNodeList targets = config.SelectNodes(action.GetAttribute("Path"));
                if (targets.Count == 0)
                {
                    throw new InvalidOperationException(supplement + ": web.config has no node at " + action.GetAttribute("Path"));
                }
                foreach (XmlNode target in targets)
                {
                    if (action.Name == "remove")
                    {
                        target.ParentNode.RemoveChild(target);
                    }
                    else if (action.Name == "add")
                    {
                        foreach (XmlNode child in action.ChildNodes)
                        {
                            target.AppendChild(config.ImportNode(child, true));
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException(supplement + ": unknown action " + action.Name);
                    }
                }
            }
        }
    }
}
