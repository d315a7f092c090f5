// export_background: saves a JPG copy of the working file beside it, named after the layout (the
// working file's name). Argument: working file path. The script's value is the JSON that
// ScriptResult.Deserialize reads.
var args = arguments;
function quote(s) { return '"' + String(s).replace(/\\/g, '\\\\').replace(/"/g, '\\"').replace(/\r?\n/g, '\\n') + '"'; }
var output;
try {
    var working = new File(args[0]);
    var doc = null;
    for (var i = 0; i < app.documents.length; i++) {
        if (app.documents[i].fullName.fsName == working.fsName) doc = app.documents[i];
    }
    if (doc == null) doc = app.open(working);
    var jpg = new File(working.path + "/" + working.name.replace(/\.[^.]*$/, "") + ".jpg");
    var options = new JPEGSaveOptions();
    options.quality = 10;
    doc.saveAs(jpg, options, true, Extension.LOWERCASE);
    output = '{"Success":true,"Message":' + quote(jpg.fsName) + '}';
} catch (e) {
    output = '{"Success":false,"Message":' + quote(e.toString()) + '}';
}
output;
