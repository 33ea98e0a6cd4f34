<!--##=DB.Tables.map(function (t) { return t.TblName; }).join(",")##-->
