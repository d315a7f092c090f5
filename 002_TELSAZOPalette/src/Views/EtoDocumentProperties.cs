/*
 * Provides the plug-in's document settings page for Rhino's options dialog. The outer page creates
 * its control only when PageControl is first read, then forwards activate, apply and cancel calls
 * to it, answering true while no control exists. The inner control builds its rows once in its
 * constructor. It refills them from ValviNoPlugIn.Instance.DocumentSettings each time the page
 * becomes active, and writes the fields back through the matching setters in OnApply. What gets
 * saved is the values loaded on activation plus the user's edits, while two mode drop-downs show
 * or hide the custom DPI and working folder rows.
 */
using Eto.Drawing;
using Eto.Forms;
using TELSAZO.Logging;
using Rhino;
using Rhino.DocObjects;
using TELSAZO.Palette.Data;
using TELSAZO.Palette.Extensions;
using TELSAZO.Palette.Language;
using Rhino.Collections;
using Rhino.UI;
using Rhino.UI.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace TELSAZO.Palette.Views
{
  class EtoDocumentProperties : OptionsDialogPage
  {
    /// <summary>
    /// Null until PageControl is first read; the forwarding methods treat null as a page with
    /// nothing loaded and nothing to save.
    /// </summary>
    EtoOptionsPageControl m_page_control;
    /// <summary>
    /// The base constructor takes the page title shown in the options dialog.
    /// </summary>
    public EtoDocumentProperties() : base("ValviNo") { }


    public override bool OnActivate(bool active)
    {
      // Without a control nothing has been loaded yet, so this answers true; otherwise the
      // control's own result is returned.
      return m_page_control == null || m_page_control.OnActivate(active);
    }

    public override bool OnApply()
    {
      // With no control there are no edits, so apply succeeds without touching the settings.
      return m_page_control == null || m_page_control.OnApply();
    }

    public override void OnCancel()
    {
      if (m_page_control == null) return;
      m_page_control.OnCancel();
    }

    /// <summary>
    /// Created on the first read and cached, so every later read returns the same control and keeps
    /// its edits.
    /// </summary>
    public override object PageControl => m_page_control ?? (m_page_control = new EtoOptionsPageControl());



    /// <summary>
    /// A label with a dividing line next to it.
    /// </summary>
    class LabelSeparator : Panel
    {
      readonly Label m_label;
      readonly Divider m_divider;

      /// <summary>
      /// Gets or sets the label text.
      /// </summary>
      public string Text
      {
        get => m_label.Text;
        set => m_label.Text = value;
      }

      /// <summary>
      /// Gets or sets the divider color.
      /// </summary>
      public Eto.Drawing.Color Color
      {
        get => m_divider.Color;
        set => m_divider.Color = value;
      }

      /// <summary>
      /// Initializes a new horizontal label section separator.
      /// </summary>
      public LabelSeparator()
      {
        m_label = new Label();
        m_divider = new Divider();
        // On macOS the divider gets an explicit dark gray; other platforms keep the Divider's
        // default color.
        if (Rhino.Runtime.HostUtils.RunningOnOSX)
          m_divider.Color = Eto.Drawing.Colors.DarkGray;

        // The divider's StackLayoutItem expands, so the line fills whatever width the label leaves
        // in the row.
        Content = new StackLayout
        {
          Orientation = Orientation.Horizontal,
          VerticalContentAlignment = VerticalAlignment.Center,
          Spacing = 2,
          Items =
              {
                  m_label,
                  new StackLayoutItem(m_divider, true)
              }
        };
      }
    }


    class EtoOptionsPageControl : RhinoScrollableDialogPanel
    {
      /// <summary>
      /// Fixed widths keep the label column and the inputs aligned from row to row.
      /// </summary>
      private int STD_TBX_WIDTH = 400;
      private int STD_NS_WIDTH = 100;
      private int STD_LBL_WIDTH = 200;

      /// <summary>
      /// Left and top inset for the settings block under the section heading.
      /// </summary>
      private Padding SEC_PADDING = new Padding(10, 5, 0, 0);
      private Padding STD_SPC_PADDING = new Padding(0, 20, 0, 10);

      List<Layer> document_layers = new List<Layer>();
      List<string> document_dimension_styles = new List<string>();

      Label lbCustomResolution;
      FilePicker fpDefaultTemplateFilePath;
      FilePicker fpWorkingFolder;
      Label lblWorkingFolder;

      EnumDropDown<ResolutionMode> eddResolutionMode;
      NumericStepper nsDefaultDPI;
      TextBox tbLayerNameFilterExpression;
      TextBox tbWorkingFolderSuffix;

      LinkButton lbWorkingFolderLink;
      LinkButton lbWorkingFolderEdit;

      EnumDropDown<WorkingFolderMode> eddWorkingFolderMode;


      public EtoOptionsPageControl() : base(RhinoLayout.PaddingType.None)
      {
        // The document that is active when the control is built supplies the inferred working
        // folder shown by the link button.
        var doc = RhinoDoc.ActiveDoc;

        eddResolutionMode = new EnumDropDown<ResolutionMode>()
        {
          Width = STD_TBX_WIDTH,
          ToolTip = strings.ResolutionModeTip
        };

        eddWorkingFolderMode = new EnumDropDown<WorkingFolderMode>()
        {
          Width = STD_TBX_WIDTH,
          ToolTip = strings.WorkingFolderModeTip
        };

        // The bounds come from SettingDefaults, so the stepper cannot hold a DPI outside that
        // range. Zero decimal places also keeps the int cast in OnApply exact.
        nsDefaultDPI = new NumericStepper()
        {
          Width = STD_NS_WIDTH,
          MinValue = SettingDefaults.SETTINGS_DPI_DEFAULT_MIN,
          MaxValue = SettingDefaults.SETTINGS_DPI_DEFAULT_MAX,
          DecimalPlaces = 0,
          ToolTip = strings.ResolutionTip
        };

        lbCustomResolution = new Label() { Text = strings.CustomResolution, Width = STD_LBL_WIDTH };

        // Only .psdt files are offered. The template picker uses OpenFile mode, while the working
        // folder picker below uses SaveFile.
        fpDefaultTemplateFilePath = new FilePicker()
        {
          Title = strings.TemplateFolderPath,
          ToolTip = strings.TemplateFolderPathTip,
          CurrentFilter = new FileFilter { Extensions = new string[] { ".psdt" }, Name = strings.TemplateFolderPath },
          FileAction = Eto.FileAction.OpenFile
        };



        fpWorkingFolder = new FilePicker()
        {
          Title = strings.WorkingFolder,
          ToolTip = strings.WorkingFolderTip,
          FileAction = Eto.FileAction.SaveFile
        };
        lblWorkingFolder = new Label() { Text = strings.CustomWorkingFolder, Width = STD_LBL_WIDTH };

        tbLayerNameFilterExpression = new TextBox()
        {
          Width = STD_TBX_WIDTH,
          ToolTip = strings.LayerNameFilterExpressionTip
        };

        tbWorkingFolderSuffix = new TextBox
        {
          Width = STD_TBX_WIDTH,
          ToolTip = strings.WorkingFolderSuffixTip
        };

        lbWorkingFolderLink = new LinkButton
        {
          ToolTip = strings.LinkAssociatedFolder
        };

        lbWorkingFolderEdit = new LinkButton
        {
          Text = $"({strings.Edit})",
          ToolTip = strings.EditAssociatedFolder
        };




        // Null when no folder can be inferred; the edit link then shows the not-yet-set message
        // instead of the edit prompt.
        string inferred_working_folder = doc.GetInferredWorkingFolder();

        lbWorkingFolderLink.Text = inferred_working_folder;
        lbWorkingFolderEdit.Text = (inferred_working_folder == null) ? strings.WorkingFolderNotYetSet : $"({strings.Edit})";



        // These handlers keep the custom rows' visibility in step with the selected mode.
        eddResolutionMode.SelectedValueChanged += EddResolutionMode_SelectedValueChanged;
        eddWorkingFolderMode.SelectedValueChanged += EddWorkingFolderMode_SelectedValueChanged;



        // A vertical spacing of 10 separates the rows. Horizontal spacing is zero because the
        // fixed label widths already line up the columns.
        DynamicLayout layout = new DynamicLayout
        {
          DefaultSpacing = new Size(0, 10)
        };

        layout.Add(new LabelSeparator { Text = strings.DocumentSettings, Padding = new Padding(0, 10, 0, 10) });
        layout.BeginVertical(Padding = SEC_PADDING);
        layout.AddRow(new Control[] { new Label { Text = strings.DefaultTemplate, Width = STD_LBL_WIDTH }, fpDefaultTemplateFilePath });
        layout.AddRow(new Control[] { new Label { Text = strings.ResolutionMode, Width = STD_LBL_WIDTH }, eddResolutionMode });
        // The label and stepper are fields so the mode handler can hide them. The trailing null
        // takes the leftover width, so the stepper keeps its 100-pixel width instead of
        // stretching.
        layout.AddRow(lbCustomResolution, nsDefaultDPI, null);
        layout.AddRow(new Control[] { new Label { Text = strings.WorkingFolderMode, Width = STD_LBL_WIDTH }, eddWorkingFolderMode });
        layout.AddRow(lblWorkingFolder, fpWorkingFolder, null);
        layout.AddRow(new Control[] { new Label { Text = strings.LayerNameFilterExpression, Width = STD_LBL_WIDTH }, tbLayerNameFilterExpression });
        layout.EndBeginVertical();

        // A null item absorbs extra height, so the rows stay packed at the top of the page.
        layout.Add(null);
        Content = layout;
      }

      private void EddWorkingFolderMode_SelectedValueChanged(object sender, EventArgs e)
      {
        // Auto hides the custom working folder picker and its label, and Custom shows them. Any
        // other value leaves the current visibility unchanged.
        switch (eddWorkingFolderMode.SelectedValue)
        {
          case WorkingFolderMode.Auto:
            fpWorkingFolder.Visible = false;
            lblWorkingFolder.Visible = false;
            break;
          case WorkingFolderMode.Custom:
            fpWorkingFolder.Visible = true;
            lblWorkingFolder.Visible = true;
            break;
        }
      }

      private void EddResolutionMode_SelectedValueChanged(object sender, EventArgs e)
      {
        // Auto hides the DPI stepper and its label, and Custom shows them. Any other value changes
        // nothing.
        switch (eddResolutionMode.SelectedValue)
        {
          case ResolutionMode.Auto:
            nsDefaultDPI.Visible = false;
            lbCustomResolution.Visible = false;
            break;
          case ResolutionMode.Custom:
            nsDefaultDPI.Visible = true;
            lbCustomResolution.Visible = true;
            break;
        }
      }

      private void LbWorkingFolderEdit_Click(object sender, EventArgs e)
      {
        // Opens the folder chooser modally over Rhino's main window. Only an Ok result stores its
        // ExportDirectory, which is null when the blank entry was left selected.
        var fSettings = new EtoFolderSettings(Rhino.RhinoDoc.ActiveDoc);

        if (fSettings.ShowModal(RhinoEtoApp.MainWindow) == DialogResult.Ok)
          ValviNoPlugIn.Instance.DocumentSettings.SetWorkingFolder(fSettings.ExportDirectory);
      }

      private void LbWorkingFolderLink_Click(object sender, EventArgs e)
      {
        // The link's own text is the folder path, so only an absolute path is acted on; relative
        // or empty text does nothing.
        var lb = (LinkButton)sender;

        if (!Path.IsPathRooted(lb.Text))
          return;

        // An existing folder is opened directly. A missing one is created and then opened, but
        // only when the active document's Path is not null.
        if (Directory.Exists(lb.Text))
          Process.Start(lb.Text);
        else if (RhinoDoc.ActiveDoc.Path == null)
          return;
        else
        {
          // Creation can fail for access or path reasons; the exception is logged and the click
          // ends without opening anything.
          try
          {
            var di = Directory.CreateDirectory(lb.Text);

            if (di.Exists)
              Process.Start(lb.Text);
          }
          catch (Exception ex)
          {
            Logger.Log.Error(ex);
          }
        }
      }

      public bool IsValid()
      {
        return true;
      }

      public bool OnActivate(bool active)
      {
        // Leaving the page keeps its edits for OK.
        if (!active) return true;

        var properties = ValviNoPlugIn.Instance.DocumentSettings;
        var doc = RhinoDoc.ActiveDoc;

        // The list is rebuilt on each activation and skips layers flagged as deleted, which
        // Rhino's layer table still holds.
        document_layers.Clear();
        foreach (var layer in doc.Layers)
        {
          if (layer.IsDeleted) continue;
          document_layers.Add(layer);
        }

        // Each activation reloads every control from the stored settings, replacing any edits that
        // were not yet applied.
        nsDefaultDPI.Value = properties.GetDefaultDPI();

        eddResolutionMode.SelectedValue = properties.GetResolutionMode();

        fpDefaultTemplateFilePath.FilePath = properties.GetDefaultTemplateFile();
        fpWorkingFolder.FilePath = properties.GetWorkingFolder();

        tbLayerNameFilterExpression.Text = properties.GetLayerNameFilterExpression();

        eddWorkingFolderMode.SelectedValue = properties.GetWorkingFolderMode();


        // The suffix goes through ToAlphanumericString on load and again on save, so both
        // directions apply the same conversion.
        tbWorkingFolderSuffix.Text = properties.GetWorkingFolderSuffix().ToAlphanumericString();



        return true;
      }

      public bool OnApply()
      {
        // IsValid performs no checks, so every apply writes all fields.
        if (IsValid())
        {
          var properties = ValviNoPlugIn.Instance.DocumentSettings;

          // The cast is exact because the stepper allows no decimal places.
          properties.SetDefaultDPI((int)nsDefaultDPI.Value);

          properties.SetResolutionMode(eddResolutionMode.SelectedValue);
          properties.SetWorkingFolderMode(eddWorkingFolderMode.SelectedValue);

          properties.SetLayerNameFilterExpression(tbLayerNameFilterExpression.Text);

          properties.SetDefaultTemplateFile(fpDefaultTemplateFilePath.FilePath);
          // The working folder path is saved even when the mode is Auto and its picker is hidden.
          properties.SetWorkingFolder(fpWorkingFolder.FilePath);


          properties.SetWorkingFolderSuffix(tbWorkingFolderSuffix.Text.ToAlphanumericString());



          return true;
        }

        return false;
      }

      /// <summary>
      /// Settings change only in OnApply, so cancelling just leaves the control's unapplied edits
      /// behind.
      /// </summary>
      public void OnCancel()
      {

      }
    }
  }

}
