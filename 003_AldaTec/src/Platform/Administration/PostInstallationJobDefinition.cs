/*
 * Timer job that copies resource files into the IIS folders of the administration and content Web
 * applications, then adds or retitles siteMapNode entries in the admin.sitemap or layouts.sitemap
 * under each folder's _app_bin. Sitemap changes travel as XML in siteMapModificationsStr, the only
 * persisted field: callers fill SiteMapModifications, then Start serializes it, deletes any job
 * with the same name, schedules a one-time run in the past and saves. When the job runs, Execute
 * rebuilds the collection lazily from that string, deploys resources first and applies sitemap
 * changes second.
 */
using System;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using AldaTec.Diagnostics;


namespace AldaTec.Platform.Administration
{
  [Guid("FAA979CC-1B86-4bb2-8B3A-5EE56E0FFCAF")]
  public class PostInstallationJobDefinition : BRIRERELJobDefinition
  {
    #region Fields (3)

    private static ILog logger = LogManager.GetLogger("PostInstallationJobDefinition");
    /// <summary>
    /// In-memory form of the modifications; it is not persisted, so a job loaded for execution
    /// rebuilds it from siteMapModificationsStr on first access.
    /// </summary>
    private BRIRERELSiteMapModificationCollection siteMapModificationCollection;
    /// <summary>
    /// XML written by Start and stored with the job definition; it stays null if Start ran before
    /// any collection was built.
    /// </summary>
    [Persisted]
    private string siteMapModificationsStr;

    #endregion Fields

    #region Constructors (2)

    /// <summary>
    /// Parameterless constructor for persisted objects recreated from storage; it sets no name or
    /// title.
    /// </summary>
    public PostInstallationJobDefinition()
    {
    }

    /// <summary>
    /// Uses the fixed name BRIRERELPostInstallationJob, which Start deletes by before saving, and
    /// SPJobLockType.None.
    /// </summary>
    public PostInstallationJobDefinition(SPTimerService service)
      : base("BRIRERELPostInstallationJob", service, null, SPJobLockType.None)
    {
      this.Title = "BRIREREL Post Installation Job";
    }

    #endregion Constructors

    #region Properties (1)

    /// <summary>
    /// Parses the stored XML only on first access. If there is no stored text, or parsing throws
    /// XmlException (which is logged), an empty collection is used instead, so callers always get a
    /// non-null collection and items they add are what Start serializes.
    /// </summary>
    public BRIRERELSiteMapModificationCollection SiteMapModifications
    {
      get
      {
        if (this.siteMapModificationCollection == null)
        {
          if (this.siteMapModificationsStr != null)
          {
            try
            {
              this.siteMapModificationCollection =
                BRIRERELSiteMapModificationCollection.CreateFrom(this.siteMapModificationsStr);
            }
            catch (XmlException ex)
            {
              logger.Error(ex.Message, ex);
            }
          }
          if (this.siteMapModificationCollection == null)
          {
            this.siteMapModificationCollection = new BRIRERELSiteMapModificationCollection();
          }
        }
        return this.siteMapModificationCollection;
      }
    }

    #endregion Properties

    #region Methods (11)

    // Public Methods (2) 

    public override void Execute(Guid targetInstanceId)
    {
      logger.Info("Starting Post Installation job.");
      // Resources are deployed before sitemaps are changed; any exception from either step is
      // logged as fatal and not rethrown, and a failure in the first step means the sitemap step
      // does not run.
      try
      {
        this.DeployAdministrativeResources();
        this.ModifySiteMaps();
      }
      catch (Exception ex)
      {
        logger.Fatal(ex.Message, ex);
      }
      logger.Info("Post Installation job was successfully completed.");
    }

    public void Start()
    {
      try
      {
        // Removes any earlier job with this name before this one is saved.
        BRIRERELJobDefinition.DeleteTimerJob(SPFarm.Local, "BRIRERELPostInstallationJob");
        // Only a collection already built through SiteMapModifications is serialized; otherwise
        // siteMapModificationsStr keeps its current value.
        if (this.siteMapModificationCollection != null)
        {
          this.siteMapModificationsStr = this.siteMapModificationCollection.GetXml();
        }
        // A one-time schedule set two hours before now is already due when the job is saved.
        this.Schedule = new SPOneTimeSchedule(DateTime.Now - TimeSpan.FromHours(2));
        this.Update();
        System.Threading.Thread.Sleep(250);
      }
      catch (Exception ex)
      {
        logger.Fatal(ex.Message, ex);
      }
    }

    // Private Methods (9) 

    /// <summary>
    /// Deploys administrative resources. 
    /// </summary>
    private void DeployAdministrativeResources()
    {
      logger.Info("Deploying resources to administrative Web applications");
      foreach (SPWebApplication webApplication
        in SPWebService.AdministrationService.WebApplications)
      {
        this.DeployAdministrativeResources(webApplication);
      }

      logger.Info("Deploying resources to content Web applications");
      foreach (SPWebApplication webApplication
        in SPWebService.ContentService.WebApplications)
      {
        this.DeployAdministrativeResources(webApplication);
      }
    }

    /// <summary>
    /// Deploys administrative resources to Web application.
    /// </summary>
    private void DeployAdministrativeResources(SPWebApplication webApplication)
    {
      logger.Info("Deploying resources to the Web application " + webApplication.Id.ToString());
      foreach (SPIisSettings iisSettings in webApplication.IisSettings.Values)
      {
        DeployAdministrativeResourcesToPath(iisSettings.Path.ToString());
      }
    }

    /// <summary>
    /// Deploys administrative resources to the specified path.
    /// </summary>
    private static void DeployAdministrativeResourcesToPath(string pathToDeploy)
    {
      logger.Info("Deploying resources to " + pathToDeploy);
      // Source is rootPath\resources and target rootPath\App_GlobalResources; nothing is copied
      // when the source folder does not exist.
      DirectoryInfo di = new DirectoryInfo(GetResourcesFolder(pathToDeploy));

      // Deploying resources to App_GlobalResources folder.
      DirectoryInfo diDeployTo = new DirectoryInfo(GetAppGlobalResourcesFolder(pathToDeploy));
      if (di.Exists)
      {
        foreach (FileInfo fi in di.GetFiles("*.resx"))
        {
          string path = String.Format(
            "{0}\\{1}", diDeployTo.FullName, fi.Name);
          // A file with the same name is deleted first because CopyTo without overwrite throws
          // when the target exists; only top-level *.resx files are copied.
          if (File.Exists(path))
          {
            File.Delete(path);
          }
          fi.CopyTo(path);
        }
      }
    }

    /// <summary>
    /// Modifies the sitemap files on the disk.
    /// </summary>
    private void ModifySiteMaps()
    {
      // For each modification, the admin flag picks which service's Web applications are searched.
      // An empty WebApplicationId applies the modification to all of them; otherwise it applies
      // only to the one whose Id equals the parsed Guid.
      foreach (BRIRERELSiteMapModification modification in this.SiteMapModifications)
      {
        SPWebApplicationCollection webApplications;
        if (modification.AdminWebApplication)
        {
          webApplications = SPWebService.AdministrationService.WebApplications;
        }
        else
        {
          webApplications = SPWebService.ContentService.WebApplications;
        }
        foreach (SPWebApplication webApplication in webApplications)
        {
          if (!String.IsNullOrEmpty(modification.WebApplicationId))
          {
            // new Guid throws FormatException for a malformed id; Execute catches it, and no
            // further modifications are applied.
            Guid webApplicationId = new Guid(modification.WebApplicationId);
            if (webApplication.Id != webApplicationId)
            {
              continue;
            }
          }
          this.ModifySiteMap(webApplication, modification);
        }
      }
    }

    /// <summary>
    /// Modifies the sitemap deployed to the Web application.
    /// </summary>
    /// <param name="webApplication">The <see cref="Microsoft.SharePoint.Administration.SPWebApplication"/> that must be modified.</param>
    /// <param name="modification">The <see cref="BRIRERELSiteMapModification"/> that must be applied.</param>
    private void ModifySiteMap(SPWebApplication webApplication, BRIRERELSiteMapModification modification)
    {
      logger.Info("Applying sitemap modifications to the Web application " + webApplication.Id.ToString());
      foreach (SPIisSettings iisSettings in webApplication.IisSettings.Values)
      {
        ModifySiteMap(iisSettings.Path.ToString(), modification);
      }
    }

    /// <summary>
    /// Modifies the sitemap deployed to the specified path.
    /// </summary>
    private void ModifySiteMap(string path, BRIRERELSiteMapModification settings)
    {
      string fileName;
      // The target file is _app_bin\admin.sitemap for admin modifications and
      // _app_bin\layouts.sitemap otherwise, under each IIS path; a missing file is skipped.
      string path2 = Path.Combine(path, "_app_bin");
      if (settings.AdminWebApplication)
      {
        fileName = Path.Combine(path2, "admin.sitemap");
      }
      else
      {
        fileName = Path.Combine(path2, "layouts.sitemap");
      }
      logger.Info("Applying sitemap modifications to " + fileName);
      if (File.Exists(fileName))
      {
        try
        {
          XmlDocument xmlDocument = new XmlDocument();
          xmlDocument.XmlResolver = null;
          xmlDocument.Load(fileName);
          // settings.Path is an XPath expression that selects the parent node, and the file is
          // rewritten only when ModifyNode reports a change.
          XmlNode xnParent = xmlDocument.SelectSingleNode(settings.Path);
          if (this.ModifyNode(xnParent, settings))
          {
            xmlDocument.Save(fileName);
          }
        }
        catch (IOException ex)
        {
          // Only IOException is caught here; XML errors from loading or querying propagate to
          // Execute.
          logger.Error(ex.Message, ex);
        }
      }
    }

    /// <summary>
    /// Modifies the specified sitemap <see cref="System.Xml.XmlNode"/> according to the specified modification settings. 
    /// </summary>
    /// <param name="xmlParentNode">A <see cref="System.Xml.XmlNode"/> that represents parent node.</param>
    /// <param name="settings">A <see cref="BRIRERELSiteMapModification"/> that must be applied to the specified node.</param>
    private bool ModifyNode(XmlNode xmlParentNode, BRIRERELSiteMapModification settings)
    {
      bool changed = false;
      XmlNode xmlNode = null;
      // Finds the first direct siteMapNode child whose url attribute equals settings.Url; a null
      // Url matches an empty url attribute.
      foreach (XmlNode candidateNode in xmlParentNode.SelectNodes("siteMapNode"))
      {
        XmlAttribute candidateUrlAttribute = candidateNode.Attributes["url"];
        if (candidateUrlAttribute != null && candidateUrlAttribute.Value == (settings.Url ?? String.Empty))
        {
          xmlNode = candidateNode;
          break;
        }
      }
      if (xmlNode == null)
      {
        // With no match, a new siteMapNode with title, url and parentUrl is appended, and
        // parentUrl is copied from the parent's url attribute, which must exist.
        XmlDocument xmlDocument = xmlParentNode.OwnerDocument;
        XmlAttribute titleAttribute = xmlDocument.CreateAttribute("title");
        XmlAttribute urlAttribute = xmlDocument.CreateAttribute("url");
        XmlAttribute parentUrlAttribute = xmlDocument.CreateAttribute("parentUrl");
        titleAttribute.Value = settings.Title;
        urlAttribute.Value = settings.Url;
        parentUrlAttribute.Value = xmlParentNode.Attributes["url"].Value;
        xmlNode = xmlDocument.CreateElement("siteMapNode");
        xmlNode.Attributes.Append(titleAttribute);
        xmlNode.Attributes.Append(urlAttribute);
        xmlNode.Attributes.Append(parentUrlAttribute);
        xmlParentNode.AppendChild(xmlNode);
        changed = true;
      }
      else
      {
        // With a match, only the title is brought in line: it is replaced if different or added if
        // missing, while url and parentUrl stay as they are.
        XmlAttribute xmlTitleAttribute = xmlNode.Attributes["title"];
        if (xmlTitleAttribute != null && xmlTitleAttribute.Value != settings.Title)
        {
          xmlTitleAttribute.Value = settings.Title;
          changed = true;
        }
        else if (xmlTitleAttribute == null)
        {
          xmlTitleAttribute = xmlParentNode.OwnerDocument.CreateAttribute("title");
          xmlTitleAttribute.Value = settings.Title;
          xmlNode.Attributes.Append(xmlTitleAttribute);
          changed = true;
        }
      }
      // True only when the document changed; for example, a matching node that already has the
      // same title gives false, and the file is not saved.
      return changed;
    }

    private static string GetAppGlobalResourcesFolder(string rootPath)
    {
      // Appends with a backslash, for example C:\site becomes C:\site\App_GlobalResources.
      return rootPath + "\\App_GlobalResources";
    }

    private static string GetResourcesFolder(string rootPath)
    {
      return rootPath + "\\resources";
    }

    #endregion Methods
  }
}
