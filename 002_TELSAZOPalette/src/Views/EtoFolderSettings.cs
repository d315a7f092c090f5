/*
 * Lets the user pick the document's export folder from a drop-down that holds a blank entry, at
 * most one custom folder and a choose action. Picking the action opens a folder dialog. A chosen
 * folder is stored in the single reused custom entry, the list is rebuilt and that entry is
 * selected, while cancelling the folder dialog restores the previous selection. Apply and Close
 * end the dialog with Ok or Cancel, and ExportDirectory exposes the selection.
 */
using TELSAZO.Palette.Common;
using TELSAZO.Palette.Data;
using TELSAZO.Palette.Extensions;
using TELSAZO.Palette.Language;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.IO;
using Eto.Drawing;
using Rhino.UI.Controls;

namespace TELSAZO.Palette.Views
{
  /// <summary>
  /// Folder picker returning DialogResult. ExportDirectory is the key of the selected entry, null
  /// for the blank entry or when nothing is selected.
  /// </summary>
  public class EtoFolderSettings : Dialog<DialogResult>
  {
    RhinoDoc doc;

    Button btnApply;
    Button btnCancel;
    Label lblMessage;
    DropDown ddExportFolder;

    public string ExportDirectory => (string)((GenericDataItem)ddExportFolder.SelectedValue)?.Key;

    /// <summary>
    /// One entry object is reused for every custom folder. Its key stays null until a folder is
    /// known, which keeps it out of the list.
    /// </summary>
    GenericDataItem custom_folder_location = new GenericDataItem(GenericDataItem.RowAction.List, null, null, include: true);
    /// <summary>
    /// Key of the last settled selection, used to restore the drop-down when the folder dialog is
    /// cancelled.
    /// </summary>
    string current_selected_item_key;

    private List<GenericDataItem> PopulateFolderList()
    {
      // The order is fixed: the blank entry first, then the custom folder if there is one, then
      // the choose action last.
      var folder_lists = new List<GenericDataItem>();

      folder_lists.Add(new GenericDataItem(GenericDataItem.RowAction.List, null, "", include: true));

      if (custom_folder_location.Key != null)
        folder_lists.Add(custom_folder_location);

      folder_lists.Add(new GenericDataItem(GenericDataItem.RowAction.Add, "<CHOOSE>", strings.ChooseFolder, include: true));

      return folder_lists;
    }

    private void AttachEvents()
    {
      btnApply.Click += BtnApply_Click;
      btnCancel.Click += BtnCancel_Click;
      ddExportFolder.SelectedValueChanged += DdExportFolder_SelectedValueChanged;
    }

    private void DetachEvents()
    {
      btnApply.Click -= BtnApply_Click;
      btnCancel.Click -= BtnCancel_Click;
      ddExportFolder.SelectedValueChanged -= DdExportFolder_SelectedValueChanged;
    }

    private void DdExportFolder_SelectedValueChanged(object sender, EventArgs e)
    {
      // Handlers are detached because this method sets SelectedKey, DataStore and SelectedValue
      // itself, and those changes must not re-enter it. Each exit path reattaches them.
      DetachEvents();

      var dd = (DropDown)sender;
      var dataItem = (GenericDataItem)dd.SelectedValue;

      if (dataItem == null)
      {
        current_selected_item_key = null;
        AttachEvents();
        return;
      }

      // The choose action is never kept as the selection: it is either reverted or replaced by the
      // chosen folder.
      if (dataItem.Key == "<CHOOSE>")
      {
        var dlg = new SelectFolderDialog()
        {
          Title = strings.ChooseFolder
        };

        var dr = dlg.ShowDialog(this);

        if (dr == DialogResult.Cancel)
        {
          dd.SelectedKey = current_selected_item_key;
          AttachEvents();
          return;
        }

        // For a chosen C:\Jobs\A the entry gets key C:\Jobs\A and text A. A later choice
        // overwrites this same entry instead of adding another one.
        custom_folder_location.Key = dlg.Directory;
        custom_folder_location.Message = new DirectoryInfo(dlg.Directory).Name;

        dd.DataStore = PopulateFolderList();
        dd.SelectedValue = custom_folder_location;
      }

      current_selected_item_key = dd.SelectedKey;
      AttachEvents();
    }

    private void BtnCancel_Click(object sender, EventArgs e)
    {
      Close(DialogResult.Cancel);
    }

    private void BtnApply_Click(object sender, EventArgs e)
    {
      Close(DialogResult.Ok);
    }

    public EtoFolderSettings(RhinoDoc doc)
    {
      this.doc = doc;
      this.Width = 500;
      this.Height = -1;

      Title = $"{strings.PluginName} {strings.FolderSettings}";
      Icon = AssemblyResource.appicon_eto;

      DirectoryInfo di = doc.GetDefaultExportDirectoryInfo();

      btnApply = new Button() { Text = strings.Apply, Width = 140 };
      btnCancel = new Button() { Text = strings.Close, Width = 140 };
      lblMessage = new Label();

      // Keys pass through string.Format, so the blank entry's null key becomes an empty-string
      // key.
      ddExportFolder = new DropDown
      {
        ItemKeyBinding = Binding.Property((GenericDataItem r) => string.Format("{0}", r.Key)),
        ItemTextBinding = Binding.Property((GenericDataItem r) => string.Format("{0}", r.Message))
      };

      DynamicLayout layout = new DynamicLayout
      {
        DefaultSpacing = new Size(10, 10),
        Padding = new Padding(10)
      };

      layout.AddSeparateRow(lblMessage);
      layout.AddSeparateRow(ddExportFolder);
      layout.AddSeparateRow(new Control[] { btnCancel, null, btnApply });
      layout.AddSeparateRow(null);
      layout.AddSeparateRow(null);
      layout.AddSeparateRow(null);
      layout.AddSeparateRow(null);

      Content = layout;

      // A stored working folder becomes the custom entry unless it is null or matches either the
      // Auto text or the choose marker built from strings.Choose.
      var wf = doc.GetWorkingFolder();

      if (wf != null && wf != strings.Auto && wf != $"<{strings.Choose.ToUpper()}>")
        custom_folder_location = new GenericDataItem(GenericDataItem.RowAction.List, wf, wf, include: true);



      ddExportFolder.DataStore = PopulateFolderList();

      // Selection is by key, so it lands on the custom entry when the stored folder was accepted
      // above.
      ddExportFolder.SelectedKey = doc.GetWorkingFolder();
      current_selected_item_key = ddExportFolder.SelectedKey;

      // The message depends only on whether a default export directory could be resolved for the
      // document.
      if (di == null)
        lblMessage.Text = strings.NoFolderSelectedWarning;
      else
        lblMessage.Text = strings.ChooseAnExportLocation;

      // Events are attached last, so setting the initial selection does not run the change handler
      // or open the folder dialog.
      AttachEvents();
    }
  }
}
