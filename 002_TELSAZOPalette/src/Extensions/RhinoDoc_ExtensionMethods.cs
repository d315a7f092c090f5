/*
 * Extension methods on RhinoDoc that mostly forward to ValviNoPlugIn.Instance.DocumentSettings, an
 * ArchivableDictionary, so most of them read that shared object rather than the doc argument. The
 * working folder comes from a mode: in Auto it is built from the document's path plus "_" and the
 * working folder suffix, and in Custom it is the stored folder. The class also detects and
 * refreshes linked blocks whose files have changed, and builds the sorted list of template files
 * offered for the document.
 */
using System.IO;

namespace TELSAZO.Palette.Extensions
{
    public static class RhinoDoc_ExtensionMethods
    {
        public static void SetDefaultTemplateFile(this Rhino.RhinoDoc doc, string value)
        {
            // The doc argument is not used, and the value goes to the plugin's document settings.
            ValviNoPlugIn.Instance.DocumentSettings.SetDefaultTemplateFile(value);
        }

        public static string GetLayerNameFilterExpression(this Rhino.RhinoDoc doc)
        {
            return ValviNoPlugIn.Instance.DocumentSettings.GetLayerNameFilterExpression();
        }

        /// <summary>
        /// Returns the last-used plugin version recorded in the document settings.
        /// </summary>
        public static string GetVersion(this Rhino.RhinoDoc doc)
        {
            return ValviNoPlugIn.Instance.DocumentSettings.GetLastUsedPlugInVersion();
        }

        public static void SetWorkingFolder(this Rhino.RhinoDoc doc, string folder_path)
        {
            Rhino.Collections.ArchivableDictionary dict = ValviNoPlugIn.Instance.DocumentSettings;
            // A null folder switches the document to Auto mode, which GetInferredWorkingFolder
            // uses to build the folder from the document path; a chosen folder switches it to
            // Custom, so that folder is used.
            if (null == folder_path)
            {
                dict.SetWorkingFolderMode(WorkingFolderMode.Auto);
                dict.SetWorkingFolder(null);
            }
            else
            {
                dict.SetWorkingFolderMode(WorkingFolderMode.Custom);
                dict.SetWorkingFolder(folder_path);
            }
        }
        public static string GetWorkingFolder(this Rhino.RhinoDoc doc)
        {
            return ValviNoPlugIn.Instance.DocumentSettings.GetWorkingFolder();
        }

        /// <summary>
        /// Wraps the stored Custom folder, not the inferred one. For Auto mode use
        /// GetInferredWorkingFolderInfo.
        /// </summary>
        public static DirectoryInfo GetWorkingFolderInfo(this Rhino.RhinoDoc doc)
        {
            return new DirectoryInfo(doc.GetWorkingFolder());
        }
        public static bool GetWorkingFolderExists(this Rhino.RhinoDoc doc)
        {
            // Directory.Exists returns false for a null or empty path instead of throwing.
            return Directory.Exists(doc.GetWorkingFolder());
        }

        public static string GetAutoExportDirectory(this Rhino.RhinoDoc doc)
        {
            Rhino.Collections.ArchivableDictionary dict = ValviNoPlugIn.Instance.DocumentSettings;
            // An unsaved document has no Path, so there is nothing to build the folder from.
            if (null == doc.Path)
            {
                return null;
            }
            // Example: with doc.Path C:\jobs\site.3dm and a suffix of "export", the result is
            // C:\jobs\site_export.
            return Path.Combine(System.IO.Path.GetDirectoryName(doc.Path), System.IO.Path.GetFileNameWithoutExtension(doc.Path)) + "_" + dict.GetWorkingFolderSuffix();
        }
        public static DirectoryInfo GetDefaultExportDirectoryInfo(this Rhino.RhinoDoc doc)
        {
            // Progress messages on the command line, printed before and after the null checks.
            Rhino.RhinoApp.WriteLine(string.Format("ValviNo Initialising Panel Step 3 > {0}", doc));
            if (null == doc)
            {
                return null;
            }
            if (null == doc.Path)
            {
                return null;
            }
            Rhino.RhinoApp.WriteLine("ValviNo Initialising Panel Step 4");
            return new DirectoryInfo(doc.GetAutoExportDirectory());
        }

        public static string GetInferredWorkingFolder(this Rhino.RhinoDoc doc)
        {
            Rhino.Collections.ArchivableDictionary dict = ValviNoPlugIn.Instance.DocumentSettings;
            // In Custom mode the doc may even be null, because only the stored folder is returned.
            if (dict.GetWorkingFolderMode() == WorkingFolderMode.Auto)
            {
                if (null == doc)
                {
                    return null;
                }
                if (null == doc.Path)
                {
                    // An unsaved document has no path to build the folder from.
                    return null;
                }
                else
                {
                    return doc.GetAutoExportDirectory();
                }
            }
            return dict.GetWorkingFolder();
        }
        public static DirectoryInfo GetInferredWorkingFolderInfo(this Rhino.RhinoDoc doc)
        {
            // Returns null early, because DirectoryInfo cannot be built from a null path.
            if (doc.GetInferredWorkingFolder() == null) return null;
            return new DirectoryInfo(doc.GetInferredWorkingFolder());
        }

        public static void SetDefaultDPI(this Rhino.RhinoDoc doc, int dpi)
        {
            Rhino.Collections.ArchivableDictionary dict = ValviNoPlugIn.Instance.DocumentSettings;
            dict.SetDefaultDPI(dpi);
            // Each DPI change also calls SetLastUsedPlugInVersion on the document settings.
            dict.SetLastUsedPlugInVersion();
        }

        public static bool LinkedFileIsNewer(this Rhino.RhinoDoc doc)
        {
            Rhino.FileIO.CommonComponentTable<Rhino.DocObjects.InstanceDefinition> idefs = doc.InstanceDefinitions;
            // Stops at the first block definition whose linked file is newer, after printing its
            // name as a debug line.
            foreach (Rhino.DocObjects.InstanceDefinition idef in idefs)
            {
                if (idef.ArchiveFileStatus == Rhino.DocObjects.InstanceDefinitionArchiveFileStatus.LinkedFileIsNewer)
                {
                    Rhino.RhinoApp.WriteLine("DEBUG:" + idef.Name + " is newer!");
                    return true;
                }
            }
            return false;
        }

        public static int UpdateLinkedFiles(this Rhino.RhinoDoc doc)
        {
            int count = 0;
            Rhino.FileIO.CommonComponentTable<Rhino.DocObjects.InstanceDefinition> idefs = doc.InstanceDefinitions;
            // Blocks whose linked file is newer or different are refreshed, and the count is how
            // many were refreshed. Example: three linked blocks, one newer, one different and one
            // current, return 2.
            foreach (Rhino.DocObjects.InstanceDefinition idef in idefs)
            {
                if (idef.ArchiveFileStatus == Rhino.DocObjects.InstanceDefinitionArchiveFileStatus.LinkedFileIsNewer)
                {
                    doc.InstanceDefinitions.RefreshLinkedBlock(idef);
                    ++count;
                }
                else if (idef.ArchiveFileStatus == Rhino.DocObjects.InstanceDefinitionArchiveFileStatus.LinkedFileIsDifferent)
                {
                    doc.InstanceDefinitions.RefreshLinkedBlock(idef);
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Combines three sources: each page view's template that is not in the default template's
        /// folder, every *.psdt file in that folder, and the default template itself. The list is
        /// sorted by file name alone. An empty default gives an empty array, and timeout limits the
        /// wait when checking whether the folder exists.
        /// </summary>
        public static string[] GetActiveTemplateFileList(this Rhino.RhinoDoc doc, int timeout)
        {
            Rhino.Collections.ArchivableDictionary dict = ValviNoPlugIn.Instance.DocumentSettings;
            string selectedFile = dict.GetDefaultTemplateFile();
            if (string.IsNullOrEmpty(selectedFile))
            {
                return new string[0];
            }
            DirectoryInfo favouredFolder = new DirectoryInfo(Path.GetDirectoryName(selectedFile));
            System.Collections.Generic.List<string> global_templates = new System.Collections.Generic.List<string>();
            // If the folder cannot be reached within the timeout, global_templates stays empty and
            // only the page-view templates and the default remain.
            if (favouredFolder.ExistsWithTimeout(timeout))
            {
                global_templates = new System.Collections.Generic.List<string>(Directory.GetFiles(favouredFolder.FullName, "*.psdt"));
            }
            System.Collections.Generic.List<string> filenames = new System.Collections.Generic.List<string>();
            foreach (Rhino.Display.RhinoPageView pgView in doc.Views.GetPageViews())
            {
                string pageViewTemplate = pgView.GetTemplatePath();
                // Skips templates that will be added from the folder scan, and repeats across page
                // views.
                if (!global_templates.Contains(pageViewTemplate) && !filenames.Contains(pageViewTemplate))
                {
                    filenames.Add(pageViewTemplate);
                }
            }
            foreach(string filename in global_templates)
            {
                filenames.Add(filename);
            }
            string default_template = dict.GetDefaultTemplateFile();
            // The default normally comes from the folder scan, so it is added here only when that
            // scan did not find it, for example when the folder timed out.
            if (default_template != null && !filenames.Contains(default_template))
            {
                filenames.Add(default_template);
            }
            //http://rhino3d.github.io/RhinoCommon/html/T_System_Comparison_1.htm
            filenames.Sort(delegate (string left, string right) { return string.Compare(System.IO.Path.GetFileName(left), System.IO.Path.GetFileName(right)); });
            return filenames.ToArray();
        }
    }
}
