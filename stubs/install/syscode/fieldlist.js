<!--## for (var f of tbl.Fields) { ##--><li><!--##=f.FldName##-->: <!--##=f.FldCaption##--></li><!--## } ##-->
