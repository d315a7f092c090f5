// prime_template: opens the template, sizes it to the layout at its resolution and saves it as the
// layout's working PSD. Arguments, in PhotoshopInterop's order: width, height, dpi, template path,
// working file path. The script's value is the JSON that ScriptResult.Deserialize reads.
var args = arguments;
function quote(s) { return '"' + String(s).replace(/\\/g, '\\\\').replace(/"/g, '\\"').replace(/\r?\n/g, '\\n') + '"'; }
function result(success, message, doc) {
    var json = '{"Success":' + success + ',"Message":' + quote(message);
    if (doc) {
        json += ',"Doc":{"DPI":' + Math.round(doc.resolution) + ',"Saved":' + doc.saved
            + ',"Width":' + doc.width.as("px") + ',"Height":' + doc.height.as("px")
            + ',"PixelAspectRatio":' + Math.round(doc.pixelAspectRatio) + '}';
    }
    return json + '}';
}
var output;
try {
    var width = Number(args[0]), height = Number(args[1]), dpi = Number(args[2]);
    var template = new File(args[3]), working = new File(args[4]);
    if (!template.exists) {
        output = result(false, "Template not found: " + template.fsName);
    } else {
        app.displayDialogs = DialogModes.NO;
        app.preferences.rulerUnits = Units.PIXELS;
        var doc = app.open(template);
        doc.resizeImage(UnitValue(width, "px"), UnitValue(height, "px"), dpi, ResampleMethod.BICUBIC);
        doc.saveAs(working, new PhotoshopSaveOptions(), false, Extension.LOWERCASE);
        output = result(true, "Primed " + working.fsName, doc);
    }
} catch (e) {
    output = result(false, e.toString());
}
output;
