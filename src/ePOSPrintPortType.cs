using System.Xml.Serialization;
using System;
using System.Threading.Tasks;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.epson-pos.com/schemas/2011/03/epos-print")]
public enum align {
    
    /// <remarks/>
    left,
    
    /// <remarks/>
    center,
    
    /// <remarks/>
    right,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="barcode-hri", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
public enum barcodehri {
    
    /// <remarks/>
    none,
    
    /// <remarks/>
    above,
    
    /// <remarks/>
    below,
    
    /// <remarks/>
    both,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="barcode-type", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
public enum barcodetype {
    
    /// <remarks/>
    upc_a,
    
    /// <remarks/>
    upc_e,
    
    /// <remarks/>
    ean13,
    
    /// <remarks/>
    jan13,
    
    /// <remarks/>
    ean8,
    
    /// <remarks/>
    jan8,
    
    /// <remarks/>
    code39,
    
    /// <remarks/>
    itf,
    
    /// <remarks/>
    codabar,
    
    /// <remarks/>
    code93,
    
    /// <remarks/>
    code128,
    
    /// <remarks/>
    gs1_128,
    
    /// <remarks/>
    gs1_databar_omnidirectional,
    
    /// <remarks/>
    gs1_databar_truncated,
    
    /// <remarks/>
    gs1_databar_limited,
    
    /// <remarks/>
    gs1_databar_expanded,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.epson-pos.com/schemas/2011/03/epos-print")]
public enum color {
    
    /// <remarks/>
    none,
    
    /// <remarks/>
    color_1,
    
    /// <remarks/>
    color_2,
    
    /// <remarks/>
    color_3,
    
    /// <remarks/>
    color_4,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="cut-type", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
public enum cuttype {
    
    /// <remarks/>
    no_feed,
    
    /// <remarks/>
    feed,
    
    /// <remarks/>
    reserve,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print", ConfigurationName="ePOSPrintPortType")]
public interface ePOSPrintPortType {
    
    // CODEGEN: Generating message contract since element name response from namespace  is not marked nillable
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    sendResponse send(sendRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<sendResponse> sendAsync(sendRequest request);
}
