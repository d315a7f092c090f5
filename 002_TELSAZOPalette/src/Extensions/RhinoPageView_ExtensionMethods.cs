/*
 * Extension methods for Rhino layout pages. They keep per-page settings (DPI, resolution mode,
 * processing mode, template path and several flags) as user strings on the page's main viewport,
 * and build file paths under the document's inferred working folder. A static dictionary keyed by
 * main viewport id holds each page's processing status in memory. The largest method exports a
 * page as a set of PDFs: linework, one file per verbatim layer, a detail mask, and one solid-hatch
 * file per hatch layer, plus a Photoshop instruction file that maps those PDFs to Photoshop
 * layers. ExportPdf writes every one of these files and replaces an existing file only when the
 * new bytes differ, and RecursiveHatchDump copies hatches out of nested block instances onto
 * temporary layers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Runtime.Notifications;
using Rhino.Collections;
using TELSAZO.Palette.Automation;
using TELSAZO.Palette.Views;
using TELSAZO.Palette.Properties;
using TELSAZO.Palette.Language;

namespace TELSAZO.Palette.Extensions
{
    /// <summary>
    /// All methods are static extensions. Per-page settings live as user strings on
    /// rpv.MainViewport, so every page keeps its own values under the keys defined in Keys.
    /// </summary>
    public static class RhinoPageView_ExtensionMethods
    {
        #region static

        #region Keys

        /// <summary>
        /// User-string keys read and written by the Get/Set pairs below. Each property returns a
        /// fixed string, so changing one means values stored under the old key are no longer found
        /// and the getters fall back to their defaults.
        /// </summary>
        public static class Keys
        {
            public static string UserDataKeyBatch { get { return "telsazo.palette.include"; } }
            public static string UserDataKeyProcessingMode { get { return "telsazo.palette.processing_mode"; } }
            public static string UserDataKeyTemplatePath { get { return "telsazo.palette.template_path"; } }
            public static string UserDataKeyDPI { get { return "telsazo.palette.dpi"; } }
            public static string UserDataKeyExport{ get { return "telsazo.palette.export"; } }
            public static string UserDataKeyCompositeUpdate { get { return "telsazo.palette.composite_update"; } }
            public static string UserDataKeyCompositeExport { get { return "telsazo.palette.composite_export"; } }
            public static string UserDataKeyCompositeSave { get { return "telsazo.palette.composite_save"; } }
            public static string UserDataKeyCompositeClose { get { return "telsazo.palette.composite_close"; } }
            public static string UserDataKeyImport { get { return "telsazo.palette.import"; } }
            public static string UserDataKeyResolutionMode { get { return "telsazo.palette.resolution_mode"; } }
        }
        #endregion

        #region RhinoPageView Extensions

        #region Export

        /// <summary>
        /// Combines four filter conditions: objects on the given layer, shown in the page's main
        /// viewport, visible, and of hatch type. Only objects meeting all of them are returned.
        /// </summary>
        public static RhinoObject[] VisibleObjectsByLayer(this RhinoPageView rpv, Layer layer)
        {
            return
                rpv.Document.Objects.FindByFilter(new ObjectEnumeratorSettings()
                {
                    LayerIndexFilter = layer.Index,
                    ViewportFilter = rpv.MainViewport,
                    VisibleFilter = true,
                    ObjectTypeFilter = ObjectType.Hatch
                });
        }

        /// <summary>
        /// Looks up, by name, the temporary layer tied to the main viewport and to each detail
        /// viewport, and purges any that exist, together with their objects. The export calls this
        /// first so that it starts without temporary layers left in the document.
        /// </summary>
        public static void PurgeAssociatedGraphicLayers(this RhinoPageView rpv)
        {
            Layer graphic_layer = null;
            graphic_layer = rpv.Document.Layers.FindName(rpv.MainViewport.GetAssociatedTemporaryLayerName());
            if (graphic_layer != null)
            {
                rpv.Document.Layers.Purge(graphic_layer.Index, true);
            }

            foreach (DetailViewObject dv in rpv.GetDetailViews())
            {
                graphic_layer = rpv.Document.Layers.FindName(dv.Viewport.GetAssociatedTemporaryLayerName());
                if (graphic_layer != null)
                {
                    rpv.Document.Layers.Purge(graphic_layer.Index, true);
                }
            }
        }

        /// <summary>
        /// Static, so it lasts as long as the plug-in and is shared by all open documents. It is
        /// keyed by the page's main viewport id.
        /// </summary>
        static private Dictionary<Guid, ProcessingStatus> _processing_status = new Dictionary<Guid, ProcessingStatus>();

        /// <summary>
        /// Reading a page that has no entry adds one set to Idle, so the first read also registers
        /// the page.
        /// </summary>
        public static ProcessingStatus GetProcessingStatus(this RhinoPageView rpv)
        {
            ProcessingStatus status;
            if (_processing_status.TryGetValue(rpv.MainViewport.Id, out status))
            {
                return status;
            }
            _processing_status.Add(rpv.MainViewport.Id, ProcessingStatus.Idle);
            return ProcessingStatus.Idle;
        }

        /// <summary>
        /// Adds or overwrites this page's status, then sweeps the shared dictionary.
        /// </summary>
        public static void SetProcessingStatus(this RhinoPageView rpv, ProcessingStatus status)
        {
            if (!_processing_status.ContainsKey(rpv.MainViewport.Id))
            {
                _processing_status.Add(rpv.MainViewport.Id, status);
            }
            else
            {
                _processing_status[rpv.MainViewport.Id] = status;
            }


            // Clean up.
            List<Guid> remove = new List<Guid>();
            // The exact type is compared, so a view whose type derives from RhinoPageView is not
            // kept.
            Type page_view_type = typeof(RhinoPageView);
            // Views are looked up only in rpv's document. Any id not found there is dropped, and
            // that includes pages that belong to other open documents. Ids are gathered in a
            // separate list because removing keys while enumerating the dictionary would throw.
            foreach (Guid viewport_id in _processing_status.Keys)
            {
                RhinoView rv = rpv.Document.Views.Find(viewport_id);
                if (rv == null)
                {
                    remove.Add(viewport_id);
                }
                else if (rv.GetType() != page_view_type)
                {
                    remove.Add(viewport_id);
                }
            }
            foreach (Guid viewport_id in remove)
            {
                _processing_status.Remove(viewport_id);
            }
        }
        
        /// <summary>
        /// Sequence: make the page active and stop redraws; purge old temporary layers; write the
        /// instruction file; show and unlock every object; export linework; export each verbatim
        /// layer in isolation; export the detail mask; export one solid-hatch PDF per hatch layer;
        /// blank out files of the remaining listed layers; then restore hidden and locked objects
        /// and redraw. An empty layer_indices_filter selects all layers. A blank filter_pattern
        /// selects all hatch layers. plot_colour is passed on each time a temporary layer is
        /// fetched.
        /// </summary>
        public static void ExportGraphicLayerPdfFiles(this RhinoPageView rpv, string pdf_output_directory, string filter_pattern, int[] layer_indices_filter, Color plot_colour)
        {
            RhinoDoc doc = rpv.Document;
            Layer fill_layer = null;
            RhinoViewport mvp = rpv.MainViewport;
            // Both counters feed the status-bar message and the final notification, which becomes
            // a warning when failed is above zero.
            int exported = 0;
            int failed = 0;

            // Setup for PDF export
            ObjectAttributes hatch_oa = doc.CreateDefaultAttributes();
            // These attributes are used for the detail-mask hatches, so those hatches plot with
            // the colour of the layer they are placed on.
            hatch_oa.PlotColorSource = ObjectPlotColorSource.PlotColorFromLayer;
            hatch_oa.ViewportId = rpv.ActiveViewportID;
            

            // Make sure we're in layout view.
            doc.Views.RedrawEnabled = true;
            // The page is made active and zoomed to extents, with one redraw so the layout state
            // is current. Redraw is then switched off for the rest of the run.
            doc.Views.ActiveView = rpv;
            // The one redraw between enabling and disabling makes the layout state current before
            // any capture. Redraw stays off until the last line of the method.
            rpv.MainViewport.ZoomExtents();
            doc.Views.Redraw();
            doc.Views.RedrawEnabled = false;



            PurgeAssociatedGraphicLayers(rpv);

            // The page's own id, used to read each layer's export mode for this page.
            Guid layout_id = rpv.MainViewport.Id;

            // Capture unique layer names
            RhinoPhotoshopInstruction instr_set = new RhinoPhotoshopInstruction();
            instr_set.Log = false;

            // Add standard stuff
            instr_set.MappingRows.Add(new RhinoPhotoshopMappingRow()
            {
                Process = true,
                PSLayer = Settings.Default.ExportLineworkPsdLayer,
                ExportMode = (int)LayerExportMode.Verbatim,
                PDFFileName = Settings.Default.ExportLineworkPdf
            });
            instr_set.MappingRows.Add(new RhinoPhotoshopMappingRow()
            {
                Process = true,
                PSLayer = Settings.Default.ExportDetailMaskPsdLayer,
                ExportMode = (int)LayerExportMode.Verbatim,
                PDFFileName = Settings.Default.ExportDetailMaskPdf
            });

            // For each layer, add a rhino photoshop mapping straight into the settings
            foreach (Layer layer in doc.Layers)
            {
                if (!layer.IsDeleted)
                {
                    string ps_layer_name = layer.GetPhotoshopLayerName();
                    string graphics_file_name = layer.GetUniqueLayerFileName();

                    instr_set.MappingRows.Add(new RhinoPhotoshopMappingRow()
                    {
                        Process = true,
                        PSLayer = ps_layer_name,
                        RHLayerId = layer.Id,
                        ExportMode = (int)layer.GetExportModeByLayoutId(layout_id),
                        PDFFileName = graphics_file_name
                    });
                }
            }

            // The folder is created before the instruction file is written into it.
            Directory.CreateDirectory(rpv.GetInferredPdfExportFolder());
            instr_set.WriteToFile(Path.Combine(rpv.GetInferredPdfExportFolder(), Settings.Default.RhinoPhotoshopInstructionFileName));

            // Get all layers to render with VPO Solid Hatch. An empty index list means all layers,
            // otherwise only the listed layers are exported.
            bool listed(Layer l) => layer_indices_filter.Length == 0 || layer_indices_filter.Contains(l.Index);
            // Layers whose export mode for this page is Hatch or Verbatim, each narrowed by
            // listed.
            Layer[] export_hatch_layers = doc.Layers.GetLayersForExportByLayoutIdByExportMode(LayerExportMode.Hatch, layout_id, false).Where(listed).ToArray();
            Layer[] export_verbatim_layers = doc.Layers.GetLayersForExportByLayoutIdByExportMode(LayerExportMode.Verbatim, layout_id, true).Where(listed).ToArray();

            // The upper limit is the mapping-row count (two fixed rows plus one per layer). Every
            // UpdateProgressMeter(1, false) below advances the meter by one.
            StatusBar.ShowProgressMeter(0, instr_set.MappingRows.Count(), strings.ProgressBarLabel, true, true);



            // Get all objects in the document to turn on and off to clear clipping regions.
            Guid[] locked_object_ids = doc.Objects.GetObjectIdList(new ObjectEnumeratorSettings()
            {
                NormalObjects = false,
                LockedObjects = true
            });

            // Locked objects are unlocked so the hide and show calls below can act on every
            // object. They are locked again at the end.
            doc.Objects.Unlock(locked_object_ids, true);

            // Only hidden objects are listed. They are shown so that later hide and show calls
            // over every object behave the same for them, and they are hidden again at the end.
            Guid[] hidden_object_ids = doc.Objects.GetObjectIdList(new ObjectEnumeratorSettings()
            {
                NormalObjects = false,
                HiddenObjects = true
            });

            doc.Objects.Show(hidden_object_ids, true);


            // Get fill layers: each once, only the matching ones when there is a filter expression.
            bool no_filter = string.IsNullOrWhiteSpace(filter_pattern);
            // Without a pattern, every hatch layer is taken as is. With a pattern, the list starts
            // empty and the loop below adds matching layers.
            List<Layer> unfiltered_ref_layout_layers = new List<Layer>(no_filter ? export_hatch_layers : new Layer[0]);
            if (!no_filter)
            {
                foreach (Layer ref_layout_layer in export_hatch_layers)
                {
                    // The regex is "." plus the pattern plus "$", so the full path must end with a
                    // match that has at least one character before it. Example: pattern Fill
                    // matches Plan::Fill and XFill but not a path that is exactly Fill. The
                    // pattern is used as a regex, so its special characters take effect. Deleted
                    // layers are skipped only in this branch.
                    if (filter_pattern != null && !ref_layout_layer.IsDeleted &&
                        Regex.Match(ref_layout_layer.FullPath, @"." + filter_pattern + "$", RegexOptions.Singleline).Success)
                    {
                        unfiltered_ref_layout_layers.Add(ref_layout_layer);
                    }
                }
            }



            // Lineworks.

            try
            {
                // Linework is the page exported as it stands, with every object shown. Both a
                // false return and an exception count as one failure.
                if (rpv.ExportPdf(Path.Combine(rpv.GetInferredPdfExportFolder(), Settings.Default.ExportLineworkPdf)))
                    exported++;
                else
                    failed++;
            }
            catch
            {
                failed++;
            }
            StatusBar.UpdateProgressMeter(1, false);

            // Fetches a temporary hatch layer for every detail. Only the non-null ones are stored
            // in the lookup.
            Dictionary<DetailViewObject, Layer> dv_temporary_hatch_lookup = new Dictionary<DetailViewObject, Layer>();
            foreach (DetailViewObject dv in rpv.GetDetailViews())
            {
                Layer temporary_dv_hatch_layer = dv.Viewport.GetAssociatedTemporaryLayer(doc, plot_colour);
                if (temporary_dv_hatch_layer != null)
                {
                    dv_temporary_hatch_lookup[dv] = temporary_dv_hatch_layer;
                }
                else
                {
                    dv.Viewport.GetAssociatedTemporaryLayer(doc, plot_colour);
                }
            }
            // Makes each temporary layer visible only in its own detail. Example: with details A
            // and B, A's layer is on in A and off in B, and B's layer is the reverse, so hatches
            // dumped for one detail do not show through another.
            foreach (var kvp1 in dv_temporary_hatch_lookup)
            {
                foreach (var kvp2 in dv_temporary_hatch_lookup)
                {
                    kvp1.Value.SetPerViewportVisible(kvp2.Key.Viewport.Id, kvp1.Key == kvp2.Key);
                }
            }


            // Default settings list normal and locked objects but not hidden ones. Hidden objects
            // were shown above, so this covers everything present now. Hatches added later are not
            // in this list, so hiding these ids later leaves only the new hatches visible.
            Guid[] object_ids = doc.Objects.GetObjectIdList(new ObjectEnumeratorSettings());

            // Detail objects on the page. They are shown again after the mass hide so the details
            // still display the hatches on the temporary layers.
            RhinoObject[] detail_objects = doc.Objects.FindByFilter(new ObjectEnumeratorSettings()
            {
                ViewportFilter = rpv.MainViewport,
                ObjectTypeFilter = ObjectType.Detail
            });

            // Visibility of every layer in the main viewport and in each detail, restored after
            // each verbatim export so each layer starts from the same state.
            Dictionary<Guid, Dictionary<Guid, bool>> old_vpo_state = rpv.GetLayerViewportVisibilitySnapshot();
            
            DetailViewObject[] dvs = rpv.GetDetailViews();
            // For each verbatim layer, the export layer's visibility in each viewport is set to
            // its per-viewport export flag. Every other layer keeps its current visibility only if
            // it is among the implicated layers, and is switched off otherwise. Example: if layer
            // 5 implicates layer 7, then layer 7 stays as it was and all the others are turned
            // off.
            foreach (Layer export_layer in export_verbatim_layers)
            {
                // Gets the layer, and all the layers it implicates, and then export THOSE in sovereignty.
                int[] implicated_layer_ids = doc.Layers.FindImplicatedLayerIds(export_layer.Index);

                // Set Sheet Visibility
                foreach (Layer layer in doc.Layers)
                {
                    if (!layer.IsDeleted)
                    {
                        if(layer == export_layer)
                        { 
                           bool export = export_layer.PerViewportExport(rpv.MainViewport.Id);
                            export_layer.SetPerViewportVisible(
                                rpv.MainViewport.Id,
                                export
                                );
                        }
                        else
                        {
                            bool visibility = implicated_layer_ids.Contains(layer.Index) ? layer.PerViewportIsVisible(rpv.MainViewport.Id) : false;
                            layer.SetPerViewportVisible(
                                rpv.MainViewport.Id,
                                visibility
                                );
                        }

                        foreach (DetailViewObject dv in dvs)
                        {
                            if (layer == export_layer)
                            {
                                export_layer.SetPerViewportVisible(
                                    dv.Viewport.Id,
                                    export_layer.PerViewportExport(dv.Viewport.Id)
                                    );
                            }
                            else
                            {
                                bool visibility = implicated_layer_ids.Contains(layer.Index) ? layer.PerViewportIsVisible(dv.Viewport.Id) : false;
                                layer.SetPerViewportVisible(
                                    dv.Viewport.Id,
                                    visibility
                                    );
                            }
                        }
                    }
                }
                // Foreach viewport associated with a DetailViewObject, change the visibility of the paint layer in those viewlayers...
                foreach (DetailViewObject dv in dvs)
                {
                    // Make this layer visible.
                    doc.Layers[dv.Attributes.LayerIndex].SetPerViewportVisible(rpv.MainViewport.Id, true);
                }

                // Filename.
                string pdf_filepath = Path.Combine(rpv.GetInferredPdfExportFolder(), export_layer.GetUniqueLayerFilePath(rpv.GetInferredPdfExportFolder()));
                // A failure is counted and an exception is also written to the command line.
                try
                {
                    // An exception is written to the command line and counted. A false return has
                    // already been reported by ExportPdf.
                    if (rpv.ExportPdf(pdf_filepath))
                    {
                        exported++;
                    }
                    else
                    {
                        failed++;
                    }
                }
                catch (Exception x)
                {
                    RhinoApp.WriteLine(x.Message);
                    failed++;
                }

                // Undoes the isolation before the next layer is processed.
                rpv.RestoreLayerViewportVisibilitySnapshot(old_vpo_state);
                StatusBar.UpdateProgressMeter(1, false);
            }




            // Calculate difference.
            List<Brep> inner_pieces = new List<Brep>();
            // Detail-mask geometry: a page-sized planar surface minus one rectangle per detail
            // bounding box, which leaves the page area outside the details.
            Plane main_vp_plane = rpv.MainViewport.ConstructionPlane();
            // The rectangle starts at the construction plane origin and measures PageWidth by
            // PageHeight.
            Brep[] rectangle_brep = new Brep[] { Brep.CreateTrimmedPlane(main_vp_plane, new Rectangle3d(main_vp_plane, rpv.PageWidth, rpv.PageHeight).ToNurbsCurve()) };


            fill_layer = rpv.MainViewport.GetAssociatedTemporaryLayer(doc, plot_colour);
            hatch_oa.LayerIndex = fill_layer.Index;
            foreach (DetailViewObject dv in rpv.GetDetailViews())
            {
                BoundingBox bbox = dv.Geometry.GetBoundingBox(true);
                // Closed outline of the detail's bounding box at z = 0. Example: a detail spanning
                // (10,10)–(110,60) cuts a 100 by 50 hole from the page surface.
                PolylineCurve pl = new PolylineCurve(new Point3d[] { bbox.Min, new Point3d(bbox.Min.X, bbox.Max.Y, 0), bbox.Max, new Point3d(bbox.Max.X, bbox.Min.Y, 0), bbox.Min });
                inner_pieces.Add(Brep.CreateTrimmedPlane(main_vp_plane, pl));
            }

            // A null result means the difference failed, and then no mask hatches are added.
            Brep[] result = Brep.CreateBooleanDifference(rectangle_brep, inner_pieces, doc.ModelAbsoluteTolerance);
            
            if (result != null)
            {
                foreach (Brep brep in result)
                {
                    // The edges of each remaining face are joined into closed curves and filled
                    // with hatch pattern index 0, rotation 0 and scale 1.
                    Hatch[] hatches = Hatch.Create(Curve.JoinCurves(brep.DuplicateEdgeCurves()), 0, 0, 1, doc.ModelAbsoluteTolerance);
                    foreach (Hatch hatch in hatches)
                    {
                        doc.Objects.AddHatch(hatch, hatch_oa);
                    }
                }
            }

            // Hide all objects.


            doc.Objects.Hide(object_ids, true);
            rpv.ExportPdf(Path.Combine(rpv.GetInferredPdfExportFolder(), Settings.Default.ExportDetailMaskPdf));
            StatusBar.UpdateProgressMeter(1, false);


            doc.Objects.Show(object_ids, true);

            //Delete stuff.
            doc.Layers.DeleteObjects(fill_layer);
            fill_layer = rpv.MainViewport.GetAssociatedTemporaryLayer(doc, plot_colour);

            doc.Views.ActiveView = rpv;
            // Path of the first blank PDF written. Later blank files are copies of it. The layer
            // loop below uses it as well.
            string active_hatch_filename = string.Empty;
            ObjectAttributes oa = doc.CreateDefaultAttributes();
            // Reference layers and deleted layers are skipped. Each remaining hatch layer gets its
            // own PDF showing its hatches as solid fills.
            foreach (Layer layer in unfiltered_ref_layout_layers)
            {
                if (!layer.IsDeleted && !layer.IsReference)
                {
                    oa.LayerIndex = fill_layer.Index;

                    // RecursiveHatchDump resets ViewportId from the space it chooses, so this
                    // value can be overwritten before any hatch is added.
                    switch(rpv.MainViewport.ViewportType)
                    {
                        case ViewportType.DetailViewport:
                            oa.ViewportId = Guid.Empty;
                            break;
                        case ViewportType.PageViewMainViewport:
                            oa.ViewportId = rpv.MainViewport.Id;
                            break;
                        default:
                            oa.ViewportId = Guid.Empty;
                            break;
                    }
                    
                    // Hatches on the layer, hidden ones included, are copied as solid hatches onto
                    // the page's temporary layer. Block instances are searched next for nested
                    // hatches on the same layer.
                    RhinoObject[] hatch_objects = doc.Objects.FindByFilter(new ObjectEnumeratorSettings { LayerIndexFilter = layer.Index, ObjectTypeFilter = ObjectType.Hatch, HiddenObjects = true });
                    RecursiveHatchDump(hatch_objects, doc, oa, mvp, layer, fill_layer, null, null);
                    
                    RhinoObject[] inst_object_list = doc.Objects.FindByFilter(new ObjectEnumeratorSettings { ViewportFilter = rpv.MainViewport, ObjectTypeFilter = ObjectType.InstanceReference, HiddenObjects = true });
                    RecursiveHatchDump(inst_object_list, doc, oa, mvp, layer, fill_layer, null, null);

                    // Set active view to Top before drawing.
                    bool active_set = false;
                    foreach (RhinoView rv in doc.Views.GetStandardRhinoViews())
                    {
                        if (rv.MainViewport.Name == "Top")
                        {
                            doc.Views.ActiveView = rv;
                            active_set = true;
                        }
                    }
                    if (!active_set)
                    {
                        doc.Views.ActiveView = doc.Views.GetStandardRhinoViews()[0];
                    }
                    
                    // The same dump for each detail. This time the target is that detail's own
                    // temporary layer, with the detail's viewport used for the visibility and
                    // space checks.
                    foreach (DetailViewObject dv in rpv.GetDetailViews())
                    {
                        
                        fill_layer = dv.Viewport.GetAssociatedTemporaryLayer(doc, plot_colour);
                        oa.LayerIndex = fill_layer.Index;
                        RhinoViewport viewport = dv.Viewport;

                        switch (rpv.MainViewport.ViewportType)
                        {
                            case ViewportType.DetailViewport:
                                oa.ViewportId = Guid.Empty;
                                break;
                            case ViewportType.PageViewMainViewport:
                                oa.ViewportId = dv.Viewport.Id;
                                break;
                            default:
                                oa.ViewportId = Guid.Empty;
                                break;
                        }

                        RhinoObject[] vp_hatch_objs     = doc.Objects.FindByFilter(new ObjectEnumeratorSettings {LayerIndexFilter = layer.Index, ObjectTypeFilter = ObjectType.Hatch, HiddenObjects = true });
                        RecursiveHatchDump(vp_hatch_objs, doc, oa, viewport, layer, fill_layer, null, null);

                        RhinoObject[] inst_objs = doc.Objects.FindByFilter(new ObjectEnumeratorSettings { ViewportFilter = dv.Viewport, ObjectTypeFilter = ObjectType.InstanceReference });
                        RecursiveHatchDump(inst_objs, doc, oa, viewport, layer, fill_layer, null, null);
                    }

                    // Write PDF.
                    string pdf_filepath = layer.GetUniqueLayerFilePath(rpv.GetInferredPdfExportFolder());
                    // True when any detail's temporary layer, or the page's own temporary layer,
                    // holds at least one object, meaning this layer produced hatches.
                    bool submitted_lines = false;
                    // Checks whether any detail's temporary layer or the page's own received objects.
                    foreach(Layer l in dv_temporary_hatch_lookup.Values.Append(rpv.MainViewport.GetAssociatedTemporaryLayer(doc, plot_colour)))
                    {
                        var objects = doc.Objects.GetObjectList(new ObjectEnumeratorSettings() { LayerIndexFilter = l.Index });
                        foreach(RhinoObject obj in objects)
                        {
                            submitted_lines = true;
                            break;
                        }
                    }


                    // Every captured object is hidden, the details are shown again, and the page
                    // is exported, so the PDF shows only the dumped hatches seen through the
                    // details.
                    if (submitted_lines)
                    {
                        doc.Objects.Hide(object_ids, true);
                        doc.Objects.Show(detail_objects, true);
                        if (rpv.ExportPdf(pdf_filepath))
                        {
                            exported++;
                        }
                        else
                        {
                            failed++;
                        }
                        doc.Objects.Show(object_ids, true);
                    }
                    else // Don't draw anything at all on the page, so we don't have to export anything, just copy the file to a couple spots.
                    {
                        // Nothing is written when no file exists at this path. An existing file is
                        // replaced by a blank page so it does not keep an earlier result.
                        if (File.Exists(pdf_filepath))
                        {
                            if (active_hatch_filename == string.Empty)
                            {

                                // For the first blank page, every object in the page viewport is
                                // hidden before the export, and its path is remembered so later
                                // blanks copy the file instead of exporting again.
                                RhinoObject[] hide_for_blank_hatch_obs = doc.Objects.FindByFilter(new ObjectEnumeratorSettings
                                {
                                    ViewportFilter = rpv.MainViewport
                                });

                                doc.Objects.Hide(hide_for_blank_hatch_obs, true);

                                if (rpv.ExportPdf(pdf_filepath))
                                {
                                    exported++;
                                }
                                else
                                {
                                    failed++;
                                }

                                doc.Objects.Show(hide_for_blank_hatch_obs, true);
                                hide_for_blank_hatch_obs = null;
                                active_hatch_filename = pdf_filepath;
                            }
                            else
                            {
                                try
                                {
                                    // Copy instead.
                                    File.Copy(active_hatch_filename, pdf_filepath, true);
                                    exported++;
                                }
                                catch (Exception ex1)
                                {
                                    RhinoApp.WriteLine(string.Format("{0}:{1} {2}", strings.ExportError, pdf_filepath, ex1.Message));
                                    failed++;
                                }
                            }
                        }
                    }

                    // Clear the temporary hatch layers.
                    fill_layer = rpv.MainViewport.GetAssociatedTemporaryLayer(doc, plot_colour);
                    doc.Layers.DeleteObjects(fill_layer);

                    foreach (DetailViewObject dv in rpv.GetDetailViews())
                    {
                        doc.Layers.DeleteObjects(dv.Viewport.GetAssociatedTemporaryLayer(doc, plot_colour));
                    }

                    StatusBar.UpdateProgressMeter(1, false);
                }
            }


            // HANDLE NOT FILTERED LAYERS.
            // Foreach layer, filepath, etc.
            foreach (Layer layer in doc.Layers)
            {
                if (!layer.IsDeleted && listed(layer) && !unfiltered_ref_layout_layers.Contains(layer) && !export_verbatim_layers.Contains(layer))
                {
                    // Filename.
                    string pdf_filepath = rpv.GetLayerFilePath(layer);
                    if (File.Exists(pdf_filepath))
                    {
                        if (active_hatch_filename == string.Empty)
                        {
                            doc.Objects.Hide(object_ids, true);
                            
                            if(rpv.ExportPdf(pdf_filepath))
                            {
                                exported++;
                            }
                            else
                            {
                                failed++;
                            }
                            doc.Objects.Show(object_ids, true);
                            active_hatch_filename = pdf_filepath;
                        }
                        else
                        {
                            try
                            {
                                // Copy instead.
                                File.Copy(active_hatch_filename, pdf_filepath, true);
                                exported++;
                            }
                            catch (Exception ex1)
                            {
                                RhinoApp.WriteLine(strings.ExportError + ":" + pdf_filepath + " " + ex1.Message);
                                failed++;
                            }
                        }
                    }
                    StatusBar.UpdateProgressMeter(1, false);
                }
            }

            // The temporary layers for the page and each detail are purged together with their
            // objects.
            doc.Layers.Purge(rpv.MainViewport.GetAssociatedTemporaryLayer(doc, plot_colour).Index, true);
            foreach (DetailViewObject dv in rpv.GetDetailViews())
            {
                doc.Layers.Purge(dv.Viewport.GetAssociatedTemporaryLayer(doc, plot_colour).Index, true);
            }

            doc.Views.ActiveView = rpv;
            // Everything is shown first. Then only the objects that were hidden or locked at the
            // start are hidden or locked again.
            doc.Objects.Show(object_ids, true);

            // Objects that were hidden or locked at the start are hidden or locked again.
            doc.Objects.Hide(hidden_object_ids, true);
            doc.Objects.Lock(locked_object_ids, true);

            dv_temporary_hatch_lookup.Clear();
            unfiltered_ref_layout_layers.Clear();

            locked_object_ids = null;
            detail_objects = null;

            StatusBar.HideProgressMeter();
            // The same statistics text is used for the message pane and the notification.
            StatusBar.SetMessagePane(string.Format(strings.ExportStatisticsMessage, exported, failed));



            // Add a notification.
            NotificationCenter.Notifications.Add(new Notification
            {
                Title = strings.PluginName,
                Message = strings.LayoutExportComplete,
                Description = string.Format(strings.ExportStatisticsMessage, exported, failed),
                SeverityLevel = failed > 0 ? Notification.Severity.Warning : Notification.Severity.Information
            });

            // Enable rendering once more.
            doc.Views.RedrawEnabled = true;
        }

        /// <summary>        
        /// Recursively dumps hatches of the source layer, including those inside block instances, with the target attributes.
        /// </summary>        
        /// <param name="source_layer">The layer whose hatches are dumped.</param>
        private static void RecursiveHatchDump(IEnumerable<RhinoObject> robjs, RhinoDoc doc, ObjectAttributes target_attributes, RhinoViewport rvp, Layer source_layer, Layer target_layer,
            ActiveSpace? instance_object_space, Transform? xform)
        {

            // A null collection adds nothing.
            if (robjs == null)
            {
                return;
            }

            // A top-level call takes its space from the viewport type: page space for the page's
            // main viewport, model space otherwise. Nested calls receive the outermost instance's
            // space.
            if (!instance_object_space.HasValue)
            {
                target_attributes.Space = rvp.ViewportType == ViewportType.PageViewMainViewport ? ActiveSpace.PageSpace : ActiveSpace.ModelSpace;
            }
            else
            {
                target_attributes.Space = instance_object_space.GetValueOrDefault(ActiveSpace.PageSpace);
            }

            // Ensure no doubling up in hidden spaces.
            switch(target_attributes.Space)
            {
                case ActiveSpace.ModelSpace:
                    target_attributes.ViewportId = Guid.Empty;
                    break;
                case ActiveSpace.PageSpace:
                    target_attributes.ViewportId = rvp.Id;
                    break;
                case ActiveSpace.None:
                    target_attributes.ViewportId = Guid.Empty;
                    break;
            }
            BoundingBox bbox = new BoundingBox();
            foreach (RhinoObject o in robjs)
            {
                switch (o.ObjectType)
                {
                    case ObjectType.Hatch:
                        // Only hatches on the source layer count. Each one is switched to the
                        // document's solid pattern and moved by the accumulated block transform
                        // before testing.
                        if (o.Attributes.LayerIndex == source_layer.Index)
                        {
                            Hatch h = (Hatch)o.Geometry;
                            h.PatternIndex = o.Document.HatchPatterns.GetSolidHatchPattern().Index;

                            if (xform != null)
                            {
                                h.Transform((Transform)xform);
                            }

                            bbox = h.GetBoundingBox(false);
                            // The hatch is skipped unless its bounding box is visible in this
                            // viewport.
                            if (rvp.IsVisible(bbox))
                            {

                                if (instance_object_space == null)
                                {
                                    // Make sure you get the "right" space hatches for the viewport
                                    if ((o.Attributes.Space == ActiveSpace.ModelSpace && rvp.ViewportType == ViewportType.PageViewMainViewport) ||
                                        (o.Attributes.Space == ActiveSpace.PageSpace && rvp.ViewportType != ViewportType.PageViewMainViewport))
                                    {
                                        break;
                                    }
                                    if (o.Attributes.Space == ActiveSpace.PageSpace && rvp.Id != o.Attributes.ViewportId)
                                    {
                                        break;
                                    }
                                    // Even a hatch that passes those checks is added only when the
                                    // source layer is inferred as exported for this viewport.
                                    if (source_layer.PerViewportExportInferred(rvp.Id, doc))
                                    {
                                        o.Document.Objects.AddHatch(h, target_attributes);
                                    }
                                }
                                else
                                {
                                    // Inside blocks, the test uses the space inherited from the
                                    // outermost instance instead of the nested object's own space.
                                    if ((target_attributes.Space == ActiveSpace.PageSpace && rvp.ViewportType != ViewportType.PageViewMainViewport) ||
                                            (target_attributes.Space == ActiveSpace.ModelSpace && rvp.ViewportType == ViewportType.PageViewMainViewport))
                                    {
                                        break;
                                    }
                                    if (source_layer.PerViewportExportInferred(rvp.Id, doc))
                                    {
                                        o.Document.Objects.AddHatch(h, target_attributes);
                                    }
                                }

                            }
                        }
                        break;
                    case ObjectType.InstanceReference:
                        // An instance on a layer hidden in this viewport is skipped together with
                        // everything nested in it.
                        if (!o.Document.Layers[o.Attributes.LayerIndex].PerViewportIsVisible(rvp.Id))
                        {
                            continue;
                        }
                        InstanceObject iobj = (InstanceObject)o;
                        if (xform != null)
                        {
                            iobj.Geometry.Transform((Transform)xform);
                        }

                        bbox = iobj.Geometry.GetBoundingBox(false);
                        if (rvp.IsVisible(bbox))
                        {

                            // The outermost instance's space, kept apart from the parameter so later
                            // top-level objects stay top-level.
                            var nested_space = instance_object_space == null ? iobj.Attributes.Space : instance_object_space;
                            // The accumulated transform is the outer transform times the instance
                            // transform, so the inner transform applies first. Example: a block
                            // moved by (10,0,0) that contains a block moved by (0,5,0) places a
                            // nested hatch at an offset of (10,5,0).
                            Transform transform = xform == null ? iobj.InstanceXform : Transform.Multiply((Transform)xform, iobj.InstanceXform);

                            RecursiveHatchDump(iobj.InstanceDefinition.GetObjects(), doc, target_attributes, rvp, source_layer, target_layer, nested_space, transform);
                        }
                        break;
                    default:
                        break;
                }
                o.Dispose();
            }
        }
        #endregion

        #region File Comparison

        /// <summary>
        /// Byte-by-byte comparison. Two identical path strings count as equal without any reading,
        /// and different lengths count as unequal before any byte is read.
        /// </summary>
        private static bool FilesAreEqual(string file1, string file2)
        {
            if (file1 == file2)
            {
                return true;
            }

            int file1byte, file2byte;
            // Both streams are released on every path, also when the second cannot be opened.
            using FileStream fs1 = new FileStream(file1, FileMode.Open);
            using FileStream fs2 = new FileStream(file2, FileMode.Open);

            // Check the file sizes. If they are not the same, the files are not the same.
            if (fs1.Length != fs2.Length)
            {
                // Close the file
                fs1.Close();
                fs2.Close();

                // Return false to indicate files are different
                return false;
            }

            // Read and compare a byte from each file until either a non-matching set of bytes is found or until the end of file1 is reached.
            do
            {
                // Read one byte from each file.
                file1byte = fs1.ReadByte();
                // The loop stops at the first mismatch or when both streams return -1 at the end.
                // Lengths are already equal here, so both ends arrive together. Example: two
                // identical 3-byte files compare as -1 and -1, a difference of 0, so the result is
                // true.
                file2byte = fs2.ReadByte();
            }
            while ((file1byte == file2byte) && (file1byte != -1));

            // Close the files.
            fs1.Close();
            fs2.Close();

            // Return the success of the comparison. "file1byte" is 
            // equal to "file2byte" at this point only if the files are 
            // the same.
            return ((file1byte - file2byte) == 0);
        }
        #endregion

        /// <summary>
        /// Exports the page view to a PDF file.
        /// </summary>
        /// <param name="rpv">The page view.</param>
        /// <param name="filepath">The file destination.</param>
        public static bool ExportPdf(this RhinoPageView rpv, string filepath)
        {
            // The capture uses the page at the DPI from GetDPI. Objects created here, before the
            // try, can throw straight to the caller.
            FilePdf pdf = FilePdf.Create();
            ViewCaptureSettings vcs = new ViewCaptureSettings(rpv, rpv.GetDPI());
            string filename = Path.GetFileName(filepath);

            try
            {
                pdf.AddPage(vcs);
                if (!Directory.Exists(Path.GetDirectoryName(filepath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                }

                // When the target exists, the new PDF is written to a temp file and copied over
                // the target only when the bytes differ, so an unchanged file is left untouched.
                // The temp file is deleted whatever happens.
                if (File.Exists(filepath))
                {
                    string temp_pdf = Path.GetTempFileName();
                    try
                    {
                        pdf.Write(temp_pdf);
                        if (!FilesAreEqual(temp_pdf, filepath))
                            File.Copy(temp_pdf, filepath, true);
                    }
                    catch (Exception x1)
                    {
                        // Any failure adds a warning notification and returns false instead of
                        // throwing.
                        NotificationCenter.Notifications.Add(new Notification
                        {
                            Title = strings.PluginName,
                            Message = strings.Error + ": " + filepath + " : " + x1.Message,
                            Description = strings.Error,
                            SeverityLevel = Notification.Severity.Warning
                        });
                        return false;
                    }
                    finally
                    {
                        File.Delete(temp_pdf);
                    }
                }
                else
                {
                    pdf.Write(filepath);
                }
                return true;

            }
            catch (Exception x)
            {
                NotificationCenter.Notifications.Add(new Notification
                {
                    Title = strings.PluginName,
                    Message = strings.ErrorWritingPdfFiles + ". " + x.Message,
                    Description = strings.ErrorWritingPdfFiles,
                    SeverityLevel = Notification.Severity.Warning
                });
                return false;
            }
        }
        
        #endregion


        #region Page Path Helpers

        /// <summary>
        /// Runs only when the page's JPG exists. The page is made active, the cached document
        /// bitmap for the path is dropped, and the trace image is set again as a colour, unfiltered
        /// image of page size. The previously active detail is restored and textures are refreshed.
        /// Errors go to the command line.
        /// </summary>
        public static void RefreshBackgroundImage(this RhinoPageView rpv)
        {
            string path = rpv.GetBitmapFilePath();
            if (File.Exists(path))
            {
                try
                {
                    NotificationCenter.Notifications.Add(new Notification
                    {
                        Title = strings.PluginName,
                        Message = strings.UpdatingBackgroundImage + ": " + path,
                        Description = strings.UpdatingBackgroundImage,
                        SeverityLevel = Notification.Severity.Information
                    });

                    // 0) Get Active Detail ID
                    // 1) Set Layout as Active.
                    // 2) Set Viewport trace.
                    // 3) Reset the Active Detail.

                    Guid active_detail_id = rpv.ActiveDetailId;



                    rpv.SetPageAsActive();

                    // Deleting the cached bitmap before setting the trace again makes the image
                    // load from the file as it is on disk now.
                    rpv.Document.Bitmaps.DeleteBitmap(path);
                    rpv.ActiveViewport.ClearTraceImage();

                    rpv.ActiveViewport.SetTraceImage(path, rpv.ActiveViewport.ConstructionPlane(), rpv.PageWidth, rpv.PageHeight, false, false);

                    if (active_detail_id != Guid.Empty)
                    {
                        rpv.SetActiveDetail(active_detail_id);
                    }
                    RhinoApp.RunScript("RefreshAllTextures", false);
                }
                catch (Exception x)
                {
                    RhinoApp.WriteLine(strings.ErrorSettingTraceImage + " " + rpv.PageName + ":" + x.Message);
                }
            }
        }

        /// <summary>
        /// Maps each layer id to its visibility in the main viewport and in each detail viewport,
        /// keyed by viewport id.
        /// </summary>
        public static Dictionary<Guid, Dictionary<Guid, bool>> GetLayerViewportVisibilitySnapshot(this RhinoPageView rpv)
        {
            Dictionary<Guid, Dictionary<Guid, bool>> snapshot = new Dictionary<Guid, Dictionary<Guid, bool>>();
            foreach (Layer layer in rpv.Document.Layers)
            {
                snapshot.Add(layer.Id, new Dictionary<Guid, bool>());
                snapshot[layer.Id].Add(rpv.MainViewport.Id, layer.PerViewportIsVisible(rpv.MainViewport.Id));
                foreach (DetailViewObject dvo in rpv.GetDetailViews())
                {
                    snapshot[layer.Id].Add(dvo.Viewport.Id, layer.PerViewportIsVisible(dvo.Viewport.Id));
                }
            }
            return snapshot;

        }

        /// <summary>
        /// Layers that no longer exist are skipped. Visibility is set only where it differs from
        /// the snapshot.
        /// </summary>
        public static void RestoreLayerViewportVisibilitySnapshot(this RhinoPageView rpv, Dictionary<Guid, Dictionary<Guid, bool>> snapshot)
        {
            RhinoDoc doc = rpv.Document;
            foreach (var kvp in snapshot)
            {
                Layer l = doc.Layers.FindId(kvp.Key);
                if (l != null)
                {
                    foreach (var vpid in kvp.Value)
                    {
                        if (l.PerViewportIsVisible(vpid.Key) != vpid.Value)
                        {
                            l.SetPerViewportVisible(vpid.Key, vpid.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assign the DPI value
        /// </summary>
        /// <param name="dpi"></param>
        public static void SetDPI(this RhinoPageView rpv, int dpi)
        {
            if (rpv == null)
                return;
            // Stored as decimal text. GetDPI reads it back with Int32.TryParse.
            rpv.MainViewport.SetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyDPI, dpi.ToString());
        }

        /// <summary>
        /// A missing or unparsable value is replaced by the document default, which is stored on
        /// the page. Later changes to the document default therefore no longer affect this page.
        /// </summary>
        public static int GetDPI(this RhinoPageView rpv)
        {
            int dpi = 0;
            if (Int32.TryParse(rpv.MainViewport.GetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyDPI), out dpi))
            {
                return dpi;
            }

            // Default - get it from the document settings.
            dpi = ValviNoPlugIn.Instance.DocumentSettings.GetDefaultDPI();
            rpv.SetDPI(dpi);
            return dpi;
        }

        public static string GetDPISummary(this RhinoPageView rpv)
        {
            // Auto mode gives the text of the enum value. Otherwise the DPI number is returned as
            // text.
            if (rpv.GetResolutionMode() == ResolutionMode.Auto)
                return ResolutionMode.Auto.ToString();
            return rpv.GetDPI().ToString();
        }

        public static int GetDPIForJobQueue(this RhinoPageView rpv)
        {
            // -1 stands for Auto mode. Otherwise the page's DPI is returned.
            if (rpv.GetResolutionMode() == ResolutionMode.Auto)
                return -1;
            return rpv.GetDPI();
        }

        /// <summary>
        /// Assign the ResolutionMode value
        /// </summary>
        /// <param name="value"></param>
        public static void SetResolutionMode(this RhinoPageView rpv, ResolutionMode value)
        {
            rpv.MainViewport.SetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyResolutionMode, value.ToString());
        }

        /// <summary>
        /// Get the ResolutionMode value
        /// </summary>
        public static ResolutionMode GetResolutionMode(this RhinoPageView rpv)
        {
            ResolutionMode value;
            // Follows the same pattern as GetDPI: a missing or unparsable value is replaced by the
            // document default, which is then stored on the page.
            if (Enum.TryParse<ResolutionMode>(rpv.MainViewport.GetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyResolutionMode), out value))
            {
                return value;
            }

            // Default - get it from the document settings.
            value = ValviNoPlugIn.Instance.DocumentSettings.GetResolutionMode();
            rpv.SetResolutionMode(value);
            return value;
        }

        /// <summary>
        /// Assign the ProcessingMode value
        /// </summary>
        /// <param name="mode"></param>
        public static void SetProcessingMode(this RhinoPageView rpv, ProcessingMode mode)
        {
            if (rpv == null)
                return;

            // Nothing is stored and the panel is not refreshed when the mode is unchanged. When it
            // does change, the document's main panel, if one exists, reloads its data.
            if (rpv.GetProcessingMode() == mode)
                return;

            rpv.MainViewport.SetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyProcessingMode, mode.ToString());
            EtoMainPanel mainPanel = Panels.GetPanel<EtoMainPanel>(rpv.Document);
            if (mainPanel == null)
            {
                return;
            }
            mainPanel.RefreshData(true);
        }

        /// <summary>
        /// GetProcessingMode
        /// </summary>
        public static ProcessingMode GetProcessingMode(this RhinoPageView rpv)
        {
            // A null page or a missing or unparsable value gives Ignore. Unlike DPI, that default
            // is not written back.
            if (rpv == null)
                return ProcessingMode.Ignore;

            ProcessingMode value;
            if (Enum.TryParse<ProcessingMode>(rpv.MainViewport.GetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyProcessingMode), out value))
            {
                return value;
            }

            return ProcessingMode.Ignore;
        }

        public static int GetPixelWidth(this RhinoPageView rpv)
        {
            int dpi = rpv.GetDPI();
            // scF is the number of page units per inch, so dpi / scF is dots per page unit.
            // Example: on a millimetre page 25.4 units make an inch, so 300 dpi gives about 11.811
            // dots per mm. A 420 mm width then becomes 4960.6, rounded to 4961.
            double scF = RhinoMath.UnitScale(UnitSystem.Inches, rpv.Document.PageUnitSystem);
            double dpmm = dpi / scF;

            // Decimal.Round with no mode rounds a value ending in .5 to the nearest even number.
            return (int)Decimal.Round((decimal)rpv.PageWidth * (decimal)dpmm, 0);
        }

        public static int GetPixelHeight(this RhinoPageView rpv)
        {
            int dpi = rpv.GetDPI();
            double scF = RhinoMath.UnitScale(UnitSystem.Inches, rpv.Document.PageUnitSystem);
            double dpmm = dpi / scF;

            return (int)Decimal.Round((decimal)rpv.PageHeight * (decimal)dpmm, 0);
        }

        /// <summary>
        /// Assign the Batch value
        /// </summary>
        /// <param name="batch"></param>
        public static void SetBatch(this RhinoPageView rpv, bool batch)
        {
            // Stored as "True" or "False". The getter parses it without regard to case and returns
            // false when the value is missing.
            rpv.MainViewport.SetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyBatch, batch.ToString());
        }

        /// <summary>
        /// Get the Batch value
        /// </summary>
        public static bool GetBatch(this RhinoPageView rpv)
        {
            bool value;
            if (Boolean.TryParse(rpv.MainViewport.GetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyBatch), out value))
            {
                return value;
            }

            return false;
        }

        /// <summary>
        /// Set the template path for this page, using the viewport's user strings.
        /// </summary>
        /// <param name="template_path"></param>
        public static void SetTemplatePath(this RhinoPageView rpv, string template_path)
        {
            if (rpv == null)
                return;
            rpv.MainViewport.SetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyTemplatePath, template_path);
        }

        /// <summary>
        /// Get the template path for this page, using the viewport's user strings.
        /// </summary>
        public static string GetTemplatePath(this RhinoPageView rpv)
        {
            ArchivableDictionary settings = ValviNoPlugIn.Instance.DocumentSettings;
            // Only a missing value (null) falls back to the document's default template. An empty
            // stored string is returned as is.
            string value = rpv.MainViewport.GetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyTemplatePath);
            if (value == null)
                return settings.GetDefaultTemplateFile();
            return value;
        }

        public static string GetCompositionFilePath(this RhinoPageView rpv)
        {
            if (rpv == null)
            {
                return null;
            }
            // Null is returned when there is no page or no inferred working folder. Otherwise the
            // result is the working folder plus the page name with .psd. The page name is used as
            // is, not made safe for file names.
            if (rpv.Document.GetInferredWorkingFolderInfo() == null)
            {
                return null;
            }
            
            return Path.Combine(rpv.Document.GetInferredWorkingFolderInfo().FullName ?? string.Empty, rpv.PageName + ".psd");
        }

        public static string GetSheetExportFilePath(this RhinoPageView rpv, string file_name)
        {
            return Path.Combine(rpv.GetSheetExportFolder(), file_name);
        }

        public static string GetSheetExportFolder(this RhinoPageView rpv)
        {
            // Requires an inferred working folder. The page name is used as is.
            return Path.Combine(rpv.Document.GetInferredWorkingFolderInfo().FullName, rpv.PageName);
        }

        public static bool GetCompositionFileExists(this RhinoPageView rpv)
        {
            // A null path counts as not existing.
            return File.Exists(rpv.GetCompositionFilePath());
        }

        public static FileInfo GetCompositionFileInfo(this RhinoPageView rpv)
        {
            string path = rpv.GetCompositionFilePath();
            if (path == null)
                return null;
            
            return new FileInfo(path);
        }

        public static string GetBitmapFilePath(this RhinoPageView rpv)
        {
            // Null without an inferred working folder. Otherwise the result is the working folder
            // plus the page name with .jpg.
            DirectoryInfo inferred_folder = rpv.Document.GetInferredWorkingFolderInfo();
            if (inferred_folder == null)
            {
                return null;
            }

            return Path.Combine(inferred_folder.FullName ?? string.Empty, rpv.PageName + ".jpg");
        }

        public static FileInfo GetBitmapFileInfo(this RhinoPageView rpv)
        {
            // Requires an inferred working folder: with none the path is null and the FileInfo
            // constructor throws.
            return new FileInfo(rpv.GetBitmapFilePath());
        }

        public static string GetBitmapFileLastWriteString(this RhinoPageView rpv)
        {
            string path = rpv.GetBitmapFilePath();
            if (path == null)
                return string.Empty;
            FileInfo fi = new FileInfo(path);
            if (!fi.Exists)
                return string.Empty;
            // An empty string is returned when there is no folder or no file. The date is
            // formatted as a long date in the current culture.
            return fi.LastWriteTime.ToLongDateString();
        }

        public static bool GetBitmapFileExists(this RhinoPageView rpv)
        {
            return File.Exists(rpv.GetBitmapFilePath());
        }

        public static void SetCompositionSave(this RhinoPageView rpv, bool save)
        {
            rpv.MainViewport.SetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyCompositeSave, save.ToString());
        }

        public static bool GetCompositionSave(this RhinoPageView rpv)
        {
            bool value;
            if (Boolean.TryParse(rpv.MainViewport.GetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyCompositeSave), out value))
            {
                return value;
            }
            return false;
        }

        public static void SetCompositionClose(this RhinoPageView rpv, bool close)
        {
            rpv.MainViewport.SetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyCompositeClose, close.ToString());
        }

        public static bool GetCompositionClose(this RhinoPageView rpv)
        {
            bool value;
            if (Boolean.TryParse(rpv.MainViewport.GetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyCompositeClose), out value))
            {
                return value;
            }
            return false;
        }

        public static bool GetExportLayoutPdf(this RhinoPageView rpv)
        {
            bool value;
            if (Boolean.TryParse(rpv.MainViewport.GetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyExport), out value))
            {
                return value;
            }
            return false;
        }
        public static void SetExportLayoutPdf(this RhinoPageView rpv, bool export)
        {
            rpv.MainViewport.SetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyExport, export.ToString());
        }




        public static void SetCompositionUpdate(this RhinoPageView rpv, bool update)
        {
            rpv.MainViewport.SetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyCompositeUpdate, update.ToString());
        }

        public static bool GetCompositionUpdate(this RhinoPageView rpv)
        {
            bool value;
            if (Boolean.TryParse(rpv.MainViewport.GetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyCompositeUpdate), out value))
            {
                return value;
            }
            return false;
        }

        public static void SetCompositionExport(this RhinoPageView rpv, bool export)
        {
            rpv.MainViewport.SetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyCompositeExport, export.ToString());
        }

        public static bool GetCompositionExport(this RhinoPageView rpv)
        {
            bool value;
            if (Boolean.TryParse(rpv.MainViewport.GetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyCompositeExport), out value))
            {
                return value;
            }
            return false;
        }

        public static void SetBackgroundImport(this RhinoPageView rpv, bool import)
        {
            rpv.MainViewport.SetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyImport, import.ToString());
        }

        public static bool GetBackgroundImport(this RhinoPageView rpv)
        {
            bool value;
            if (Boolean.TryParse(rpv.MainViewport.GetUserString(RhinoPageView_ExtensionMethods.Keys.UserDataKeyImport), out value))
            {
                return value;
            }
            return false;
        }

        public static string GetInferredPdfExportFolder(this RhinoPageView rpv)
        {
            // The PDF export folder is named after the page, passed through ToFileNameSafeString.
            // Each PDF path in the export is built from this folder.
            return Path.Combine(rpv.Document.GetInferredWorkingFolder(), rpv.PageName.ToFileNameSafeString());
        }

        public static string GetLayerFilePath(this RhinoPageView rpv, Layer layer)
        {
            // Same per-layer path that the export builds from the page's PDF folder.
            return layer.GetUniqueLayerFilePath(rpv.GetInferredPdfExportFolder());
        } 
        #endregion

        #endregion
    }
}
