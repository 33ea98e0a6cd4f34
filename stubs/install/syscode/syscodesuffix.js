return ewOut;
