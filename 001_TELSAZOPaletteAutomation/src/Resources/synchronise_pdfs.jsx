// synchronise_pdfs: places each PDF named in the layout's mapping file into its PSD layer of the
// working file and saves it. The PDFs and the mapping file (*.json) are in the folder named after
// the working file, beside it. Arguments, in PhotoshopInterop's order: working file path, width,
// height, dpi. The script's value is the JSON that ScriptResult.Deserialize reads.
var args = arguments;
function quote(s) { return '"' + String(s).replace(/\\/g, '\\\\').replace(/"/g, '\\"').replace(/\r?\n/g, '\\n') + '"'; }
function result(success, message, log) {
    var json = '{"Success":' + success + ',"Message":' + quote(message) + ',"Console":[';
    for (var i = 0; log && i < log.length; i++) json += (i ? ',' : '') + quote(log[i]);
    return json + ']}';
}
function openDocument(file) {
    for (var i = 0; i < app.documents.length; i++) {
        if (app.documents[i].fullName.fsName == file.fsName) { app.activeDocument = app.documents[i]; return app.documents[i]; }
    }
    return app.open(file);
}
function findLayer(parent, name) {
    for (var i = 0; i < parent.layers.length; i++) {
        var layer = parent.layers[i];
        if (layer.name == name) return layer;
        if (layer.typename == "LayerSet") { var found = findLayer(layer, name); if (found) return found; }
    }
    return null;
}
var output, log = [];
try {
    var working = new File(args[0]), width = Number(args[1]), height = Number(args[2]), dpi = Number(args[3]);
    var folder = new Folder(working.path + "/" + working.name.replace(/\.[^.]*$/, ""));
    var mapping_files = folder.getFiles("*.json");
    if (mapping_files.length == 0) {
        output = result(false, "No mapping file in " + folder.fsName);
    } else {
        var mapping_file = mapping_files[0];
        mapping_file.open("r");
        var instruction = eval("(" + mapping_file.read() + ")");
        mapping_file.close();
        app.displayDialogs = DialogModes.NO;
        app.preferences.rulerUnits = Units.PIXELS;
        var doc = openDocument(working);
        var options = new PDFOpenOptions();
        options.resolution = dpi;
        options.width = UnitValue(width, "px");
        options.height = UnitValue(height, "px");
        options.mode = OpenDocumentMode.RGB;
        options.cropPage = CropToType.MEDIABOX;
        options.suppressWarnings = true;
        for (var i = 0; i < instruction.MappingRows.length; i++) {
            var row = instruction.MappingRows[i];
            var pdf = new File(folder.fsName + "/" + row.PDFFileName);
            if (!row.Process || !pdf.exists) continue;
            var pdf_doc = app.open(pdf, options);
            var placed = pdf_doc.activeLayer.duplicate(doc, ElementPlacement.PLACEATBEGINNING);
            pdf_doc.close(SaveOptions.DONOTSAVECHANGES);
            app.activeDocument = doc;
            var target = findLayer(doc, row.PSLayer);
            if (target) {
                placed.move(target, ElementPlacement.PLACEBEFORE);
                target.remove();
            }
            placed.name = row.PSLayer;
            log.push(row.PDFFileName + " > " + row.PSLayer);
        }
        doc.save();
        output = result(true, "Synchronised " + log.length + " layers", log);
    }
} catch (e) {
    output = result(false, e.toString(), log);
}
output;
