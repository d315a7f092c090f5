// build_template: saves a working PSD as a Photoshop template (.psdt), first removing the layers
// that hold nothing when purge_unassigned is true. Arguments, in PhotoshopInterop's order: source
// PSD path, target PSDT path, purge_unassigned. The script's value is the JSON that
// ScriptResult.Deserialize reads.
var args = arguments;
function quote(s) { return '"' + String(s).replace(/\\/g, '\\\\').replace(/"/g, '\\"').replace(/\r?\n/g, '\\n') + '"'; }
function purge(parent) {
    var removed = 0;
    for (var i = parent.layers.length - 1; i >= 0; i--) {
        var layer = parent.layers[i];
        if (layer.typename == "LayerSet") {
            removed += purge(layer);
        } else if (!layer.isBackgroundLayer && layer.bounds[2].as("px") - layer.bounds[0].as("px") == 0) {
            layer.remove();
            removed++;
        }
    }
    return removed;
}
var output;
try {
    var source = new File(args[0]), target = new File(args[1]);
    var purge_unassigned = String(args[2]).toLowerCase() == "true";
    app.displayDialogs = DialogModes.NO;
    var doc = app.open(source);
    var removed = purge_unassigned ? purge(doc) : 0;
    doc.saveAs(target, new PhotoshopSaveOptions(), true, Extension.LOWERCASE);
    doc.close(SaveOptions.DONOTSAVECHANGES);
    output = '{"Success":true,"Message":' + quote(target.fsName + " (" + removed + " layers removed)") + '}';
} catch (e) {
    output = '{"Success":false,"Message":' + quote(e.toString()) + '}';
}
output;
