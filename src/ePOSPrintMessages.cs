[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
// DataContract/DataMember: Mono writes message headers with the DataContractSerializer.
[System.Runtime.Serialization.DataContractAttribute(Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
public partial class parameter {
    
    /// <summary>
    /// The Order values in both attribute sets keep devid ahead of timeout in the header, whichever
    /// serializer writes it; timeout is a string, so its text goes out exactly as set.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(Order=0)]
    [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
    public string devid { get; set; }
    
    [System.Xml.Serialization.XmlElementAttribute(Order=1)]
    [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
    public string timeout { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
public partial class eposprint {
    
    /// <summary>
    /// XmlSerializer picks each child's element name from the runtime type of the entry (barcode
    /// gives &lt;barcode&gt;, cut gives &lt;cut&gt;, text gives &lt;text&gt;) and writes them in
    /// array order; an entry of any other type makes serialization throw.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("barcode", typeof(barcode))]
    [System.Xml.Serialization.XmlElementAttribute("cut", typeof(cut))]
    [System.Xml.Serialization.XmlElementAttribute("text", typeof(text))]
    public object[] Items { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
public partial class text {
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool dw { get; set; }
    
    /// <summary>
    /// XmlSerializer writes dw only while dwSpecified is true, and sets dwSpecified when it reads a
    /// dw attribute, so setting dw to true on its own sends nothing.
    /// </summary>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool dwSpecified { get; set; }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool dh { get; set; }
    
    /// <summary>
    /// Gates dh the same way dwSpecified gates dw.
    /// </summary>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool dhSpecified { get; set; }
    
    /// <summary>
    /// Becomes the character content of the &lt;text&gt; element, not an attribute.
    /// </summary>
    [System.Xml.Serialization.XmlTextAttribute()]
    public string Value { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
public partial class barcode {
    
    /// <summary>
    /// There is no typeSpecified partner, so type is always written, even at the enum's default
    /// value.
    /// </summary>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public barcodetype type { get; set; }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public barcodehri hri { get; set; }
    
    /// <summary>
    /// Like dw, hri and align are written only while their Specified flag is true.
    /// </summary>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool hriSpecified { get; set; }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public align align { get; set; }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool alignSpecified { get; set; }
    
    [System.Xml.Serialization.XmlTextAttribute()]
    public string Value { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
public partial class cut {
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public cuttype type { get; set; }
}

[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
public partial class response {
    
    /// <summary>
    /// Names three bits of the status word, and several can be set at once: status 0x00080020 reads
    /// as CoverIsOpen | RollPaperOut.
    /// </summary>
    [System.FlagsAttribute()]
    public enum StatusEnum : uint {
        
        CoverIsOpen = 0x00000020,
        
        RollPaperAlmostOut = 0x00020000,
        
        RollPaperOut = 0x00080000,
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool success { get; set; }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string code { get; set; }
    
    /// <summary>
    /// Holds the raw status word as parsed from the attribute; Status below only reinterprets it.
    /// </summary>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint status { get; set; }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public StatusEnum Status {
        get {
            // The cast keeps bits that have no member, so test single conditions with HasFlag or a
            // mask rather than with ==.
            return (StatusEnum)this.status;
        }
    }
}

// XmlElement(Namespace): Mono's XmlSerializer formatter takes the body part's namespace only from it.
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class sendRequest {
    
    /// <summary>
    /// With IsWrapped false, the header carries parameter and the body is the epos-print element
    /// itself, with no wrapper element around it.
    /// </summary>
    [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
    public parameter parameter;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="epos-print", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("epos-print", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
    public eposprint eposprint;
}

[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class sendResponse {
    
    [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
    public parameter parameter;
    
    /// <summary>
    /// No element name is given, so the body element takes the member name, response.
    /// </summary>
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
    public response response;
}

public partial class ePOSPrintPortTypeClient : System.ServiceModel.ClientBase<ePOSPrintPortType>, ePOSPrintPortType {
    
    public ePOSPrintPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }
    
    sendResponse ePOSPrintPortType.send(sendRequest request) {
        // Passes the request straight to the channel; the public send below unpacks the header and
        // body of what this returns.
        return base.Channel.send(request);
    }
    
    public response send(ref parameter parameter, eposprint eposprint) {
        sendRequest inValue = new sendRequest();
        inValue.parameter = parameter;
        inValue.eposprint = eposprint;
        // The cast is needed because the interface's send is implemented explicitly, so it is not
        // reachable as a public member.
        sendResponse retVal = ((ePOSPrintPortType)(this)).send(inValue);
        // The reply's header overwrites the caller's variable through ref, so afterwards the
        // caller holds what came back, not what it sent.
        parameter = retVal.parameter;
        return retVal.response;
    }
    
    System.Threading.Tasks.Task<sendResponse> ePOSPrintPortType.sendAsync(sendRequest request) {
        // Unlike the public send, this returns the whole sendResponse, with header and body still
        // together.
        return base.Channel.sendAsync(request);
    }
}
