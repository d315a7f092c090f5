/*
 * Builds a dockable Rhino panel, tied to one document, that lists the document's layout page views
 * with their processing state. It also lists layers with their per-viewport visibility, export
 * flag and export mode, lets the user toggle those flags, and starts processing through the
 * DLPEUpdateAsync command script. The constructor builds the grids and splitter layout, then
 * subscribes the handlers. RefreshData refills the layout grid, the working-folder link and the
 * layer grid, and UpdateControlText fits labels and layer columns to the active viewport type.
 * Rhino view events and the panel show/hide callbacks drive these refreshes; handlers are detached
 * before being reattached, so each stays subscribed once.
 */
using System;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using TELSAZO.Palette.Extensions;
using TELSAZO.Palette.Licensing;
using TELSAZO.Palette.Utilities;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Panel = Eto.Forms.Panel;
using TELSAZO.Palette.Views;
using System.IO;
using TELSAZO.Palette.Common;
using System.Linq;
using Point = Rhino.Geometry.Point;
using TELSAZO.Palette.Data;
using TELSAZO.Palette.Language;
using TELSAZO.Palette.UI;
using TELSAZO.Palette.UI.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Rhino.Commands;

namespace TELSAZO.Palette.Views
{
    /// <summary>
    /// Eto_form_mainform UI.
    /// </summary>
    [System.Runtime.InteropServices.Guid("BA6A3BCC-8AD9-4989-9D39-98FFCEC6C1CC")]
    public class EtoMainPanel : Panel, IPanel
    { 
        #region Static Fields
        /// <summary>
        /// Index of the layer grid column last clicked for sorting; values 0 to 3 pick a comparison
        /// in RefreshLayerVisibilityGrid. Because it is static, this and the other sort and filter
        /// fields are shared by every instance of the panel.
        /// </summary>
        static int gv_layers_sort_column_id = 0;
        /// <summary>
        /// Flipped on every layer header click, whichever column was clicked, and applied by
        /// reversing the array after the ascending sort.
        /// </summary>
        static bool gv_layers_sort_reverse = false;
        /// <summary>
        /// Layout grid sort column; only 0, 1, 5 and 6 have a comparison, so any other index keeps
        /// the order GetPageViews returns.
        /// </summary>
        static int gv_rpv_sort_column_id = 0;
        static bool gv_rpv_sort_reverse = false;
        /// <summary>
        /// True shows the eligible or name-filtered layers for the current space; false shows every
        /// layer, sorted. The link text always names the other choice.
        /// </summary>
        static bool filter_layer_view = true;
        #endregion

        #region Fields

        private readonly int STD_BUTTON_WIDTH = 150;
        private readonly int STD_PADDING = 5;

        /// <summary>
        /// The document this panel serves, resolved once from the serial number; PanelShown
        /// compares against it to ignore callbacks for other documents.
        /// </summary>
        private readonly RhinoDoc doc;

        private readonly ObservableCollection<RhinoPageView> page_view_data_source = 
           new ObservableCollection<RhinoPageView>();

        private readonly GenericDataItem custom_folder_location = new GenericDataItem(GenericDataItem.RowAction.List, null, null,include:true);
        /// <summary>
        /// Rebuilt by RefreshData: one List row per active template path, followed by a final Add
        /// row for choosing a custom template.
        /// </summary>
        private readonly List<GenericDataItem> gdiTemplateFileList = new List<GenericDataItem>();

        /// <summary>
        /// Its value is passed as the _Override option of each processing script, and it is set
        /// back to NoOverride after a successful run, so an override applies to one run.
        /// </summary>
        private readonly EnumDropDown<ProcessingModeOverride> eddProcessingModeOverride = new EnumDropDown<ProcessingModeOverride>
        {
            ToolTip = strings.ProcessingModePrompt,
            SelectedIndex = 0,
            GetText = EnumMethods.CultureAwareProcessingModeDescription
        };

        private readonly BannerWithOverlay banner = new BannerWithOverlay(
        AssemblyResource.panel_banner,
        "https://help.example/about/");
        
        private readonly GridView gvRhinoPageViews;
        private readonly GridView gvLayers;
        private readonly FilePicker fpWorkingFolder;
        private readonly Button btnProcessSelected;
        private readonly Button btnProcessBatch;

        private readonly Label lblWorkingFolder;
        private readonly LinkButton lbWorkingFolderLink;
        private readonly DropDown ddDefaultTemplate;

        private readonly Label lblProcessing;
        private readonly Label lbViewportLayerVisibility;
        private readonly SearchBoxWithIcon sbxLayerVisibilityFilter = new SearchBoxWithIcon("Search...")
        {
            Width = 150,
            PlaceholderText = strings.LayerVisibilityFilterPlaceholderText,
            ToolTip = strings.ViewportLayerVisibilityFilterTip,
            ClearIcon = AssemblyIcons.CrossLight,
            SearchIcon = AssemblyIcons.MagnifyingGlassLight
        };
        private readonly LinkButton lbLayerFilter;

        /// <summary>
        /// Column fields for the layer grid; gcExportMode is its fourth column, so
        /// UpdateControlText sets its Editable flag through Columns[3] and the cell click handler
        /// reads the flag through this field.
        /// </summary>
        private GridColumn gcExportMode;
        private GridColumn gcLayoutPhotoshopOn;
        private GridColumn gcLayoutOn;
        private GridColumn gcLayer;
            
        #endregion

        #region Public Properties
        /// <summary>
        /// PanelId.
        /// </summary>
        public static Guid PanelId
        {
            get
            {
                // Returns the Guid given in the attribute on this class.
                return typeof(EtoMainPanel).GUID;
            }
        }

        /// <summary>
        /// Current path held by the folder picker.
        /// </summary>
        public string FolderPath => fpWorkingFolder.FilePath;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EtoMainPanel" /> class.
        /// </summary>
        /// <param name="documentSerialNumber">The document serial number.</param>
        public EtoMainPanel(uint documentSerialNumber)
        {
            // The serial number identifies the document at runtime; the resolved document is kept
            // for the life of the panel.
            doc = RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber);

            // Plug-in settings stored with the document; the constructor only reads the default
            // template key from them.
            var settings = ValviNoPlugIn.Instance.DocumentSettings;
            
            // While filtering is on, the link offers to show all layers, and the other way round.
            lbLayerFilter = new LinkButton()
            { 
                Text = filter_layer_view ? strings.ShowAll : strings.ShowFiltered
            };

            fpWorkingFolder = new FilePicker
            {
                FileAction = FileAction.SelectFolder
            };

            btnProcessSelected = new Button()
            {
                Text = strings.ProcessSelected, 
                Enabled = true,
                Width = STD_BUTTON_WIDTH
            };

            btnProcessBatch = new Button()
            { 
                Text = strings.ProcessAll, 
                Enabled = true,
                Width = STD_BUTTON_WIDTH
            };
            
            lblWorkingFolder = new Label()
            { 
                Text = strings.WorkingFolder 
            };

            lbWorkingFolderLink = new LinkButton()
            {
                ToolTip = strings.LinkAssociatedFolder
            };

            // Items are GenericDataItem rows: the shown text is the file name without extension of
            // the item's Message, and the key is the item's Key as a string, which SelectedKey is
            // matched against.
            ddDefaultTemplate = new DropDown()
            {
                ToolTip = strings.SelectDefaultTemplate,
                Width = 300,
                ItemTextBinding = Binding.Property<GenericDataItem,string>(r=> Path.GetFileNameWithoutExtension(r.Message)),
                ItemKeyBinding = Binding.Property<GenericDataItem,string>(r=>$"{r.Key}")
            };
            
            lblProcessing = new Label(){Text = strings.Actions};

            lbViewportLayerVisibility = new Label();

            #region Views
            // Seven columns whose positions are the indices the sort switch in
            // RefreshRhinoPageViewsGrid uses: 0 name, 1 mode, 5 template, 6 DPI. The image columns
            // show a file icon when the composition or bitmap file exists and a missing-file icon
            // otherwise.
            gvRhinoPageViews = new GridView
            {
                Columns =
                {
                    new GridColumn
                    {
                        DataCell = new TextBoxCell
                        {
                            Binding = Binding.Property<RhinoPageView, string>(r => r.PageName)
                        },
                        HeaderText = strings.Layout,
                        Editable = false,
                        Sortable = true
                    },
                    new GridColumn
                    {
                        DataCell = new TextBoxCell
                        {
                            Binding = Binding.Property<RhinoPageView, string>(r => r.GetProcessingMode().GetCultureAwareDescription())
                        },
                        HeaderText = strings.Mode,
                        Editable = false,
                        Sortable = true
                    },
                    new GridColumn
                    {
                        DataCell = new ImageViewCell
                        {
                            Binding = Binding.Property<RhinoPageView, Eto.Drawing.Image>(r => r.GetCompositionFileExists()?AssemblyIcons.CompositionFile:AssemblyIcons.MissingFile)
                        },
                        HeaderText = strings.CompositionFile,
                        Editable = false
                    },
                    new GridColumn
                    {
                        DataCell = new ImageViewCell
                        {
                           Binding = Binding.Property<RhinoPageView, Eto.Drawing.Image>(r => r.GetBitmapFileExists()?AssemblyIcons.BitmapFile:AssemblyIcons.MissingFile)
                        },
                        HeaderText = strings.Bitmap,
                        Editable = false
                    },
                    new GridColumn
                    {
                        DataCell = new TextBoxCell
                        {
                            Binding = Binding.Property<RhinoPageView, string>(r => $"{r.GetProcessingStatus()}")
                        },
                        HeaderText = strings.Status,
                        Editable = false
                    },
                    new GridColumn
                    {
                        DataCell = new TextBoxCell
                        {
                            Binding = Binding.Property<RhinoPageView, string>(r => $"{Path.GetFileNameWithoutExtension(r.GetTemplatePath())}")
                        },
                        HeaderText = strings.Template,
                        Editable = false,
                        Sortable = true
                    },
                    new GridColumn
                    {
                        DataCell = new TextBoxCell
                        {
                            Binding = Binding.Property<RhinoPageView, string>(r => $"{r.GetDPISummary()}")
                        },
                        HeaderText = strings.DPI,
                        Editable = false
                    }
                },
                ShowHeader = true,
                AllowMultipleSelection = true,
                ToolTip = strings.SelectLayoutsToProcess,
                Size = new Size(-1, 200)
            };

            // The layer column bindings read doc.Views.ActiveView when each cell is drawn, not
            // when the column is built, so the icons follow whichever view is active when the grid
            // is loaded.
            this.gcLayer = new GridColumn()
            {
                DataCell = new TextBoxCell
                {
                    Binding = Binding.Property<Layer, string>(r => r.FullPath)
                },
                HeaderText = strings.Layer,
                Editable = false,
                Sortable = true
            };

            // Icon for the layer's visibility in the active viewport, which is a detail when one
            // is active inside a layout.
            this.gcLayoutOn = new GridColumn()
            {
                DataCell = new ImageViewCell
                {
                    Binding = Binding.Property<Layer, Image>(r => r.GetLayerPerViewportVisibilityIcon(doc.Views.ActiveView.ActiveViewportID))
                },
                HeaderText = strings.LayoutOn,
                Editable = true,
                Sortable = true,
                MinWidth = 65
            };

            this.gcLayoutPhotoshopOn = new GridColumn()
            {
                DataCell = new ImageViewCell
                {
                    Binding = Binding.Property<Layer, Image>(r => r.GetPerViewportExportIcon(doc.Views.ActiveView.ActiveViewportID))
                },
                HeaderText = strings.LayoutPhotoshopOn,
                Editable = true,
                Sortable = true,
                MinWidth = 65
            };

            // Export mode is looked up by the active view's main viewport id; the second argument
            // is true unless the active viewport is a detail.
            this.gcExportMode = new GridColumn()
            {
                DataCell = new ImageViewCell()
                {
                    Binding = Binding.Property<Layer, Image>(r =>
                        r.GetLayerExportModeByLayoutIdIcon(doc.Views.ActiveView.MainViewport.Id, doc.Views.ActiveView.ActiveViewport.ViewportType != ViewportType.DetailViewport))
                },
                HeaderText = strings.ExportMode,
                Editable = true,
                Sortable = true,
                MinWidth = 65
            };

            
            // This column order fixes the indices 0 to 3 used by the cell click handler, the sort
            // switch and UpdateControlText. Multiple selection lets one click change every
            // selected layer.
            gvLayers = new GridView
            {
                Columns =
                {
                    this.gcLayer,
                    this.gcLayoutOn,
                    this.gcLayoutPhotoshopOn,
                    this.gcExportMode
                },
                ShowHeader = true,
                AllowMultipleSelection = true,
                ToolTip = strings.PerViewportLayerGraphicFlag,
                Size = new Size(-1, 250),
                AllowEmptySelection = true,
                AllowColumnReordering = true,
            };
            #endregion

            // When the panel opens on a layout, the page itself is made active, not a detail
            // inside it, so the grids and labels built next describe the page.
            if (doc.Views.ActiveView is not null && doc.Views.ActiveView.MainViewport.ViewportType == ViewportType.PageViewMainViewport)
            {
                var page_view = doc.Views.ActiveView.MainViewport.ParentView as RhinoPageView;
                page_view.SetPageAsActive();
                doc.Views.ActiveView = page_view;
                doc.Views.Redraw();
            }

            #region Layout
            var main = new DynamicLayout()
            {
                DefaultPadding = new Padding(0, 0, 2, 2)
            };

            var panel1 = new DynamicLayout()
            {
                DefaultPadding = new Padding(2)
            };

            var panel2 = new DynamicLayout()
            {
                DefaultPadding = new Padding(2)
            };

            var panel3 = new StackLayout()
            {
                Padding = new Padding(10, 5),
                Items =
                        {
                            lblWorkingFolder,
                            lbWorkingFolderLink
                        },
            };

            // The top pane holds the banner and layout grid; the lower split holds the layer grid
            // (panel1) and the processing controls (panel2).
            main.AddSeparateRow(banner);
            main.AddSeparateRow(gvRhinoPageViews);

            panel1.BeginVertical();
            panel1.AddSeparateRow(lbViewportLayerVisibility, null, lbLayerFilter);
            panel1.AddSeparateRow(sbxLayerVisibilityFilter);
            panel1.AddSeparateRow(gvLayers);
            panel1.EndVertical();

            panel2.BeginVertical();
            panel2.AddSeparateRow(eddProcessingModeOverride);
            panel2.AddSeparateRow(btnProcessSelected);
            panel2.AddSeparateRow(btnProcessBatch);
            // A null item in a DynamicLayout takes the spare space, which pushes the working
            // folder row to the bottom of the column.
            panel2.Add(null);
            panel2.Add(panel3);
            panel2.EndVertical();

            var layout2 = new TableLayout
            {
                Rows =
                {
                    new TableRow(panel2)
                    { 
                        // ScaleHeight lets the row grow with the splitter pane, so the working
                        // folder row stays at the bottom.
                        ScaleHeight = true
                    }
                }
            };

            // Vertical orientation stacks Panel1 above Panel2; the minimum keeps the layer pane at
            // least 200 pixels tall.
            var panel12_splitter = new Splitter()
            {
                Panel1 = panel1,
                Panel2 = layout2,
                Orientation = Orientation.Vertical,
                Panel1MinimumSize = 200,
                SplitterWidth = STD_PADDING
            };

            // Outer split: layouts above, layers and actions below, with the layout pane kept at
            // least 250 pixels tall.
            var outer_splitter = new Splitter()
            {
                Panel1 = main,
                Panel2 = panel12_splitter,
                Orientation = Orientation.Vertical,
                Panel1MinimumSize = 250,
                SplitterWidth = STD_PADDING
            };

            Content = outer_splitter;
            #endregion

            // Selection is by key, compared with the string the ItemKeyBinding builds from each
            // item's Key.
            ddDefaultTemplate.SelectedKey = settings.GetDefaultTemplateFile();

            // Handlers are attached last, after every control and the initial selection exist, so
            // building the panel does not fire them.
            AttachEvents();
        }
        #endregion




        #region Private Methods
        /// <summary>
        /// Rebuilds everything the panel shows from the document: layout grid, working-folder link,
        /// template list, layer grid, then labels and column states.
        /// </summary>
        internal void RefreshData(bool disable_then_reapply_events)
        {
            // Rhino may still raise view events after the panel is disposed; the refresh stops
            // here in that case.
            if (IsDisposed) return;
            
            // Removing a handler that is not subscribed does nothing, so detaching here and
            // reattaching at the end leaves each handler subscribed exactly once, even though the
            // constructor already attached them.
            if (disable_then_reapply_events)
            {
                DetachEvents();
            }


            RefreshRhinoPageViewsGrid();
            // Shows the inferred folder, or a prompt to save the document when none can be
            // inferred; the click handler acts only when the text is a rooted path.
            lbWorkingFolderLink.Text = doc.GetInferredWorkingFolder() ?? strings.DocumentMustBeSaved;
            
            gdiTemplateFileList.Clear();
            // The network timeout from the plug-in settings limits how long listing the template
            // files may take.
            var timeout = ValviNoPlugIn.Instance.Settings.GetNetworkTimeout();
            foreach (var active_template in doc.GetActiveTemplateFileList(timeout))
            {
                gdiTemplateFileList.Add(new GenericDataItem(GenericDataItem.RowAction.List, active_template, active_template, include:true));
            }
            // The Add row always comes last, with the key "<CHOOSE>", after all listed templates.
            gdiTemplateFileList.Add(new GenericDataItem(GenericDataItem.RowAction.Add, "<CHOOSE>", $"{strings.Custom}...", include: true));

            // The layer grid is refreshed after the layout grid, and UpdateControlText runs last
            // so column visibility matches the active viewport.
            RefreshLayerVisibilityGrid();
                       
            UpdateControlText();
            
            if (disable_then_reapply_events)
            {
                AttachEvents();
            }

            
        }

        /// <summary>
        /// Builds the layer rows in three stages: a base set from the filter toggle and settings, a
        /// narrowing by the search box text, then a sort by the remembered column and direction.
        /// </summary>
        internal void RefreshLayerVisibilityGrid()
        {
            if (IsDisposed) return;

            Layer[] _layers;

            // A null or whitespace-only expression falls back to the eligible layers for the
            // current space; only non-blank text selects layers by expression.
            var layer_name_filter = ValviNoPlugIn.Instance.DocumentSettings.GetLayerNameFilterExpression();

            if (filter_layer_view)
            {
                //Set the active layout ID or the Empty Guid for model space
                var filter_layout_id = doc.Views.ModelSpaceIsActive ? Guid.Empty : doc.Views.ActiveView.MainViewport.Id;

                if (layer_name_filter is null)
                    _layers = doc.Layers.GetAllEligibleExportLayers(filter_layout_id);
                else
                {
                    if (layer_name_filter.Trim().Length == 0)
                        _layers = doc.Layers.GetAllEligibleExportLayers(filter_layout_id);
                    else
                        _layers = doc.Layers.GetLayersByFilterExpression(layer_name_filter);
                }
            } else
            {
                _layers = doc.Layers.GetAllLayersSorted();
            }
            

            // The search box text narrows whichever base set was chosen above, whether filtered or
            // all layers.
            string tbx_filter = sbxLayerVisibilityFilter.Text;

            if (tbx_filter.Trim().Length > 0)
            {
                // Text without a wildcard is wrapped so it matches anywhere: "wall" becomes
                // "*wall*", while "wall*" is kept as typed. ToWildCardPattern then turns it into
                // the regular expression used below.
                if (!tbx_filter.Contains("*")) tbx_filter = $"*{tbx_filter}*";

                tbx_filter = tbx_filter.ToWildCardPattern();
            
                List<Layer> matching_layers = new List<Layer>();
                foreach(var _layer in _layers)
                {
                    // Matching ignores case and runs on the full layer path, so a parent's name
                    // also matches all of its children.
                    if(Regex.IsMatch(_layer.FullPath, tbx_filter, RegexOptions.IgnoreCase))
                    {
                        matching_layers.Add(_layer);
                    }
                }
                _layers = matching_layers.ToArray();
            }
            
            
            // active_viewport_id (a detail when one is active) drives the visibility and export
            // sorts, while layout_id (the page, or Guid.Empty in model space) drives the export
            // mode sort, the same ids the cell click handler uses.
            var active_viewport_id = doc.Views.ActiveView == null ? Guid.Empty : doc.Views.ActiveView.ActiveViewport.Id;
            
            //Get the currently active layout ID. Or the Empty Guid for Model Space
            var layout_id = doc.Views.ModelSpaceIsActive ? Guid.Empty : doc.Views.ActiveView.MainViewport.Id;

            // Each case sorts ascending, then reverses when the direction flag is set; for
            // example, column 0 with the flag set lists paths from Z to A.
            switch (gv_layers_sort_column_id)
            {
                case 0:
                    Array.Sort(_layers, new Comparison<Layer>((x, y) => x.FullPath.CompareTo(y.FullPath)));
                    if (gv_layers_sort_reverse) Array.Reverse(_layers);
                    break;
                case 1:
                    // Boolean CompareTo puts false before true, so hidden layers come first in
                    // ascending order.
                    Array.Sort(_layers, new Comparison<Layer>((x, y) => x.PerViewportIsVisible(active_viewport_id).CompareTo(
                        y.PerViewportIsVisible(active_viewport_id))));
                    if (gv_layers_sort_reverse) Array.Reverse(_layers);
                    break;
                case 2:
                    Array.Sort(_layers, new Comparison<Layer>((x, y) => x.PerViewportExport(active_viewport_id).CompareTo(
                        y.PerViewportExport(active_viewport_id))));
                    if (gv_layers_sort_reverse) Array.Reverse(_layers);
                    break;
                case 3:
                    // Enum CompareTo orders by underlying value, so export modes group in their
                    // declared numeric order.
                    Array.Sort(_layers, new Comparison<Layer>((x, y) => x.GetExportModeByLayoutId(layout_id).CompareTo(
                        y.GetExportModeByLayoutId(layout_id))));
                    if (gv_layers_sort_reverse) Array.Reverse(_layers);
                    break;
            }

            // Assigning a new array replaces the rows, so every visible row is rebuilt from the
            // sorted result.
            gvLayers.DataStore = _layers;
        }

        /// <summary>
        /// Fills the layout grid with every page view, sorted by the remembered column and
        /// direction.
        /// </summary>
        internal void RefreshRhinoPageViewsGrid()
        {
            var layout_views = doc.Views.GetPageViews();
            
            switch (gv_rpv_sort_column_id)
            {
                case 0:
                    Array.Sort(layout_views, new Comparison<RhinoPageView>((x, y) => x.PageName.CompareTo(y.PageName)));
                    if (gv_rpv_sort_reverse) Array.Reverse(layout_views);
                    break;
                case 1:
                    Array.Sort(layout_views, new Comparison<RhinoPageView>((x, y) => x.GetProcessingMode().CompareTo(y.GetProcessingMode())));
                    if (gv_rpv_sort_reverse) Array.Reverse(layout_views);
                    break;
                case 5:
                    Array.Sort(layout_views, new Comparison<RhinoPageView>((x, y) => 
                    {
                        // Templates are compared by file name alone, so folder and extension do
                        // not change the order.
                        string a = Path.GetFileNameWithoutExtension(x.GetTemplatePath());
                        string b = Path.GetFileNameWithoutExtension(y.GetTemplatePath());
                        return a.CompareTo(b);
                    }));
                    if (gv_rpv_sort_reverse) Array.Reverse(layout_views);
                    break;
                case 6:
                    Array.Sort(layout_views, new Comparison<RhinoPageView>((x, y) => x.GetDPI().CompareTo(y.GetDPI())));
                    if (gv_rpv_sort_reverse) Array.Reverse(layout_views);
                    break;
            }

            // The grid gets a new array each time, so the rows show the current page names and
            // states.
            gvRhinoPageViews.DataStore = layout_views;
        }

        /// <summary>
        /// When any view becomes active, the selection is cleared and the whole panel is refreshed
        /// with its handlers detached.
        /// </summary>
        private void RhinoPageView_SetActive(object sender, ViewEventArgs e)
        {
            gvRhinoPageViews.UnselectAll();
            UpdateControlText();
            lbWorkingFolderLink.Text = doc.GetInferredWorkingFolder() ?? strings.DocumentMustBeSaved;
            RefreshData(true);
        }

        /// <summary>
        /// The banner's license link opens the about dialog when the license is valid and the
        /// license manager otherwise.
        /// </summary>
        private void LbLicenseStatus_Click(object sender, EventArgs e)
        {
            if (LicenseSpringLicensing.IsValid)
            {
                var eto_about = new EtoAbout(doc);
                eto_about.ShowDialog(this);
                return;
            }
            var eto_license_manager = new EtoLicenseManager(doc);
            eto_license_manager.ShowModal(this);
        }

        /// <summary>
        /// Only a layout rename changes the layout grid, so other view renames are ignored.
        /// </summary>
        private void RhinoPageView_Rename(object sender, ViewEventArgs e)
        {
            if (e.View.MainViewport.ViewportType == Rhino.Display.ViewportType.PageViewMainViewport)
            {
                RefreshRhinoPageViewsGrid();
            }
        }

        private void GvLayers_ColumnHeaderClick(object sender, GridColumnEventArgs e)
        {
            // For example, the first click on the Layer header after loading sets column 0 and the
            // reverse flag to true, giving Z to A; a second click gives A to Z. Clicking another
            // header also flips the direction.
            gv_layers_sort_column_id = gvLayers.Columns.IndexOf(e.Column);
            gv_layers_sort_reverse = !gv_layers_sort_reverse;

            RefreshLayerVisibilityGrid();
        }

        private void GvRhinoPageViews_ColumnHeaderClick(object sender, GridColumnEventArgs e)
        {
            // The same toggle applies here: each header click flips the direction, whichever
            // column was clicked.
            gv_rpv_sort_column_id = gvRhinoPageViews.Columns.IndexOf(e.Column);
            gv_rpv_sort_reverse = !gv_rpv_sort_reverse;

            RefreshRhinoPageViewsGrid();
        }

        /// <summary>
        /// The static Rhino view events keep a reference to this panel while subscribed; detaching
        /// them on hide and close stops them from calling into a hidden or closing panel.
        /// </summary>
        private void DetachEvents()
        {
            RhinoView.Rename -= RhinoPageView_Rename;
            RhinoView.SetActive -= RhinoPageView_SetActive;
            RhinoPageView.PageViewSpaceChange -= RhinoPageView_PageViewSpaceChange;
            
            btnProcessBatch.Click -= BtnProcessAll_Click;
            btnProcessSelected.Click -= BtnProcessSelected_Click;
            lbWorkingFolderLink.Click -= lbWorkingFolderLink_Click;
            gvRhinoPageViews.CellDoubleClick -= GvRhinoPageViews_CellDoubleClick;
            gvRhinoPageViews.SelectionChanged -= GvRhinoPageViews_SelectionChanged;
            gvRhinoPageViews.ColumnHeaderClick -= GvRhinoPageViews_ColumnHeaderClick;
            gvLayers.CellClick -= GvLayers_CellClick;
            gvLayers.ColumnHeaderClick -= GvLayers_ColumnHeaderClick;
            
            
            sbxLayerVisibilityFilter.TextChanged -= SbxLayerVisibilityFilter_TextChanged;
            lbLayerFilter.Click -= LbLayerFilter_Click;
            banner.LicenseLinkClicked -= LbLicenseStatus_Click;
        }

        private void AttachEvents()
        {
            
            RhinoView.Rename += RhinoPageView_Rename;
            RhinoView.SetActive += RhinoPageView_SetActive;
            RhinoPageView.PageViewSpaceChange += RhinoPageView_PageViewSpaceChange;
            
            btnProcessBatch.Click += BtnProcessAll_Click;
            btnProcessSelected.Click += BtnProcessSelected_Click;
            lbWorkingFolderLink.Click += lbWorkingFolderLink_Click;
            gvRhinoPageViews.CellDoubleClick += GvRhinoPageViews_CellDoubleClick;
            gvRhinoPageViews.SelectionChanged += GvRhinoPageViews_SelectionChanged;
            gvRhinoPageViews.ColumnHeaderClick += GvRhinoPageViews_ColumnHeaderClick;
            gvLayers.ColumnHeaderClick += GvLayers_ColumnHeaderClick;
            gvLayers.CellClick += GvLayers_CellClick;
            
            sbxLayerVisibilityFilter.TextChanged += SbxLayerVisibilityFilter_TextChanged;
            lbLayerFilter.Click += LbLayerFilter_Click;
            banner.LicenseLinkClicked += LbLicenseStatus_Click;
        }

        /// <summary>
        /// Flips the static toggle, swaps the link text, and rebuilds only the layer grid.
        /// </summary>
        void LbLayerFilter_Click(object sender, EventArgs e)
        {
            filter_layer_view = !filter_layer_view;
            lbLayerFilter.Text = filter_layer_view ? strings.ShowAll : strings.ShowFiltered;
            RefreshLayerVisibilityGrid();
        }

        /// <summary>
        /// Every change of the search text rebuilds the layer list with the new pattern.
        /// </summary>
        void SbxLayerVisibilityFilter_TextChanged(object sender, EventArgs e)
        {
            RefreshLayerVisibilityGrid();
        }

        /// <summary>
        /// Toggles a layer flag from a click on the visibility, export or export mode column; a
        /// click on the layer name column changes nothing and reloads nothing.
        /// </summary>
        private void GvLayers_CellClick(object sender, GridCellMouseEventArgs e)
        {
            // view_id is the active viewport, which is a detail when one is active; layout_id is
            // the page, or empty in model space.
            var view_id = doc.Views.ActiveView.ActiveViewportID;
            //Get the layout ID, if Model Space the id is empty
            var layout_id = doc.Views.ModelSpaceIsActive ? Guid.Empty : doc.Views.ActiveView.MainViewport.Id;
            
            
            var update_grid = false;
            var layer = (Layer)e.Item;

            // A click on empty grid space gives no item, so nothing changes.
            if (layer == null) return;

            // These are the clicked layer's values before any change. In a multi-selection every
            // selected layer gets the negation of them, so mixed states become uniform; for
            // example, clicking a visible layer while a hidden one is also selected hides both.
            var original_export_value = layer.PerViewportExport(view_id);
            var original_visible_value = layer.PerViewportIsVisible(view_id);

            // A click changes the whole selection only when the clicked row is part of it;
            // otherwise only the clicked layer changes.
            var item_is_selected = false;
            foreach (Layer _layer in gvLayers.SelectedItems)
            {
                if (_layer == layer)
                {
                    item_is_selected = true;
                    break;
                }
            }

            switch (e.Column)
            {
                // Top-level layers, those with no parent id, just have their per-viewport
                // visibility negated.
                case 1: // Visible
                    if (item_is_selected)
                    {
                        foreach (Layer _layer in gvLayers.SelectedItems)
                        {
                            if (_layer.ParentLayerId == Guid.Empty)
                            {
                                _layer.SetPerViewportVisible(view_id, !original_visible_value);
                            }
                            else
                            {
                                // Child layers depend on their parent. When the inferred parent
                                // state is visible, the flag takes the negated clicked value and
                                // keeps it as the persistent state as well. When the parent is
                                // hidden, only the persistent state toggles, and the layer shows
                                // again once the parent does.
                                var parent_pvisible_value = _layer.PerViewportVisibleInferred(view_id, doc);

                                if (parent_pvisible_value)
                                {
                                    var new_value = !original_visible_value;
                                    _layer.SetPerViewportVisible(view_id, new_value);
                                    _layer.SetPerViewportPersistentVisibility(view_id, new_value);
                                }
                                else
                                {
                                    // With a hidden parent, only the persistent state is negated,
                                    // for example from on to off.
                                    var _per_view_persistent_visible = !_layer.PerViewportPersistentVisibility(view_id);
                                    _layer.SetPerViewportPersistentVisibility(view_id, _per_view_persistent_visible);
                                }
                            }
                        }
                    } else
                    {
                        // The clicked layer alone follows the same parent-dependent rules as the
                        // selection branch above.
                        if (layer.ParentLayerId == Guid.Empty)
                        {
                            layer.SetPerViewportVisible(view_id, !original_visible_value);
                        }
                        else
                        {
                            var parent_pvisible_value = layer.PerViewportVisibleInferred(view_id, doc);

                            if (parent_pvisible_value)
                            {
                                // Reads the same value as original_visible_value, since nothing
                                // has changed yet.
                                var new_value = !layer.PerViewportIsVisible(view_id);
                                layer.SetPerViewportVisible(view_id, new_value);
                                layer.SetPerViewportPersistentVisibility(view_id, new_value);
                            }
                            else
                            {
                                var _per_view_persistent_visible = !layer.PerViewportPersistentVisibility(view_id);
                                layer.SetPerViewportPersistentVisibility(view_id, _per_view_persistent_visible);
                            }
                        }
                    }
                    // Any visibility click marks the grid for reload, whichever branch ran.
                    update_grid = true;
                    break;
                // The export flag is negated from the clicked layer's original value, for the
                // selection or for the clicked layer alone.
                case 2: // Export
                    if (item_is_selected)
                    {
                        foreach (Layer _layer in gvLayers.SelectedItems)
                        {
                            _layer.SetPerViewportExport(view_id, !original_export_value);
                        }
                    } else
                    {
                        layer.SetPerViewportExport(view_id, !original_export_value);
                    }
                    update_grid = true;
                    break;
                // Export mode swaps Hatch and Verbatim; a layer in any other mode is left as it
                // is, though the rows are still reloaded.
                case 3: // Export Mode
                    // UpdateControlText makes this column read-only in detail viewports, so clicks
                    // there change nothing and reload nothing.
                    if (gcExportMode.Editable)
                    {
                        if (item_is_selected)
                        {
                            foreach (Layer _layer in gvLayers.SelectedItems)
                            {
                                switch (_layer.GetExportModeByLayoutId(layout_id))
                                {
                                    case LayerExportMode.Hatch:
                                        _layer.SetExportModeByLayoutId(layout_id, LayerExportMode.Verbatim);
                                        break;
                                    case LayerExportMode.Verbatim:
                                        _layer.SetExportModeByLayoutId(layout_id, LayerExportMode.Hatch);
                                        break;
                                }
                            }
                        } else
                        {
                            switch (layer.GetExportModeByLayoutId(layout_id))
                            {
                                case LayerExportMode.Hatch:
                                    layer.SetExportModeByLayoutId(layout_id, LayerExportMode.Verbatim);
                                    break;
                                case LayerExportMode.Verbatim:
                                    layer.SetExportModeByLayoutId(layout_id, LayerExportMode.Hatch);
                                    break;
                            }
                        }
                        update_grid = true;
                    }
                    break;
            }

            // Only the changed rows are reloaded, and the active view is redrawn so the new flags
            // show in its graphics.
            if (update_grid)
            {
                // The rows that changed are reloaded: every selected row, or only the clicked one.
                gvLayers.ReloadData(item_is_selected ? gvLayers.SelectedRows : new[] { e.Row });
                //Redraw the active view, so the graphics visibility updates
                doc.Views.ActiveView.Redraw();
            }
        }

        /// <summary>
        /// Selecting a layout in the grid makes its page the active view and zooms to the page.
        /// </summary>
        private void GvRhinoPageViews_SelectionChanged(object sender, EventArgs e)
        {
            if(gvRhinoPageViews.SelectedItem is not null)
            {
                // Redraw is switched off while the view changes and zooms, then switched back on.
                doc.Views.RedrawEnabled = false;
                var rpv = (RhinoPageView)gvRhinoPageViews.SelectedItem;
                rpv.SetPageAsActive();
                doc.Views.ActiveView = rpv;
                // The page rectangle starts at the world origin; for example, a 297 by 210 page
                // gives a box from (0,0) to (297,210).
                var b_box = new Rectangle3d(Plane.WorldXY, rpv.PageWidth, rpv.PageHeight).BoundingBox;
                rpv.MainViewport.ZoomBoundingBox(b_box);
                doc.Views.RedrawEnabled = true;
            }
            // The button text changes with the number of selected rows, so it is updated on every
            // selection change, including an empty one.
            UpdateControlText();
        }

        /// <summary>
        /// Sets the banner license text, the process button wording, the layer section title, and
        /// layer column visibility, headers and editability for the active viewport type.
        /// </summary>
        internal void UpdateControlText()
        {
            if (IsDisposed) return;

            //  LicenseSpring
            if (LicenseSpringLicensing.IsValid)
            {
                // A valid license shows the plug-in's informational version, or an empty string
                // when that is null.
                banner.SetLicenseLinkText($"{ValviNoPlugIn.Instance.AssemblyInformationalVersion ?? string.Empty}");
                banner.SetLicenseLinkTextColour(SystemColors.ControlText);
            }
            else
            {
                banner.SetLicenseLinkText("Unlicensed");
                banner.SetLicenseLinkTextColour(SystemColors.ControlText);
            }


            // Zero or one selected row processes the current layout; two or more process each
            // selected layout.
            if ((gvRhinoPageViews.SelectedRows.Count() <= 1))
            {
                btnProcessSelected.Text = strings.ProcessCurrent;
                btnProcessSelected.ToolTip = strings.ProcessCurrentTip;
            }
            else
            {
                btnProcessSelected.Text = strings.ProcessSelected;
                btnProcessSelected.ToolTip = strings.ProcessSelectedTip;
            }
            
            // With no active view, only the title is set; column states are left as they were.
            if (doc.Views.ActiveView is null)
            {
                lbViewportLayerVisibility.Text = strings.ViewportLayerVisibility + " (" + strings.Model + ")";
                return;
            }

            // Model hides the three flag columns. A page shows them with layout headers and an
            // editable export mode. A detail shows them with detail headers and a read-only export
            // mode.
            switch (doc.Views.ActiveView.ActiveViewport.ViewportType)
            {
                case ViewportType.Model:
                    lbViewportLayerVisibility.Text = strings.ViewportLayerVisibility + " (" + strings.Model + ")";
                    gvLayers.Columns[1].Visible = false;
                    gvLayers.Columns[2].Visible = false;
                    gvLayers.Columns[3].Visible = false;
                    break;
                case ViewportType.PageViewMainViewport:
                    lbViewportLayerVisibility.Text = strings.ViewportLayerVisibility + " (" + strings.Layout + ")";
                    gvLayers.Columns[1].HeaderText = strings.LayoutOn;
                    gvLayers.Columns[1].Visible = true;
                    gvLayers.Columns[2].HeaderText = strings.LayoutPhotoshopOn;
                    gvLayers.Columns[2].Visible = true;
                    gvLayers.Columns[3].Editable = true;
                    gvLayers.Columns[3].Visible = true;
                    break;
                case ViewportType.DetailViewport:
                    lbViewportLayerVisibility.Text = $"{strings.ViewportLayerVisibility} ({strings.Detail})";
                    gvLayers.Columns[1].HeaderText = strings.DetailOn;
                    gvLayers.Columns[1].Visible = true;
                    gvLayers.Columns[2].HeaderText = strings.DetailPhotoshopOn;
                    gvLayers.Columns[2].Visible = true;
                    gvLayers.Columns[3].Editable = false;
                    gvLayers.Columns[3].Visible = true;
                    break;
            }

            // The layer grid is disabled in model space, where its flag columns are hidden.
            gvLayers.Enabled = doc.Views.ActiveView.ActiveViewport.ViewportType != ViewportType.Model;
        }

        /// <summary>
        /// Switching between page space and a detail changes which viewport the flags refer to, so
        /// the layer rows and column states are rebuilt.
        /// </summary>
        private void RhinoPageView_PageViewSpaceChange(object sender, PageViewSpaceChangeEventArgs e)
        {
            if (IsDisposed) return;
            RefreshLayerVisibilityGrid();
            UpdateControlText();
        }

        /// <summary>
        /// Opens the working folder shown in the link, creating it first when it does not exist and
        /// the document has been saved.
        /// </summary>
        private void lbWorkingFolderLink_Click(object sender, EventArgs e)
        {
            
            // The link does nothing unless the license is valid.
            if (!LicenseSpringLicensing.IsValid) return;
            
            var lb = (LinkButton)sender;

            // Only rooted paths go on, so the save-document prompt shown in place of a folder is
            // not treated as a path.
            if (!Path.IsPathRooted(lb.Text)) return;

            

            if (Directory.Exists(lb.Text))
            {
                try
                {
                    LinkUtilities.OpenUrl(lb.Text);

                }
                catch (Exception ex)
                {
                    // Failures to open the folder are logged, not shown to the user.
                    Logging.Logger.Log.Error(ex);
                }
            }
            else
            {
                // A folder is created only for a document that has a path on disk.
                if (doc.Path is null) return;

                try
                {
                    // CreateDirectory also creates any missing parent folders, and the folder is
                    // opened only if it exists afterwards.
                    var di = Directory.CreateDirectory(lb.Text);

                    if(di.Exists)
                        LinkUtilities.OpenUrl(lb.Text);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log.Error(ex);
                }
            }
        }
        
        /// <summary>
        /// Opens the layout settings dialog for licensed users. An exception from the dialog is
        /// reported with the chance to send it, and the data is refreshed either way.
        /// </summary>
        private void GvRhinoPageViews_CellDoubleClick(object sender, GridCellMouseEventArgs e)
        {

            if (e.Item is null) return;

            if (!LicenseSpringLicensing.IsValid)
            {
                return;
            }
            
            var page_view = (RhinoPageView)e.Item;
            try
            { 
                var layout_settings = new EtoLayoutSettings(page_view);

                layout_settings.ShowModal(RhinoEtoApp.MainWindow);
            }
            catch (Exception ex)
            {
                Logging.Logger.ManageErrorWithUserFeedbackOpportunity(ex, doc);
            }
            // Refreshing with handlers detached picks up changes made in the dialog, even when it
            // threw.
            RefreshData(true);
        }

        /// <summary>
        /// Runs the command in Batch mode; the command itself chooses the layouts to process.
        /// </summary>
        private void BtnProcessAll_Click(object sender, EventArgs e)
        {
            // The enum value is written by name, for example "~_-DLPEUpdateAsync _Mode=Batch
            // _Override=NoOverride _Enter"; the dash form runs the command from the command line
            // without its dialog.
            var result = RhinoApp.RunScript($"~_-DLPEUpdateAsync _Mode=Batch _Override={eddProcessingModeOverride.SelectedValue} _Enter", false);

            // RunScript returns whether the script ran; only then is the override reset.
            if (result)
            {
                eddProcessingModeOverride.SelectedValue = ProcessingModeOverride.NoOverride;
            }
        }

        /// <summary>
        /// Processes the current layout, or each selected layout, passing the selected layers as an
        /// index list when there are any.
        /// </summary>
        private void BtnProcessSelected_Click(object sender, EventArgs e)
        {
            var layout_count = gvRhinoPageViews.SelectedRows.Count();

            // Selected layer indices are joined with commas; for example, indices 3 and 7 build
            // "3,7," and the trim below leaves "3,7".
            string layer_list = string.Empty;
            foreach(Layer _layer in gvLayers.SelectedItems)
            {
                layer_list += $"{_layer.Index},";
            }

            layer_list = layer_list.TrimEnd(new char[] { ',' });
            bool result = false;

            if (layout_count <= 1)
            
            {
                if(layer_list == string.Empty)
                {
                    result = RhinoApp.RunScript($"~_-DLPEUpdateAsync _Mode=Single _Override={eddProcessingModeOverride.SelectedValue} _Enter", false);
                } else
                {
                    // With a layer list, the list is passed after _LayerIndexList, and a second
                    // _Enter ends that option before the command runs.
                    result = RhinoApp.RunScript($"~_-DLPEUpdateAsync _Mode=Single _Override={eddProcessingModeOverride.SelectedValue} _LayerIndexList {layer_list} _Enter _Enter", false);
                }

            } else
            {
                // Each selected layout is made active in turn and processed in Single mode,
                // skipping layouts whose mode is Ignore; the original active view is restored
                // afterwards.
                var original_view = doc.Views.ActiveView;
                foreach (var layout in gvRhinoPageViews.SelectedItems.ToArray())
                {
                    doc.Views.ActiveView = (RhinoView)layout;
                    var processing_mode = ((RhinoPageView)layout).GetProcessingMode();
                    // result keeps only the last processed layout's outcome; if every selected
                    // layout is Ignore, it stays false and the override is kept.
                    if (processing_mode != ProcessingMode.Ignore)
                    {
                        if (layer_list == string.Empty)
                        {
                            result = RhinoApp.RunScript($"~_-DLPEUpdateAsync _Mode=Single _Override={eddProcessingModeOverride.SelectedValue} _Enter", false);
                        }
                        else
                        {
                            result = RhinoApp.RunScript($"~_-DLPEUpdateAsync _Mode=Single _Override={eddProcessingModeOverride.SelectedValue} _LayerIndexList {layer_list} _Enter _Enter", false);
                        }
                    }
                }
                doc.Views.ActiveView = original_view;
            }

            if (result)
            {
                eddProcessingModeOverride.SelectedValue = ProcessingModeOverride.NoOverride;
            }
        }

        #endregion

        #region IPanel
        /// <summary>
        /// Refreshes and reattaches handlers only for this panel's document, and only when shown or
        /// reshown after deactivation.
        /// </summary>
        void IPanel.PanelShown(uint documentSerialNumber, ShowPanelReason reason)
        {
            if (documentSerialNumber == doc.RuntimeSerialNumber)
            {
                switch (reason)
                {
                    case ShowPanelReason.Show:
                    case ShowPanelReason.HideOnDeactivate:
                        RefreshData(true);
                        break;
                }
            }
        }

        /// <summary>
        /// Hiding detaches every handler; the next PanelShown reattaches them through
        /// RefreshData(true).
        /// </summary>
        void IPanel.PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
        {
            DetachEvents();
        }

        /// <summary>
        /// Closing detaches the handlers, so the static Rhino view events no longer call into this
        /// panel.
        /// </summary>
        void IPanel.PanelClosing(uint documentSerialNumber, bool onCloseDocument)
        {
            DetachEvents();
        }



        #endregion
    }
}
