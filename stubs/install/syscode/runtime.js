<!--##
// Runtime for the generated modules. The driver script sets the globals PROJ, DB and CONTROLS from the
// project JSON, requires this module, then calls generateFile once per output file.
var fs = require("fs");
var path = require("path");

// Paths from the generator use backslashes as folder separators
function ew_Path(p) {
	return path.sep == "/" ? String(p).replace(/\\/g, "/") : String(p);
}

// Text builder of a template module
global.StringBuilder = function () {
	this.ProductVersion = "";
	this.parts = [];
	this.Append = function (s) {
		if (s !== null && s !== undefined)
			this.parts.push(String(s));
	};
	this.ToString = function () {
		return this.parts.join("");
	};
};

// Indent of an indented function block
global.ew_IndentWrk = "";

// What generateFile is making now
var ew_Current = {};

function ew_Find(list, prop, value) {
	return (list || []).find(function (o) { return o[prop] == value; }) || null;
}

// Sets CONTROL, TABLE, CHART and FIELD to the control, table, chart and field of the file being made
global.ew_LoadCurrent = function () {
	global.CONTROL = ew_Find(CONTROLS, "CtrlID", ew_Current.ctrlId);
	global.TABLE = ew_Current.tableName ? ew_Find(DB.Tables, "TblName", ew_Current.tableName) : null;
	global.CHART = TABLE && ew_Current.chartName ? ew_Find(TABLE.Charts, "ChartName", ew_Current.chartName) : null;
	global.FIELD = TABLE && ew_Current.fieldName ? ew_Find(TABLE.Fields, "FldName", ew_Current.fieldName) : null;
	global.ew_IndentWrk = "";
};

// Output of another template module in the cache folder (name without ".js")
global.Include = function (name) {
	var module = require(path.join(path.dirname(require.main.filename), String(name).trim()));
	return module();
};

// Makes one output file: the template module's text, written to dest (folders are created)
global.generateFile = function (dest, fileName, templateModule, ctrlId, tableName, chartName, fieldName, skipHeaderFooter) {
	ew_Current = { fileName: fileName, ctrlId: ctrlId, tableName: tableName, chartName: chartName, fieldName: fieldName,
		skipHeaderFooter: !!skipHeaderFooter };
	var text = templateModule();
	if (text === null || text === undefined)
		return;
	var file = ew_Path(dest);
	fs.mkdirSync(path.dirname(file), { recursive: true });
	fs.writeFileSync(file, text);
	global.fileCount = (global.fileCount || 0) + 1;
	console.log("Generated " + file);
};
##-->
