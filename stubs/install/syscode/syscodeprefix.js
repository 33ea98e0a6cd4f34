var ewOut = "";
