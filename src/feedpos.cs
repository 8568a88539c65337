[System.Xml.Serialization.XmlTypeAttribute(TypeName="feed-pos", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum feedpos {

    peeling,

    cutting,

    current_tof,

    next_tof,
}
