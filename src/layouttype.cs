[System.Xml.Serialization.XmlTypeAttribute(TypeName="layout-type", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum layouttype {

    receipt,

    receipt_bm,

    label,

    label_bm,
}
